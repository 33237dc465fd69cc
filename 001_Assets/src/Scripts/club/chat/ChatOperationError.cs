
/// <summary>
/// Carries an error for chat callers as an alert title and message plus the original network code
/// and message. By default the alert uses the general club error title and the unknown-error text.
/// Built from a GAENetworkError, it copies code and message, switches to the timeout title and text
/// on a timeout and to the server-busy text on a busy server; a null error keeps only the defaults.
/// The third constructor sets explicit texts and leaves code null.
/// </summary>
public class ChatOperationError
{
    public ChatOperationError()
    {
        alertTitle = ClubsText.GENERAL_CLUB_ERROR_TITLE;
        alertMessage = ClubsText.UNKNOWN_ERROR_MSG;
    }

    public ChatOperationError(GAENetworkError gaeError)
    {
        alertTitle = ClubsText.GENERAL_CLUB_ERROR_TITLE;
        alertMessage = ClubsText.UNKNOWN_ERROR_MSG;

        if (gaeError == null) {
            return;
        }

        this.code = gaeError.code;
        this.message = gaeError.message;

        if (this.code == GAENetworkError.TIMEOUT_ERROR_CODE) {
            this.alertTitle = ClubsText.TIMEOUT_TITLE;
            this.alertMessage = ClubsText.TIMEOUT_MSG;
        }
        else if (this.code == GAENetworkError.SERVER_BUSY) {
            this.alertMessage = ClubsText.SERVER_BUSY_MSG;
        }
    }

    public ChatOperationError(string alertTitle_, string alertMessage_)
    {
        alertTitle = alertTitle_;
        alertMessage = alertMessage_;
    }

    public override string ToString()
    {
        return "[ChatOperationError]" + this.code + " " + this.message + " " + this.alertTitle + " " + this.alertMessage;
    }

    public string alertTitle;
    public string alertMessage;
    public string code;
    public string message;
}
