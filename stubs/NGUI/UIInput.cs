// Stands in for NGUI's UIInput: holds its text.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public string text = "";
}
