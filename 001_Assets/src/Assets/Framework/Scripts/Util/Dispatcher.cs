/*
 * Runs actions from a scene singleton's frame loop. Invoke calls an action at once. Queue stores
 * it to run on a later Update, optionally after a delay in seconds. Each Update takes a snapshot
 * of the queue and clears it. Actions that are not yet due, or that are queued while the snapshot
 * runs, are handled on a later frame.
 */
using UnityEngine;
using System.Collections.Generic;

namespace IxnoLio.Utils
{ 
  public class Dispatcher : SceneSingleton<Dispatcher>
  {
    System.Collections.Generic.Queue<DispatcherAction> _actionQueue =
      new System.Collections.Generic.Queue<DispatcherAction>();

    /// <summary>
    /// This is a value type, so the accum change made in Update lives only in the dequeued copy. It
    /// persists because that copy is what gets re-enqueued.
    /// </summary>
    struct DispatcherAction
    {
      private System.Action _action;
      private bool _immediate;
      private float _delay;
      private float _accum;

      public DispatcherAction(System.Action action, bool immediate, float delay)
      {
        _action = action;
        _immediate = immediate;
        _delay = delay;
        _accum = 0f;
      }

      public System.Action action { get { return _action; } }
      public bool immediate { get { return _immediate; } }
      public float delay { get { return _delay; } }
      public float accum { get { return _accum; } set { _accum = value; } }
    }

    void Update()
    {
      if (_actionQueue.Count > 0)
      {
        // Copying and then clearing means actions queued while this loop runs land in the emptied
        // queue, not in the one being drained.
        var actions = new System.Collections.Generic.Queue<DispatcherAction>(_actionQueue);
        _actionQueue.Clear();
        while (actions.Count > 0)
        {
          var da = actions.Dequeue();
          // With delay 0.5 and 0.2 s frames, accum reads 0.2, 0.4 and then 0.6, so the action runs
          // on the third Update after queuing. A zero delay runs on the first Update.
          da.accum += Time.deltaTime;
          if (da.accum >= da.delay && da.action != null)
          {
            da.action();
          }
          else
          {
            // Not yet due: because immediate is false for queued entries, this re-enqueues the
            // copy and keeps its accumulated time.
            InvokeInternal(da);
          }
        }
      }
    }

    public static void Invoke(System.Action action)
    {
      // immediate=true makes InvokeInternal call the action synchronously, before Invoke returns.
      SceneSingleton<Dispatcher>.Instance.InvokeInternal(new DispatcherAction(action, true, 0f));
    }

    public static void Queue(System.Action action)
    {
      SceneSingleton<Dispatcher>.Instance.InvokeInternal(new DispatcherAction(action, false, 0f));
    }

    public static void Queue(System.Action action, float delay)
    {
      SceneSingleton<Dispatcher>.Instance.InvokeInternal(new DispatcherAction(action, false, delay));
    }
  
    private void InvokeInternal(DispatcherAction act)
    {
      // Null actions are dropped here for all three entry points, so they never reach the queue.
      if (act.action == null)
      {
        return;
      }

      if (act.immediate)
      {
        act.action();
      }
      else
      {
        _actionQueue.Enqueue(act);
      }
    }
  }
}
