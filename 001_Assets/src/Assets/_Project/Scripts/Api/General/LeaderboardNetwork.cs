using System.Collections.Generic;

// The leaderboard event requests to the game server.
public static class LeaderboardNetwork
{
    static string LEADERBOARD_BASE_URL = "leaderboard";

    // Sends the player's score and red stars of the event; the server's answer (rank, points) is synced into eventPlayerData.
    public static void UpdateScore(string eventId, LeaderboardEventPlayerData eventPlayerData, Delegates.Action<LeaderboardServerPlayer> handler)
    {
        string urlPath = LEADERBOARD_BASE_URL + "/score";
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("eventId", eventId);
        body.Add("playerId", eventPlayerData.GetPlayerId());
        body.Add("score", eventPlayerData.score);
        body.Add("scoreDelta", eventPlayerData.scoreDelta);
        body.Add("redStarBoosterTimestamp", eventPlayerData.redStarBoosterTimeStamp);
        body.Add("levelData", eventPlayerData.levelData);

        GAENetwork.Inst.NetworkRequest<LeaderboardServerPlayer>(urlPath, body, response => {
            LeaderboardServerPlayer serverPlayer = Result(response);
            if (serverPlayer != null)
            {
                eventPlayerData.SyncServerData(serverPlayer);
            }
            if (handler != null)
            {
                handler(serverPlayer);
            }
        });
    }

    public static void GetMyPlayer(LeaderboardEventPlayerData eventPlayerData, Delegates.Action<LeaderboardServerPlayer> handler)
    {
        GetPlayer(eventPlayerData.eventId, eventPlayerData.GetPlayerId(), handler);
    }

    public static void GetPlayer(string eventId, string playerId, Delegates.Action<LeaderboardServerPlayer> handler)
    {
        string urlPath = string.Format(LEADERBOARD_BASE_URL + "/player?eventId={0}&playerId={1}", eventId, playerId);
        GAENetwork.Inst.NetworkRequest<LeaderboardServerPlayer>(urlPath, null, response => {
            if (handler != null)
            {
                handler(Result(response));
            }
        });
    }

    // The players ranked around rank; response.response is a LeaderboardServerPlayer[] (null when the request failed).
    public static void GetTopScores(string eventId, int rank, Delegates.Action<BaseNetworkResponse> handler)
    {
        string urlPath = string.Format(LEADERBOARD_BASE_URL + "/top?eventId={0}&rank={1}", eventId, rank);
        GAENetwork.Inst.NetworkRequest<LeaderboardServerPlayer[]>(urlPath, null, response => {
            if (!response.success)
            {
                response.response = null;
            }
            handler(response);
        });
    }

    static LeaderboardServerPlayer Result(BaseNetworkResponse response)
    {
        if (!response.success)
        {
            new GAENetworkError(response.error, response.response == null ? null : response.response.ToString()).Report();
            return null;
        }
        LeaderboardServerPlayer serverPlayer = (LeaderboardServerPlayer)response.response;
        if (serverPlayer == null || GAENetworkError.TryCreateFromMetaInfo(serverPlayer) != null)
        {
            return null;
        }
        return serverPlayer;
    }
}
