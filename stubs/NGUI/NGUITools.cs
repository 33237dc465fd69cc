// Stands in for NGUI's NGUITools: its helpers on the engine stand-in's objects.
using UnityEngine;

public static class NGUITools
{
    public static T[] FindActive<T>() where T : Component
    {
        return Object.FindObjectsOfType(typeof(T)) as T[];
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            Transform t = go.transform.parent;
            while (t != null && comp == null)
            {
                comp = t.gameObject.GetComponent<T>();
                t = t.parent;
            }
        }
        return comp;
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0, imax = t.childCount; i < imax; ++i)
        {
            SetLayer(t.GetChild(i).gameObject, layer);
        }
    }

    public static void Destroy(Object obj)
    {
        if (obj != null)
        {
            GameObject go = obj as GameObject;
            if (go != null) go.transform.parent = null;
            Object.Destroy(obj);
        }
    }

    public static bool GetActive(GameObject go)
    {
        return go && go.activeInHierarchy;
    }

    // "RRGGBB" at offset.
    public static Color ParseColor(string text, int offset)
    {
        int r = (NGUIMath.HexToDecimal(text[offset]) << 4) | NGUIMath.HexToDecimal(text[offset + 1]);
        int g = (NGUIMath.HexToDecimal(text[offset + 2]) << 4) | NGUIMath.HexToDecimal(text[offset + 3]);
        int b = (NGUIMath.HexToDecimal(text[offset + 4]) << 4) | NGUIMath.HexToDecimal(text[offset + 5]);
        float f = 1f / 255f;
        return new Color(f * r, f * g, f * b);
    }

    public static string EncodeColor(Color c)
    {
        int i = 0xFFFFFF & (NGUIMath.ColorToInt(c) >> 8);
        return i.ToString("X6");
    }
}
