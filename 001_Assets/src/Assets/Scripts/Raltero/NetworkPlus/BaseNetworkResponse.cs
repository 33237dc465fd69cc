// The outcome of a GAENetwork request: on success the decoded model, otherwise the error code and the raw answer.
public class BaseNetworkResponse
{
    public bool success;
    public string error;
    public object response;
}
