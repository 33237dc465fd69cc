/*
 * Lets game code ask to exit or return to the dashboard.
 */
namespace Raltero.Api
{
	public interface IInGameServices
	{
		void QueryExitGame();
		void QueryExitGame(Raltero.Utils.AsyncResultHandler<RalteroDialogue.DialogueResult> resultHandler);
		void ReturnToDashboard();
	}
}
