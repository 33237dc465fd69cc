// Stands in for NGUI's UIRoot: holds its manual height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}
