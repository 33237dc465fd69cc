/*
 * Shows a modal grid of club icons and reports the one the player taps. The first instance to wake
 * claims Inst, and LoadAndCall uses PrefabInstance.UseType to hand that instance to a callback.
 * Each time the dialog starts showing, SetupIcons matches the panel array to
 * ClubIconData.Inst.icons by reusing, adding or destroying panels. A tapped icon's id goes once to
 * selectionHandler. Both tapping an icon and pressing exit clear the handler and hide the dialog.
 */
using UnityEngine;
using System;


public class ClubBrowseUIController : Ixviro.V1_1.UIBaseModalDialogController
{
    public static ClubBrowseUIController Inst;
    public Transform iconRootNode;
    public ClubIconPanel[] iconPanels;
    public GameObject IconPanelPrefab;
    
    public Delegates.Action<string> selectionHandler;
    public static void LoadAndCall(Delegates.Action<ClubBrowseUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        Ixviro.V1_1.PrefabInstance.UseType<ClubBrowseUIController>(() => ClubBrowseUIController.Inst, () => 
        { 
            action(ClubBrowseUIController.Inst); 
        }, callOnFailure, activityIndicator);
    }
    void Awake()
    {
        if (Inst == null)
        {
            Inst = this;
            this.GetComponent<Canvas>().worldCamera = Camera.main;
        }
        else
        {
            // Destroy(this) removes only this component and leaves the duplicate's GameObject
            // alive. Inst keeps pointing at the first instance.
            Destroy(this);
            TPL.Error("Duplicated Club Icon Browse Controller", TPL.Topic.NONE);
        }
    }
    void OnDestroy()
    {
        // This check stops a destroyed duplicate from clearing the live instance's registration.
        if (Inst == this)
        {
            Inst = null;
        }
    }
    protected override void OnDidStartShow()
    {
        base.OnDidStartShow();
        SetupIcons();
    }
    public CoroutineHandle ExitButtonClicked()
    {
        // The handler is cleared before Hide, so closing this way reports no id to the caller.
        this.selectionHandler = null;
        this.Hide();
        return null;
    }
    public void IconClicked(string clickedId_)
    {
        if (this.selectionHandler != null)
        {
            this.selectionHandler(clickedId_);
        }
        this.selectionHandler = null;
        this.Hide();
    }
    public void SetupIcons()
    {
        ClubIconData.ClubIcon[] icons = ClubIconData.Inst.icons;
        if (icons == null)
        {
            // destroy all current private panels
            if (this.iconPanels != null)
            {
                for (int i = 0; i < this.iconPanels.Length; i++)
                {
                    Destroy(this.iconPanels[i].gameObject);
                }
            }
            this.iconPanels = null;
            return;
        }
        // Example with 5 panels and 3 icons: panels 3 and 4 are destroyed and the array is trimmed
        // to 3. With 2 panels and 4 icons, the array grows to 4, and slots 2 and 3 stay null until
        // the loop below fills them.
        int length = icons.Length;
        if (this.iconPanels == null)
        {
            this.iconPanels = new ClubIconPanel[length];
        }
        else if (this.iconPanels.Length > length)
        {
            for (int i = length; i < this.iconPanels.Length; i++)
            {
                Destroy(this.iconPanels[i].gameObject);
            }
            this.iconPanels = this.iconPanels.Sublist(0, length);
        }
        else if (this.iconPanels.Length < length)
        {
            ClubIconPanel[] tmp = new ClubIconPanel[length];
            Array.Copy(this.iconPanels, tmp, this.iconPanels.Length);
            this.iconPanels = tmp;
        }
        for (int i = 0; i < icons.Length; i++)
        {
            if (this.iconPanels[i] == null)
            {
                GameObject clone = GameObject.Instantiate<GameObject>(this.IconPanelPrefab);
                clone.transform.SetParent(this.iconRootNode);
                Vector3 pos = clone.transform.localPosition;
                // Z is reset to 0 after reparenting, and scale to 1, so the panel sits flat on the
                // root node.
                clone.transform.localPosition = new Vector3(pos.x, pos.y, 0);
                clone.transform.localScale = Vector3.one;
                this.iconPanels[i] = clone.GetComponent<ClubIconPanel>();
                // A prefab without ClubIconPanel leaves the slot null, so the next SetupIcons call
                // tries to create it again.
                if (this.iconPanels[i] == null) 
                    TPL.Error("Instantiate icon panels error!", TPL.Topic.CLUBS);
            }
            if (this.iconPanels[i] != null)
            {
                this.iconPanels[i].SetupIcon(icons[i].id);
            }
        }
    }
}
