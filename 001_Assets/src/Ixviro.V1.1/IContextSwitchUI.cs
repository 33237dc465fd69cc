namespace Ixviro.V1_1
{
	// A screen ContextSwitch shows and hides as the player moves between screens.
	public interface IContextSwitchUI
	{
		CoroutineHandle CSShow(object showConfig = null);
		CoroutineHandle CSHide();
	}
}
