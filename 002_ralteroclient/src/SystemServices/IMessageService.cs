/*
 * Shows error and plain message dialogues and asks yes/no, OK/cancel, custom-labelled or allow
 * questions. Every method returns void, so the user's choice comes back only through the
 * AsyncResultHandler<DialogueResult> passed in. Overloads without a handler give the caller no
 * result at all.
 */
using System;
using Raltero.Utils;

namespace Raltero.Api
{
	public interface IMessageService
	{
		void ShowError(string title, string message);
		void ShowError(string title, string message, Exception ex);
		void ShowError(string title, Exception ex);
		/// <summary>
		/// Overload resolution prefers the non-params overloads. ShowError("Load", "Bad file", ex)
		/// with an Exception binds to the Exception overload, while ShowError("Load", "Code {0}",
		/// 7) binds here with args = {7}.
		/// </summary>
		void ShowError(string title, string formatMessage, params object[] args);

		void ShowMessage(string title, string message);
		void ShowMessage(string title, string formatMessage, params object[] args);
		void ShowMessage(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

		void QueryYesNo(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);
		void QueryYesNo(string title, string message, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

		void QueryOkCancel(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);
		void QueryOkCancel(string title, string message, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);

		void QueryCustom(string title, string message, string noText, string yesText, RalteroDialogue.DialogueResult defaultChoice, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);
		void QueryAllow(string title, string message, AsyncResultHandler<RalteroDialogue.DialogueResult> clientHandler);
	}
}
