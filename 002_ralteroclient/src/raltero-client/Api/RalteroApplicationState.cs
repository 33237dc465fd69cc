/*
 * Sorts application states into three values: Active 0, Modal 1 and BACKGROUND 2. Every other name
 * aliases Active or Modal, so Paused == Loading is true.
 */
namespace Raltero.Api
{
	/// <summary>
	/// The interaction state of the application.
	/// </summary>
	public enum RalteroApplicationState
	{
		Active = 0,
		Modal = 1,
		BACKGROUND = 2,
		Normal = Active,
		RUNNING = Active,
		Running = Active,
		Resumed = Active,
		Started = Active,
		Playing = Active,
		IN_GAME = Active,
		Ready = Active,
		CoreApplication = Active,
		MODAL = Modal,
		Paused = Modal,
		NoInput = Modal,
		IN_UI_MENU = Modal,
		INTERNAL_DIALOG_SHOWING = Modal,
		HELP_SCREEN = Modal,
		Loading = Modal,
		Transitioning = Modal
	}
}
