/*
 * Implements the message service with no user interface. Errors are written to the application log
 * and plain messages are only validated. Every query calls the client handler at once, on the
 * caller's stack, with either a fixed answer or the caller's defaultChoice. All members are
 * virtual, so a subclass can replace single behaviours and keep the rest.
 */
using System;
using Raltero.Api;
using static Raltero.Api.RalteroDialogue;
using Raltero.Utils;

namespace Raltero.Core.Services {
    public class LogMessageService : IMessageService {
        public virtual void ShowError(string title, string message) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");

            // Title and message are joined as "title: message". For example ("Save", "Disk full")
            // logs "Save: Disk full".
            RalteroApplication.LogError(String.Format("{0}: {1}", title, message));
        }

        public virtual void ShowError(string title, string message, Exception ex) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
            Validation.CheckNotNull(ex, "ex");

            RalteroApplication.LogError(String.Format("{0}: {1}", title, message), ex);
        }

        public virtual void ShowError(string title, Exception ex) {
            Validation.CheckString(title, "title");
            Validation.CheckNotNull(ex, "ex");
            
            // The title alone is logged as the message, together with the exception.
            RalteroApplication.LogError(title, ex);
        }

        public virtual void ShowError(string title, string formatMessage, params Object[] args) {
            Validation.CheckString(title, "title");
            Validation.CheckString(formatMessage, "formatMessage");
            
            // The title is validated but not logged. Only the formatted text is written, so
            // ("Load", "Code {0}", 7) logs "Code 7".
            RalteroApplication.LogError(String.Format(formatMessage, args));
        }

        /// <summary>
        /// Nothing is shown or logged, so the only visible effect is an exception when title or
        /// message fails validation.
        /// </summary>
        public virtual void ShowMessage(string title, string message) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
        }

        /// <summary>
        /// The format arguments are never applied or used.
        /// </summary>
        public virtual void ShowMessage(string title, string formatMessage, params Object[] args) {
            Validation.CheckString(title, "title");
            Validation.CheckString(formatMessage, "formatMessage");

        }

        /// <summary>
        /// The handler gets Yes straight after the checks, as if the user had dismissed the
        /// message. clientHandler is not checked here, so a null handler fails at the call.
        /// </summary>
        public virtual void ShowMessage(string title, string message, AsyncResultHandler<DialogueResult> clientHandler) {
            ShowMessage(title, message);
            clientHandler(new AsyncCallResult<DialogueResult>(DialogueResult.Yes));
        }

        /// <summary>
        /// This overload validates nothing and always answers No.
        /// </summary>
        public virtual void QueryYesNo(string title, string message, AsyncResultHandler<DialogueResult> clientHandler) {
            clientHandler(new AsyncCallResult<DialogueResult>(DialogueResult.No));
        }

        public virtual void QueryYesNo(string title, string message, DialogueResult defaultChoice, AsyncResultHandler<DialogueResult> clientHandler) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            // The caller's defaultChoice is echoed back as the answer.
            clientHandler(new AsyncCallResult<DialogueResult>(defaultChoice));
        }

        public virtual void QueryOkCancel(string title, string message, AsyncResultHandler<DialogueResult> clientHandler) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
            Validation.CheckNotNull(clientHandler, "clientHandler");
            
            // Cancel is reported as No, the same value the Yes/No queries use for a negative
            // answer.
            clientHandler(new AsyncCallResult<DialogueResult>(DialogueResult.No));
        }

        public virtual void QueryOkCancel(string title, string message, DialogueResult defaultChoice, AsyncResultHandler<DialogueResult> clientHandler) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
            Validation.CheckNotNull(clientHandler, "clientHandler");

            clientHandler(new AsyncCallResult<DialogueResult>(defaultChoice));
        }

        public virtual void QueryAllow(string title, string message, AsyncResultHandler<DialogueResult> clientHandler) {
            Validation.CheckString(title, "title");
            Validation.CheckString(message, "message");
            Validation.CheckNotNull(clientHandler, "clientHandler");

           // The request is always reported as refused (No).
           clientHandler(new AsyncCallResult<DialogueResult>(DialogueResult.No));
        }

        public virtual void QueryCustom(string title, string message, string noText, string yesText, DialogueResult defaultChoice, AsyncResultHandler<DialogueResult> clientHandler) {
             Validation.CheckString(title, "title");
             Validation.CheckString(message, "message");
             Validation.CheckString(noText, "noText");
             Validation.CheckString(yesText, "yesText");
             Validation.CheckNotNull(clientHandler, "clientHandler");

             // The button texts must be valid but are otherwise unused, and the handler receives
             // defaultChoice. For example, the exit-game query gets No and so stays in the game.
             clientHandler(new AsyncCallResult<DialogueResult>(defaultChoice));
         }
    }
}
