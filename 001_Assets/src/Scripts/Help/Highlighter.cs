/*
 * Dims the screen except over named UI objects by painting a low-resolution mask texture and
 * showing it as the sprite of img. Highlight and FinishHighlight each defer their work one frame
 * through UpdateMgr. The highlight pass re-finds the objects tagged "HighlightTag" and keeps those
 * whose names are listed. It projects their corners to screen pixels and marks the matching texels
 * with highlightColor over a darkColor fill. The texture and the last name list are kept between
 * calls, so asking again for the same set only re-shows the image.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Highlighter : MonoBehaviour
{
    public static Highlighter Inst;

    public GameObject[] highlightingObjs;

    public Image img;
    public Color darkColor;
    public Color highlightColor;

    private Texture2D dynamicTex;

    private string[] prevNames;

    public int textureWidth = 128;
    public int textureHeight = 64;

    void Awake()
    {
        // A second instance logs an error and stays alive, but it does not replace Inst.
        if (Inst == null)
        {
            Inst = this;
        }
        else
        {
            TPL.Error("Duplicated Highlighter in the game!");
            return;
        }
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }

        // The texture is created at runtime with new Texture2D, so it is destroyed here together
        // with its sprite.
        DestroyTexture();
    }

	// Use this for initialization
	void Start ()
    {
        Canvas canvas = GetComponent<Canvas>();
        if (canvas != null)
            canvas.worldCamera = Camera.main;
	}

    // Use arry of string for multiple highlights
    public void Highlight(String[] highlightObjNames)
    {
        // Names are matched exactly against GameObject names; an empty array leaves the whole mask
        // dark.
        UpdateMgr.Inst.StartSequence(DoWaitOneFrameAndHighlight(highlightObjNames));
    }

    IEnumerator DoWaitOneFrameAndHighlight(String[] highlightObjNames)
    {
        // Waiting a frame means objects activated in the calling frame are found by the tag
        // search, which only returns active objects.
        yield return null;

        UpdateHighlightingObjs();

        List<GameObject> hlObjs = GetHighlightingObjs(highlightObjNames);

        // Recreate texture if resolution changed
        if (dynamicTex)
        {
            // A changed textureWidth or textureHeight drops the cached texture, which also forces
            // a full redraw below.
            if (dynamicTex.width != textureWidth || dynamicTex.height != textureHeight)
            {
                DestroyTexture();
            }
        }

        // return if same highlights
        if (dynamicTex != null && IsStringArraySame(prevNames, highlightObjNames))
        {
            // Reuses the existing mask without re-measuring any objects, because the same name
            // set, in any order, was drawn last time.
            img.gameObject.SetActive(true);
            yield break;
        }

        // Get Screen Size
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        // Get Rects of Objects
        Rect[] rects = null;
        if (hlObjs.Count > 0)
        {
            rects = new Rect[hlObjs.Count];
            for (int i = 0; i < hlObjs.Count; ++i)
            {
                Vector3[] fourCorners = new Vector3[4];
                Vector3[] fourScreenCorners = new Vector3[4];
                Vector3[] fourViewCorners = new Vector3[4];

                // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corner
                // 0 is the origin, corner 2 gives the width and corner 1 gives the height.
                hlObjs[i].transform.GetComponent<RectTransform>().GetWorldCorners(fourCorners);

                for (int j = 0; j < fourCorners.Length; ++j)
                {
                    fourViewCorners[j] = Camera.main.WorldToViewportPoint(fourCorners[j]);
                    // Viewport coordinates run from 0 to 1 starting at the bottom-left, so scaling
                    // by the screen size gives pixel positions with the same bottom-left origin as
                    // the texture rows.
                    fourScreenCorners[j] = Vector3.Scale(fourViewCorners[j], new Vector3(Screen.width, Screen.height));
                }

                rects[i] = new Rect(fourScreenCorners[0].x, fourScreenCorners[0].y,
                                    Mathf.Abs(fourScreenCorners[2].x - fourScreenCorners[0].x), Mathf.Abs(fourScreenCorners[1].y - fourScreenCorners[0].y));
            }
        }

        // Create Texture
        if (!dynamicTex)
        {
            dynamicTex = new Texture2D(textureWidth, textureHeight);
        }

        int numPixels = textureWidth * textureHeight;
        Color32[] pixels = new Color32[numPixels];

        // Draw pixels
        for (int i = 0; i < numPixels; ++i)
        {
            // The whole mask starts dark; only the highlighted rectangles are overwritten.
            pixels[i] = darkColor;
        }

        if (rects != null)
        {
            float widthRatio = (float)textureWidth / screenWidth;
            float heightRatio = (float)textureHeight / screenHeight;

            foreach (Rect rect in rects)
            {
                Vector2 min = rect.min;
                Vector2 max = rect.max;

                // Minimums round to nearest and maximums truncate, then all are clamped into the
                // texture. With a 1920x1080 screen and a 128x64 texture, a rect from x 480 to 960
                // maps to columns 32 through 64.
                int xMin = MathUtil.Clamp((int)(min.x * widthRatio + 0.5f), 0, textureWidth-1);
                int yMin = MathUtil.Clamp((int)(min.y * heightRatio + 0.5f), 0, textureHeight - 1);
                int xMax = MathUtil.Clamp((int)(max.x * widthRatio), 0, textureWidth-1);
                int yMax = MathUtil.Clamp((int)(max.y * heightRatio), 0, textureHeight-1);

                for (int y = yMin; y <= yMax; ++y)
                {
                    // Pixels are stored row by row from the bottom, so (x, y) sits at y *
                    // textureWidth + x.
                    int yi = y * textureWidth;
                    for (int x = xMin; x <= xMax; ++x)
                    {
                        pixels[yi + x] = highlightColor;
                    }
                }
            }
        }

        dynamicTex.SetPixels32(pixels);
        // Apply uploads the pixel data; without it the texture would keep showing its old
        // contents.
        dynamicTex.Apply();

        // Create Sprite to UI
        img.sprite = Sprite.Create(dynamicTex, new Rect(0, 0, textureWidth, textureHeight), Vector2.zero);
        img.gameObject.SetActive(true);


        // remember prev names
        prevNames = new string[highlightObjNames.Length];
        Array.Copy(highlightObjNames, prevNames, highlightObjNames.Length);
    }

    void DestroyTexture()
    {
        if (dynamicTex)
        {
            Destroy(dynamicTex);
            dynamicTex = null;
            if (img)
            {
                Destroy(img.sprite);
            }
        }
    }

    public void FinishHighlight()
    {
        UpdateMgr.Inst.StartSequence(DoWaitOneFrameFinishHighlight());
    }

    IEnumerator DoWaitOneFrameFinishHighlight()
    {
        yield return null;

        // Only the image is hidden; the texture and prevNames stay cached for the next Highlight.
        img.gameObject.SetActive(false);
    }

    bool InObjNames(string[] names, string name)
    {
        foreach (string n in names)
        {
            if (n == name)
            {
                return true;
            }
        }
        return false;
    }

    List<GameObject> GetHighlightingObjs(string[] highlightObjNames)
    {
        List<GameObject> hlObjs = new List<GameObject>();
        foreach (GameObject obj in highlightingObjs)
        {
            // Every tagged object with a listed name is included, so several objects sharing one
            // name are all highlighted.
            if (InObjNames(highlightObjNames, obj.name))
            {
                hlObjs.Add(obj);
            }
        }

        return hlObjs;
    }

    void UpdateHighlightingObjs()
    {
        highlightingObjs = GameObject.FindGameObjectsWithTag("HighlightTag");
    }

    /// <summary>
    /// Returns true when both arrays are null, or when their lengths match and each entry of array1
    /// occurs somewhere in array2; order is ignored.
    /// </summary>
    bool IsStringArraySame(string[] array1, string[]array2)
    {
        if (array1 == null && array2 == null)
        {
            return true;
        }
        if (array1 == null || array2 == null)
        {
            return false;
        }

        int array1Count = array1.Length;
        int array2Count = array2.Length;
        if (array1Count != array2Count)
        {
            return false;
        }

        for (int i = 0; i < array1Count; ++i)
        {
            bool matched = false;
            for (int j = 0; j < array2Count; ++j)
            {
                if (array1[i] == array2[j])
                {
                    matched = true;
                    break;
                }
            }

            if (!matched)
            {
                return false;
            }
        }

        return true;
    }
}
