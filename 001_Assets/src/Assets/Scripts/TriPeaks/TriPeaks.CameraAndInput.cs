/*
 * Drives the playfield camera, the tiki character, touch input and end-of-game checks for this
 * partial TriPeaks class. Each frame, Update pauses or resumes the game timers while overlays are
 * open and feeds device tilt into UpdateAccelerometer. UpdateAccelerometer eases either the map
 * rotor or the deco rotor through ParallaxRotate and can also tilt the cards and move the wild UI
 * anchor. The slots of prevLocalRotations are shared by both rotors: slot 1 holds the map rotor
 * and slot 2 the deco rotor. The tiki results methods reparent the rig under a camera-attached
 * "TikiResults" transform, which DoMoveTiki destroys when the tiki is hidden. CheckInput and
 * CheckTutorialInput route touches to playable or stock cards and end the game through IsGameOver.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is the dispatcher which is connected to different UI objects.
/// Gathering all the relevant info from what the player sees, pass the request
/// to the correct Game Controller.
/// </summary>
public partial class TriPeaks : Ixviro.V1_0.Dispatcher
{
    /// <summary>
    /// DoMoveTiki invokes this when the inner rig's height crosses its threshold during a jump;
    /// nothing in this file assigns a handler.
    /// </summary>
    private Delegates.Action<TriPeaks> onTikiRigHeightCrossed;
    /// <summary>
    /// Saved by SetTikiInFrontOfResult(true) before the rig is reparented under the locator, and
    /// restored when the tiki is sent back.
    /// </summary>
    private Transform tikiInFrontOriginalParent;

    /// <summary>
    /// check powerup inventory and the buttons state
    /// </summary>
    /// <param name="type"></param>
    private void CheckInGameBooster(PowerUp.PowerUpType type)
    {
        //apply power up on play filed startup.
        if (isPlayingGame || dealing)
        {
            // Only buttons whose type matches are affected, and there may be several of them; each
            // one adds the type to myActivePowerUps and is forced into use.
            if (BoosterHUD.Inst != null)
            {
                foreach (PowerUp btn in BoosterHUD.Inst.boosterButtons)
                {
                    if (btn == null)
                    {
                        // A null slot is logged and skipped so the remaining buttons are still
                        // checked.
                        TPL.Error("CheckInGameBooster: btn null. " + type.ToString());
                        continue;
                    }
                    if (btn.type == type)
                    {
                        // OR-ing adds this type to the set of active power-ups without clearing
                        // the others.
                        myActivePowerUps |= type;
                        btn.SetPowerUpPurchasedShow(true);

                        // force powerup use
                        BoosterCheck(btn, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The handler registered here returns 0 for any amount spent and does nothing else; every call
    /// adds another handler.
    /// </summary>
    private void SetupWildUpsellCallback()
    {
        var wildDialog = TriPeaksUpsellWildDialog.Inst;
        wildDialog.onWildPurchased += dollarsSpentInCents => { return 0; };
    }

    private void SetupPowerupUpsellCallback()
    {
        // The setup lambda dereferences Inst without its own check and relies on the condition
        // lambda to guard against null.
        Ixviro.V1_1.PrefabInstance.UseType<TriPeaksUpsellBoosterUIController>(
            // Condition
            () => TriPeaksUpsellBoosterUIController.Inst != null,
            // Setup
            () =>
            {
                TriPeaksUpsellBoosterUIController.Inst.onPowerupPurchased += dollarsSpentInCents => { return 0; };
            }
        );
    }

    /// <summary>
    /// Tilt is processed only on devices flagged as decent; the pause logic runs on every device.
    /// </summary>
    void Update()
    {
        if (isDecentDevice)
        {
            UpdateAccelerometer();
        }

        //pause game
        if (isPlayingGame)
        {
            // Timers stop while the app is backgrounded or any of the listed dialogs or purchases
            // is open, and restart once none are. The isGamePaused checks keep StopTimers and
            // StartTimers from firing on every frame.
            if (Raltero.Api.RalteroApplication.Instance.ApplicationState == global::Raltero.Api.RalteroApplicationState.BACKGROUND ||
                TriPeaksUpsellBoosterUIController.Inst != null && TriPeaksUpsellBoosterUIController.Inst.IsPowerUpDialogOpen() ||
                TriPeaksUpsellWildDialog.Inst.PurchaseInProgress ||
                RalteroMenuUIController.IsShowing  ||
                (PeleDialogUIController.Inst != null && PeleDialogUIController.Inst.IsShowing()) ||
                (VIPPurchaseUIController.Inst != null && VIPPurchaseUIController.Inst.panel.activeInHierarchy))
            {
                if (!isGamePaused)
                {
                    StopTimers();
                }
            }
            else
            {
                if (isGamePaused)
                {
                    StartTimers();
                }
            }
        }


        // gameDuration counts only frames in which play is running and not paused.
        if (isPlayingGame && !isGamePaused)
        {
            gameDuration += Time.deltaTime;
        }
    }

    /// <summary>
    /// Returns true as soon as any listed panel exists and is showing. Because &amp;&amp; binds
    /// tighter than ||, each Inst null check guards only its own IsShowing test.
    /// </summary>
    private bool ShouldDisableAccelerometer() {
        // if any of these classes are showing, skip accelerometer update.
        // panels opened from HUD don't need accelerometer
        bool shouldSkip = (InboxUIController.Inst != null && InboxUIController.Inst.IsShowing() ||
                            GiftBoxRewardManager.Inst != null && GiftBoxRewardManager.Inst.IsShowing() ||
                            CoinsPurchaseUI.Inst != null && CoinsPurchaseUI.Inst.IsShowing() ||
                            ClubEntryController.Inst != null && ClubEntryController.Inst.IsShowing ||
                            ClubMainScreenController.Inst != null && ClubMainScreenController.IsShowing ||
                            ClubhouseUIV2Controller.Inst != null && ClubhouseUIV2Controller.Inst.IsShowing ||
                            ClubPerkIslandUIController.Inst != null && ClubPerkIslandUIController.IsShowing ||
                            FreeCoinsUIController.Inst != null && FreeCoinsUIController.Inst.IsShowing() ||
                            DCBaseUIController.Inst != null && DCBaseUIController.IsShowing
                            || DCProgressUIController.Inst != null && DCProgressUIController.Inst.isDisplaying
                            || EventEndController.Inst != null && EventEndController.IsShowing
                            || WorldSelectorController.Inst != null && WorldSelectorController.IsShowing
                            || PortraitCollectionUIController.Inst != null && PortraitCollectionUIController.IsShowing
                            || GiftShopUIController.Inst != null && GiftShopUIController.IsShowing
                            || VIPMainUIController.Inst != null && VIPMainUIController.Inst.IsShowing()
                            || VIPPurchaseUIController.Inst != null && VIPPurchaseUIController.Inst.IsShowing()
                            || VIPActivationUIController.Inst != null && VIPActivationUIController.Inst.IsShowing()
                            || VIPOverviewUIController.Inst != null && VIPOverviewUIController.Inst.IsShowing()
                            || TreasureShrineUIController.Inst != null && TreasureShrineUIController.Inst.IsShowing());

        return shouldSkip;
    }
    void UpdateAccelerometer()
    {
        if (ShouldDisableAccelerometer()) {
            return;
        }

        // Raw tilt is rotated 45 degrees about x, scaled by 0.9, then x and y are scaled by 0.9
        // again and clamped. Example: x = 0.6 becomes 0.54, then 0.486, then is clamped to 0.4.
        Vector3 acceleration = Input.acceleration;

        acceleration = Quaternion.AngleAxis(45, Vector3.right) * acceleration;
        acceleration *= 0.9f;
        acceleration.x = MathUtil.Clamp(acceleration.x * 0.9f, -0.4f, 0.4f);
        acceleration.y = MathUtil.Clamp(acceleration.y * 0.9f, -0.4f, 0.4f);

        Transform camRotor;
        Quaternion defaultCamRotation;
        int prevLocalRotationsIndex;

        // Only one rotor follows the tilt. The other is eased back to its default with zero tilt,
        // unless both fields hold the same transform.
        bool shouldUpdateMap = IsMapShowing();
        if (shouldUpdateMap)
        {
            camRotor = camMapRotor;
            defaultCamRotation = defaultCamMapRotation;
            prevLocalRotationsIndex = 1;
            if (camDecoRotor != camRotor)
            {
                ParallaxRotate(camDecoRotor, Vector3.zero, defaultCamDecoRotation, prevLocalRotations, 2);
            }

            // With no active world map controller, or one that is not showing, tilt is zeroed so
            // the map rotor settles back to its default.
            if (!WorldMapSwitch.Inst.GetActiveWorldMapController() || !WorldMapSwitch.Inst.GetActiveWorldMapController().IsShowing())
            {
                acceleration = Vector3.zero;
            }
            else
            {
                acceleration *= accelerationFactorMap;
            }
        }
        else
        {
            camRotor = camDecoRotor;
            defaultCamRotation = defaultCamDecoRotation;
            prevLocalRotationsIndex = 2;
            if (camMapRotor != camRotor)
            {
                ParallaxRotate(camMapRotor, Vector3.zero, defaultCamMapRotation, prevLocalRotations, 1);
            }

            // Off the playfield the title factor is used; in a game the game factor is used.
            acceleration *= !isInGame ? accelerationFactorTitle : accelerationFactorGame;
        }

        // Cards and the wild UI react only on frames in which the rotor actually moved, subtle
        // rotation is allowed and the map is hidden. Cards tilt 19.5 degrees per unit of tilt, 13
        // times the camera's 1.5.
        if (ParallaxRotate(camRotor, acceleration, defaultCamRotation, prevLocalRotations, prevLocalRotationsIndex)
            && allowSubtleCardRotation
            && !shouldUpdateMap)
        {
            // cardsRoot is used only in a game; on the title screen no card rotation happens.
            Transform cardRoot = !isInGame ? null : cardsRoot;
            if (cardRoot != null)
            {
                cardRoot.localRotation = Ease.Towards(
                    cardRoot.localRotation,
                    Quaternion.Euler(acceleration.y * 13f * 1.5f, acceleration.x * -13f * 1.5f, 0),
                    .9998f
                );
            }

            // update penny whip effect UI arrow directions
            if (showBuyWildCard && Vector3.Angle(camTrans.forward, lastCamForward) > wildUICamAngleDiffBeforeUpdate)
            {
                // update directions
                Vector3 screenPos = Camera.main.WorldToViewportPoint(wastePileTrans.transform.position + (wildPileTrans.transform.position - wastePileTrans.transform.position) / 2.0f);

                // The viewport point, taken halfway between the waste and wild piles, is mapped to
                // a 1214 by 768 space with y measured downward from the top edge. Example:
                // viewport y 0.25 gives (0.25 - 1) * 768 = -576.
                screenPos.x *= 1214;
                screenPos.y = (screenPos.y - 1.0f) * 768;
                screenPos.z = 0f;

                TriPeaksWildUI.Inst.uiAnchorPosition = screenPos;
                // The anchor is recomputed only after the camera turns more than
                // wildUICamAngleDiffBeforeUpdate degrees from this stored forward direction.
                lastCamForward = camTrans.forward;
            }
        }
    }

    /// <summary>
    /// Builds the target as the default rotation times a tilt of 1.5 degrees per unit. If the
    /// stored previous rotation in the given slot differs from the target by more than 0.01
    /// degrees, it eases one step, stores the result and returns true. Otherwise it changes nothing
    /// and returns false. The comparison uses the stored value, not the rotor's current rotation.
    /// </summary>
    private static bool ParallaxRotate(Transform camRotor, Vector3 acceleration, Quaternion defaultCamRotation, Quaternion[] prevLocalRotations, int prevLocalRotationIndex)
    {
        Quaternion targetRot = defaultCamRotation * Quaternion.Euler(acceleration.y * 1.5f, acceleration.x * -1.5f, 0);

        if (Quaternion.Angle(prevLocalRotations[prevLocalRotationIndex], targetRot) > 0.01f)
        {
            Quaternion slowRot = Ease.Towards(camRotor.localRotation, targetRot, .9998f);
            camRotor.localRotation = slowRot;
            prevLocalRotations[prevLocalRotationIndex] = slowRot;

            return true;
        }
        else
        {
            return false;
        }
    }

    private static float GetWorldOffsetToSideTikiCorner()
    {
        // Checks whether width/height is at most about 1.367. Example: 2048x1536 gives 6144 <=
        // 6297.6, and width >= 1536 returns 2. 1024x768 returns 2.1. 1920x1080 gives 5760 > 4428
        // and returns 2.3.
        if (Screen.width * 3 <= Screen.height * 4.1f)
        {
            if (Screen.width >= 1536)
            {
                return 2f;
            }
            else
            {
                return 2.1f;
            }
        }
        return 2.3f;
    }

    private void SetTikiInFrontOfResult(bool inFront)
    {
        // Repeat calls with the same value do nothing.
        if (tikiInFront == inFront)
        {
            return;
        }
        // The flag is stored before the parent checks below, so an early return there still
        // records the requested state.
        tikiInFront = inFront;


        // The locator is created once, lazily, and starts disabled and inactive. The overloaded
        // bool comparison also treats a destroyed transform as missing.
        if (tikiInFrontTransform == false)
        {
            GameObject tif = new GameObject("TikiInFrontOfResultsLocator");
            tikiInFrontTransform = tif.transform;
            tikiInFrontLocator = tif.AddComponent<Ixviro.V1_0.euLocator>();
            tikiInFrontLocator.enabled = false;
            tikiInFrontTransform.gameObject.SetActive(false);
        }

        // Falls back to the tiki's own transform when it has no separate Root.
        Transform trans = tikiGuy.Root;
        if (trans == false)
        {
            trans = tikiGuy.transform;
        }


        // The order matters. The locator is placed under the rig's parent, the rig is put under
        // the locator, and the locator is applied there with zFactor 0.35. Only then is the
        // locator moved under the camera, so the rig keeps its pose relative to the camera. A rig
        // without a parent is left alone.
        if (inFront)
        {
            if (!trans.parent)
            {
                return;
            }

            tikiInFrontTransform.gameObject.SetActive(true);

            //write current parent as a point in the middle of perspective 
            tikiInFrontOriginalParent = trans.parent;
            tikiInFrontTransform.parent = trans.parent;
            //make the rig child of it
            trans.parent = tikiInFrontTransform;

            //alter the locator...
            tikiInFrontLocator.zFactor = 0.35f; //stand a little less on camera
            tikiInFrontLocator.Apply();

            //and attach the locator to camera so the locator can maintain its relative position
            tikiInFrontTransform.parent = Camera.main.transform;
        }
        else
        {
            // The locator is reset to zFactor 1 and re-applied, the rig returns to its saved
            // parent, and the locator is deactivated but stays under the camera.
            if (!tikiInFrontTransform.parent)
            {
                return;
            }

            //reset the locator
            tikiInFrontLocator.zFactor = 1f;
            tikiInFrontLocator.Apply();

            //parent it back to the world
            trans.parent = tikiInFrontOriginalParent;

            //unset the locator's transform
            tikiInFrontTransform.gameObject.SetActive(false);
        }
    }

    void MoveTikiLowerRight(string endAnim)
    {
        if (tikiGuy)
        {
            // The point is 80% across the view, at its bottom edge, 4.7 units in front of the
            // camera.
            Vector3 viewPosition = Camera.main.ViewportToWorldPoint(new Vector3(0.8f, 0f, 4.7f));

            if (!tikiResultsTransform)
            {
                tikiResultsTransform = new GameObject("TikiResults").transform;
            }

            tikiResultsTransform.parent = Camera.main.transform;
            tikiResultsTransform.position = viewPosition;

            tikiGuy.transform.parent = tikiResultsTransform;
            // The scale is set after the tiki is attached, so the tiki shrinks with its parent to
            // 0.4.
            tikiResultsTransform.localScale = Vector3.one * 0.4f;

            // The placement comes from TikiResults, so DoMoveTiki gets a zero local target and
            // runs on Game time.
            UpdateMgr.Inst.StartSequence(DoMoveTiki(Vector3.zero, endAnim, false, TimeCategory.Game));
        }
    }


    public void MoveTikiGuyResults(Ixviro.V1_0.Dispatcher sender)
    {
        // The integer Range excludes its upper bound, so the name is one of dance1 through dance9.
        string danceAnim = "dance" + UnityEngine.Random.Range(1, 10);

        // Both branches move the tiki the same way. The shadow is hidden only when SceneryChanger
        // is missing or the scene is tiki_torch_corner.
        if (SceneryChanger.Inst != null && SceneryChanger.Inst.GetCurrentSceneName() != "tiki_torch_corner")
        {
            MoveTikiLowerRight(danceAnim);
        }
        else
        {
            tikiGuyShadow.gameObject.SetActive(false);
            MoveTikiLowerRight(danceAnim);
        }

        // Game time and layer 13 are applied after the move has started, and the scenery materials
        // are then removed.
        tikiGuy.Player.timeType = TimeCategory.Game;
        tikiGuy.SetLayerRecursively(13);
        ResetTikiMaterial();
    }

    public void MoveTikiGuyResultsLoss(Ixviro.V1_0.Dispatcher sender)
    {
        MoveTikiLowerRight("showcaseIdle");
        Jukebox.Inst.PlaySFX("SFX_categoryLoss");
        tikiGuy.Player.timeType = TimeCategory.Game;
        tikiGuy.SetLayerRecursively(13);
        ResetTikiMaterial();
    }

    private void ResetTikiMaterial()
    {
        // Without a SceneryChanger nothing is unapplied. With one, the tiki, the island's
        // animation player (if present) and poi are each unapplied.
        if (SceneryChanger.Inst)
        {
            //have to handle a bunch of different rigs for the tikiguy moment of glory...
            SceneryChanger.Inst.UnapplyTo(tikiGuy.gameObject);

            if (TikiIslandController.Inst && TikiIslandController.Inst.animationPlayer)
            {
                SceneryChanger.Inst.UnapplyTo(TikiIslandController.Inst.animationPlayer.gameObject);
            }

            SceneryChanger.Inst.UnapplyTo(poi);
        }
    }

    public void MoveTikiGuyBackResults(Ixviro.V1_0.Dispatcher sender)
    {
        // The tiki is sent 11 units ahead of the camera, hidden afterwards on real time, and
        // offset sideways by aspect ratio. In tiki_torch_corner a -1.7 height offset also keeps
        // the target's y from being flattened.
        if (SceneryChanger.Inst != null && SceneryChanger.Inst.GetCurrentSceneName() != "tiki_torch_corner")
        {
            MoveTiki(
                "idle3",
                11f,
                true,
                SequenceType.RealTime,
                GetWorldOffsetToSideTikiCorner()
            );
        }
        else
        {
            MoveTiki("idle3", 11f, true, SequenceType.RealTime,
                GetWorldOffsetToSideTikiCorner(),
                heightOffset: -1.7f
            );
        }
    }

    public void CamLookDown(Ixviro.V1_0.Dispatcher sender = null)
    {
        // Each look runs as a sequence on this GameObject through UpdateMgr.
        UpdateMgr.Inst.StartSequence(gameObject, DoCamLookDown(), SequenceType.Normal, true, false);
    }

    public void CamLookUp(Ixviro.V1_0.Dispatcher sender = null)
    {
        UpdateMgr.Inst.StartSequence(gameObject, DoCamLookUp(), SequenceType.Normal, true, false);
    }

    /// <summary>
    /// The target is a point 9 units ahead, dropped to y = 0. The camera eases over 1 second to 45%
    /// of the way there, holds for 1.75 seconds, eases back over 1 second, then snaps exactly to
    /// its starting rotation.
    /// </summary>
    System.Collections.IEnumerator DoCamLookDown()
    {
        Transform camRoot = camTrans;
        Vector3 p = camRoot.position + camRoot.forward * 9.0f;
        p.y = 0;

        Quaternion lookRot = Quaternion.LookRotation(p - camRoot.position);
        Quaternion prevRot = camRoot.rotation;
        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(t) * .45f);
            yield return null;
        }
        for (float t = 0; t < 1.75f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, .45f);
            yield return null;
        }
        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(1.0f - t) * .45f);
            yield return null;
        }
        camRoot.rotation = prevRot;
    }
    System.Collections.IEnumerator DoCamLookUp()
    {
        Transform camRoot = camTrans;
        // Same shape as the look down, but the target is raised 1 unit and the hold lasts 6
        // seconds.
        Vector3 p = camRoot.position + camRoot.forward * 9.0f + new Vector3(0, 1, 0);
        Quaternion lookRot = Quaternion.LookRotation(p - camRoot.position);
        Quaternion prevRot = camRoot.rotation;
        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(t) * .45f);
            yield return null;
        }
        for (float t = 0; t < 6.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, .45f);
            yield return null;
        }
        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(1.0f - t) * .45f);
            yield return null;
        }
        camRoot.rotation = prevRot;
    }

    public void CutsceneCamLookUp(Ixviro.V1_0.Dispatcher sender)
    {
        // Unlike CamLookUp, the cutscene variants start a sequence with no GameObject and never
        // turn the camera back.
        UpdateMgr.Inst.StartSequence(DoCutsceneCamLookUp());
    }

    public void CutsceneCamLookDown(Ixviro.V1_0.Dispatcher sender)
    {
        UpdateMgr.Inst.StartSequence(DoCutsceneCamLookDown());
    }

    /// <summary>
    /// Eases over 1 second to 45% of the way toward the ground point 9 units ahead and leaves the
    /// camera there.
    /// </summary>
    private IEnumerator DoCutsceneCamLookDown()
    {
        Transform camRoot = camTrans;
        Vector3 p = camRoot.position + camRoot.forward * 9.0f;
        p.y = 0;

        Quaternion lookRot = Quaternion.LookRotation(p - camRoot.position);
        Quaternion prevRot = camRoot.rotation;

        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(t) * .45f);
            yield return null;
        }

        camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, .45f);
    }

    /// <summary>
    /// Eases toward a point 2 units above the spot 9 units ahead and stays at 45% of the way.
    /// </summary>
    private IEnumerator DoCutsceneCamLookUp()
    {
        Transform camRoot = camTrans;
        Vector3 p = camRoot.position + camRoot.forward * 9.0f + new Vector3(0, 2, 0);
        Quaternion lookRot = Quaternion.LookRotation(p - camRoot.position);
        Quaternion prevRot = camRoot.rotation;
        for (float t = 0; t < 1.0f; t += Time.deltaTime)
        {
            camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, Interpolator.SlowToSlow(t) * .45f);
            yield return null;
        }
        camRoot.rotation = Quaternion.Lerp(prevRot, lookRot, .45f);
    }

    public void MoveTiki(string endAnim, float distInFrontOfCamera, bool hide, SequenceType timetype = SequenceType.Normal, float sidewaysOffset = 0.0f, float heightOffset = 0.0f)
    {
        if (tikiGuy)
        {
            Transform camRoot = camTrans;

            // The target is built in camera space. Unless heightOffset is -0.1 or lower, y is
            // flattened to 0. Example: -1.7 keeps the computed height.
            Vector3 to = camRoot.position + camRoot.forward * distInFrontOfCamera + camRoot.right * sidewaysOffset + camRoot.up * heightOffset;

            if (heightOffset > -0.1f)
            { 
                to.y = 0;
            }

            // Normal sequences move on the Game clock; any other type uses the Real clock.
            UpdateMgr.Inst.StartSequence(null, DoMoveTiki(to, endAnim, hide, timetype == SequenceType.Normal ? TimeCategory.Game : TimeCategory.Real),
                                            timetype);
        }
    }

    /// <summary>
    /// Jumps the tiki in or off. Hiding detaches him from TikiResults and destroys it; showing
    /// snaps to jumpIn with the renderers hidden for one frame. He is then turned to face the
    /// camera and watched for one second of the chosen clock, firing onTikiRigHeightCrossed on
    /// height crossings, before blending to endAnim.
    /// </summary>
    IEnumerator DoMoveTiki(Vector3 to, string endAnim, bool hide, TimeCategory timetype)
    {
        if (!hide)
        {
            tikiGuy.gameObject.SetActive(true);
        }

        // The tiki is already activated for a show before this check, so a missing Player leaves
        // him visible but not animated.
        if (!tikiGuy.Player)
        {
            yield break;
        }

        string animName = !hide ? "jumpIn" : "jumpOff";

        if (hide)
        {
            // He goes back under Inst's parent at unit scale before TikiResults is destroyed.
            tikiGuy.transform.parent = Inst.transform.parent;
            tikiGuy.transform.localScale = Vector3.one;

            if (tikiResultsTransform)
            {
                GameObject.Destroy(tikiResultsTransform.gameObject);
            }

            tikiGuy.Player.BlendTo(animName);
        }
        else
        {
            // The renderers are disabled for one frame so the snapped pose is not seen before the
            // easing settles.
            tikiGuy.Player.SetTo(animName); //trigger easing mechanism

            //get them all, including disabled
            foreach (var r in tikiGuy.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                r.enabled = false;
            }
            yield return null; //let the easing mechanism get set

            foreach (var r in tikiGuy.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                r.enabled = true;
            }
        }

        Transform superRoot = tikiGuy.Root;

        // Falls back to the root when this joint path is not found in the rig.
        Transform innerRig = superRoot.Find("r_chr_tiki:joint_superRoot/r_chr_tiki:joint_root");
        if (!innerRig)
        {
            innerRig = superRoot;
        }

        // The root takes the camera's world rotation as its local rotation and then turns 180
        // degrees about its own y.
        superRoot.localRotation = camTrans.rotation; //make him face camera
        superRoot.Rotate(0, 180, 0);

        superRoot.localPosition = to;
        superRoot.localScale = Vector3.one;

        Vector3 tikiPos = innerRig.localPosition;
        float prevY = tikiPos.y;
        float lerpTime = 0.0f;

        while (lerpTime < 1.0f)
        {
            lerpTime += RealTime.DeltaFor(timetype) * 1f; //in sec

            float newY = innerRig.localPosition.y;

            // Comparing the two bools with != is true when exactly one height is below the
            // threshold. Example: prev 0.40, new 0.38 fires once in either direction.
            if (newY < 0.39313328f != prevY < 0.39313328f)
            {
                // When showing, crossings in the first 0.25 seconds are ignored; when hiding,
                // every crossing fires.
                if (hide || lerpTime > 0.25f)
                {
                    if (onTikiRigHeightCrossed != null)
                    {
                        onTikiRigHeightCrossed(this);
                    }
                }
            }

            prevY = newY;

            yield return null;
        }

        tikiGuy.Player.BlendTo(endAnim);

        if (hide)
        {
            tikiGuyShadow.gameObject.SetActive(true);
            tikiGuy.gameObject.SetActive(false);

            //always have to set this as it changes to Real when tiki jumps off stage.
            tikiGuy.Player.timeType = TimeCategory.Game;
        }
    }

    /// <summary>
    /// Works like CheckInput, but tutorial flags gate which card groups react, and a game over also
    /// clears assistingPlayer and hides the arrow. It returns false only while paused and true
    /// otherwise, even when nothing was hit.
    /// </summary>
    bool CheckTutorialInput(TouchRef touch)
    {
        if (PauseManager.Inst.IsPaused())
        {
            return false;
        }

        TriPeaksTutorial tut = TriPeaksTutorial.Inst;

        bool hitCard = false;

        if (checkInput && !undoing)
        {
            //simple for now, just check on cards.
            //this is tough because cards may or may not be animating
            //and the collider where they were to start may have changed.
            if (myPlayablePFCards.Count > 0 && tut.checkPlayablePFCardInput)
            {
                // The first card under the touch ends the search. A card that is not clearable
                // plays its invalid feedback and counts as an invalid move, but still marks the
                // touch as handled.
                foreach (Card card in myPlayablePFCards)
                {
                    if (card.DidTouchHitCard(touch))
                    {
                        if (!CheckCardClearable(card))
                        {
                            card.PlayInvalid();
                            ++invalidMovesCount;
                        }

                        hitCard = true;
                        break;
                    }
                }
            }

            if (myStockCards.Count > 0 && !hitCard && tut.checkStockCardInput)
            {
                // Only the last card in the stock list is tested. It flips only if more than 0.25
                // seconds have passed since lastStockFlickTime.
                Card card = myStockCards[myStockCards.Count - 1];

                if (card.DidTouchHitCard(touch))
                {
                    if (Time.time - lastStockFlickTime > 0.25f)
                    {
                        FlipNextStockCard();
                        hitCard = true;
                    }
                }
            }

            // The check runs only after a hit and passes onlyCheckPFCards, so only an emptied
            // board ends the game here.
            if (hitCard && IsGameOver(true))
            {
                assistingPlayer = false;
                showBuyWildCard = false;
                TriPeaksWildUI.Inst.Hide();
                TriPeaksTutorial.Inst.HideArrow();
                TriPeaksHUD.Inst.HideEndGameButton();
                EndGame(null);
            }
        }

        return true;
    }

    /// <summary>
    /// Routes a touch to a playable card or the top stock card, under the same pause, undo and 0.25
    /// second stock rules as CheckTutorialInput but with no tutorial gating.
    /// </summary>
    bool CheckInput(TouchRef touch)
    {
        if (PauseManager.Inst.IsPaused())
        {
            return false;
        }

        bool hitCard = false;

        if (checkInput && !undoing)
        {
            //simple for now, just check on cards.
            //this is tough because cards may or may not be animating
            //and the collider where they were to start may have changed.
            if (myPlayablePFCards.Count > 0)
            {
                foreach (Card card in myPlayablePFCards)
                {
                    if (card.DidTouchHitCard(touch))
                    {
                        if (!CheckCardClearable(card))
                        {
                            card.PlayInvalid();
                            ++invalidMovesCount;
                        }

                        hitCard = true;
                        break;
                    }
                }
            }

            if (myStockCards.Count > 0 && !hitCard)
            {
                Card card = myStockCards[myStockCards.Count - 1];

                if (card.DidTouchHitCard(touch))
                {
                    if (Time.time - lastStockFlickTime > 0.25f)
                    {
                        FlipNextStockCard();
                        hitCard = true;
                    }
                }
            }

            if (hitCard && IsGameOver(true))
            {
                showBuyWildCard = false;
                TriPeaksWildUI.Inst.Hide();
                TriPeaksHUD.Inst.HideEndGameButton();
                EndGame(null);
            }
        }

        return true;
    }

    bool IsGameOver(bool onlyCheckPFCards = false, bool logicOnly = false)
    {
        // The game is over when no playfield cards remain or when every remaining card is
        // HazardMultiLock. Example: two cards left, both HazardMultiLock, gives a count of 0.
        if (myPFCards.Count <= 0 || MustClearCardCount() == 0)
        {
            return true;
        }
        else if (!onlyCheckPFCards && myStockCards.Count == 0 && !AnyMovesLeft(logicOnly) && !redealing)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Counts the playfield cards that must be cleared, meaning every type except HazardMultiLock.
    /// </summary>
    int MustClearCardCount()
    {
        int ret = 0;
        foreach (Card c in myPFCards)
        {
            if (c.cardType != Card.CardType.HazardMultiLock)
            {
                ret++;
            }
        }
        return ret;
    }

    /// <summary>
    /// The complement of MustClearCardCount; the two always sum to myPFCards.Count.
    /// </summary>
    int OptionalCardCount()
    {
        int cnt = 0;
        foreach (Card c in myPFCards)
        {
            if (c.cardType == Card.CardType.HazardMultiLock)
            {
                cnt++;
            }
        }
        return cnt;
    }

    bool ShouldShowEndGameButton()
    {
        return myStockCards.Count == 0;
    }

    public bool IsTutorialLevels(bool mainTrackOnly = false)
    {
        // Main-track levels 1 and 2 count as tutorial until completed. The level number is taken
        // from currentLevelText.
        if (trackId == MAIN_TRACK_ID && currentLevelText <= 2)
        {
            LevelStatusData lsd = savedData.GetExistingLevelStatus(currentLevelText);
            return !lsd.completed;
        }
        else if (!mainTrackOnly && trackId == PlayfieldDataDB.TIKISKIES_TRACK_ID && bonusLevelId == 1)
        {
            // This branch uses GetOrCreate, so asking about the sky track's bonus level 1 may
            // create its status entry.
            LevelStatusData lsd = savedData.GetOrCreateLevelStatus(trackId, string.Empty, bonusLevelId.ToString());
            return !lsd.completed;
        }
        else
        {
            return false;
        }
    }
}
