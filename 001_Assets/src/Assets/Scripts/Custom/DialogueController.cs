/*
 * Sits on the confirm/cancel dialog prefab and drives it. Start makes the hardware back button act
 * as cancel and applies the phone scale. SetDialogueText fills the labels and shrinks a long
 * message until it fits. The button handlers that NGUI calls by name all go through shrinkDialog.
 * It turns off every child collider, plays the shrink tween to its end, and then passes the sender
 * on to the matching RalteroDialogue method. OnDisable removes the back-button callback again.
 */
using System;
using System.Collections;
using Raltero.Api;
using Raltero.Utils;
using UnityEngine;

namespace ContainerScripts
{
    /**
     * The DialogueController is a script which handles user interaction with the main
     * confirm and cancel dialog prefab, handling shrinking the dialog box when one of
     * the buttons is pressed and relaying that back to RalteroDialogue's handling
     */
    public class DialogueController : MonoBehaviour
    {
        /// <summary>
        /// Matches the signature of the RalteroDialogue button methods, so each handler can pass
        /// one of them straight in as a method group.
        /// </summary>
        private delegate void SendButtonMessageDelegate(GameObject sender);

        #region Public Fields
        public UILabel dialogueTitle;
        public UILabel dialogueMessage;
        public UILabel cancelButtonLabel;
        public UILabel confirmButtonLabel;
        public UITexture boostTexture;
        /// <summary>
        /// Used only when running on a phone; z scale stays 1.
        /// </summary>
        public Vector2 scaleForMobile = new Vector2(1.0f, 1.0f);
        #endregion

        #region Unity Methods

        private void Start()
        {
            UnityEditorUtils.SetupRalteroAPIServices();
            // Paired with the removal in OnDisable, so a disabled dialog no longer reacts to the
            // back button.
            RalteroApplication.Instance.AddHardwareBackEventCallback(HardwareCloseCallback);
            if (RalteroApplication.Instance.IsPhone)
            {
                // in the case of mobile, we need to handle the scale specially
                this.gameObject.transform.localScale = new Vector3(scaleForMobile.x, scaleForMobile.y, 1.0f);
            }
        }

        #endregion

        /// <summary>
        /// Expects at least four entries, in this order: title, message, confirm text, cancel text.
        /// A shorter array throws. A null or empty entry leaves its label's text as it was.
        /// </summary>
        public void SetDialogueText(string[] textArguments)
        {
            string title = textArguments[0];
            string message = textArguments[1];
            string confirmText = textArguments[2];
            string cancelText = textArguments[3];
            if(dialogueTitle != null && !String.IsNullOrEmpty(title))
            {
                // The title replaces only the plural "Tokens". The confirm text below replaces
                // "Token", which turns both "Token" and "Tokens" into coin wording.
                title = title.Replace("Tokens", "Coins");
                dialogueTitle.text = title;
            }

            if (dialogueMessage != null && !String.IsNullOrEmpty(message))
            {
                dialogueMessage.text = message;

                Bounds boundsMessage = NGUIMath.CalculateAbsoluteWidgetBounds(dialogueMessage.transform);

                // Each pass scales the label by 0.9 from its current scale until its height is at
                // most 200. A message 300 high takes four passes: 270, 243, 218.7, 196.8. The
                // scale is not reset here, so it builds on any earlier shrink.
                while (boundsMessage.size.y > 200f)
                {
                    dialogueMessage.transform.localScale = new Vector3(0.9f * dialogueMessage.transform.localScale.x, 0.9f * dialogueMessage.transform.localScale.y, 1f);
                    boundsMessage = NGUIMath.CalculateAbsoluteWidgetBounds(dialogueMessage.transform);
                }
            }

            if (cancelButtonLabel != null && !String.IsNullOrEmpty(cancelText))
            {
                cancelButtonLabel.text = cancelText;
            }

            if (confirmButtonLabel != null && !String.IsNullOrEmpty(confirmText))
            {
                confirmText = confirmText.Replace("Token", "Coin");
                confirmButtonLabel.text = confirmText;
            }
        }

        public void SetDialogueTexture()
        {
        }

        public void SetDialogueTexture(Texture2D texture)
        {
            if (boostTexture != null && texture != null)
            {
                boostTexture.mainTexture = texture;
            }
        }

        // These are fired by NGUI based upon what buttons are pressed
        #region Event Handlers for Buttons
        private void cancel(GameObject sender)
        {
            // Each handler waits until the shrink animation ends before calling RalteroDialogue,
            // and passes on the original sender.
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.cancel));
        }

        private void confirm(GameObject sender)
        {
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.confirm));
        }

        // Dialog may optionally use the "Center-Middle-Button-X", "Center-Middle-Button-X.1", or
        // "Center-Middle-Button-X.2" elements with the Dumb Switch "OnClick" events to hookup their buttons...
        private void pressButton1(GameObject sender)
        {
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.pressButton1));
        }

        private void pressButton2(GameObject sender)
        {
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.pressButton2));
        }

        private void pressButton3(GameObject sender)
        {
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.pressButton3));
        }

        private void closeDialogue(GameObject sender)
        {
            StartCoroutine(shrinkDialog(sender, RalteroDialogue.Instance.close));
        }

        private void HardwareCloseCallback()
        {
            // The back button counts as cancel, with the dialog itself as the sender.
            this.cancel(this.gameObject);
        }
        #endregion

        private IEnumerator shrinkDialog(GameObject sender, SendButtonMessageDelegate messageFunction)
        {
            // Colliders are turned off first, so a second press during the animation cannot start
            // another coroutine and send a second result.
            disableButtons();

            TweenScale scaleTween = GetComponent<TweenScale>();
            if (scaleTween != null)
            {
                // Keys map time 0 to 0, 0.8 to 1.2 and 1 to 1. Play(false) runs the tween
                // backwards, so the dialog grows slightly to 1.2 and then falls to 0 over 0.3
                // seconds.
                scaleTween.animationCurve = new AnimationCurve();
                scaleTween.animationCurve.AddKey(new Keyframe(1f, 1f));
                scaleTween.animationCurve.AddKey(new Keyframe(0.8f, 1.2f));
                scaleTween.animationCurve.AddKey(new Keyframe(0f, 0f));

                scaleTween.duration = 0.3f;
                scaleTween.Play(false);

                // Polls once per frame until the tween turns itself off at its end. Without a
                // TweenScale the message is sent at once.
                while (scaleTween.enabled)
                {
                    yield return null;
                }
            }

            messageFunction(sender);
        }

        private void disableButtons()
        {
            // Covers colliders on this object and its active children, so NGUI stops sending
            // clicks to any button.
            Collider[] buttons = GetComponentsInChildren<Collider>() as Collider[];
            foreach (Collider b in buttons)
            {
                b.enabled = false;
            }
        }

        void OnDisable()
        {
            RalteroApplication.Instance.RemoveHardwareBackEventCallback(HardwareCloseCallback);
        }
    }
}
