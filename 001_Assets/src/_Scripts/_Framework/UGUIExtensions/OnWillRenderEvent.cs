using System.Collections.Generic;
using UnityEngine;

// Calls the registered actions when one of the renderers is about to be drawn by a camera.
// A registration is known by its token (0: none yet; Register hands one out).
public class OnWillRenderEvent : MonoBehaviour
{
    static int lastToken;

    readonly Dictionary<int, Delegates.Action> actions = new Dictionary<int, Delegates.Action>();

    public static void Register(Renderer[] renderers, Delegates.Action action, ref int token)
    {
        if (token == 0)
        {
            token = ++lastToken;
        }
        foreach (Renderer r in renderers)
        {
            OnWillRenderEvent e = r.GetComponent<OnWillRenderEvent>();
            if (e == null)
            {
                e = r.gameObject.AddComponent<OnWillRenderEvent>();
            }
            e.actions[token] = action;
        }
    }

    public static void Unregister(Renderer[] renderers, Delegates.Action action, int token)
    {
        foreach (Renderer r in renderers)
        {
            OnWillRenderEvent e = r != null ? r.GetComponent<OnWillRenderEvent>() : null;
            Delegates.Action registered;
            if (e != null && e.actions.TryGetValue(token, out registered) && registered == action)
            {
                e.actions.Remove(token);
            }
        }
    }

    void OnWillRenderObject()
    {
        foreach (Delegates.Action action in new List<Delegates.Action>(actions.Values))
        {
            action();
        }
    }
}
