using Raltero.Api;
using UnityEngine;
/**
 * Allows setting strings from the RalteroDialogue to a UiLabel in scene.
 */

namespace ContainerScripts
{
    public class DialogueLabelSetter : MonoBehaviour
    {
        // Selects the type of label. This must match the assigned strings in RalteroDialogue object (in the scene RALTERO_Objects)
        // Types: title, confirm button, cancel button, message
        public enum DialogueLabelType
        {
            title,
            confirm,
            cancel,
            message,
            button1,
            button2,
            button3,

            // warning that this purchase is irreversable (Android Purchase)
            warning_copy
        }

        public DialogueLabelType dialogueLabelType = DialogueLabelType.message;

        /**
        * Unity Lifecycle Methods 
        */

        private void Start()
        {
            setUpdateLabel();
        }

        /**
         * Comparers the label type with the dialog label types to set the appropriate label value.
         */
        private void setUpdateLabel()
        {
            switch (dialogueLabelType)
            {
                case DialogueLabelType.title:
                    setText(RalteroDialogue.Instance.Title);
                    break;
                case DialogueLabelType.confirm:
                    setText(RalteroDialogue.Instance.ConfirmText);
                    break;
                case DialogueLabelType.cancel:
                    setText(RalteroDialogue.Instance.CancelText);
                    break;
                case DialogueLabelType.message:
                    setText(RalteroDialogue.Instance.Message);
                    break;
                case DialogueLabelType.warning_copy:
                    setText(RalteroDialogue.Instance.WarningCopy);
                    break;
            }

        }


        /**
         * Sets the game objects UILabel with the passed string value
         */
        private void setText(string txt)
        {
            // Check if UILabel exists, then set its text.
            var dialogueLabel = gameObject.GetComponent<UILabel> ();
            if (dialogueLabel != null)
            {
               dialogueLabel.text = txt;
             }

        }
    }
}
