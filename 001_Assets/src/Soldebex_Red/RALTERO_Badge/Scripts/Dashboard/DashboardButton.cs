/*
 * Launches the game whose id is set in the inspector when the button is pressed. A loading flag
 * ignores repeated presses, and a message is shown for each of the two launch failures it catches.
 */
using Raltero.Api;
using Raltero.NetworkPlus;
using Raltero.Utils;
using Raltero.Utils.Events;
using UnityEngine;

public class DashboardButton : MonoBehaviour
{
    #region Variables

    public string loadGameId;
	public string toolbarTitle;
    private bool isLoading = false;
    
    #endregion
    
    #region Methods

    public void loadGame()
    {
        if (!isLoading)
        {
            // The flag stays set after a launch call that doesn't throw, so later presses do
            // nothing. Only the two caught exceptions clear it, which lets the user press again.
            isLoading = true;

            try
            {
                RalteroApplication.Instance.GameService.LaunchGame(this.loadGameId, true);
            }
            catch (GameMaintenanceException e)
            {
                RalteroApplication.Instance.MessageService.ShowMessage("Sorry!", e.Message);
                this.isLoading = false;
            }
            catch (DownloadingAssetsException)
            {
                RalteroApplication.Instance.MessageService.ShowMessage("Whoa! Whoa! Whoa!", "This game is almost ready.\nSit tight!");
                this.isLoading = false;
            }
        }
    }

    #endregion
}
