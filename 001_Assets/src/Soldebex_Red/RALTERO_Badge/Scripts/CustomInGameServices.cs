using Raltero.Api;
using Raltero.Utils;

public class CustomInGameServices : IInGameServices
{
    #region Constructor

    public CustomInGameServices()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Query the user to exit the game.
    /// </summary>
    public void QueryExitGame()
    {
        QueryExitGame(DefaultExitHandler);
    }

    /// <summary>
    /// Query the user to exit the game.
    /// </summary>
    /// <param name="resultHandler">The result handler.</param>
    public void QueryExitGame(AsyncResultHandler<RalteroDialogue.DialogueResult> resultHandler)
    {
        RalteroApplication.Instance.MessageService.QueryCustom(
            "Leaving so soon?", "But you were doing so well!\nAnd I don't say that to everyone!", 
            "Continue\nGame", "Return\nHome", RalteroDialogue.DialogueResult.Cancel, resultHandler);
    }

    /// <summary>
    /// Returns to dashboard.
    /// </summary>
    public void ReturnToDashboard()
    {
    }

    /// <summary>
    /// Default exit handler.
    /// </summary>
    /// <param name="result">The result.</param>
    private void DefaultExitHandler(AsyncCallResult<RalteroDialogue.DialogueResult> result)
    {
        if ((RalteroDialogue.DialogueResult)result == RalteroDialogue.DialogueResult.OK)
        {
            ReturnToDashboard();
        }
    }

    #endregion
}
