namespace Ixviro.V1_1
{
	public enum DialogType
	{
		DIALOG,
		ALERT,
		SUB_DIALOG,
	}

	// A dialog that PopoutDialogMgr shows in turn with the others of its DialogType.
	public interface IPopoutDialogController
	{
		bool IsShowing { get; }
		void HideDialog();
	}
}
