// Stands in for NGUI's UIPanel: holds its alpha and clip range; no drawing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
    public Vector4 clipRange = Vector4.zero;
}
