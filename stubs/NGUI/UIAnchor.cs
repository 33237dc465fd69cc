// Stands in for NGUI's UIAnchor: holds the panel it anchors to.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
    public UIPanel panelContainer;
}
