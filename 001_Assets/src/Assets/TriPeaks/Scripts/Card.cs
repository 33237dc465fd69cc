/*
 * Controls one playing card in the TriPeaks playfield: its rank and suit, the special role it can
 * take (bonus, hazard, tiki, wild or volcano), its textures and tint, and the animations and
 * sounds that show each change. Init takes per-renderer material copies for the number and suit.
 * SetMaterial then fills them from CardGlobals, and ColorTimeOfDay tints the front and back
 * materials. The Set...Card methods swap textures by fixed slots in cardFronts and cardBacks and
 * record the role in cardType and private flags; their logicOnly path updates only that state. The
 * Play... methods send string actions to the Anim2dPlayer, most through UpdateMgr sequences that
 * wait on WaitTimer before showing or hiding overlay objects, and some end by calling
 * SetHazardCard to return the card to normal.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Class that manages the card data including face value, suit, and coordinates on card play area
/// </summary>
[SelectionBase]
public class Card : ReloadableMonoBehaviour
{
    /// <summary>
    /// Joker is 0, so Ace through King map to 1 through 13 and an integer cast gives the rank. None
    /// is an alias of Joker, so the two compare equal, and the Joker face that SetTikiCard assigns
    /// also reads as None.
    /// </summary>
    public enum FaceValue
    {
        Joker,
        Ace,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
        Eight,
        Nine,
        Ten,
        Jack,
        Queen,
        King,
        None = Joker
    }

    /// <summary>
    /// None is 0, the default for a fresh field. GetCardColorType treats every value other than
    /// Spade and Club as red, including None and Wild.
    /// </summary>
    public enum Suit
    {
        None,
        Spade,
        Heart,
        Club,
        Diamond,
        Wild
    }

    /// <summary>
    /// The role the card plays. SetHazardCard and SetTikiCard write it, and most animation and
    /// reset methods branch on it. Norm and NUMBER share the value 0 with Normal, so they are
    /// interchangeable in comparisons and switches, and a card reset to Normal also equals either
    /// alias.
    /// </summary>
    public enum CardType
    {
        Normal,
        Wild,
        NormalBonus,
        HazardTrap,
        HazardSeaweedSurprise,		// Deprecated
        HazardDynamite,
        HazardShark,
        HazardSharkBait,
        HazardBigWave,
        TikiRed,
        TikiBlack,
        TikiGolden,
        TikiBlossom,
        TikiVolcano,
        HazardIce,
        TikiFire,
        HazardMultiLock,
        HazardCrystal,
        Volcano,
        Norm = Normal,
        NUMBER = Normal,
    }

    public enum CardGraphic
    {
        Default,
        Wild,
        WildSunset,
        WildNight,
        WildUnavailable,
        PeakBonus,
        HazardShark,
        HazardSharkBait,
        HazardTrap,
        HazardDynamite,
        TikiRed,
        TikiBlack,
        TikiGolden,
        TikiBlossom,
        TikiVolcano,
        HazardBigWave,
        HazardIce,
        TikiFire,
        HazardMultiLock,
        HazardCrystal,
        Volcano,
    }

    /// <summary>
    /// Red and Black are 0 and 1, and None sits apart at 127. GetCardColorType never returns None.
    /// </summary>
    public enum ColorType
    {
        Red     = 0,
        Black   = 1,
        None    = 127,
    }

    /// <summary>
    /// Half extents of the card in its root's local space, which give DidTouchHitCard a 0.6 by 0.9
    /// hit box. cardWidthFromCenter is also passed to WaitTimer.Wait in the display and vanish
    /// sequences, so their second pause lasts 0.3 seconds.
    /// </summary>
    public const float cardWidthFromCenter = 0.3f;
    public const float cardHeightFromCenter = 0.45f;
    public const int maxMultiLockCount = 3;

    /// <summary>
    /// The current role. It goes back to Normal when SetHazardCard or SetTikiCard is called with
    /// enable false on a card that held that kind of role.
    /// </summary>
    public CardType cardType;

    /// <summary>
    /// SetTikiCard overwrites these with Joker and None. SetMaterial uses the pair to look up the
    /// number and suit textures.
    /// </summary>
    public FaceValue faceValue;             ///< Face value of card: Ace, Two, ... Ten, Jack, Queen, King
    public Suit suit;                       ///< Card suit: Spade, Heart, Club, Diamond
    
    public GameObject numberRendererGO;     ///< Renderer holding the number mesh
    public GameObject suitRendererGO;       ///< Renderer holding the suit mesh
    public Renderer frontRenderer;          ///< Renderer holding the front of the card
    public Renderer backRenderer;           ///< Renderer holding the back of the card
    public GameObject hazardTrapGO;       ///< GameObject holding the trap obstacle
    public GameObject hazardDynamiteGO;   ///< GameObject holding the dynamite obstacle
    public GameObject hazardSharkGO;      ///< GameObject holding the shark GO;
    public GameObject hazardSharkBaitGO;  ///< GameObject holding shark bait
    public GameObject hazardBigWaveGO;    ///< GameObject holding the big wave obstacle
    public GameObject hazardIceGO;        ///< GameObject holding the ice obstacle
    public GameObject hazardMultiLockGO;  ///< GameObject holding the multi-lock obstacle
    public GameObject hazardCrystalGO;    ///< GameObject holding the crystal obstacle
    public GameObject tikiBlackCardGO;    ///< GameObject holding the Black Tiki card	
    public GameObject tikiRedCardGO;      ///< GameObject holding the Red Tiki card
    public GameObject tikiGoldenGO;       ///< GameObject holding the Golden Tiki card
    public GameObject tikiVolcanoGO;      ///< GameObject holding the Volcano Tiki card
    public GameObject tikiBlossomGO;	  ///< GameObject holding the Blossom Tiki card
    public GameObject tikiFireGO;         ///< GameObject holding the Fire Tiki card
    private GameObject mHazardDynamiteFuseGO;  ///< GameObject holding the fuse GameObject in the Dynamite
    public GameObject fxIceDisplayGO; // reveal ice particle
    public GameObject fxIceVanishGO;  // break ice particle
    public GameObject fxFireDisplayGO; // showing fire tiki effect 
    public GameObject fxFireVanishGO;  // vanish fire tiki effect 

    #region Materials - set in scene
    /// <summary>
    /// Materials put back onto the renderers. SetNormalCard and the tiki, ice and hazard-front
    /// resets use frontMaterial and backMaterial; SetBonusCard puts bonusMaterial on both faces.
    /// </summary>
    public Material frontMaterial;
    public Material backMaterial;
    public Material bonusMaterial; ///< Peak Bonus Card Material;
    #endregion

    /// <summary>
    /// Texture tables read by fixed slot. Fronts: 0 normal, 1 wild, 2 bonus, 3 shark bait, 4 shark,
    /// big wave, volcano tiki and volcano, 5 golden, 6 blossom, 7 red, 8 black, 9 fire tiki. Backs:
    /// 0 normal, 1 bonus, 2 wild and volcano. Every path can run only if there are at least 10
    /// fronts and 3 backs; a shorter array throws an index exception on the path that reads past
    /// its end.
    /// </summary>
    public Texture2D [] cardBacks;
    public Texture2D [] cardFronts;

    /// <summary>
    /// Set in Awake, and again in SetHazardCard when frontRenderer is unassigned. NonSerialized
    /// keeps scene data from supplying it.
    /// </summary>
    [System.NonSerialized]
    public Transform root;
    /// <summary>
    /// Both lists are created with capacity 64 in Awake and stay null until then.
    /// </summary>
    [System.NonSerialized]
    public FastList<Card> coversCards = null;
    [System.NonSerialized]
    public FastList<Card> coveredByCards = null;

    /// <summary>
    /// Grid position on the playfield; both axes start at -1.
    /// </summary>
    [System.NonSerialized]
    public int playFieldX = -1;
    [System.NonSerialized]
    public int playFieldY = -1;

    /// <summary>
    /// Material copies taken in Init through Renderer.material. This card owns them and destroys
    /// them in OnDestroy. The renderer references let hazard and tiki setups switch the number and
    /// suit off and on.
    /// </summary>
    private Material numberMat;
    private Material suitMat;
    private Renderer numberRenderer;
    private Renderer suitRenderer;

    /// <summary>
    /// Found among the children, disabled ones included, in Awake. Nearly every Play method checks
    /// it first and does nothing when it is missing.
    /// </summary>
    [HideInInspector]
    public Anim2dPlayer animPlayer;

    [HideInInspector]
    public bool isMoving;

    /// <summary>
    /// Tints that ColorTimeOfDay chooses by time of day. dayColor is the fallback for any value
    /// other than night or sunset.
    /// </summary>
    public Color dayColor;
    public Color sunsetColor;
    public Color nightColor;

    /// <summary>
    /// faceUp records the side the last animation turned toward the player. It changes when the
    /// action is sent, not when the animation ends. visible mirrors the last SetVisible change.
    /// bonusCard, hazardCard and tikiCard guard the disable branches of their Set methods, so a
    /// second disable does nothing.
    /// </summary>
    bool faceUp = true;
    bool visible = true;
    bool bonusCard = false;     ///< Indicates whether or not this is a bonus card (on the same pile as the last card revealed)
    bool hazardCard = false;
    bool tikiCard = false;

    /// <summary>
    /// SetHazardCard resets hazardCleared to false each time it enables a hazard. autoInitialize
    /// makes Start call Init; without it, Init must be called explicitly before the number, suit
    /// and tint are applied.
    /// </summary>
    [System.NonSerialized]
    public bool mark = false;
    [System.NonSerialized]
    public bool hazardCleared = false;
    [System.NonSerialized]
    public bool autoInitialize = false;

    public CoroutineHandle dynamiteCoro;
    #region Properties

    /// <summary>
    /// Finds the fuse lazily: it is the GameObject of the first ParticleEmitter under
    /// hazardDynamiteGO, with disabled children searched too. A separate known flag lets a null
    /// result be cached, so a dynamite object without an emitter is searched once and every later
    /// read returns null.
    /// </summary>
    public GameObject hazardDynamiteFuseGO
    {
        get
        {
            if (!mHazardDynamiteFuseGOKnown)
            {
                SceneHelper.EnsureInitialized(hazardDynamiteGO);
                ParticleEmitter pe = SceneHelper.GetComponentInChildrenIncludingDisabled<ParticleEmitter>(hazardDynamiteGO);
                mHazardDynamiteFuseGO = (pe == null) ? null : pe.gameObject;
                mHazardDynamiteFuseGOKnown = true;
            }

            return mHazardDynamiteFuseGO;
        }
    }
    private bool mHazardDynamiteFuseGOKnown = false;

    /// <summary>
    /// Resolves the multi-lock component lazily: from hazardMultiLockGO when that is assigned,
    /// otherwise from this card's own GameObject. As with the fuse, the known flag caches a null
    /// answer, so the lookup runs once and a component added afterwards is not picked up.
    /// </summary>
    public HazardMultiLock hazardMultiLock
    {
        get
        {
            if (!mHazardMultiLockKnown)
            {
                SceneHelper.EnsureInitialized(hazardMultiLockGO);
                if (hazardMultiLockGO != null)
                {
                    mHazardMultiLock = SceneHelper.GetComponentInChildrenIncludingDisabled<HazardMultiLock>(hazardMultiLockGO);
                }
                else
                {
                    mHazardMultiLock = GetComponent<HazardMultiLock>();
                }
                mHazardMultiLockKnown = true;
            }
            return mHazardMultiLock;
        }
    }
    private bool mHazardMultiLockKnown = false;
    private HazardMultiLock mHazardMultiLock = null;

    /// <summary>
    /// The same cached lookup as hazardMultiLock, for the crystal component. It reads from
    /// hazardCrystalGO when assigned, otherwise from this GameObject, and a null result is
    /// remembered.
    /// </summary>
    public HazardCrystal hazardCrystal
    {
        get
        {
            if (!mHazardCrystalKnown)
            {
                SceneHelper.EnsureInitialized(hazardCrystalGO);
                if (hazardCrystalGO != null)
                {
                    mHazardCrystal = SceneHelper.GetComponentInChildrenIncludingDisabled<HazardCrystal>(hazardCrystalGO);
                }
                else
                {
                    mHazardCrystal = GetComponent<HazardCrystal>();
                }
                mHazardCrystalKnown = true;
            }
            return mHazardCrystal;
        }
    }
    private bool mHazardCrystalKnown = false;
    private HazardCrystal mHazardCrystal = null;
    public bool FaceUp { get { return faceUp; } }
    #endregion

    /// <summary>
    /// Club and Spade give Black. Every other suit, including None and Wild, gives Red, so
    /// ColorType.None never comes from here.
    /// </summary>
    public ColorType  GetCardColorType()
    {
        return ((suit == Suit.Club || suit == Suit.Spade) ? ColorType.Black : ColorType.Red);
    }

    /// <summary>
    /// Checks whether the given touch lies within the bounds of this card.
    /// </summary>
    public bool DidTouchHitCard(TouchRef touch)
    {
        // Touches are ignored while a modal canvas is up or while this card's own GameObject is
        // inactive.
        if (euInput.Inst.IsModalCanvasActive() || !gameObject.activeSelf)
        {
            return false;
        }

        Vector3 cardPos = root.position;
        // The touch is projected to a world point at the card's depth and then moved into root's
        // local space, which undoes root's rotation and scale before the box test. Example: local
        // (0.25, 0.40) hits, since 0.25 ≤ 0.3 and 0.40 ≤ 0.45; local (0.25, 0.50) misses on y.
        Vector3 touchWorldPos = touch.GetWorldPos(cardPos);
        Vector3 localPos = root.InverseTransformPoint(touchWorldPos);
        return MathUtil.Abs(localPos.x) <= cardWidthFromCenter && MathUtil.Abs(localPos.y) <= cardHeightFromCenter;
    }

    /// <summary>
    /// Caches root and the animation player and allocates the cover lists. SetHazardCard repeats
    /// these same steps when it finds frontRenderer unset.
    /// </summary>
    private void Awake()
    {
        root = transform;
        animPlayer = SceneHelper.GetComponentInChildrenIncludingDisabled<Anim2dPlayer>(root);
        coversCards = new FastList<Card>(64);
        coveredByCards = new FastList<Card>(64);
    }

    /// <summary>
    /// Init runs here only when autoInitialize is set. Start follows Awake, so root and the lists
    /// already exist.
    /// </summary>
    void Start()
    {
        if (autoInitialize)
            Init();
    }

    /// <summary>
    /// Sends Abort to a running animation whenever the card is deactivated, including through
    /// SetVisible(false).
    /// </summary>
    void OnDisable()
    {
        if(animPlayer != null && animPlayer.isPlaying)
            animPlayer.Action("Abort");
    }

    /// <summary>
    /// Destroys the material copies that Init took through Renderer.material. Unity creates those
    /// copies per renderer and does not free them with the object. Each copy is destroyed only
    /// while its renderer can still be found under the assigned holder.
    /// </summary>
    void OnDestroy()
    {
        if (numberRendererGO)
        {
            Renderer r = SceneHelper.GetComponentInChildrenIncludingDisabled<Renderer>(numberRendererGO);
            if (r && numberMat)
            {
                Object.Destroy(numberMat);
            }
        }

        if (suitRendererGO)
        {
            Renderer r = SceneHelper.GetComponentInChildrenIncludingDisabled<Renderer>(suitRendererGO);
            if (r && suitMat)
            {
                Object.Destroy(suitMat);
            }
        }
    }

    /// <summary>
    /// Finds the number and suit renderers under their holder objects, disabled children included,
    /// and keeps their material copies, then applies textures and tint. A missing holder or
    /// renderer leaves the matching fields null, and SetMaterial then skips that part. A repeated
    /// call stores the renderers' current materials over the earlier references.
    /// </summary>
    public void Init()
    {
        if (numberRendererGO)
        {
            Renderer r = SceneHelper.GetComponentInChildrenIncludingDisabled<Renderer>(numberRendererGO);
            if (r)
            {
                // Renderer.material hands back a copy for this renderer, so the textures
                // SetMaterial writes change only this card's number and suit.
                numberMat = r.material;
                numberRenderer = r;
            }
        }

        if (suitRendererGO)
        {
            Renderer r = SceneHelper.GetComponentInChildrenIncludingDisabled<Renderer>(suitRendererGO);
            if (r)
            {
                suitMat = r.material;
                suitRenderer = r;
            }
        }

        SetMaterial();
    }

    void SetMaterial()
    {
        // Looks up textures for the current suit and face value. A null entry, or a null part
        // within it, leaves the current texture in place. On a tiki card this asks for the Joker
        // and None pair that SetTikiCard stored.
        CardGlobals.CardData card = TripeaksGlobals.Inst.cardGlobals.GetCardData(suit, faceValue);
        if (card != null)
        {
            if (numberMat && card.faceValueData != null)
                numberMat.mainTexture = card.faceValueData.texture;

            if (suitMat && card.suitData != null)
                suitMat.mainTexture = card.suitData.texture;
        }

        // The tint is refreshed even when no card data is found.
        ColorTimeOfDay();
    }

    public void ColorTimeOfDay()
    {
        // Reads the current playfield's time of day. Night and sunset pick their own colours; any
        // other value keeps dayColor.
        PlayfieldData pd = TriPeaks.Inst.GetCurrentPlayfieldData();
        TriPeaksGetAways.TimeOfDay tod = pd.timdOfDay;

        Color c = dayColor;
        if (tod == TriPeaksGetAways.TimeOfDay.night)
        {
            c = nightColor;
        }
        else if (tod == TriPeaksGetAways.TimeOfDay.sunset)
        {
            c = sunsetColor;
        }

        // Writes through sharedMaterial, so every renderer using that material gets the tint, not
        // only this card. The front is written before the seasonal clamp, so only the back is
        // capped.
        frontRenderer.sharedMaterial.color = c;
        // In the Christmas season the blue channel of the back tint is capped at 1.4. For example,
        // a colour with b = 1.6 reaches the back as 1.4 while the front keeps 1.6.
        if (SeasonalController.Inst && SeasonalController.Inst.season == "Christmas")
        {
            if (c.b > 1.4f)
                c.b = 1.4f;
        }
        backRenderer.sharedMaterial.color = c;
    }

    public bool IsBonusCard()
    {
        return bonusCard;
    }

    /// <summary>
    /// Enabling sets bonusCard and, unless logicOnly, puts bonusMaterial on both faces with front
    /// slot 2 and back slot 1, without re-running the tint. Disabling acts only on a current bonus
    /// card: it restores normal visuals through SetNormalCard and passes logicOnly along, so a
    /// logic-only disable clears the flag alone.
    /// </summary>
    public void SetBonusCard(bool enable, bool logicOnly = false)
    {
        if (enable)
        {
            if (logicOnly == false)
            {
                if (frontRenderer)
                {
                    frontRenderer.material = bonusMaterial;
                    frontRenderer.material.SetTexture("_MainTex", cardFronts[2]);
                }

                if (backRenderer)
                {
                    backRenderer.material = bonusMaterial;
                    backRenderer.material.SetTexture("_MainTex", cardBacks[1]);
                }
            }

            bonusCard = true;
        }
        else
        {
            if (bonusCard)
            {
                SetNormalCard(logicOnly);
                bonusCard = false;
            }
        }
    }

    /// <summary>
    /// Returns at once when logicOnly and leaves the visuals as they are. Otherwise it restores
    /// frontMaterial with slot 0 and backMaterial. SeasonalController is asked first to set a
    /// seasonal back, and back slot 0 is used only when it reports false. The time-of-day tint is
    /// applied last.
    /// </summary>
    public void SetNormalCard(bool logicOnly = false)
    {
        if (logicOnly)
        {
            return;
        }
        if (frontRenderer)
        {
            frontRenderer.material = frontMaterial;
            frontRenderer.material.SetTexture("_MainTex", cardFronts[0]);
        }

        if (backRenderer)
        {
            backRenderer.material = backMaterial;
            if (!SeasonalController.Inst.SetSeasonalCardBack(this))
            {
                backRenderer.material.SetTexture("_MainTex", cardBacks[0]);
            }
        }

        ColorTimeOfDay();
    }

    /// <summary>
    /// Enabling sets hazardCard, clears hazardCleared and stores hazardType in cardType, even when
    /// logicOnly. With visuals on, it hides the overlays of competing hazards and may swap the
    /// front texture; the hazard's own overlay is turned on later by its Play...Display method.
    /// Disabling acts only when hazardCard is set. It hides the overlay named by the stored
    /// cardType (hazardType is not read), then calls SetNormalCard. tutorial is passed only to the
    /// multi-lock and crystal setup.
    /// </summary>
    public void SetHazardCard(bool enable, CardType hazardType, bool logicOnly = false, bool tutorial = false)
    {
        if (enable)
        {
            if (logicOnly == false)
            {
                // When frontRenderer is unassigned, the same setup as Awake is done here, followed
                // by Init. The check below still skips the visuals if frontRenderer stays missing.
                if (frontRenderer == null)
                {
                    root = transform;
                    animPlayer = SceneHelper.GetComponentInChildrenIncludingDisabled<Anim2dPlayer>(root);
                    coversCards = new FastList<Card>(64);
                    coveredByCards = new FastList<Card>(64);
                    Init();
                }

                if (frontRenderer)
                {
                    // index picks the front texture slot, and 0 means keep the current front.
                    // Shark and big wave use slot 4 and shark bait uses slot 3; every other hazard
                    // leaves the texture alone.
                    int index = 0;
                    switch (hazardType)
                    {
                        // Shark hides number and suit, sends the bait's Off action, and
                        // deactivates the bait and big-wave objects with their parents. That
                        // leaves the shark as the only sea overlay that can later show.
                        case CardType.HazardShark: 
                            index = 4; 
                            if (numberRenderer)
                            {
                                numberRenderer.enabled = false;
                            }
                            if (suitRenderer)
                            {
                                suitRenderer.enabled = false;
                            }
                            animPlayer.Action("Play_fishOff");
                            if (hazardBigWaveGO)
                            {
                                hazardBigWaveGO.SetActive(false);
                                hazardBigWaveGO.transform.parent.gameObject.SetActive(false);
                            }
                            hazardSharkBaitGO.SetActive(false);
                            hazardSharkBaitGO.transform.parent.gameObject.SetActive(false);
                            break;
                        // Mirrors the shark case: it hides number and suit, sends the shark's Off
                        // action, and turns off the shark and big-wave objects.
                        case CardType.HazardSharkBait:
                            index = 3; 
                            if (numberRenderer)
                            {
                                numberRenderer.enabled = false;
                            }
                            if (suitRenderer)
                            {
                                suitRenderer.enabled = false;
                            }
                            animPlayer.Action("Play_sharkOff");
                            if (hazardBigWaveGO)
                            {
                                hazardBigWaveGO.SetActive(false);
                                hazardBigWaveGO.transform.parent.gameObject.SetActive(false);
                            }
                            hazardSharkGO.SetActive(false);
                            hazardSharkGO.transform.parent.gameObject.SetActive(false);
                            break;
                        // Trap, dynamite, ice and multi-lock each switch off the overlays of the
                        // others in this group and keep number and suit visible. The cached
                        // multi-lock lookup may be null, which is why it is checked first.
                        case CardType.HazardTrap:
                            if (hazardMultiLock)
                            {
                                hazardMultiLock.EnableMultiLockGOs(false);
                            }
                            hazardDynamiteGO.SetActive(false);
                            hazardIceGO.SetActive(false);
                            break;
                        case CardType.HazardDynamite:
                            if (hazardMultiLock)
                            {
                                hazardMultiLock.EnableMultiLockGOs(false);
                            }
                            hazardTrapGO.SetActive(false);
                            hazardIceGO.SetActive(false);
                            break;
                        // Big wave keeps the number visible but moves its holder to local z =
                        // -0.02 (-20/1000), placing it in front of the wave. ResetSpecialCardAnim
                        // sets it back to z = 0.
                        case CardType.HazardBigWave:
                            index = 4;
                            if (numberRendererGO)
                            {
                                Vector3 lpos = numberRendererGO.transform.localPosition;
                                numberRendererGO.transform.localPosition = new Vector3(lpos.x, lpos.y, -20 / 1000f);
                            }
                            animPlayer.Action("Play_waveOff");
                            if (hazardSharkBaitGO)
                            {
                                hazardSharkBaitGO.SetActive(false);
                                hazardSharkBaitGO.transform.parent.gameObject.SetActive(false);
                            }
                            if (hazardSharkGO)
                            {
                                hazardSharkGO.SetActive(false);
                                hazardSharkGO.transform.parent.gameObject.SetActive(false);
                            }
                            break;

                        case CardType.HazardIce:
                            if (hazardMultiLock)
                            {
                                hazardMultiLock.EnableMultiLockGOs(false);
                            }
                            hazardDynamiteGO.SetActive(false);
                            hazardTrapGO.SetActive(false);
                            break;

                        // Multi-lock turns off ice, dynamite and trap, then lets its component set
                        // itself up, with the tutorial flag forwarded.
                        case CardType.HazardMultiLock:
                            hazardIceGO.SetActive(false);
                            hazardDynamiteGO.SetActive(false);
                            hazardTrapGO.SetActive(false);
                            if (hazardMultiLock)
                            {
                                hazardMultiLock.SetMultiLock(tutorial);
                            }
                            break;

                        // Crystal hides number and suit and every lock-style overlay before its
                        // component is set up with the tutorial flag.
                        case CardType.HazardCrystal:
                            if (numberRenderer)
                            {
                                numberRenderer.enabled = false;
                            }
                            if (suitRenderer)
                            {
                                suitRenderer.enabled = false;
                            }
                            if (hazardMultiLock)
                            {
                                hazardMultiLock.EnableMultiLockGOs(false);
                            }
                            hazardIceGO.SetActive(false);
                            hazardDynamiteGO.SetActive(false);
                            hazardTrapGO.SetActive(false);
                            if (hazardCrystal)
                            {
                                hazardCrystal.SetCrystalHazard(tutorial);
                            }
                            break;

                        default: index = 0; break;
                    }
                    // Only a non-zero index writes the front texture, so hazards with index 0 keep
                    // whichever front is current.
                    if (index != 0)
                    {
                        Texture2D t = cardFronts[index];
                        frontRenderer.material.SetTexture("_MainTex", t);
                    }
                }
            }

            hazardCard = true;
            hazardCleared = false;
            cardType = hazardType;
        }
        else
        {
            if (hazardCard)
            {
                if (logicOnly == false)
                {
                    // Dynamite, trap, ice, multi-lock and crystal hide their own overlay here.
                    // Shark, bait and big wave hide nothing in this step; SetNormalCard alone
                    // restores the front.
                    if (cardType == CardType.HazardDynamite)
                    {
                        hazardDynamiteGO.SetActive(false);
                        hazardDynamiteGO.transform.parent.gameObject.SetActive(false);
                    }
                    else if (cardType == CardType.HazardTrap)
                    {
                        hazardTrapGO.SetActive(false);
                        hazardTrapGO.transform.parent.gameObject.SetActive(false);
                    }
                    else if (cardType == CardType.HazardIce)
                    {
                        hazardIceGO.SetActive(false);
                        hazardIceGO.transform.parent.gameObject.SetActive(false);
                    }
                    else if (cardType == CardType.HazardMultiLock)
                    {
                        hazardMultiLock.EnableMultiLockGOs(false);
                        hazardMultiLock.gameObject.SetActive(false);
                    }
                    else if (cardType == CardType.HazardCrystal)
                    {
                        hazardCrystal.EnableCrystalHazardGOs(false);
                        hazardCrystal.gameObject.SetActive(false);
                    }

                    SetNormalCard(false);
                }

                // The state is cleared even on a logic-only disable. A later visual disable then
                // finds hazardCard false and does nothing.
                hazardCard = false;
                cardType = CardType.Normal;
            }
        }
    }

    /// <summary>
    /// Enabling hides number and suit and sets the tiki front: red 7, black 8, golden 5, blossom 6,
    /// volcano 4, fire 9, any other type 0. In every case, logic-only included, it sets tikiCard
    /// and cardType, face value Joker and suit None. Disabling acts only on a tiki card. It shows
    /// number and suit again, restores frontMaterial with slot 0 and the tint, and sets cardType to
    /// Normal. Face value and suit stay Joker and None.
    /// </summary>
    public void SetTikiCard(bool enable, CardType tikiType = CardType.Normal, bool logicOnly = false)
    {
        if (enable)
        {
            if (logicOnly == false)
            {
                int index = 0;
                switch (tikiType)
                {
                    case CardType.TikiRed: index = 7; break;
                    case CardType.TikiBlack: index = 8; break;
                    case CardType.TikiGolden: index = 5; break;
                    case CardType.TikiBlossom: index = 6; break;
                    case CardType.TikiVolcano: index = 4; break;
                    case CardType.TikiFire: index = 9; break;
                    default: index = 0; break;
                }

                if (numberRenderer)
                {
                    numberRenderer.enabled = false;
                }

                if (suitRenderer)
                {
                    suitRenderer.enabled = false;
                }

                Texture2D t = cardFronts[index];
                frontRenderer.material.SetTexture("_MainTex", t);
            }

            tikiCard = true;
            faceValue = FaceValue.Joker;
            suit = Suit.None;
            cardType = tikiType;
        }
        else
        {
            if (tikiCard)
            {
                if (logicOnly == false)
                {
                    if (numberRenderer)
                    {
                        numberRenderer.enabled = true;
                    }

                    if (suitRenderer)
                    {
                        suitRenderer.enabled = true;
                    }

                    if (frontRenderer)
                    {
                        frontRenderer.material = frontMaterial;
                        frontRenderer.material.SetTexture("_MainTex", cardFronts[0]);
                    }
                    ColorTimeOfDay();

                }
                tikiCard = false;
                cardType = CardType.Normal;
            }
        }
    }

    /// <summary>
    /// Shows the wild faces, front slot 1 and back slot 2, and applies the time-of-day tint. When
    /// the wild is unavailable, the renderers' material colour is then set to dark grey at half
    /// alpha (0.2, 0.2, 0.2, 0.5). This runs after ColorTimeOfDay so the dim colour is the last one
    /// written.
    /// </summary>
    public void SetWildAvailable(bool available)
    {
        Texture2D t = cardFronts[1];
        frontRenderer.material.SetTexture("_MainTex", t);

        t = cardBacks[2];
        backRenderer.material.SetTexture("_MainTex", t);
        ColorTimeOfDay();

        if (!available)
        {
            Color c = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            frontRenderer.material.color = c;
            backRenderer.material.color = c;
        }
    }
    /// <summary>
    /// Same as SetWildAvailable, with front slot 4 for the volcano face. Back slot 2 and the
    /// dimming rule are shared.
    /// </summary>
    public void SetVolcanoAvailable(bool available)
    {
        Texture2D t = cardFronts[4];
        frontRenderer.material.SetTexture("_MainTex", t);

        t = cardBacks[2];
        backRenderer.material.SetTexture("_MainTex", t);
        ColorTimeOfDay();

        if (!available)
        {
            Color c = new Color(0.2f, 0.2f, 0.2f, 0.5f);
            frontRenderer.material.color = c;
            backRenderer.material.color = c;
        }
    }

    /// <summary>
    /// Plays the face-down intro animation. Resets cards to face-down position.
    /// </summary>
    public void PlayFaceDownIntro()
    {
        // The intro methods differ only in the action they send and the side they record in
        // faceUp. faceUp stays unchanged when there is no animation player.
        if (animPlayer)
        {
            animPlayer.Action("Play_intro1");
            faceUp = false;
        }
    }

    public void PlayFaceUpIntro()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_intro2faceup");
            faceUp = true;
        }
    }

    public void PlayFaceDownIntro2()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_intro2");
            faceUp = false;
        }
    }

    /// <summary>
    /// Same as PFDintro2 except card starts on forced invert state. Used if card intro started with a wild
    /// </summary>
    public void PlayFaceDownIntroWild()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_intro3");
            faceUp = false;
        }
    }

    /// <summary>
    /// Shows the back without any animation. The child named CardMovement is moved to the local
    /// origin and turned 180 degrees about Y. This relies on that child existing and does not use
    /// animPlayer.
    /// </summary>
    public void PlayFaceDownWildHold()
    {
        Transform t = transform.FindChild("CardMovement");
        t.localPosition = Vector3.zero;
        t.localEulerAngles = new Vector3(0f, 180f, 0f);
        faceUp = false;
    }


    /// <summary>
    /// Plays the invalid-selection animation.
    /// </summary>
    public void PlayInvalid()
    {
        // The invalid action is followed in the same frame by the idle action for trap, shark
        // bait, shark, big wave or ice, so their overlay returns to its idle pose. Other types
        // play only the invalid action. faceUp is forced true.
        if (animPlayer)
        {
            animPlayer.Action("Play_invalid");
            Jukebox.Inst.PlaySFX("SFX_cardInvalid", 1f);
            
            faceUp = true;
            if (cardType == CardType.HazardTrap)
            {
                animPlayer.Action("Play_trapIdle");
            }
            else if (cardType == CardType.HazardSharkBait)
            {
                animPlayer.Action("Play_fishIdle");
            }
            else if (cardType == CardType.HazardShark)
            {
                animPlayer.Action("Play_sharkIdle");
            }
            else if (cardType == CardType.HazardBigWave)
            {
                animPlayer.Action("Play_waveIdle");
            }
            else if (cardType == CardType.HazardIce)
            {
                animPlayer.Action("Play_iceIdle");
            }
        }
    }

    /// <summary>
    /// Reveals or hides the card based on current visibility state.
    /// </summary>
    public void Flip()
    {
        // Toggles the side. Face down to face up plays the reveal with the place sound at a random
        // pitch from 0.85 to 1.15; face up to face down plays the reverse reveal silently. faceUp
        // flips even without an animation player.
        if(!faceUp)
        {
            faceUp = true;
            if (animPlayer)
            {
                animPlayer.Action("Play_reveal");
                Jukebox.Inst.PlaySFX("SFX_cardPlace", Random.Range(0.85f, 1.15f));
            }
        }
        else
        {
            faceUp = false;
            if (animPlayer)
                animPlayer.Action("Play_reverseReveal");
        }
    }

    /// <summary>
    /// Reveals the card if face down. Ignores this call if already face up.
    /// </summary>
    public void FlipToFaceUp()
    {
        if (faceUp) return;
        faceUp = true;
        if (animPlayer)
        {
            animPlayer.Action("Play_reveal");
            Jukebox.Inst.PlaySFX("SFX_cardPlace", Random.Range(0.85f, 1.15f));
        }
    }

    /// <summary>
    /// Reveals a Stock or Bonus card with flip turn animation.
    /// </summary>
    public void FlipFromStock()
    {
        // Always records face up and plays the second reveal style, even on a card that was
        // already face up. The reverse method below always records face down.
        faceUp = true;
        if (animPlayer)
        {
            animPlayer.Action("Play_reveal2");
            Jukebox.Inst.PlaySFX("SFX_cardReveal", Random.Range(0.85f, 1.15f));
        }
    }

    public void FlipFromStockReverse()
    {
        faceUp = false;
        if (animPlayer)
        {
            animPlayer.Action("Play_reveal2Reverse");
            Jukebox.Inst.PlaySFX("SFX_cardReveal", Random.Range(0.85f, 1.15f));
        }
    }

    /// <summary>
    /// Reveals the card if face down. Optional argument force will reveal the card regardless of current state.
    /// </summary>
    /// <param name="force">If set to <c>true</c> reveals the card even if already face-up</param>
    public void Reveal(bool force = false)
    {
        // force replays the reveal and sound on a card already face up. faceUp is already true
        // then, so only the effects repeat.
        if (!faceUp || force)
        {
            faceUp = true;
            if (animPlayer)
            {
                animPlayer.Action("Play_reveal");
                Jukebox.Inst.PlaySFX("SFX_cardPlace", Random.Range(0.85f, 1.15f));
            }
        }
    }

    /// <summary>
    /// Hides the card if face up.
    /// </summary>
    public void Hide()
    {
        // Unlike the reverse path in Flip, hiding here also plays the place sound.
        if (faceUp)
        {
            faceUp = false;
            if (animPlayer)
            {
                animPlayer.Action("Play_reverseReveal");
                Jukebox.Inst.PlaySFX("SFX_cardPlace", Random.Range(0.85f, 1.15f));
            }
        }
    }

    /// <summary>
    /// Resets the special card anim.
    /// </summary>
    public void ResetSpecialCardAnim()
    {
        // Removes overlays according to cardType. Each branch sends that overlay's Off action and
        // deactivates the overlay and its parent, but only while the overlay is active. A Normal
        // card clears leftovers of both trap and dynamite. Wild, bonus, fire tiki and volcano
        // types match no branch and nothing changes.
        if (cardType == CardType.Normal)
        {
            if (hazardTrapGO.activeSelf)
            {
                animPlayer.Action("Play_trapOff");
                hazardTrapGO.SetActive(false);
                hazardTrapGO.transform.parent.gameObject.SetActive(false);
            }

            if (hazardDynamiteGO.activeSelf)
            {
                animPlayer.Action("Play_dynamiteOff");
                hazardDynamiteGO.SetActive(false);
                hazardDynamiteGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.HazardDynamite)
        {
            if (hazardDynamiteGO.activeSelf)
            {
                animPlayer.Action("Play_dynamiteOff");
                hazardDynamiteGO.SetActive(false);
                hazardDynamiteGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.HazardTrap)
        {
            if (hazardTrapGO.activeSelf)
            {
                animPlayer.Action("Play_trapOff");
                hazardTrapGO.SetActive(false);
                hazardTrapGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.HazardShark)
        {
            if (hazardSharkGO.activeSelf)
            {
                animPlayer.Action("Play_sharkOff");
                hazardSharkGO.SetActive(false);
                hazardSharkGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.HazardSharkBait)
        {
            if (hazardSharkBaitGO.activeSelf)
            {
                animPlayer.Action("Play_fishOff");
                hazardSharkBaitGO.SetActive(false);
                hazardSharkBaitGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.HazardBigWave)
        {
            if (hazardBigWaveGO.activeSelf)
            {
                animPlayer.Action("Play_waveOff");
                hazardBigWaveGO.SetActive(false);
                hazardBigWaveGO.transform.parent.gameObject.SetActive(false);
                // Moves the number holder back to z = 0, undoing the big-wave offset.
                if (numberRendererGO)
                {
                    Vector3 lpos = numberRendererGO.transform.localPosition;
                    numberRendererGO.transform.localPosition = new Vector3(lpos.x, lpos.y, 0f);
                }
            }
        }
        else if (cardType == CardType.HazardIce)
        {
            if (hazardIceGO.activeSelf)
            {
                // Stops and destroys the first ParticleSystem found below the card, such as an ice
                // effect copied in by DoPlayIceDisplay, before the ice overlay is hidden.
                ParticleSystem ps = SceneHelper.GetComponentInChildrenIncludingDisabled<ParticleSystem>(this.gameObject);
                if (ps)
                {
                    ps.Stop();
                    SceneHelper.Destroy(ps.gameObject.transform);
                }
                animPlayer.Action("Play_iceOff");
                hazardIceGO.SetActive(false);
                hazardIceGO.transform.parent.gameObject.SetActive(false);
            }

            // The ice front is reset even when the ice overlay was already inactive.
            if (frontRenderer)
            {
                frontRenderer.material = frontMaterial;
                frontRenderer.material.SetTexture("_MainTex", cardFronts[0]);
            }
        }
        else if (cardType == CardType.HazardMultiLock)
        {
            if (hazardMultiLock != null && hazardMultiLock.gameObject.activeSelf)
            {
                hazardMultiLock.EnableMultiLockGOs(false);
            }
        }
        else if (cardType == CardType.HazardCrystal)
        {
            if (hazardCrystal != null && hazardCrystal.gameObject.activeSelf)
            {
                hazardCrystal.EnableCrystalHazardGOs(false);
            }
        }
        else if (cardType == CardType.TikiGolden)
        {
            if (tikiGoldenGO && tikiGoldenGO.activeSelf)
            {
                animPlayer.Action("Play_goldenMaskOff");
                tikiGoldenGO.SetActive(false);
                tikiGoldenGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.TikiRed)
        {
            if (tikiRedCardGO && tikiRedCardGO.activeSelf)
            {
                animPlayer.Action("Play_tikiRedOff");
                tikiRedCardGO.SetActive(false);
                tikiRedCardGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.TikiBlack)
        {
            if (tikiBlackCardGO && tikiBlackCardGO.activeSelf)
            {
                animPlayer.Action("Play_tikiBlackOff");
                tikiBlackCardGO.SetActive(false);
                tikiBlackCardGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.TikiVolcano)
        {
            if (tikiVolcanoGO && tikiVolcanoGO.activeSelf)
            {
                animPlayer.Action("Play_volcanoOff");
                tikiVolcanoGO.SetActive(false);
                tikiVolcanoGO.transform.parent.gameObject.SetActive(false);
            }
        }
        else if (cardType == CardType.TikiBlossom)
        {
            if (tikiBlossomGO && tikiBlossomGO.activeSelf)
            {
                animPlayer.Action("Play_flowerBlossomOff");
                tikiBlossomGO.SetActive(false);
                tikiBlossomGO.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    public void ResetHazardCardFront()
    {
        if (frontRenderer)
        {
            // Only these four types get frontMaterial and slot 0 back. Every other type keeps its
            // current front.
            if ((cardType == CardType.HazardShark)
            || (cardType == CardType.HazardSharkBait)
            || (cardType == CardType.HazardBigWave)
            || (cardType == CardType.HazardIce))
            {
                frontRenderer.material = frontMaterial;
                frontRenderer.material.SetTexture("_MainTex", cardFronts[0]);
            }
        }
    }

    public void FaceUpSlideBackThenHide()
    {
        // faceUp is set true first. Black, red, golden and volcano tikis run their own vanish
        // sequences, each of which also sends the slide-hide action. Every other type sends
        // slide-hide alone.
        faceUp = true;
        if (this.cardType == CardType.TikiBlack)
        {
            PlayBlackCardVanish();
        }
        else if (this.cardType == CardType.TikiRed)
        {
            PlayRedCardVanish();
        }
        else if (this.cardType == CardType.TikiGolden)
        {
            PlayTikiGoldenVanish();
        }
        else if (this.cardType == CardType.TikiVolcano)
        {
            PlayTikiVolcanoVanish();
        }
        else {
            animPlayer.Action("Play_faceUpSlideHide");
        }
    }

    public void FaceUpSlideBackThenHideReverse()
    {
        // Keeps faceUp true and sends only the reverse slide, with no tiki handling.
        faceUp = true;
        if (animPlayer)
        {
            animPlayer.Action("Play_faceUpSlideHideReverse");
        }
    }

    /// <summary>
    /// Peaks to waste anim effect.
    /// </summary>
    /// <param name="xDiff">Xs diff.</param>
    public void PlayPeakToWasteAnim(float xDiff, bool toFaceUp = true)
    {
        // A horizontal offset beyond 0.25 either way picks the clockwise or the counter-clockwise
        // spin. Inside -0.25 to 0.25 no action plays, yet faceUp still takes toFaceUp. Example:
        // xDiff -0.4 plays the CCW spin, and xDiff 0.1 plays nothing.
        if (animPlayer)
        {
            if (xDiff > 0.25f)
                animPlayer.Action("Play_peakToWasteSpin");
            else if (xDiff < -0.25f)
                animPlayer.Action("Play_peakToWasteSpinCCW");

            faceUp = toFaceUp;
        }
    }

    /// <summary>
    /// Plays the end-game celebration or defeat animation based on arguments.
    /// </summary>
    /// <param name="won">If set to <c>true</c> then the card performs victory wiggle animation. Otherwise, performs a defeat flail or spaz attack</param>
    public void PlayGameEndAnim(bool won, bool fast = false)
    {
        if (animPlayer)
        {
            // The player is enabled and unpaused before the end action, so a disabled or paused
            // player still plays it.
            animPlayer.enabled = true;  // I'm not sure why; the first card in the list was for some reason getting disabled during End Game animations
            animPlayer.isPaused = false;
            if (won)
            {
                if (faceUp)
                {
                    animPlayer.Action("Play_celebrating1");
                }
                else
                {
                    animPlayer.Action("Play_celebrating2");
                }
                Jukebox.Inst.PlaySFX("SFX_unDeal_win");
            }
            else
            {
                // A loss picks at random, half the time each, between two actions for the current
                // side. fast swaps in the fast versions of losing4, losing1 and losing3; losing2
                // has only one speed.
                if (faceUp)
                {
                    if (Random.value < 0.5f)
                    {
                        animPlayer.Action("Play_losing2");
                    }
                    else
                    {
                        animPlayer.Action(fast ? "Play_losing4fast" : "Play_losing4");
                    }
                }
                else
                {
                    if (Random.value < 0.5f)
                    {
                        animPlayer.Action(fast ? "Play_losing1fast" : "Play_losing1");
                    }
                    else
                    {
                        animPlayer.Action(fast ? "Play_losing3fast" : "Play_losing3");
                    }
                }
                Jukebox.Inst.PlaySFX("SFX_unDeal_lose");
            }
        }
    }

    /// <summary>
    /// A flag object the caller can poll. done turns true when the drop or the attack reaches its
    /// hit point or is cut short.
    /// </summary>
    public class PlayDropTopWasteAnimResults
    {
        public bool done;
    }

    /// <summary>
    /// Plays token flail animation for losers.
    /// </summary>
    public CoroutineHandle PlayDropTopWasteAnim(Card towardVictimCard = null, PlayDropTopWasteAnimResults results = null)
    {
        // Without a victim the card plays losing2, reports done at once and returns null. With a
        // victim the attack runs as a sequence and its handle is returned. Without an animation
        // player nothing starts, null is returned and results is left untouched.
        if (animPlayer)
        {
            if (towardVictimCard == null)
            {
                animPlayer.Action("Play_losing2");
                
                if (results != null) results.done = true;
            }
            else
            {
                return UpdateMgr.Inst.StartSequence(null, DoPlayAttack(towardVictimCard, results));
            }
        }

        return null;
    }

    /// <summary>
    /// Performs the animation for a trap projectile moving from surprise to the victim topWasteCard.
    /// </summary>
    /// <returns>The attack.</returns>
    /// <param name="victim">Victim.</param>
    private IEnumerator DoPlayAttack(Card victim, PlayDropTopWasteAnimResults results)
    {
        // The victim card can be destroyed before this anim is done, so check to make sure this card isn't destroyed...
        if (!gameObject.activeInHierarchy)
        {
            // A card already inactive when the sequence starts reports done and ends without
            // moving.
            if (results != null)
                results.done = true;
            yield break;
        }

        // The path first moves the card 0.5 lower in z, then flies it to the victim's position.
        // The lift lasts 0.2 seconds, with f rising by deltaTime / 0.2 each frame while x and y
        // stay fixed.
        Vector3 startPos = root.position;
        Vector3 targetPos = victim.root.position;
        Vector3 intermediatePos = startPos;
        intermediatePos.z -= 0.5f;

        {
        		float duration = .2f;
			for (float f = 0f; f < 1f; f += Time.deltaTime / duration)
            {
                root.position = new Vector3(startPos.x, startPos.y, MathUtil.Lerp(startPos.z, intermediatePos.z, Interpolator.SlowToLinear(f)));
                yield return null;
            }
        }

        // The lifted position becomes the start of the flight.
        startPos = intermediatePos;

        if (animPlayer)
        {
            Jukebox.Inst.PlaySFX("SFX_flyBy");
            animPlayer.Action("Play_trapSpin");
        }

        // Move board card towards hitting the card we hit. The further away the card, the faster the projectile will take to reach it.
        float ks_speedScale = (startPos - targetPos).magnitude;
        // Flight speed depends on distance. The distance, taken over the 2 to 6 range with
        // clamping, becomes a scale from 0.375 to 1.25, and moveRate is its inverse, so t advances
        // faster toward near targets. Example: distance 4 gives a scale of 0.8125 and a moveRate
        // of about 1.23; distance 1 clamps to 0.375 and a moveRate of about 2.67.
        ks_speedScale = MathUtil.RescaleClamped(ks_speedScale, 2f, 6f, 1.5f/ 4f, 5f/4f);
        float moveRate = 1f / ks_speedScale;
        // The first phase runs until t passes 0.8/6, about 0.133. x and z ease with SlowToFast
        // while y follows t linearly. The card's active state is checked after each frame, so a
        // card taken out mid-flight reports done and stops.
        const float k_t0 = 0.8f/6f;
        float t = 0f;
        while (t < k_t0)
        {
            float tf = Interpolator.SlowToFast(t);
            float yt = t;
            float zt = tf;
            root.position = new Vector3(MathUtil.Lerp(startPos.x, targetPos.x, tf), MathUtil.Lerp(startPos.y, targetPos.y, yt), MathUtil.Lerp(startPos.z, targetPos.z, zt));
            yield return null;

            // The victim card can be destroyed before this anim is done, so check to make sure this card isn't destroyed...
            if (!gameObject.activeInHierarchy)
            {
                if (results != null)
                    results.done = true;
                yield break;
            }
            
            t += Time.deltaTime * moveRate;
        }

        // After the first phase a trail is attached: the sprinkler effect when the victim is
        // dynamite, the sparkle effect otherwise. No trail is made when the chosen prefab is
        // unset.
        Transform tParticlePrefab = (victim.cardType == CardType.HazardDynamite) ? TripeaksGlobals.Inst.cardGlobals.sprinklerParticlePrefab
             : TripeaksGlobals.Inst.cardGlobals.sparkleParticlePrefab;
        Transform tParticle = null;

        if (tParticlePrefab)
        {
            // Parenting the trail to root at zero local offset and rotation makes it follow this
            // card.
            tParticle = SceneHelper.Duplicate(tParticlePrefab) as Transform;
            tParticle.parent = root;
            tParticle.localPosition = Vector3.zero;
            tParticle.localRotation = Quaternion.identity;
        }

        // The second phase runs to t = 0.95, with z now on SlowToSlow.
        while (t < .95f)
        {
            float tf = Interpolator.SlowToFast(t);
            float yt = t;
            float zt = Interpolator.SlowToSlow(t);
            root.position = new Vector3(MathUtil.Lerp(startPos.x, targetPos.x, tf), MathUtil.Lerp(startPos.y, targetPos.y, yt), MathUtil.Lerp(startPos.z, targetPos.z, zt));
            yield return null;

            t += Time.deltaTime * moveRate;
        }

        // done is reported at the hit point, before the follow-through, so a waiting caller can go
        // on while this card is still moving.
        if (results != null)
            results.done = true;

        // The victim's type picks the clearing effect. Trap and dynamite start their vanish
        // sequences. For multi-lock, this attacking card bursts into a sparkle at its own position
        // and is hidden at once. Other types get no effect here.
        if (victim.cardType == CardType.HazardTrap)
        {
            victim.PlayTrapVanish();
        }
        else if (victim.cardType == CardType.HazardDynamite)
        {
            victim.PlayDynamiteVanish();
        }
        else if (victim.cardType == CardType.HazardMultiLock)
        {
            //hide it!
            GlobalParticleSystems.Inst.EmitAt(GlobalParticleSystems.Inst.cardVanishSparkle,
                                              transform.position,
                                              animPlayer.gameObject.transform.rotation);
            SetVisible(false);
        }

        // The follow-through applies the same interpolation while t goes from 0.95 up to 4. At a
        // moveRate of 1.23 that takes about 2.5 seconds; then the trail is destroyed and this card
        // is hidden.
        while (t < 4f)
        {
            float tf = Interpolator.SlowToFast(t);
            float yt = t;
            float zt = Interpolator.SlowToSlow(t);
            root.position = new Vector3(MathUtil.Lerp(startPos.x, targetPos.x, tf), MathUtil.Lerp(startPos.y, targetPos.y, yt), MathUtil.Lerp(startPos.z, targetPos.z, zt));
            yield return null;

            t += Time.deltaTime * moveRate;
        }
        if (tParticle)
        {
        	Destroy(tParticle.gameObject);
        }
        // Hiding deactivates the GameObject, which also triggers OnDisable's abort of any running
        // animation.
        SetVisible(false);
    }

    /// <summary>
    /// Plays trap card display animation.
    /// </summary>
    public void PlayTrapDisplay()
    {
        // The sequence handle is not returned, unlike PlayTrapVanish, so a caller cannot wait on
        // the display.
        UpdateMgr.Inst.StartSequence(DoPlayTrapDisplay());
    }

    /// <summary>
    /// Sequence that performs the trap card display animation.
    /// </summary>
    /// <returns>The play trap display.</returns>
    IEnumerator DoPlayTrapDisplay()
    {
        // Display pattern shared by most overlays: turn on the overlay and its parent, snap to the
        // Off pose, wait 0.2 seconds, send Display with its sound, wait cardWidthFromCenter (0.3)
        // seconds, then settle into Idle. Without an animation player the overlay stays off.
        if (animPlayer)
        {
            hazardTrapGO.SetActive(true);
            hazardTrapGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_trapOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_trapDisplay");
            Jukebox.Inst.PlaySFX("SFX_trapOn");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_trapIdle");
        }
    }

    /// <summary>
    /// Plays trap vanish animation.
    /// </summary>
    public CoroutineHandle PlayTrapVanish()
    {
        return UpdateMgr.Inst.StartSequence(DoPlayTrapVanish());
    }

    /// <summary>
    /// Sequence that performs trap card vanish animation.
    /// </summary>
    /// <returns>The play trap vanish.</returns>
    IEnumerator DoPlayTrapVanish()
    {
        // After the vanish action and 0.3 seconds the overlay is hidden, and SetHazardCard(false)
        // restores normal visuals and cardType Normal. That branch reads the stored cardType, not
        // the type passed here.
        if (animPlayer)
        {
            animPlayer.Action("Play_trapVanish");
            Jukebox.Inst.PlaySFX("SFX_trapOff");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            hazardTrapGO.SetActive(false);
            hazardTrapGO.transform.parent.gameObject.SetActive(false);
            SetHazardCard(false, CardType.HazardTrap);
        }
    }


    /// <summary>
    /// Plays the dynamite display animation.
    /// </summary>
    public void PlayDynamiteDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayDynamiteDisplay());
    }

    /// <summary>
    /// Sequence that performs the dynamite display animation.
    /// </summary>
    /// <returns>The play dynamite display.</returns>
    IEnumerator DoPlayDynamiteDisplay()
    {
        // Display and Idle are sent in the same frame with no wait between them, unlike the other
        // overlays.
        if (animPlayer)
        {
            Jukebox.Inst.PlaySFX("SFX_bombReveal");
            hazardDynamiteGO.SetActive(true);
            hazardDynamiteGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_dynamiteDisplay");
            animPlayer.Action("Play_dynamiteIdle");
            yield return null;
        }
    }

    /// <summary>
    /// Plays the dynamite countdown animation.
    /// </summary>
    public void PlayDynamiteCountdown()
    {
        UpdateMgr.Inst.StartSequence(DoPlayDynamiteCountdown());
    }

    /// <summary>
    /// Sequence that performs the dynamite countdown animation.
    /// </summary>
    /// <returns>The play dynamite countdown.</returns>
    IEnumerator DoPlayDynamiteCountdown()
    {
        if (animPlayer)
        {
            yield return WaitTimer.Wait(0.6f); // Wait for dynamite reveal animation to complete before starting countdown

            // The fuse comes from the cached property. If none was found, a warning is logged and
            // the countdown action still plays.
            if (hazardDynamiteFuseGO == null)
            {
                TPL.Warn("Card.DoPlayDynamiteCountdown hazardDynamiteFuseGO is null");
            }
            else
            {
                hazardDynamiteFuseGO.SetActive(true);
            }
            animPlayer.Action("Play_dynamiteCountdown");
        }
    }

    /// <summary>
    /// Plays the dynamite vanish animation.
    /// </summary>
    public void PlayDynamiteVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayDynamiteVanish());
    }

    /// <summary>
    /// Sequence that performs the dynamite card vanish animation.
    /// </summary>
    /// <returns>The play dynamite vanish.</returns>
    IEnumerator DoPlayDynamiteVanish()
    {
        // Unlike the trap vanish, this sequence does not call SetHazardCard, so cardType stays
        // HazardDynamite and hazardCard stays set. It ends with the Hide action.
        if (animPlayer)
        {
            animPlayer.Action("Play_dynamiteDisplayReverse");
            Jukebox.Inst.PlaySFX("SFX_bombRemoved");
            yield return WaitTimer.Wait(0.5f);
            hazardDynamiteGO.SetActive(false);
            hazardDynamiteGO.transform.parent.gameObject.SetActive(false);
            animPlayer.Action("Play_hide");
        }
    }

    /// <summary>
    /// Plays the shark card display animation.
    /// </summary>
    public void PlaySharkDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlaySharkDisplay());
    }

    /// <summary>
    /// Sequence that performs the shark display animation.
    /// </summary>
    /// <returns>The play shark display.</returns>
    IEnumerator DoPlaySharkDisplay()
    {
        // Follows the trap display pattern with the shark reveal sound.
        if (animPlayer)
        {
            hazardSharkGO.SetActive(true);
            hazardSharkGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_sharkOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_sharkDisplay");
            Jukebox.Inst.PlaySFX("SFX_sharkReveal");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_sharkIdle");
        }
    }

    /// <summary>
    /// Plays the shark bait card display animation.
    /// </summary>
    public void PlaySharkBaitDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlaySharkBaitDisplay());
    }

    /// <summary>
    /// Sequence that performs the shark bait display animation.
    /// </summary>
    /// <returns>The play shark bait display.</returns>
    IEnumerator DoPlaySharkBaitDisplay()
    {
        if (animPlayer)
        {
            hazardSharkBaitGO.SetActive(true);
            hazardSharkBaitGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_fishOff");
            yield return WaitTimer.Wait(0.2f);
            // The bait's reveal sound plays just before Display is sent.
            Jukebox.Inst.PlaySFX("SFX_collectibleReveal");
            animPlayer.Action("Play_fishDisplay");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_fishIdle");
        }
    }

    /// <summary>
    /// Plays the big wave card display animation.
    /// </summary>
    public void PlayBigWaveDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayBigWaveDisplay());
    }

    /// <summary>
    /// Sequence that performs the big wave display animation.
    /// </summary>
    /// <returns>The play big wave display.</returns>
    IEnumerator DoPlayBigWaveDisplay()
    {
        if (animPlayer)
        {
            // The wave sound plays after Idle is sent, not together with Display.
            hazardBigWaveGO.SetActive(true);
            hazardBigWaveGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_waveOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_waveDisplay");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_waveIdle");
            Jukebox.Inst.PlaySFX("SFX_bigwave_reveal");
        }
    }

    #region HazardMultiLock
    /// <summary>
    /// Plays the multi-lock card display animation.
    /// </summary>
    public void PlayMultiLockDisplay()
    {
        // Multi-lock and crystal animations are handed to their components and skipped when the
        // cached lookup found none.
        if (hazardMultiLock)
        {
            hazardMultiLock.PlayMultiLockDisplay();
        }
    }

    /// <summary>
    /// Plays multi-lock card vanish animation.
    /// </summary>
    public void PlayMultiLockVanish()
    {
        if (hazardMultiLock)
        {
            hazardMultiLock.PlayMultiLockVanish();
        }
    }

    /// <summary>
    /// Plays the multi-lock clear animation for the specified index.
    /// </summary>
    /// <param name="index">Index of multi-lock token to clear.</param>
    public void PlayClearMultiLockSingle(int index, ColorType color)
    {
        if (hazardMultiLock)
        {
            // index and color pass straight to the component.
            hazardMultiLock.PlayClearMultiLockSingle(index, color);
        }
    }
    #endregion

    #region HazardCrystal

    /// <summary>
    /// Plays the crystal display animation
    /// </summary>
    public void PlayCrystalDisplay()
    {
        if (hazardCrystal)
        {
            hazardCrystal.PlayCrystalHazardDisplay();
        }
    }

    /// <summary>
    /// Plays the Crystal vanish animation of the card
    /// </summary>
    public void PlayCrystalVanish()
    {
        if (hazardCrystal)
        {
            hazardCrystal.PlayCrystalHazardVanish();
        }
    }

    /// <summary>
    /// Plays a single clear animation based on the suit of the target.
    /// </summary>
    /// <param name="suit"></param>
    public void PlayClearCrystalSingle(Suit suit, bool logicOnly = false)
    {
        if (hazardCrystal != null)
        {
            // logicOnly passes through to the crystal component.
            hazardCrystal.PlayClearCrystalHazardSingle(suit, logicOnly);
        }
    }
    #endregion

    public void PlayIceDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayIceDisplay());
    }

    IEnumerator DoPlayIceDisplay()
    {
        // Needs both ice effect templates. It turns on the overlay and copies both effects under
        // the card, keeping their local transforms. It then follows the display pattern, with the
        // ice sound sent before the first wait.
        if (animPlayer && fxIceDisplayGO && fxIceVanishGO)
        {
            hazardIceGO.SetActive(true);
            hazardIceGO.transform.parent.gameObject.SetActive(true);
            GameObject psDisplay = SceneHelper.Duplicate<GameObject>(fxIceDisplayGO);
            psDisplay.transform.SetParent(gameObject.transform, false);
            GameObject psVanish = SceneHelper.Duplicate<GameObject>(fxIceVanishGO);
            psVanish.transform.SetParent(gameObject.transform, false);
            animPlayer.Action("Play_iceOff");
            Jukebox.Inst.PlaySFX("SFX_hazardIceOn");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_iceDisplay");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_iceIdle");
        }
    }

    public CoroutineHandle PlayIceVanish()
    {
        return UpdateMgr.Inst.StartSequence(DoPlayIceVanish());
    }

    IEnumerator DoPlayIceVanish()
    {
        // Stops and destroys the first ParticleSystem found below the card and plays the ice sound
        // at a pitch from 0.95 to 1.05. A fresh copy of the vanish effect is spawned and removed
        // after 0.8 seconds. The overlay is then hidden and the hazard ends through
        // SetHazardCard(false).
        if (animPlayer && fxIceVanishGO)
        {
            animPlayer.Action("Play_iceVanish");
            Jukebox.Inst.PlaySFX("SFX_hazardIceOff", Random.Range(0.95f, 1.05f));

            ParticleSystem psDisplay = SceneHelper.FastGetComponentInChildren<ParticleSystem>(this.gameObject);
            if (psDisplay)
            {
                psDisplay.Stop();
                SceneHelper.Destroy(psDisplay.gameObject.transform);
            }
            GameObject psVanish = SceneHelper.Duplicate<GameObject>(fxIceVanishGO);
            psVanish.transform.SetParent(gameObject.transform, false);
            yield return WaitTimer.Wait(0.8f);
            SceneHelper.Destroy(psVanish.transform);
            hazardIceGO.SetActive(false);
            hazardIceGO.transform.parent.gameObject.SetActive(false);
            SetHazardCard(false, CardType.HazardIce);
        }
    }

    public void PlayFireDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayFireDisplay());
    }

    IEnumerator DoPlayFireDisplay()
    {
        // Needs the animation player, the fire overlay and both effect templates. TikiCardReset
        // first turns off any other tiki. After Off, Display and the 0.3-second wait, the display
        // effect is copied under the card and the vanish effect under tikiFireGO.
        if (animPlayer != null && tikiFireGO && fxFireDisplayGO && fxFireVanishGO)
        {
            TikiCardReset();
            tikiFireGO.SetActive(true);
            tikiFireGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_fireOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_fireDisplay");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            {
                GameObject psDisplay = SceneHelper.Duplicate<GameObject>(fxFireDisplayGO);
                psDisplay.transform.SetParent(gameObject.transform, false);
                GameObject psVanish = SceneHelper.Duplicate<GameObject>(fxFireVanishGO);
                psVanish.transform.SetParent(tikiFireGO.transform, false);

                animPlayer.Action("Play_fireIdle");
                Jukebox.Inst.PlaySFX("SFX_volcano");
            }
        }
    }

    public void PlayFireCardVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayFireCardVanish());
    }

    IEnumerator DoPlayFireCardVanish()
    {
        // Deactivates and destroys the first ParticleAnimator under tikiFireGO, such as the copy
        // DoPlayFireDisplay parented there. The fire overlay itself stays active.
        if (tikiFireGO)
        {
            ParticleAnimator psVanish = SceneHelper.FastGetComponentInChildren<ParticleAnimator>(tikiFireGO);
            if (psVanish)
            {
                psVanish.gameObject.SetActive(false);
                SceneHelper.Destroy(psVanish.gameObject.transform);
            }
            yield return null;
        }
    }

    #region Tiki cards

    /// <summary>
    /// Reset all tiki cards to default
    /// </summary>
    public void TikiCardReset()
    {
        // Only the tiki objects themselves are turned off, not their parents, and unassigned
        // entries are skipped. Each tiki display calls this first, so only one tiki overlay is
        // active at a time.
        GameObject[] tikiCards = { tikiBlackCardGO, tikiRedCardGO, tikiGoldenGO, tikiVolcanoGO, tikiBlossomGO, tikiFireGO };
        foreach (GameObject tikiCard in tikiCards)
        {
            if (tikiCard != null)
                tikiCard.SetActive(false);
        }
    }
    #region blackTikiCard

    /// <summary>
    /// Plays black tiki card display animation
    /// </summary>
    public void PlayBlackCardDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayBlackCardDisplay());
    }

    /// <summary>
    /// perform the black tiki card display animation
    /// </summary>
    /// <returns> yield coroutine </returns>
    IEnumerator DoPlayBlackCardDisplay()
    {
        // Tiki display pattern: reset the other tikis, turn on this overlay and its parent, send
        // Off, wait 0.2 seconds, send Display with the tiki sound, wait 0.3 seconds, send Idle.
        if (animPlayer != null)
        {
            TikiCardReset();
            tikiBlackCardGO.SetActive(true);
            tikiBlackCardGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_tikiBlackOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_tikiBlackDisplay");
            Jukebox.Inst.PlaySFX("SFX_tikiCard");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_tikiBlackIdle");

        }
    }

    /// <summary>
    /// Plays black tiki card vanish animation
    /// </summary>
    public void PlayBlackCardVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayBlackCardVanish());
    }

    /// <summary>
    /// Performs the black tiki card vanish animation
    /// </summary>
    /// <returns></returns>
    IEnumerator DoPlayBlackCardVanish()
    {
        if (animPlayer)
        {
            // Slide-hide and the reverse display are sent together. After 0.5 seconds the overlay
            // and its parent go off and the card is sent Hide. cardType keeps its value.
            animPlayer.Action("Play_faceUpSlideHide");
            animPlayer.Action("Play_tikiBlackDisplayReverse");
            yield return WaitTimer.Wait(0.5f);
            tikiBlackCardGO.SetActive(false);
            tikiBlackCardGO.transform.parent.gameObject.SetActive(false);
            animPlayer.Action("Play_hide");
        }
    }
    
    #endregion

    #region redTikiCard

    /// <summary>
    /// plays red tiki card display animation
    /// </summary>
    public void PlayRedCardDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayRedCardDisplay());
    }

    /// <summary>
    /// performs the red tiki card animation
    /// </summary>
    /// <returns> yield return coroutine</returns>
    IEnumerator DoPlayRedCardDisplay()
    {
        if (animPlayer != null)
        {
            TikiCardReset();
            tikiRedCardGO.SetActive(true);
            tikiRedCardGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_tikiRedOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_tikiRedDisplay");
            Jukebox.Inst.PlaySFX("SFX_tikiCard");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_tikiRedIdle");

        }
    }

    /// <summary>
    /// plays red tiki card vanish animation
    /// </summary>
    public void PlayRedCardVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayRedCardVanish());
    }

    /// <summary>
    /// performs the red tiki card vanish animation
    /// </summary>
    /// <returns> yield return coroutine </returns>
    IEnumerator DoPlayRedCardVanish()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_faceUpSlideHide");
            animPlayer.Action("Play_tikiRedDisplayReverse");
            yield return WaitTimer.Wait(0.5f);
            tikiRedCardGO.SetActive(false);
            tikiRedCardGO.transform.parent.gameObject.SetActive(false);
            animPlayer.Action("Play_hide");
        }
    }
    #endregion

    #region goldenTikiCard
    /// <summary>
    /// plays golden tiki card display animation
    /// </summary>
    public void PlayTikiGoldenDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayTikiGoldenDisplay());
    }

    /// <summary>
    /// performs the golden tiki card animation
    /// </summary>
    /// <returns>yield return animation </returns>
    IEnumerator DoPlayTikiGoldenDisplay()
    {
        if (animPlayer)
        {
            TikiCardReset();
            tikiGoldenGO.SetActive(true);
            tikiGoldenGO.transform.parent.gameObject.SetActive(true);
            animPlayer.Action("Play_goldenMaskOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_goldenMaskDisplay");
            Jukebox.Inst.PlaySFX("SFX_tikiCard");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_goldenMaskIdle");

        }
    }

    /// <summary>
    /// plays golden tiki vanish animation
    /// </summary>
    public void PlayTikiGoldenVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayTikiGoldenVanish());
    }

    /// <summary>
    /// performs golden tiki vanish animation
    /// </summary>
    /// <returns>yield to coroutine</returns>
    IEnumerator DoPlayTikiGoldenVanish()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_faceUpSlideHide");
            animPlayer.Action("Play_goldenMaskDisplayReverse");
            yield return WaitTimer.Wait(0.5f);
            if (tikiGoldenGO)
            {
                tikiGoldenGO.SetActive(false);
                tikiGoldenGO.transform.parent.gameObject.SetActive(false);
            }
            animPlayer.Action("Play_hide");  
            animPlayer.Action("wat");
        }
    }
    #endregion

    #region volcanoTikiCard

    /// <summary>
    /// plays volcano tiki card display animation
    /// </summary>
    public void PlayVolcanoDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayVolcanoDisplay());
    }

    /// <summary>
    /// play the volcano tiki card animation
    /// </summary>
    /// <returns> yields a coroutine</returns>
    IEnumerator DoPlayVolcanoDisplay()
    {
        // The volcano display requires tikiVolcanoGO and turns on the parent before the child. It
        // ends on Display, with no idle action and no sound.
        if (animPlayer && tikiVolcanoGO != null)
        {
        	TikiCardReset();
        	tikiVolcanoGO.transform.parent.gameObject.SetActive(true);
			tikiVolcanoGO.SetActive(true);
            animPlayer.Action("Play_volcanoOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_volcanoDisplay");
        }
    }

    /// <summary>
    /// plays volcano tiki card vanish animation
    /// </summary>
    public void PlayTikiVolcanoVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayTikiVolcanoVanish());
    }

    /// <summary>
    /// plays volcano tiki vanish animation
    /// </summary>
    /// <returns>yield to animator</returns>
    IEnumerator DoPlayTikiVolcanoVanish()
    {
        if (animPlayer)
        {
            animPlayer.Action("Play_faceUpSlideHide");
            animPlayer.Action("Play_volcanoDisplayReverse");
            yield return WaitTimer.Wait(0.5f);
            tikiVolcanoGO.SetActive(false);
            tikiVolcanoGO.transform.parent.gameObject.SetActive(false);
            animPlayer.Action("Play_hide");
        }
    }
    #endregion
	
	#region flowerBlossomTiki
	/// <summary>
    /// Plays Blossom tiki card display animation.
    /// </summary>
    public void PlayFlowerBlossomDisplay()
    {
        UpdateMgr.Inst.StartSequence(DoPlayFlowerBlossomDisplay());
    }

    /// <summary>
    /// Performs the blossom tiki card display animation sequence.
    /// </summary>
    IEnumerator DoPlayFlowerBlossomDisplay()
    {
        if (animPlayer)
        {
        	// The blossom overlay is optional here; Off, Display and Idle are sent even when it is
        	// unassigned.
        	TikiCardReset(); 
        	if (tikiBlossomGO != null)
        	{
				tikiBlossomGO.SetActive(true);
            	tikiBlossomGO.transform.parent.gameObject.SetActive(true);
            }
			animPlayer.Action("Play_flowerBlossomOff");
            yield return WaitTimer.Wait(0.2f);
            animPlayer.Action("Play_flowerBlossomDisplay");
            Jukebox.Inst.PlaySFX("SFX_flower");
            yield return WaitTimer.Wait(cardWidthFromCenter);
            animPlayer.Action("Play_flowerBlossomIdle");
        }
    }

    /// <summary>
    /// Plays the Blossom tiki card vanish animation.
    /// </summary>
    public void PlayFlowerBlossomVanish()
    {
        UpdateMgr.Inst.StartSequence(DoPlayFlowerBlossomVanish());
    }

    /// <summary>
    /// Performs the Blossom tiki card vanish animation sequence.
    /// </summary>
    IEnumerator DoPlayFlowerBlossomVanish()
    {
        if (animPlayer)
        {
        	// The no-victim drop, which plays losing2, is started before the blossom display is
        	// reversed.
        	PlayDropTopWasteAnim();
            animPlayer.Action("Play_flowerBlossomDisplayReverse");
            yield return WaitTimer.Wait(0.5f);
            if (tikiBlossomGO !=null)
            {
            	tikiBlossomGO.SetActive(false);
            	tikiBlossomGO.transform.parent.gameObject.SetActive(false);
            }
            animPlayer.Action("Play_hide");
        }
    }
	#endregion
	#endregion

    /// <summary>
    /// Sets the visibility state of the card.
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void SetVisible(bool show)
    {
        // The GameObject is toggled only when show differs from the stored flag. Activations done
        // elsewhere do not update the flag, so SetVisible(true) on a card still flagged visible
        // leaves its GameObject as it is.
        if (visible != show)
        {
            visible = show;
            gameObject.SetActive(show);
        }
    }

#region Responders
    
    // IXVIRO Event Handlers
    public void Invis(Ixviro.V1_0.Dispatcher sender)
    {
        // Dispatcher handler that hides every card except a wild one.
        if (cardType != CardType.Wild)
        {
            SetVisible(false);
        }
    }

#endregion
    
    /// <summary>
    /// shows the face of the card. 
    /// optimized: overwritten with Reverse option (HideFace()), see below
    /// </summary>
    public void ShowFace()
    {
        // Only the children named numbers and suits are toggled, not the holder objects. HideFace
        // does the exact reverse.
        if(numberRendererGO)
            numberRendererGO.transform.FindChild("numbers").gameObject.SetActive(true);
        if(suitRendererGO)
            suitRendererGO.transform.FindChild("suits").gameObject.SetActive(true);
    }   

    /// <summary>
    /// hides the face of the card
    /// optimized: activate/deactivate all childs got slow, 
    /// activate/deactivate their 2 childs instead
    /// </summary>
    public void HideFace()
    {
        if (numberRendererGO)
            numberRendererGO.transform.FindChild("numbers").gameObject.SetActive(false);
        if (suitRendererGO)
            suitRendererGO.transform.FindChild("suits").gameObject.SetActive(false);
    }
    
}
