/*
 * Asks the player whether to leave the game through the application's message service and, on a
 * Yes answer, clears the active game and launches the dashboard. The no-argument QueryExitGame
 * sends the answer to DefaultExitHandler, and callers may pass their own handler instead.
 */
using Raltero.Api;
using static Raltero.Api.RalteroDialogue;
using Raltero.Utils;

namespace Raltero.Core.Services {
    /// <summary>
    /// In-game services API is geared towards framework functions that apply while playing a game. Includes
    /// exit-game handling.
    /// </summary>
    public class InGameServices : IInGameServices {
        public void QueryExitGame() {
            QueryExitGame(new AsyncResultHandler<DialogueResult>(DefaultExitHandler));
        }

        public void QueryExitGame(AsyncResultHandler<DialogueResult> resultHandler) {
            string title = "Leaving so soon?";
            string message = "But you were doing so well!\nAnd I don't say that to everyone!";

            // "Continue Game" is the no button and "Return Home" the yes button. No is the
            // default, so a message service that answers at once with the default keeps the player
            // in the game.
            RalteroApplication.Instance.MessageService.QueryCustom(title, message, "Continue\nGame", "Return\nHome",
                DialogueResult.No, resultHandler);
        }

        public void ReturnToDashboard() {
            // The cast is needed because ClearActiveGame is called on the concrete GameService. It
            // throws InvalidCastException if the registered service is another type.
            GameService gameService = (GameService)RalteroApplication.Instance.GameService;
            gameService.ClearActiveGame(true);
            RalteroApplication.Instance.GameService.LaunchGame("dashboard", false);
        }

        private void DefaultExitHandler(AsyncCallResult<DialogueResult> result) {
            // A No answer leaves the game running, and any value other than Yes is ignored.
            switch ((DialogueResult)result) {
                case DialogueResult.No:
                    break;
                case DialogueResult.Yes:
                    ReturnToDashboard();
                    break;
            }
        }
    }
}
