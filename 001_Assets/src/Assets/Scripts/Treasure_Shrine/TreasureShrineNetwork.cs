using System.Collections.Generic;

public class TreasureShrineWinnerModel : GAEMetaDataModel
{
    public string playerUUID;
    public string playerName;
    public string fbId;
    public string picId;
    public string rewardId;

    public string GetPlayerName()
    {
        return playerName;
    }

    public string GetFbId()
    {
        return fbId;
    }

    public string GetPicId()
    {
        return picId;
    }
}

public class TreasureShrineNetwork
{
    private static TreasureShrineNetwork inst;

    public static TreasureShrineNetwork Inst {
        get { if (inst == null) {
                inst = new TreasureShrineNetwork();
            }
            return inst;
        }
    }

    static string TREASURE_SHRINE_WINNER_URL = "treasureshrine/winner";

    public void GetLastWinner(Delegates.Action<TreasureShrineWinnerModel, GAENetworkError> handler)
    {
        this.Request<TreasureShrineWinnerModel>(TREASURE_SHRINE_WINNER_URL, null, handler);
    }

    public void PostWinner(string userId_, string rewardId_, Delegates.Action<GAEMetaDataModel, GAENetworkError> handler)
    {
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("playerUUID", userId_);
        body.Add("rewardId", rewardId_);
        this.Request<GAEMetaDataModel>(TREASURE_SHRINE_WINNER_URL, body, handler);
    }

    public void Request<T>(string url, Dictionary<string, object> body, Delegates.Action<T, GAENetworkError> handler = null) where T : GAEMetaDataModel
    {
        GAENetwork.Inst.NetworkRequestV2<T>(url, body, response => {
            if (!response.success)
            {
                GAENetworkError error = new GAENetworkError(response.error, response.response == null ? null : response.response.ToString());
                error.Report();

                if (handler != null) {
                    handler((T)default(T), error);
                }
            }
            else
            {
                T result = (T) response.response;

                GAENetworkError gaeError = GAENetworkError.TryCreateFromMetaInfo(result);
                if (handler != null) {
                    handler(gaeError != null ? (T)default(T) : result, gaeError);
                }
            }
        }, null, null);
    }
}
