/// <summary>
/// One page of chat messages, its paging cursor and the reader's last-read marker.
/// </summary>
public class ChatMessagesPagingModel : GAEMetaDataModel
{
    public string cursorStr;
    public ChatMessageModel[] messages; 
    public PlayerLastReadMsgModel lastReadMsg;

	public ChatMessagesPagingModel()
	{
	}
}
