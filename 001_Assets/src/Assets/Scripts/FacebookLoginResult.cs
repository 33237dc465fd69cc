// How a Facebook login ended.
public enum FacebookLoginResult
{
    FRESH_SLATE,
    SUCCESS,
    CANCEL,
    ERROR,
}
