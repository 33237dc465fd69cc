// Base of the game server's JSON models: the server's meta information about the answer.
public class GAEMetaDataModel
{
    public GAEMetaInfoModel meta_info;
}

public class GAEMetaInfoModel
{
    // "success", or the error code of a request the server refused
    public string status;
    public string message;
}

public class GAEMetaDataArrayWrapperModel<T> : GAEMetaDataModel
{
    public T[] array;
}
