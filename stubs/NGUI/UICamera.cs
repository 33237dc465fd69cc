// Stands in for NGUI's UICamera: holds the layers it sends events to; no touch input.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public LayerMask eventReceiverMask = -1;
}
