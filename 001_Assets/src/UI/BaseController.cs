using UnityEngine;

namespace Ixviro.V1_1
{
    /**
     * Meant to be a loose class that represents the basic/minimum
     * UI behaves required by some major game systems.
     */
    public abstract class BaseController : MonoBehaviour
    {
        /**
         * Represents the base options available when showing a Base Controller. This can be extended to provide additional context to the Controller.
         */
        public abstract class ShowConfig
        {
			/**
			 * This string can be used to provide additional context to the ui being shown. Can be used to prevent users from having access 
			 * to multiple versions of a ui at the same time (i.e. "NPCCONVO_START" / "NPCCONVO_END").
			 */
            public string showContext = null;
            /**
             * Sets whether or not the UI should ignore inputs when showing. This is useful for user Ui elements that use transitioning elements to show
             */
            public bool disableInterationWhenTransitioning = true;
        }

        /**
         * Shows the Base Controller. This method is meant to be a shortcut to WaitShow. 
         */
        public virtual void Show()
        {
            WaitShow();
        }

        /**
         * Fires animations to move the controller off screen. This method is meant to be a shortcut to WaitHide.
         */
        public virtual void Hide()
        {
            WaitHide();
        }

        /**
         * Shows Controller and completes just before any animations are completed playing

            @return: The State of the Sequence, this can be null if the Controller is already being displayed.
         */
        public abstract CoroutineHandle WaitShow();

        /**
         * Waits for all transition effects to play before disabling the controller.
         *
         * @return: The State of the Sequence, this can be null if the controller isn't currently being displayed.
         */
        public abstract CoroutineHandle WaitHide();

        protected abstract void OnInterruptShow();
        protected abstract void OnInterruptHide();
    }
}
