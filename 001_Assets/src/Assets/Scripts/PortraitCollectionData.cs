/*
 * Maps player portrait ids to sprites, and back, for a scene-wide singleton. Awake builds lookups
 * from portraitSprites, with each name and its gold-suffixed name pointing at the same sprite. The
 * getters fall back to the default sprite or to the Facebook id. GetSpriteById hands a sprite to a
 * callback, downloading the Facebook photo when that id is chosen, and CycleSpriteAndPicId steps a
 * picker through defaultSprites.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PortraitCollectionData : MonoBehaviour
{
    public const string DefaultPicId = "default";
    public const string FacebookPicId = "facebook";

    public const string GoldPortaitSuffix = "_gold";

    public static string KEY_NEW_PORTRAIT = "key_new_portrait";

    public UrlToUIImage imgDownloader;

    public Sprite frameSprite;
    public Sprite framePhotoSprite;
    public Sprite frameGoldSprite;
    public Sprite defaultSprite;
    public Material defaultMaterial;
    public Material goldenMaterial;
    public Sprite peleSprite;
    public Sprite giftshopSprite;
    public Sprite travelerSprite;
    public Sprite[] portraitSprites;
    public Sprite[] defaultSprites;

    private Dictionary<string, Sprite> idToPortraitDict;
    private Dictionary<Sprite, string> portraitToIdDict;

    public static PortraitCollectionData Inst;

    private void Awake()
    {
        // Only the first instance becomes Inst, but every instance builds its own dictionaries.
        if (Inst == null)
        {
            Inst = this;
        }

        idToPortraitDict = new Dictionary<string, Sprite>();
        portraitToIdDict = new Dictionary<Sprite, string>();
        foreach (var portraitSprite in portraitSprites)
        {
            if (portraitSprite == null)
                continue;
            // Dictionary.Add throws on a repeated key, so sprite names must be unique, including
            // any name that equals another plus _gold, and a sprite may appear only once.
            idToPortraitDict.Add(portraitSprite.name, portraitSprite);
            idToPortraitDict.Add(portraitSprite.name + GoldPortaitSuffix, portraitSprite);
            portraitToIdDict.Add(portraitSprite, portraitSprite.name);
        }
    }

    public bool HasSprite(Sprite sprite) {
        if (sprite == null)
            return false;
        return portraitToIdDict.ContainsKey(sprite);
    }

    public void CycleSpriteAndPicId(ref string picId, ref Sprite spr) {
        for (var i = 0; i < defaultSprites.Length; i++) {
            // Moves to the next default sprite. From the last one it goes to the Facebook picture
            // if the player has a Facebook id; otherwise the loop ends and the fallback below
            // wraps to the first.
            if (defaultSprites[i].name == picId) {
                if (i == defaultSprites.Length - 1) {
                    if (!string.IsNullOrEmpty(PlayerData.GetPlayerData().facebookId)) {
                        picId = FacebookPicId;
                        spr = null;
                        return;
                    }
                }
                else {
                    picId = defaultSprites[i+1].name;
                    spr = defaultSprites[i+1];
                    return;
                }
            }
        }
        // Also reached when picId matches no default sprite, such as facebook, so the cycle
        // restarts at index 0.
        picId = defaultSprites[0].name;
        spr = defaultSprites[0];
    }

    public string GetIdBySprite(Sprite sprite)
    {
        if (sprite != null)
        {
            if(sprite == defaultSprite)
            {
                return DefaultPicId;
            }
            // Returns the plain name; the gold suffix is never produced here. A sprite that is not
            // found counts as the Facebook picture when a Facebook id exists, and otherwise gives
            // null.
            foreach (var portraitSprite in portraitSprites)
            {
                if (sprite == portraitSprite)
                {
                    return portraitSprite.name;
                }
            }
            if (!string.IsNullOrEmpty(PlayerData.GetPlayerData().facebookId))
            {
                return FacebookPicId;
            }
        }
        return null;
    }


    public Sprite GetSpriteFromId(string id) {
        // Null or unknown ids fall back to defaultSprite; a gold id yields the same sprite as its
        // base name.
        if (id != null && idToPortraitDict.ContainsKey(id))
            return idToPortraitDict[id];
        return defaultSprite;

    }

    public void GetSpriteById(string picId, Delegates.Action<Sprite> handle, string fbId = null)
    {
        if (string.IsNullOrEmpty(picId))
        {
            if (!string.IsNullOrEmpty(fbId))
                picId = FacebookPicId;
            else
                picId = DefaultPicId;
        }

        // The Facebook case calls handle later, from the download callback; the other cases call
        // it immediately.
        switch (picId) {
            case FacebookPicId:
                imgDownloader.GetSprite(FacebookUtil.GetProfileImgUrl(fbId, "square"), (Sprite sprite) => {
                    if (handle != null) handle(sprite);
                });
                break;
            case DefaultPicId:
                if (handle != null) handle(defaultSprite);
                break;
            default:
                if (handle != null) handle(GetSpriteFromId(picId));
                break;
        }
    }


}
