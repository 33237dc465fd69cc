using UnityEngine;

// An error of a game server request: the server's error code (or the client's, when the server was not reached) and its message.
public class GAENetworkError
{
    public static readonly string SUCCESS_STATUS = "success";

    public static readonly string NO_INTERNET = "NO_INTERNET";
    public static readonly string TIMEOUT_ERROR_CODE = "TIMEOUT";
    public static readonly string UNKNOWN_ERROR_CODE = "UNKNOWN";
    public static readonly string SERVER_BUSY = "SERVER_BUSY";
    public static readonly string NOT_FOUND = "NOT_FOUND";
    public static readonly string AUTH_FAIL = "AUTH_FAIL";
    public static readonly string NOT_QUALIFIED = "NOT_QUALIFIED";
    public static readonly string INVALID_TARGET = "INVALID_TARGET";
    public static readonly string CLUB_FULL = "CLUB_FULL";
    public static readonly string CLUB_MEMBER_MIS = "CLUB_MEMBER_MIS";
    public static readonly string WRONG_CMD = "WRONG_CMD";
    public static readonly string MISS_PARA = "MISS_PARA";

    public string code;
    public string message;

    public GAENetworkError() : this(UNKNOWN_ERROR_CODE)
    {
    }

    public GAENetworkError(string code_, string message_ = null)
    {
        code = code_;
        message = message_;
    }

    public void Report()
    {
        Debug.LogWarning(string.Format("GAENetworkError: {0} {1}", code, message));
    }

    // The error the server reported in the model's meta information, or null when the request succeeded.
    public static GAENetworkError TryCreateFromMetaInfo(GAEMetaDataModel model)
    {
        if (model == null || model.meta_info == null || model.meta_info.status == SUCCESS_STATUS)
        {
            return null;
        }
        return new GAENetworkError(model.meta_info.status, model.meta_info.message);
    }

    public override string ToString()
    {
        return "[GAENetworkError]" + code + " " + message;
    }
}
