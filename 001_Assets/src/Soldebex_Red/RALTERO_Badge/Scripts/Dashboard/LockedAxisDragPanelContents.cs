/*
 * Passes press, drag and scroll events from this object on to two NGUI draggable panels. For each
 * press it picks one axis, so a drag moves only the horizontal panel or only the vertical one. The
 * axis comes from the first drag delta after a press and is cleared on release. Scroll-wheel input
 * goes only to the vertical panel.
 */
using System;
using UnityEngine;

/// <summary>
/// This class allows a GUI panel to contain another panel(s) which will exclusively scroll vertically
/// or horizontally.
/// </summary>
public class LockedAxisDragPanelContents : MonoBehaviour
{
    #region MemberVariables
    public UIDraggablePanel XdraggablePanel;
    public UIDraggablePanel YdraggablePanel;
    private enum Direction { X, Y };
    /// <summary>
    /// Null until the first drag of a press, and reset on release, so each new gesture picks its
    /// axis again.
    /// </summary>
    private Direction? lockedDirection;
    #endregion

    #region Behaviors
    void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            if (XdraggablePanel != null)
            {
                XdraggablePanel.Press(pressed);
            }

            if (YdraggablePanel != null)
            {
                YdraggablePanel.Press(pressed);
            }
        }

        // This runs even when the component is disabled or inactive, so a release always ends the
        // locked gesture.
        if (!pressed)
        {
            this.lockedDirection = null;
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            if (this.lockedDirection == null)
            {
                // Ties go to X: a delta of (3, 3) locks horizontal, while (2, 5) locks vertical.
                if (Math.Abs(delta.y) > Math.Abs(delta.x))
                {
                    this.lockedDirection = Direction.Y;
                }
                else
                {
                    this.lockedDirection = Direction.X;
                }
            }

            if (this.lockedDirection == Direction.X && this.lockedDirection != null)
            {
                XdraggablePanel.Drag();
            }
            else if (this.lockedDirection == Direction.Y && this.lockedDirection != null)
            {
                YdraggablePanel.Drag();
            }
        }
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject))
        {
            if ( YdraggablePanel != null)
            {
                YdraggablePanel.Scroll(delta);
            }
        }
    }

    #endregion
}
