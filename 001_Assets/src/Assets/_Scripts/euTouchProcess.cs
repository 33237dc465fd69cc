/*
 * Follows one touch and the views that accepted its start, forwarding each later move and end to
 * them. Register stores handlers in order and marks the first-to-handle one as current. Move and
 * End visit the current handler first, then the rest in registration order. They pass a flag that
 * stays true only until some view returns true, so at most one view per pass is told it is first.
 * Move also moves the current role to whichever view first claims the move, and clears it when the
 * current view declines.
 */
using UnityEngine;
using System.Collections.Generic;
using Ixviro.V1_0;
using Delegates;

public class euTouchProcess
{
    public int fingerId;
    public Touch touch;
    public Vector3 currentPostion;
    public Vector3 lastPosition;
    public Vector3 startPosition;
    public bool missing = false;

    /// <summary>
    /// Only grows; nothing here removes a handler, so every registered view is offered each move
    /// and end.
    /// </summary>
    List<euBase> handlers = new List<euBase>();
    euBase currentHandler;

    public euTouchProcess(euCanvas[] inCanvases)
    {

    }

    public bool IsHandling(euBase me) 
    {
        return currentHandler == me;
    }

    public void Register(euBase view, bool isFirstToHandle)
    {
        if (isFirstToHandle)
        {
            // A second first-to-handle registration logs an error and replaces the earlier current
            // handler.
            if(currentHandler != null)
            {
                Debug.LogError("??????????");
            }
            currentHandler = view;
        }
        handlers.Add(view);
    }

    bool _Move(Vector3 position, euBase next, bool isFirstToHandle)
    {
        Vector3 nextLocal = next.GetLocalTouchPosition(position);
        bool result = next.HandleTouchMove(this, nextLocal, isFirstToHandle);
        // A view that claims the move while still first becomes current. If the current view
        // declines, the role is cleared and a later claiming view can take it.
        if(result && isFirstToHandle )
        {
            currentHandler = next;
        }
        else if(currentHandler == next)
        {
            currentHandler = null;
        }

        // Once any view accepts, the views after it in the same pass get false.
        if(result == true) isFirstToHandle = false;

        return isFirstToHandle;
    }

    public void Move(Vector3 position)
    {
        currentPostion = position;
        bool isFirstToHandle = true;
        int n = handlers.Count;
        // Copied so the loop still skips the view already visited, even after _Move reassigns
        // currentHandler.
        euBase currentHandler_ = currentHandler;
        if (currentHandler_ != null)
        {
            isFirstToHandle = _Move(position, currentHandler_, isFirstToHandle);
        }
        for (int i = 0; i < n; i++)
        {
            euBase next = handlers[i];
            if (next == currentHandler_)
                continue;
            isFirstToHandle = _Move(position, next, isFirstToHandle);
        }

        lastPosition = position;
    }

    bool _End(Vector3 position, bool cancel, euBase next, bool isFirstToHandle)
    {
        Vector3 nextLocal = next.GetLocalTouchPosition(position);
        if (next.HandleTouchEnd(this, nextLocal, cancel, isFirstToHandle))
        {
            isFirstToHandle = false;
        }
        return isFirstToHandle;
    }

    /// <summary>
    /// Follows the same order as Move but never changes currentHandler.
    /// </summary>
    public void End(Vector3 position, bool cancel)
    {
        bool isFirstToHandle = true;
        int n = handlers.Count;
        euBase currentHandler_ = currentHandler;
        if (currentHandler_ != null)
        {
            isFirstToHandle = _End(position, cancel, currentHandler_, isFirstToHandle);
        }

        for (int i = 0; i < n; i++)
        {
            euBase next = handlers[i];
            if (next == currentHandler_)
                continue;

            isFirstToHandle = _End(position, cancel, next, isFirstToHandle);
        }

        lastPosition = position;
    }
}
