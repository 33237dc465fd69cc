/// <summary>
/// Holds an array of inbox message models together with a cursor string.
/// </summary>
public class InboxPagingModel : GAEMetaDataModel
{
    public InboxMessageModel[] msgs;
    public string cursor;
    public InboxPagingModel() { }
}
