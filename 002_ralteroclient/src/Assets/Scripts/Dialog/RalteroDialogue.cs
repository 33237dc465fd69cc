namespace Raltero.Api
{
    using System;
    using System.Collections.Generic;

    using Raltero.Utils;
    using UnityEngine;

    /// <summary>
    /// Creates and manages dialogue messages.
    /// </summary>
    public class RalteroDialogue : MonoBehaviour
    {
        // Use this to mock being on a smart phone while dev'ing in unity on a pc/osx version of game
        /// <summary>
        /// Whether or not mock mobile is on.
        /// </summary>
        public bool mockMobile;

        /// <summary>
        /// The game object we will call when the dialogue closes.
        /// </summary>
        public GameObject receiverOnClose;

        /// <summary>
        /// The method we will call when the dialogue closes.
        /// </summary>
        public string receiverOnCloseTriggerFunctionName;

        /// <summary>
        /// The game object we will call when the dialogue confirms.
        /// </summary>
        public GameObject receiverOnConfirm;

        /// <summary>
        /// The method we will call when the dialogue confirms.
        /// </summary>
        public string receiverOnConfirmTriggerFunctionName;

        /// <summary>
        /// The game object we will call when the dialogue cancels.
        /// </summary>
        public GameObject receiverOnCancel;

        /// <summary>
        /// The method we will call when the dialogue cancels.
        /// </summary>
        public string receiverOnCancelTriggerFunctionName;

        /// <summary>
        /// The custom prefab to load if open another dialog on top of this one.
        /// </summary>
        public string customPrefabToLoad;

        /// <summary>
        /// The custom buy tokens prefab path to load.
        /// </summary>
        public static string CustomBuyTokensPrefabToLoad;

        /// <summary>
        /// If non-null, when user clicks 'Ok' the dialog will open a new custom prefab.
        /// </summary>
        public string prefabPathToOpenOnConfirm;

        /// <summary>
        /// Gets or sets the title of the dialog.
        /// </summary>
        public string Title{ get; private set; }

        /// <summary>
        /// Gets or sets the message for our dialogue.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Gets or sets the custom data we want passed to our dialogue close callbacks
        /// </summary>
        public object userData { get; private set; }

        /// <summary>
        /// Gets or sets the texture we want to display on a custom dialog.
        /// </summary>
        public Texture2D Texture { get; private set; }

        /// <summary>
        /// Gets or sets the parameters to be passed to the new in-game dialog's OnCreate callback.
        /// </summary>
        private Dictionary<string, object> dialogueCreateParams = new Dictionary<string, object>(); // Will not be null to save itsself async pain

        /// <summary>
        /// The custom setup callback used to configure the dialog prefab.
        /// </summary>
        public CustomDialogueSetup customDialogueSetup;

        /// <summary>
        /// The type of the dialog currently shown.
        /// </summary>
        public DialogueType dialogueType;

        /// <summary>
        /// Gets or sets the confirm text.
        /// </summary>
        public string ConfirmText { get; private set; }

        /// <summary>
        /// Gets or sets the cancel text.
        /// </summary>
        public string CancelText { get; private set; }

        /// <summary>
        /// Gets or sets the warning copy.
        /// </summary>
        public string WarningCopy { get; private set; }

        /// <summary>
        /// Gets or sets the client handler.
        /// </summary>
        private AsyncResultHandler<DialogueResult> ClientHandler { get; set; }

        /// <summary>
        /// Gets or sets the client handler ex.
        /// </summary>
        private AsyncResultHandler<DialogueResult, GameObject> ClientHandlerEx { get; set; }

        /// <summary>
        /// Gets or sets the client handler user data.
        /// </summary>
        private AsyncResultHandler<DialogueResult, object> ClientHandlerUserData { get; set; }
        
        /// <summary>
        /// Launches a dialogue
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="confirmText">The confirm text.</param>
        /// <param name="cancelText">The cancel text.</param>
        /// <param name="type">The type.</param>
        /// <param name="clientHandler">The client handler.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, DialogueType type, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ClientHandler = clientHandler;
            Title = title;
            ConfirmText = confirmText;
            CancelText = cancelText;
            Message = message;
            ShowDialog(type);
        }
        
        /// <summary>
        /// Launches a dialogue
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="confirmText">The confirm text.</param>
        /// <param name="cancelText">The cancel text.</param>
        /// <param name="type">The type.</param>
        /// <param name="prefabResourcesPathToOpenOnConfirm">The prefab resource path to open if Ok is selected.</param>
        /// <param name="clientHandler">The client handler.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm, AsyncResultHandler<DialogueResult> clientHandler)
        {
            this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
            this.Launch(title, message, confirmText, cancelText, type, clientHandler);
        }
        
        /// <summary>
        /// Launches a dialogue
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="message">The message.</param>
        /// <param name="confirmText">The confirm text.</param>
        /// <param name="cancelText">The cancel text.</param>
        /// <param name="type">The type.</param>
        /// <param name="prefabResourcesPathToOpenOnConfirm">The prefab resource path to open if Ok is selected.</param>
        /// <param name="createParams">The parameters to send the prefab on creation</param>
        /// <param name="clientHandler">The client handler.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm, Dictionary<string, object> createParams, AsyncResultHandler<DialogueResult> clientHandler)
        {
            this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
            this.dialogueCreateParams = createParams;
            this.Launch(title, message, confirmText, cancelText, type, clientHandler);
        }
        
        /// <summary>
        /// Launch a dialogue
        /// </summary>
        /// <param name="clientHandler">Client handler for the dialogue.</param>
        public void Launch(AsyncResultHandler<DialogueResult> clientHandler)
        {
            ClientHandler = clientHandler;
            Title = null;
            ConfirmText = null;
            CancelText = null;
            Message = null;
            ShowDialog(DialogueType.customPrefab);
        }

        /// <summary>
        /// Launches the dialog with the specified DialogueType and a prefab to open on confirm.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="confirmText">Confirm text.</param>
        /// <param name="cancelText">Cancel text.</param>
        /// <param name="type">Type.</param>
        /// <param name="prefabResourcesPathToOpenOnConfirm">Prefab path to load if Ok is selected.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, DialogueType type, string prefabResourcesPathToOpenOnConfirm)
        {
            this.prefabPathToOpenOnConfirm = prefabResourcesPathToOpenOnConfirm;
            this.Launch(title, message, confirmText, cancelText, type, HandleGenericDialogue);
        }

        /// <summary>
        /// Launches the dialog with a custom (questionable) prefab.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="confirmText">Confirm text.</param>
        /// <param name="cancelText">Cancel text.</param>
        /// <param name="customPrefab">Prefab path to load instead of the default.</param>
        /// <param name="clientHandler">Client handler.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, string customPrefab, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.customPrefabToLoad = customPrefab;
            this.Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
        }
        
        /// <summary>
        /// Launches the dialog with a custom (questionable) prefab.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="confirmText">Confirm text.</param>
        /// <param name="cancelText">Cancel text.</param>
        /// <param name="customPrefab">Prefab path to load instead of the default.</param>
        /// <param name="createParams">Parameters to send to the dialog on creation</param>
        /// <param name="clientHandler">Client handler.</param>
        public void Launch(string title, string message, string confirmText, string cancelText, string customPrefab, Dictionary<string, object> createParams, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.customPrefabToLoad = customPrefab;
            dialogueCreateParams = createParams;
            this.Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
        }

        /// <summary>
        /// Launches the dialog with a custom (questionable) prefab.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="texture">Texture</param>
        /// <param name="confirmText">Confirm text.</param>
        /// <param name="cancelText">Cancel text.</param>
        /// <param name="confirmButtonPrefab">Prefab path to load instead of the default.</param>
        /// <param name="responseHandler">Client handler.</param>
        /// <param name="warningCopy">Warning copy.</param>
        public void Launch(string title, string message, Texture2D texture, string confirmText, string cancelText, string confirmButtonPrefab, AsyncResultHandler<DialogueResult> responseHandler, string warningCopy)
        {
            this.WarningCopy = warningCopy;
            this.Launch(title, message, texture, confirmText, cancelText, confirmButtonPrefab, responseHandler);
        }

        /// <summary>
        /// Launches the dialog with a custom (questionable) prefab.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="message">Message.</param>
        /// <param name="texture">Texture</param>
        /// <param name="confirmText">Confirm text.</param>
        /// <param name="cancelText">Cancel text.</param>
        /// <param name="customPrefab">Prefab path to load instead of the default.</param>
        /// <param name="clientHandler">Client handler.</param>
        public void Launch(string title, string message, Texture2D texture, string confirmText, string cancelText, string customPrefab, AsyncResultHandler<DialogueResult> clientHandler)
        {
            this.Texture = texture;
            this.customPrefabToLoad = customPrefab;
            this.Launch(title, message, confirmText, cancelText, DialogueType.customPrefab, clientHandler);
        }

        /// <summary>
        /// Launches the dialof with the specified DialogueType.
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="message">The message to the user</param>
        /// <param name="confirmText">Confirm text</param>
        /// <param name="cancelText">Cancel text</param>
        /// <param name="type">DialogueType</param>
        public void Launch(string title, string message, string confirmText, string cancelText, DialogueType type)
        {
            this.Launch(title, message, confirmText, cancelText, type, HandleGenericDialogue);
        }
        
        /// <summary>
        /// Shows a warning dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowWarning(string title, string message, string confirmText, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.Launch(title, message, confirmText, null, DialogueType.warning, clientHandler);
        }
        
        /// <summary>
        /// Shows a warning dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowWarning(string title, string message, AsyncResultHandler<DialogueResult> clientHandler = null)
        {
            ShowWarning(title, message, "OK", clientHandler);
        }
        
        /// <summary>
        /// Shows a launchter dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowLauncher(string title, string message, string confirmText, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.Launch(title, message, confirmText, null, DialogueType.launcher, clientHandler);
        }
        
        /// <summary>
        /// Shows a launchter dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowLauncher(string title, string message, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ShowLauncher(title, message, "OK", clientHandler);
        }
        
        /// <summary>
        /// Shows a notification dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowNotification(string title, string message, string confirmText, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.Launch(title, message, confirmText, null, DialogueType.notification, clientHandler);
        }
        
        /// <summary>
        /// Shows a notification dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowNotification(string title, string message, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ShowNotification(title, message, "OK", clientHandler);
        }
        
        /// <summary>
        /// Shows a prompt dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="cancelText">The text to display on the Cancel button</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowPrompt(string title, string message, string confirmText, string cancelText, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.Launch(title, message, confirmText, cancelText, DialogueType.prompt, clientHandler);
        }
        
        /// <summary>
        /// Shows a prompt dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowPrompt(string title, string message, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ShowPrompt(title, message, "OK", "Cancel", clientHandler);
        }
        
        /// <summary>
        /// Shows a confirmation dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="cancelText">The text to display on the Cancel button</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowConfirmation(string title, string message, string confirmText, string cancelText, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.Launch(title, message, confirmText, cancelText, DialogueType.confirmation, clientHandler);
        }
        
        /// <summary>
        /// Shows a confirmation dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowConfirmation(string title, string message, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ShowConfirmation(title, message, "OK", "Cancel", clientHandler);
        }
        
        /// <summary>
        /// Shows a custom dialog
        /// </summary>
        /// <param name="title">The title of the dialogue</param>
        /// <param name="message">A message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="cancelText">The text to display on the Cancel button</param>
        /// <param name="prefabName">The name of the prefab to load as the dialog</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowCustom(string title, string message, string confirmText, string cancelText, string prefabName, AsyncResultHandler<DialogueResult> clientHandler)
        {
            Instance.customPrefabToLoad = prefabName;
            Instance.Launch(title, message, confirmText, cancelText, prefabName, clientHandler);
        }
        
        /// <summary>
        /// Shows a custom dialog
        /// </summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="message">The message to display to the user</param>
        /// <param name="confirmText">The text to display on the OK button</param>
        /// <param name="cancelText">The text to display on the Cancel button</param>
        /// <param name="prefabName">The prefab resource path to load as the dialog</param>
        /// <param name="userData">The user data that will be returned with the result</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowCustom(string title, string message, string confirmText, string cancelText, string prefabName, object userData, AsyncResultHandler<DialogueResult, object> clientHandler)
        {
            Instance.customPrefabToLoad = prefabName; 
            Instance.userData = userData;
            Instance.ClientHandlerUserData = clientHandler;
            Instance.Launch(title, message, confirmText, cancelText, prefabName, null);
        }
        
        /// <summary>
        /// Shows a custom dialog
        /// </summary>
        /// <param name="title">The title of the dialog</param>
        /// <param name="message">The message for the dialog</param>
        /// <param name="prefabName">The prefab to show, put "Dialogs/" in front of the name so it's loaded correctly</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowCustom(string title, string message, string prefabName, AsyncResultHandler<DialogueResult> clientHandler)
        {
            ShowCustom(title, message, "OK", "Cancel", prefabName, clientHandler);
        }
        
        /// <summary>
        /// Shows a custom dialog in game with an extended handler
        /// </summary>
        /// <param name="prefabName">The GameObject for the custom dialog</param>
        /// <param name="customDialogueSetup">The callback that configures the dialog</param>
        /// <param name="clientHandler">The client handler</param>
        public static void ShowCustom(string prefabName, CustomDialogueSetup customDialogueSetup, AsyncResultHandler<DialogueResult, GameObject> clientHandler)
        {
            Instance.customDialogueSetup = customDialogueSetup;
            Instance.ClientHandlerEx = clientHandler;
            ShowCustom(null, null, null, null, prefabName, null);
        }
        
        /// <summary>
        /// Dialogue types
        /// </summary>
        public enum DialogueType
        {
            /// <summary>
            /// To display a notification to the user
            /// </summary>
            notification,
            
            /// <summary>
            /// To display a confirmation dialog
            /// </summary>
            confirmation,
            
            /// <summary>
            /// To display a prompt dialog
            /// </summary>
            prompt,
            
            /// <summary>
            /// To display a warning
            /// </summary>
            warning,
            
            /// <summary>
            /// To display a launcher
            /// </summary>
            launcher,
            
            /// <summary>
            /// A dialog made for purchasing in app currencies/merchandise
            /// </summary>
            buyTokensInGame,
            
            /// <summary>
            /// To display a custom prefab
            /// </summary>
            customPrefab
        };

        /// <summary>
        /// Sets the dialogue prefab for a dialogue type.
        /// </summary>
        /// <param name="type">
        /// Dialogue type.
        /// </param>
        /// <param name="prefab">
        /// Prefab name.
        /// </param>
        public static void SetDialoguePrefab(DialogueType type, string prefab)
        {
            SetupDefaultDialoguePrefabs();
            dialoguePrefabs[type] = prefab;
        }

        /// <summary>
        /// The dialouge results
        /// </summary>
        public enum DialogueResult
        {
            /// <summary>
            /// The user canceled the dialog
            /// </summary>
            Cancel = 0,
            /// <summary>
            /// The user clicked the ok button
            /// </summary>
            Ok = 1,
            /// <summary>
            /// The user clicked the OK button
            /// </summary>
            Confirm = Ok,
            /// <summary>
            /// The user pressed a button that does not have a corresponding application-level response
            /// </summary>
            Button1 = 2,
            /// <summary>
            /// The user pressed a button that does not have a corresponding application-level response
            /// </summary>
            Button2 = 3,
            /// <summary>
            /// The user pressed a button that does not have a corresponding application-level response
            /// </summary>
            Button3 = 4,
            NoOption = 5,
            Yes = Ok,
            No = Cancel,
            OK = Ok,
            OPTION1 = Button1,
            OPTION2 = Button2,
            Primary = Button1,
            Secondary = Button2,
            Close = Cancel,
        }

        /// <summary>
        /// Gets the current running instance of our dialog.
        /// </summary>
        public static RalteroDialogue Instance
        {
            get
            {
                // Doing this search on the first time (setting the instance to our app dialog object names)
                // this will allow us to preserve object pointers between different instances
                // and allow unity to edit it in the inspector and should save the new settings based on external editing.
                // This allows us at design time to pre-setup some configurations through the editor
                // for testing and reuse outside of this context (other dialogs for Google and other offers which are 100% resource based).  
                GameObject ralteroAppDialoguePanelObject = GameObject.Find("GameDialoguePanel");
                if (ralteroAppDialoguePanelObject != null)
                {
                    instance = ralteroAppDialoguePanelObject.GetComponent<RalteroDialogue>();
                }
                else
                {
                    ralteroAppDialoguePanelObject = Instantiate(UnityEngine.Resources.Load("Dialogs/GameDialoguePanel")) as GameObject;
                    ralteroAppDialoguePanelObject.name = "GameDialoguePanel";
                    instance = ralteroAppDialoguePanelObject.GetComponent<RalteroDialogue>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the instance if open. Null if no instance is currently on screen.
        /// </summary>
        public static RalteroDialogue InstanceIfOpen
        {
            get
            {
                GameObject ralteroAppDialoguePanelObject = GameObject.Find("GameDialoguePanel");
                return ralteroAppDialoguePanelObject != null ? ralteroAppDialoguePanelObject.GetComponent<RalteroDialogue>() : null;
            }
        }

        /// <summary>
        /// Configures the default dialogue prefab names.
        /// </summary>
        private static void SetupDefaultDialoguePrefabs()
        {
            if (dialoguePrefabs != null)
            {
                return;
            }

            dialoguePrefabs = new Dictionary<DialogueType, string>();
            dialoguePrefabs.Add(DialogueType.buyTokensInGame, "Dialogs/BuyDialog");
            dialoguePrefabs.Add(DialogueType.confirmation, "Dialogs/ConfirmationDialog");
            dialoguePrefabs.Add(DialogueType.launcher, "Dialogs/LauncherDialog");
            dialoguePrefabs.Add(DialogueType.notification, "Dialogs/NotificationDialog");
            dialoguePrefabs.Add(DialogueType.prompt, "Dialogs/PromptDialog");
            dialoguePrefabs.Add(DialogueType.warning, "Dialogs/WarningDialog");
        }

        /// <summary>
        /// Returns true if the dialogue is currently open
        /// </summary>
        /// <returns>
        /// A value indicating whether the dialog is currently open.
        /// </returns>
        private bool IsPanelOpen()
        {
            return GameObject.Find("GameDialoguePanel") != null;
        }
        
        /// <summary>
        /// Used to determine whether the current device is considered a phone or not
        /// </summary>
        private bool IsMobile
        {
            get
            {
                return (this.mockMobile || (RalteroApplication.Instance != null && RalteroApplication.Instance.IsPhone));  // << mock mobile for PC development
            }
        }
        
        /// <summary>
        /// Launches the dialog of the specified type 
        /// </summary>
        /// <param name="_dialogueType">The type of the dialog to launch</param>
        private void ShowDialog(DialogueType _dialogueType)
        {
            this.dialogueType = _dialogueType;

            string breadcrumb = string.Format("Launching dialogue: {0}", this.dialogueType);
            RalteroApplication.Instance.LeaveBreadcrumb(breadcrumb);
            RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Modal;

            // You might have to close another in-game dialog to show the sales dialog.
            // Once sales dialog is closed the game might try to show the original in-game dialog again.
            if (this.IsPanelOpen() && currentDialoguePrefab != null)
            {
                Destroy(currentDialoguePrefab);
                currentDialoguePrefab = null;
                RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Active;
            }

            this.setForMobileOrTablet();
        }

        /// <summary>
        /// Configures the in game dialog for mobile and tablet style dialogs which are in-game.
        /// Loads to RalteroDialogue from the Unity resources.
        /// </summary>
        private void setForMobileOrTablet()
        {
            bool isMobile = RalteroApplication.Instance != null && RalteroApplication.Instance.IsPhone;
            gameDialoguePanel = GameObject.Find("GameDialoguePanel");
            gameDialoguePanel.SetActive(true);
            GameObject inGameDialogueCamera = GameObject.Find("Camera - InGameDialogue");
                        
            // Setup the stack for the views to show regardless of device this should always be at the top of the show methods
            SetupDefaultDialoguePrefabs();

            // Load the prefab into the unity scene and style it accordingly
            showNotification();

            // Enable the in-game dialogue camera
            inGameDialogueCamera.GetComponent<Camera>().enabled = true;
        }
        
        /// <summary>
        /// The running prefab for the dialog.
        /// </summary>
        private GameObject currentDialoguePrefab;

        /// <summary>
        /// The controller for the current dialog.
        /// </summary>
        private IRalteroDialogueView currentDialogueView;
        
        private GameObject gameDialoguePanel;

        /// <summary>
        /// Used to lookup the prefab resource for each type of dialog, user overridable.
        /// </summary>
        static Dictionary<DialogueType, string> dialoguePrefabs;

        /// <summary>
        /// Shows the proper mobile prefab (and sets external variables) 
        /// </summary>
        private void showNotification()
        {
            String prefabName;
            if (this.dialogueType == DialogueType.customPrefab)
            {
                prefabName = this.customPrefabToLoad;
            }
            else
            {
                prefabName = dialoguePrefabs[this.dialogueType];
            }

            var prefab = UnityEngine.Resources.Load(prefabName);

            if (prefab != null)
            {
                currentDialoguePrefab = Instantiate(prefab) as GameObject;

                if (currentDialoguePrefab == null)
                {
                    RalteroApplication.LogError(string.Format("Prefab not instantiated: '{0}'", prefabName));
                    throw new ArgumentException(string.Format("Prefab cannot be instantiated: '{0}'", prefabName));
                }

                Component[] components = currentDialoguePrefab.GetComponents(typeof(IRalteroDialogueView));
                foreach (var component in components)
                {
                    var interfaceController = component as IRalteroDialogueView;
                    if (interfaceController != null)
                    {
                        this.currentDialogueView = interfaceController;
                        break;
                    }
                }

                if (this.currentDialogueView != null)
                {
                    try
                    {
                        this.currentDialogueView.OnCreate(this.dialogueCreateParams);
                    }
                    catch (Exception ex)
                    {
                        RalteroApplication.LogError(ex);
                    }
                }
            }
            else 
            {
                RalteroApplication.LogError(string.Format("Prefab not found: '{0}'", prefabName));
                throw new ArgumentException(string.Format("Prefab not found: '{0}'", prefabName));
            }
            
            // Set up a large box collider on the dialog
            var boxCollider = currentDialoguePrefab.AddComponent<BoxCollider>();
            boxCollider.center = new Vector3(0,0,0);
            boxCollider.size = new Vector3(5000,5000,0);
            
            if(customDialogueSetup == null)
            {
                string [] share_dialogues_text = {
                 Title,
                 Message,
                 ConfirmText,
                 CancelText,
                 WarningCopy
                };

                //set its controller's title and subtitle
                Component dialogueController = currentDialoguePrefab.GetComponent("DialogueController");

                if (dialogueController != null)
                {
                    dialogueController.SendMessage("SetDialogueText", share_dialogues_text);
                    dialogueController.SendMessage("SetDialogueTexture", this.Texture);
                }
            }
            else // Use an external customizer for the dialog
            {
                customDialogueSetup(currentDialoguePrefab);
            }


            Transform dialog_pos = gameDialoguePanel.transform.FindChild("_dialogPosition");
            var scale = currentDialoguePrefab.transform.localScale;
            currentDialoguePrefab.transform.parent = dialog_pos;
            currentDialoguePrefab.transform.localPosition = new Vector3(0, 0, 0);
            currentDialoguePrefab.transform.localScale = scale;

            if (this.currentDialogueView != null)
            {
                try
                {
                    this.currentDialogueView.OnPosition();
                }
                catch (Exception ex)
                {
                    RalteroApplication.LogError(ex);
                }
            }
        }
        
        /// <summary>
        /// Closes the dialog
        /// </summary>
        /// <param name="sender">The sender of this message</param>
        public void close(GameObject sender)
        {
            RalteroApplication.Instance.LeaveBreadcrumb("Closing dialogue");

            try
            {
                // If we want to know we closed (and not a callback)
                if (receiverOnClose)
                {
                    receiverOnClose.BroadcastMessage(receiverOnCloseTriggerFunctionName);
                }

                if (this.currentDialogueView != null)
                {
                    try
                    {
                        // Just in case the dialog doesnt close itself, rather doesnt call the proper close method
                        this.currentDialogueView.OnClose();
                    }
                    catch (Exception ex)
                    {
                        RalteroApplication.LogError(ex);
                    }
                }
            }
            finally
            {
                if (this.currentDialogueView != null)
                {
                    try
                    {
                        // Inform it is destroying
                        this.currentDialogueView.OnDestroy();
                    }
                    catch (Exception ex)
                    {
                        RalteroApplication.LogError(ex);
                    }
                    finally
                    {
                        // Clear it to help ensure clean up
                        this.currentDialogueView = null;
                    }
                }

                Destroy(gameDialoguePanel);
                UnityEngine.Resources.UnloadUnusedAssets();
                RalteroApplication.Instance.ApplicationState = RalteroApplicationState.Active;
            }
        }

        // These two methods are here because all OnDialogue methods in apps have an optional GameObject argument in them
        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void close()
        {
            this.close(null);
        }
        
        /// <summary>
        /// This method calls the appropriate dialog result handler 
        /// </summary>
        /// <param name="dialogueResult">The result of the dialog from the user</param>
        /// <param name="sender">The sender of the result</param>
        private void callClientHandler(DialogueResult dialogueResult, GameObject sender)
        {
            try
            {
                if (this.receiverOnConfirm && dialogueResult == DialogueResult.Ok)
                {
                    this.receiverOnConfirm.BroadcastMessage(this.receiverOnConfirmTriggerFunctionName);
                }

                if (this.receiverOnCancel && dialogueResult == DialogueResult.Cancel)
                {
                    this.receiverOnCancel.BroadcastMessage(this.receiverOnCancelTriggerFunctionName);
                }

                if (this.ClientHandler != null)
                {
                    this.ClientHandler(new AsyncCallResult<DialogueResult>(dialogueResult));
                    this.ClientHandler = null;
                }

                if (this.ClientHandlerEx != null)
                {
                    this.ClientHandlerEx(new AsyncCallResult<DialogueResult>(dialogueResult), sender);
                    this.ClientHandlerEx = null;
                }

                if (this.ClientHandlerUserData != null)
                {
                    this.ClientHandlerUserData(new AsyncCallResult<DialogueResult>(dialogueResult), userData);
                    this.ClientHandlerUserData = null;
                }
            }
            finally
            {
                this.close(sender);
            }
        }
        
        /// <summary>
        /// Handle the action when the user clicks okay on the dialog
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        public void confirm(GameObject sender)
        {
            this.callClientHandler(DialogueResult.Ok, sender);
        }
        
        /// <summary>
        /// Handle the action when the user clicks cancel on the dialog
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        public void cancel(GameObject sender)
        {
            this.callClientHandler(DialogueResult.Cancel, sender);
        }
        
        /// <summary>
        /// Handle the action when the user clicks the first custom button
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        public void pressButton1(GameObject sender)
        {
            this.callClientHandler(DialogueResult.Button1, sender);
        }
        
        /// <summary>
        /// Handle the action when the user clicks the second custom button
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        public void pressButton2(GameObject sender)
        {
            this.callClientHandler(DialogueResult.Button2, sender);
        }
        
        /// <summary>
        /// Handle the action when the user clicks the third custom button
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        public void pressButton3(GameObject sender)
        {
            this.callClientHandler(DialogueResult.Button3, sender);
        }

        /// <summary>
        /// Handles the dialogue result
        /// </summary>
        /// <param name="result">Result for the dialogue</param>
        public static void HandleDialogue(AsyncCallResult<DialogueResult> result)
        {
            if (result.HasException)
            {
                RalteroApplication.LogError("Dialog Error", result.Exception);
            }
        }

        /// <summary>
        /// Handles the dialogue result
        /// </summary>
        /// <param name="result">Result for the dialog</param>
        public static void HandleGenericDialogue(AsyncCallResult<DialogueResult> result)
        {
            if (result.HasException)
            {
                RalteroApplication.LogError("Dialog Error", result.Exception);
            }
        }

        /// <summary>
        /// Gets or sets the instance of Dialog object.
        /// </summary>
        private static RalteroDialogue instance;
    }
}
