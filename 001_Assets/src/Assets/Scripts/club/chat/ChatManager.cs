/*
 * Gates club chat behind the clubs feature flag and the signed-in player, and turns ChatNetwork's
 * raw results into ChatOperationError values for callers. TryShow asks ClubsOperationManager for
 * the player's club and shows ChatUIController only once that lookup succeeds with no leaderboard
 * view or cutscene active. The send, fetch and last-read methods read the player's ids from
 * PlayerData, forward to the ChatNetwork singleton and call the handler with either a result or an
 * error, never both. When the feature flag is off they return without ever calling the handler.
 */
using System;

public class ChatManager
{
    public static int DEFAULT_FETCH_SIZE = 25;

    public event Action onGetMessageAuthFailed;

    private static ChatManager inst;
    /// <summary>
    /// Lazily creates the single shared instance on first read.
    /// </summary>
    public static ChatManager Inst
    {
        get
        {
            if (inst == null)
            {
                inst = new ChatManager();
            }
            return inst;
        }
    }

    public void TryShow()
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        // should show Chat
        ClubsOperationManager.Inst.GetClubByUserId(userId, OnGetClubCompleted, false);
    }

    /// <summary>
    /// Runs as the club lookup callback; any error keeps chat hidden, and even a successful lookup
    /// shows nothing while a leaderboard view is open or a cutscene plays.
    /// </summary>
    static void OnGetClubCompleted(ClubModel club, ClubsOperationError error)
    {
        if (error != null)
        {
            return;
        }

        if (!NewUICompatibilityHelper.Inst.IsAnyLeaderboardViewOpen() && !TriPeaks.Inst.isPlayingCutScene)
        {
            ChatUIController.Inst.Show();
        }
    }

    public void TryHide()
    {
        ChatUIController.Inst.Hide();
    }

    public void PostMessage(string content, string conversationId, string clientTmpMsgId, Delegates.Action<ChatMessageModel, ChatOperationError> handler)
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            return;
        }

        PlayerData data = PlayerData.GetPlayerData();
        string username = data.playerName;
        string userId = data.userId;
        string picId = data.picId;

        ChatNetwork.Inst.PostMessage(userId, PlayerData.GetPlayerData().facebookId, picId, username, conversationId, clientTmpMsgId, content,
            (msg, gaeError) => {
                // A missing message counts as a failure too, so the handler gets a
                // ChatOperationError with the generic alert texts even when gaeError is null.
                if (gaeError != null || msg == null) {
                    ChatOperationError error = new ChatOperationError(gaeError);
                    handler(null, error);
                }
                else {
                    handler(msg, null);
                }
            }
        );
    }

    public void GetMessages(string conversationId, int number, string cursorStr, bool latestOnly, string lastestMsgId, Delegates.Action<ChatMessagesPagingModel, ChatOperationError> handler, bool forceFetch = false)
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        // number becomes the page limit and lastestMsgId the lastMsgId query value of
        // ChatNetwork.GetMessages.
        ChatNetwork.Inst.GetMessages(conversationId, userId,
            (clubMsgPageModel, gaeError) =>
            {
                if (gaeError != null || clubMsgPageModel == null)
                {
                    ChatOperationError error = new ChatOperationError(gaeError);
                    // Auth failures raise onGetMessageAuthFailed before the handler runs; the
                    // event is skipped when nobody subscribed.
                    if (error.code == GAENetworkError.AUTH_FAIL && onGetMessageAuthFailed != null)
                    {
                        onGetMessageAuthFailed();
                    }
                    handler(null, error);
                }
                else
                {
                    handler(clubMsgPageModel, null);
                }
            },
            cursorStr, latestOnly, number, lastestMsgId);
    }


    public void UpdateLastReadMsg(string conversationId, string msgId, Delegates.Action<PlayerLastReadMsgModel, ChatOperationError> handler)
    {
        if (!ClubsCfg.Inst.CLUB_FEATURE_ON)
        {
            return;
        }

        string userId = PlayerData.GetPlayerData().userId;
        ChatNetwork.Inst.UpdateLastRead(userId, conversationId, msgId,
          (lastReadMsg, gaeError) => {
              if (gaeError != null || lastReadMsg == null)
              {
                  ChatOperationError error = new ChatOperationError(gaeError);
                  handler(null, error);
              }
              else
              {
                  handler(lastReadMsg, null);
              }
          }
      );
    }
}
