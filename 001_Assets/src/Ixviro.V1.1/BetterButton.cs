using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Ixviro.V1_1
{
	// A Button that also tells when a press on it starts.
	public class BetterButton : Button
	{
		public Delegates.Action onClickStarted = delegate { };

		public override void OnPointerDown(PointerEventData eventData)
		{
			base.OnPointerDown(eventData);
			if (interactable)
			{
				onClickStarted();
			}
		}

		// a click from code, as a tap does it
		public void onClicked()
		{
			if (interactable)
			{
				onClickStarted();
				onClick.Invoke();
			}
		}

		public void EnableButton()
		{
			interactable = true;
		}

		public void DisableButton()
		{
			interactable = false;
		}
	}
}
