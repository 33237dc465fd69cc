/*
 * Shows a player portrait through a PortraitIcon that lives as the first child of a holder object
 * and is instantiated from a PrefabInstance on first use. Setters, downloads and animation calls
 * all go through LoadPrefabAndCall and act once that child exists, which may be after an
 * asynchronous load. The !this checks stop work when the component was destroyed before a callback
 * ran.
 */
using System;
using Raltero;
using UnityEngine;
using Ixviro.V1_1;

public class UserPortraitUIController : MonoBehaviour
{
    ////////////////////
    public GameObject portraitIconPI;
    PortraitIcon portrait;
    ////////////////////

    public static void SetSpriteWithGO( GameObject obj, Sprite spr, string picId, bool withAnim = false, bool isRaycast = true, bool addStroke = false ) {
        // Once present, obj's first child must carry a UserPortraitUIController; that controller's
        // portraitIconPI then holds the icon itself.
        LoadPrefabAndCall(obj, (t) => DoSetSpriteWithGO(t, spr, picId, withAnim, isRaycast, addStroke));
    }

    static void DoSetSpriteWithGO( Transform t, Sprite spr, string picId, bool withAnim, bool isRaycast, bool addStroke )
    {
        if ( t == null ) return;

        UserPortraitUIController upController = t.GetComponent<UserPortraitUIController>();
        upController.SetSprite( spr, picId, withAnim, isRaycast, addStroke );
    }


    public static void SetSpriteWithGO(GameObject obj, string url) {
        LoadPrefabAndCall(obj, (child) => DoSetSpriteWithGO(child, url));
    }

    static void DoSetSpriteWithGO(Transform t, string url) {
        if (t == null) return;

        UserPortraitUIController portraitUIController = t.GetComponent<UserPortraitUIController>();
        portraitUIController.DownloadImage(url);
    }

    public void SetSprite( Sprite sprite, string picId, bool withAnim = false,bool isRaycast = true, bool addStroke = false) {
        if (!this) return;

        // Clears any icon already shown, then applies the new sprite. The show animation plays
        // when withAnim is set, and the idle one plays otherwise.
        Clear();
        LoadPrefabAndCall(portraitIconPI, (child) => {
            if ( !this || child == null ) return;
            portrait = child.GetComponent<PortraitIcon>();
            if ( portrait != null ) {
                portrait.Initialize(picId, sprite, withAnim, isRaycast, addStroke);
                if ( withAnim )
                    portrait.PlayAnimation("userPortrait_show");
                else
                    portrait.PlayAnimation("userPortrait_idle");
            }
        });
    }

    /// <summary>
    /// The sprite arrives in PortraitCollectionData's callback; addStroke stays at its default of
    /// false.
    /// </summary>
    public void SetSpriteById(string picId, bool withAnim = false, bool isRaycast = true, string fbId = null) {
        PortraitCollectionData.Inst.GetSpriteById(picId, (spr) => {
            if (!this) return;
            SetSprite(spr, picId, withAnim, isRaycast);
        }, fbId);
    }

    /// <summary>
    /// Returns null until a SetSprite, DownloadImage or PlayAnimation callback has stored the
    /// PortraitIcon.
    /// </summary>
    public Sprite GetSprite() {
        if (!this) return null;

        return portrait != null ? portrait.Sprite : null;
    }

    public void DownloadImage( string url ) {
        if (!this) return;

        Clear();
        LoadPrefabAndCall(portraitIconPI, (child) => {
            if (!this || child == null) return;
            portrait = child.GetComponent<PortraitIcon>();
            portrait.DownloadImage( url );
        });

    }

    public void Clear() {
        if (!this) return;

        if ( portrait != null )
            portrait.Clear();
    }

    public void PlayAnimation(string animState)
    {
        LoadPrefabAndCall(portraitIconPI, (child) => {
            if (!this || child == null) return;
            portrait = child.GetComponent<PortraitIcon>();
            portrait.PlayAnimation( animState);
        });
    }

    public string GetPicId() {
        return portrait != null ? portrait.ImageId : null;
    }

	//------ Static Utilities
    static void LoadPrefabAndCall(GameObject obj, Delegates.Action<Transform> handle) {
        // Reuses the first child when one exists, otherwise asks the PrefabInstance on obj to
        // create it. With a null obj or no PrefabInstance, the handler is never called.
        if (obj == null)
        {
            return;
        }

        if (obj.transform.childCount > 0)
        {
            Transform child = obj.transform.GetChild(0);
            if (handle != null) handle(child);
        }
        else
        {
            PrefabInstance pi = obj.GetComponent<PrefabInstance>();
            if (pi == null) return;

            pi.Instantiate((t) => {
                if (handle != null) handle(t);
            });

        }

    }
}
