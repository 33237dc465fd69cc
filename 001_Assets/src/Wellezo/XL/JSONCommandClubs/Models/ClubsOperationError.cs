/*
 * Builds the alert title and message to show for a failed club operation, and keeps any server
 * code and message alongside them. Each constructor starts from generic club error texts and
 * replaces them only where it has something better. The network-error constructor maps known error
 * codes to specific texts. ToString joins all four fields for logging.
 */
using System;
using UnityEngine;


public class ClubsOperationError
{
    public static readonly string CLUB_NO_EVENT_ERROR = "CLUB_NO_EVENT_ERROR";
    public string alertTitle;
    public string alertMessage;
    public string code;
    public string message;

    public ClubsOperationError()
    {
        this.alertTitle = ClubsText.GENERAL_CLUB_ERROR_TITLE;
        this.alertMessage = ClubsText.UNKNOWN_ERROR_MSG;
    }
    // custom
    public ClubsOperationError(string title_, string message_, string code_)
    {
        // Each argument replaces its default only when it is non-empty, so passing null or ""
        // keeps the generic title or message and leaves code null.
        this.alertTitle = ClubsText.GENERAL_CLUB_ERROR_TITLE;
        this.alertMessage = ClubsText.UNKNOWN_ERROR_MSG;
        if (!System.String.IsNullOrEmpty(title_))
        {
            this.alertTitle = title_;
        }
        if (!System.String.IsNullOrEmpty(message_))
        {
            this.alertMessage = message_;
        }
        if (!System.String.IsNullOrEmpty(code_))
        {
            this.code = code_;
        }
    }

    public ClubsOperationError(GAENetworkError gaeError)
    {
        this.alertTitle = ClubsText.GENERAL_CLUB_ERROR_TITLE;
        this.alertMessage = ClubsText.UNKNOWN_ERROR_MSG;
        // With a null error, the generic texts remain and code and message stay null.
        if (gaeError == null)
        {
            return;
        }
        this.code = gaeError.code;
        this.message = gaeError.message;

        // A timeout changes both title and message. Busy, offline and unknown codes change only
        // the message, and the offline and unknown codes share one text.
        if (code == GAENetworkError.TIMEOUT_ERROR_CODE)
        {
            this.alertTitle = ClubsText.TIMEOUT_TITLE;
            this.alertMessage = ClubsText.TIMEOUT_MSG;
        }
        else if (code == GAENetworkError.SERVER_BUSY)
        {
            this.alertMessage = ClubsText.SERVER_BUSY_MSG;
        }
        else if (code == GAENetworkError.NO_INTERNET)
        {
            this.alertMessage = ClubsText.NO_INTERNET_MSG;
        }
        else if (code == GAENetworkError.UNKNOWN_ERROR_CODE)
        {
            this.alertMessage = ClubsText.NO_INTERNET_MSG;
        }
    }
    public ClubsOperationError(string alertTitle_, string alertMessage_)
    {
        // No defaults apply here, so null arguments leave the alert fields null.
        this.alertTitle = alertTitle_;
        this.alertMessage = alertMessage_;
    }
    public override string ToString()
    {
        return "[ClubsOperationError]" + this.code + " " + this.message + " " + this.alertTitle + " " + this.alertMessage;
    }
};
