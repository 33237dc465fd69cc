/*
 * Extends LogMessageService: every path still reaches a base method for logging, then shows a
 * dialogue through RalteroDialogue. Overloads funnel into one main form per kind, so exception and
 * format variants first build a single message string.
 */
using System;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Core.Services
{
	// Derivative of LogMessageService that shows Dialogues in addition to logging
	public class DialogMessageService : LogMessageService
	{
		#region Constructors

		public DialogMessageService()
		{
		}

		#endregion

		#region IMessageError Implementation

		public override void ShowError(string title, string message)
		{
			// Write to error log
			base.ShowError(title, message);
			// Errors are shown with the warning dialogue.
			RalteroDialogue.ShowWarning(title, message);
		}

		public override void ShowError(string title, string message, Exception ex)
		{
			// Example: message "Save failed" and an exception message "Disk full" become "Save
			// failed: Disk full".
			ShowError(title, string.Format("{0}: {1}", message, ex.Message));
		}
		
		public override void ShowError(string title, Exception ex)
		{
			ShowError(title, ex.Message);
		}

		public override void ShowError(string title, string formatMessage, params object[] args)
		{
			// A malformed format string makes string.Format throw before anything is logged or
			// shown.
			ShowError(title, string.Format(formatMessage, args));
		}

		#endregion // IMessageError Implementation

 		#region IMessageInfo Implementation

		public override void ShowMessage(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
		{
			// Write to info log
			base.ShowMessage(title, message);
			RalteroDialogue.ShowNotification(title, message, clientHandler);
		}

		public override void ShowMessage(string title, string message)
		{
			// The cast picks the handler overload; a bare null would also match the params
			// object[] overload, and the call would be ambiguous.
			ShowMessage(title, message, (AsyncResultHandler<RalteroDialogue.DialogueResult>)null);
		}

		public override void ShowMessage(string title, string formatMessage, params object[] args)
		{
			ShowMessage(title, string.Format(formatMessage, args), (AsyncResultHandler<RalteroDialogue.DialogueResult>)null);
		}

		#endregion // IMessageInfo Implementation

		#region IMessageQuery Implementation

		public override void QueryYesNo(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
		{
			// Write to query log
			base.QueryYesNo(title, message, clientHandler);

			// After the base call with this signature, the four-argument overload runs with
			// NoOption and makes its own base call before showing the dialogue.
			QueryYesNo(title, message, RalteroDialogue.DialogueResult.NoOption, clientHandler);
		}

        public override void QueryYesNo(string title, string message, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
        {
			// Write to query log
			base.QueryYesNo(title, message, defaultChoice, clientHandler);

            // Buttons are labelled Yes and No.
            RalteroDialogue.ShowConfirmation(title, message, "Yes", "No", clientHandler);
        }

        public override void QueryOkCancel(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
        {
			// Makes no base call itself; the four-argument overload does.
			QueryOkCancel(title, message, RalteroDialogue.DialogueResult.NoOption, clientHandler);
        }

        public override void QueryOkCancel(string title, string message, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
        {
			// Write to query log
			base.QueryOkCancel(title, message, defaultChoice, clientHandler);

            RalteroDialogue.ShowConfirmation(title, message, clientHandler);
        }

		public override void QueryAllow(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
        {
			// Write to query log
			base.QueryAllow(title, message, clientHandler);

            RalteroDialogue.ShowConfirmation(title, message, "Allow", "Don't Allow", clientHandler);
        }

        public override void QueryCustom(string title, string message, string noText, string yesText, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler)
        {
			// Write to query log
			base.QueryCustom(title, message, noText, yesText, defaultChoice, clientHandler);

            // The parameters list noText before yesText, but ShowConfirmation takes the yes label
            // first, matching the "Yes", "No" order used above.
            RalteroDialogue.ShowConfirmation(title, message, yesText, noText, clientHandler);
        }

		#endregion // IMessageQuery Implementation
	}
}
