/*
 * Event handlers that turn the HUD buttons, the chat button and the free-coins button on or off
 * together; the sender argument is not used.
 */
using Ixviro.V1_0;

public class UpsellPowerUIHelper : Dispatcher
{
	public void ActivateNewUIButtons(Dispatcher sender)
	{
		RalteroHud.Inst.ActivateButtons();
		ChatUIController.Inst.ActivateChatButton();
		FreeCoinsHUDController.Inst.ActivateButton();
	}

	public void DeActivateNewUIButtons(Dispatcher sender)
	{
		RalteroHud.Inst.DeActivateButtons();
		ChatUIController.Inst.DeActivateChatButton();
		FreeCoinsHUDController.Inst.DeActivateButton();
    }
}
