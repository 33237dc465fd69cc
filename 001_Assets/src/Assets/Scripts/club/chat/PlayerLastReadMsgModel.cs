/// <summary>
/// Server record of which message a user last read in a conversation.
/// </summary>
public class PlayerLastReadMsgModel : GAEMetaDataModel
{
    public string userId;
    public string conversationId;
    public string msgId;
    public string readTime;

	public PlayerLastReadMsgModel()
	{
	}
}
