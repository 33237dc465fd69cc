/*
 * Keeps a single instance of the gift-shop bundle popup and gives callers two ways to reach it
 * once its prefab is loaded. One is a callback form; the other is a coroutine form that yields the
 * callback's return value. Hiding the popup destroys the rows built under the list content, so the
 * next show starts empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Ixviro.V1_1;

public class GiftShopBundleViewUIController : UIBaseModalDialogController
{
    public static GiftShopBundleViewUIController Inst;
    /// <summary>
    /// Cached delegate that tells PrefabInstance whether the popup exists; Inst converts to bool
    /// through Unity's object check, so a destroyed instance counts as not loaded.
    /// </summary>
    static Delegates.ActionWithReturn<bool> s_IsLoadedFunc;

    public static void LoadAndCall(Delegates.Action<GiftShopBundleViewUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        if (s_IsLoadedFunc == null)
        {
            s_IsLoadedFunc = () => { return Inst; };
        }

        PrefabInstance.UseType<GiftShopBundleViewUIController>(s_IsLoadedFunc,
            () => { action(GiftShopBundleViewUIController.Inst); },
            callOnFailure, activityIndicator);
    }

    /// <summary>
    /// Coroutine form: it spins one frame at a time until the completion callback has set loaded,
    /// then yields whatever action returned, or null when action was skipped.
    /// </summary>
    public static IEnumerator DoLoadAndCall(Delegates.ActionWithReturn<CoroutineHandle, GiftShopBundleViewUIController> action, bool callOnFailure = false, bool activityIndicator = true)
    {
        bool loaded = false;
        object result = null;
        PrefabInstance.UseType<GiftShopBundleViewUIController>(() => { return Inst; },
            () =>
            {
                loaded = true;
                // UseType is always given true for its failure flag and the caller's callOnFailure
                // is applied here instead, so loaded is set in any case, but action runs only with
                // a live Inst or when the caller asked for it.
                if (Inst || callOnFailure)
                {
                    result = action(GiftShopBundleViewUIController.Inst);
                }
            },
            true, activityIndicator);

        while (!loaded)
        {
            yield return null;
        }

        yield return result;
    }

    /// <summary>
    /// A second copy logs an error and destroys itself, leaving the first as Inst; the root needs a
    /// Canvas, which gets bound to the main camera.
    /// </summary>
    private void Awake()
    {
        if (Inst != null)
        {
            Debug.LogError("Multiple instance of GiftShopBundleViewUIController ...");
            Destroy(gameObject);
            return;
        }

        Inst = this;
        GetComponent<Canvas>().worldCamera = Camera.main;
    }

    protected override void OnDidFinishHide()
    {
        base.OnDidFinishHide();

        // clear list
        var clubContent = GetComponent<GiftShopListItemController>().clubContent;
        // Destroy is deferred to the end of the frame, so walking the children while destroying
        // them does not skip any.
        foreach (Transform child in clubContent)
        {
            Destroy(child.gameObject);
        }
    }
}
