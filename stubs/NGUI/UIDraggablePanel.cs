// Stands in for NGUI's UIDraggablePanel: there is no touch input, so presses, drags and scrolls move nothing.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
    public void Press(bool pressed)
    {
    }

    public void Drag()
    {
    }

    public void Scroll(float delta)
    {
    }
}
