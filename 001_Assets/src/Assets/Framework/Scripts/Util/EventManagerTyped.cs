/*
 * Routes events named by enum values to callbacks taking zero to three arguments. Each enum value
 * becomes a string key built from its name and its type's full name. The scene singleton keeps one
 * handler list per key. Trigger calls every handler for a key immediately, while Schedule and
 * Queue store the event and let Update fire it when its time runs out. Before calling back, each
 * handler checks the argument count and types, and a handler given a lifetime count removes itself
 * after that many successful calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxnoLio.Utils
{ 
  /**
    Semi-typesafe event manager.  Boasts:
      - Subscribe/unsubscribe with typesafe handler.
      - Trigger with typesafe event enum.
      - Automatic handler unsubscription after a lifetime.

    The downside is that parameters are currently not typechecked, as that would require
    significantly more thought and effort than is worth it for what is currently scoped.
    
    Existing 'global' accessors are messy, but work.
  */

  public partial class EventManagerTyped : SceneSingleton<EventManagerTyped>
  {
    /// <summary>
    /// Sentinel count meaning the handler never expires; EnforceLifetime skips the decrement for
    /// this value.
    /// </summary>
    private const int AUTO_UNSUBSCRIBE_UNLIMITED = int.MaxValue;

    // Type-safety, for subscriptions and callbacks
    public interface IHandler
    {
      /// <summary>
      /// Full key produced by FullName; AddHandler, GetHandlers and RemoveHandler group handlers
      /// under it.
      /// </summary>
      string eventName { get; }
      bool Handle(object[] parameters);
      /// <summary>
      /// AddHandler uses this to reject a duplicate subscription, and RemoveHandler uses it to find
      /// what to delete.
      /// </summary>
      bool Same(IHandler other);
      /// <summary>
      /// AddHandler tests this against the first handler already stored for a key, so all handlers
      /// of one event share the same arity and type arguments.
      /// </summary>
      bool Compatible(IHandler other);
    }

    public abstract class HandlerBase : IHandler
    {
      string _eventName = string.Empty;
      public string eventName { get { return _eventName; } }
      int _autoUnsubscribeCount = AUTO_UNSUBSCRIBE_UNLIMITED;
      protected int autoUnsubscribeCount { get { return _autoUnsubscribeCount; } set { _autoUnsubscribeCount = value;} }
      public HandlerBase(string eventName, int count = AUTO_UNSUBSCRIBE_UNLIMITED)
      {
        _eventName = eventName;
        _autoUnsubscribeCount = count;
      }
      public abstract bool Handle(object[] parameters);
      public abstract bool Same(IHandler other);
      public abstract bool Compatible(IHandler other);
      /// <summary>
      /// Runs after each successful callback. Count 2 drops to 1 after the first call and to 0
      /// after the second, which removes the handler; count 1 gives a one-shot handler. A count of
      /// zero or below still lets the callback run once before removal.
      /// </summary>
      protected void EnforceLifetime()
      {
        if (autoUnsubscribeCount != AUTO_UNSUBSCRIBE_UNLIMITED)
        {
          autoUnsubscribeCount--;
        }
        if (autoUnsubscribeCount <= 0)
        {
          SceneSingleton<EventManagerTyped>.Instance.RemoveHandler(this);
        }
      }
    }

    public partial class Handler0 : HandlerBase
    {
      Action _callback; 
      public Handler0(string eventName, Action cb, int count = AUTO_UNSUBSCRIBE_UNLIMITED) : base(eventName, count)
      {
        _callback = cb;
      }
      public override bool Handle(object[] parameters)
      {
        // Any argument count other than zero is a mismatch. Returning false makes InternalTrigger
        // throw.
        if (parameters.Length != 0)
        {
          return false;
        }
        _callback();
        EnforceLifetime();
        return true; 
      }
      public override bool Compatible(IHandler other)
      {
        return other is Handler0;
      }
    }

    public partial class Handler1<T1> : HandlerBase
    {
      Action<T1> _callback;
      public Handler1(string eventName, Action<T1> cb, int count = AUTO_UNSUBSCRIBE_UNLIMITED) : base(eventName, count)
      {
        _callback = cb;
      }
      public override bool Handle(object[] parameters)
      {
        if (parameters.Length != 1)
        {
          return false;
        }
        // A null argument fits only when default(T1) is null, as for reference or Nullable types.
        // A non-null argument must have a runtime type assignable to T1. This check guards the
        // cast below.
        if (parameters[0] == null ? default(T1) != null : !typeof(T1).IsAssignableFrom(parameters[0].GetType()))
        {
          return false;
        }
        T1 p1 = (T1)parameters[0];
        _callback(p1);
        EnforceLifetime();
        return true;
      }
      public override bool Compatible(IHandler other)
      {
        // Compares the exact closed generic type, so Handler1<object> and Handler1<string> count
        // as incompatible.
        return other is Handler1<T1>;
      }
    }

    public partial class Handler2<T1, T2> : HandlerBase
    {
      Action<T1, T2> _callback;
      public Handler2(string eventName, Action<T1, T2> cb, int count = AUTO_UNSUBSCRIBE_UNLIMITED) : base(eventName, count)
      {
        _callback = cb;
      }
      public override bool Handle(object[] parameters)
      {
        if (parameters.Length != 2)
        {
          return false;
        }
        // Applies the same null-or-assignable test to each argument. Any failure rejects the whole
        // call before the callback runs.
        if ((parameters[0] == null ? default(T1) != null : !typeof(T1).IsAssignableFrom(parameters[0].GetType())) || (parameters[1] == null ? default(T2) != null : !typeof(T2).IsAssignableFrom(parameters[1].GetType())))
        {
          return false;
        }
        T1 p1 = (T1)parameters[0];
        T2 p2 = (T2)parameters[1];
        _callback(p1, p2);
        EnforceLifetime();
        return true;
      }
      public override bool Compatible(IHandler other)
      {
        return other is Handler2<T1, T2>;
      }
    }

    public partial class Handler3<T1, T2, T3> : HandlerBase
    {
      Action<T1, T2, T3> _callback;
      public Handler3(string eventName, Action<T1, T2, T3> cb, int count = AUTO_UNSUBSCRIBE_UNLIMITED) : base(eventName, count)
      {
        _callback = cb;
      }
      public override bool Handle(object[] parameters)
      {
        if (parameters.Length != 3)
        {
          return false;
        }
        if ((parameters[0] == null ? default(T1) != null : !typeof(T1).IsAssignableFrom(parameters[0].GetType())) || (parameters[1] == null ? default(T2) != null : !typeof(T2).IsAssignableFrom(parameters[1].GetType()))
            || (parameters[2] == null ? default(T3) != null : !typeof(T3).IsAssignableFrom(parameters[2].GetType())))
        {
          return false;
        }
        T1 p1 = (T1)parameters[0];
        T2 p2 = (T2)parameters[1];
        T3 p3 = (T3)parameters[2];
        _callback(p1, p2, p3);
        EnforceLifetime();
        return true;
      }
      public override bool Compatible(IHandler other)
      {
        return other is Handler3<T1,T2,T3>;
      }
    }

    /// <summary>
    /// Pending event holding its key, its arguments and the seconds remaining before it fires.
    /// </summary>
    class ScheduledEvent
    {
      string evt;
      object[] parameters;
      float time;
      public ScheduledEvent(string e, object[] p, float t)
      {
        evt=e;
        parameters=p;
        time=t;
      }
      public bool ElapseTime(float t)
      {
        time -= t;
        // The event is due once the remaining time reaches Mathf.Epsilon or less, so a zero delay
        // fires on the next Update.
        return time <= Mathf.Epsilon;
      }
      public void Trigger()
      {
        InternalTrigger(evt, parameters);
      }
    }

    /// <summary>
    /// Shared by Trigger and ScheduledEvent.Trigger. It dispatches a full key to every handler
    /// subscribed under it.
    /// </summary>
    static void InternalTrigger(string evt, object[] parameters)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return; // can happen after application teardown
      }
      // Iterates over a copy, so a handler that subscribes or unsubscribes during the loop does
      // not disturb it. Lifetime expiry is one such case, since it removes the handler from the
      // stored list.
      var handlers = new List<IHandler>(SceneSingleton<EventManagerTyped>.Instance.GetHandlers(evt));
      if (handlers.Count < 1)
      {
        return;
      }
      for (int i=0; i<handlers.Count; i++)
      {
        if (!handlers[i].Handle(parameters))
        {
          // Throws at the first handler that rejects the arguments. Handlers before it have
          // already run, and handlers after it are skipped for this trigger.
          throw new ArgumentException("Incorrect parameters for event " + evt);
        }
      }
    }

    /// <summary>
    /// Handlers per full event key, kept in subscription order.
    /// </summary>
    Dictionary<string, List<IHandler>> _handlers = new Dictionary<string,List<IHandler>>();
    /// <summary>
    /// Events that are waiting to fire. Schedule and Queue insert new ones at index 0, so the
    /// newest event sits first.
    /// </summary>
    List<ScheduledEvent> _scheduled = new List<ScheduledEvent>();

    void Update()
    {
      var expired = new List<ScheduledEvent>();
      // Walks backwards so that RemoveAt never shifts unvisited entries. Because new events sit at
      // the front, this collects due events oldest first, so events due in the same frame fire in
      // the order they were scheduled.
      for (int i = _scheduled.Count - 1; i >= 0; i--)
      {
        if (_scheduled[i].ElapseTime(Time.deltaTime))
        {
          expired.Add(_scheduled[i]);
          _scheduled.RemoveAt(i);
        }
      }
      // Fires only after the sweep. Events a handler schedules now go into _scheduled and are
      // counted down from the next Update.
      for (int i = 0; i < expired.Count; i++)
      {
        expired[i].Trigger();
      }
    }

    /// <summary>
    /// The value Start of an enum Game.GameEvents gives "Start.Game.GameEvents". Equal value names
    /// in different enum types therefore map to different keys.
    /// </summary>
    static string FullName<E>(E id)
    {
      return id.ToString() + "." + typeof(E).FullName;
    }

    /// <summary>
    /// Synchronous: when this returns, every matching handler has run or an exception has been
    /// thrown.
    /// </summary>
    public static void Trigger<E>(E evt, params object [] parameters)
    {
      InternalTrigger(FullName<E>(evt), parameters);
    }

    /// <summary>
    /// Silently dropped when no manager exists. time is in seconds, counted down with
    /// Time.deltaTime.
    /// </summary>
    public static void Schedule<E>(float time, E evt, params object [] parameters)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return;
      }
      SceneSingleton<EventManagerTyped>.Instance._scheduled.Insert(0, new ScheduledEvent(FullName<E>(evt),parameters, time));
    }

    /// <summary>
    /// A zero-delay Schedule: the event fires on the next Update rather than during this call.
    /// </summary>
    public static void Queue<E>(E evt, params object [] parameters)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return;
      }
      SceneSingleton<EventManagerTyped>.Instance._scheduled.Insert(0, new ScheduledEvent(FullName<E>(evt),parameters,0f));
    }

    /// <summary>
    /// Throws InvalidOperationException if the key already holds handlers of another arity or type
    /// arguments. It also throws if Same matches a handler already present.
    /// </summary>
    public static void Subscribe<E>(E evt, Action callback)
    {
      Handler0 h = new Handler0(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void Subscribe<E, T1>(E evt, Action<T1> callback)
    {
      Handler1<T1> h = new Handler1<T1>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void Subscribe<E, T1, T2>(E evt, Action<T1, T2> callback)
    {
      Handler2<T1, T2> h = new Handler2<T1, T2>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void Subscribe<E, T1, T2, T3>(E evt, Action<T1, T2, T3> callback)
    {
      Handler3<T1, T2, T3> h = new Handler3<T1, T2, T3>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    /// <summary>
    /// count is the number of successful calls before the handler removes itself; see
    /// EnforceLifetime.
    /// </summary>
    public static void SubscribeLifetime<E>(E evt, Action callback, int count)
    {
      Handler0 h = new Handler0(FullName<E>(evt), callback, count);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void SubscribeLifetime<E, T1>(E evt, Action<T1> callback, int count)
    {
      Handler1<T1> h = new Handler1<T1>(FullName<E>(evt), callback, count);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void SubscribeLifetime<E, T1, T2>(E evt, Action<T1, T2> callback, int count)
    {
      Handler2<T1, T2> h = new Handler2<T1, T2>(FullName<E>(evt), callback, count);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    public static void SubscribeLifetime<E, T1, T2, T3>(E evt, Action<T1, T2, T3> callback, int count)
    {
      Handler3<T1, T2, T3> h = new Handler3<T1, T2, T3>(FullName<E>(evt), callback, count);
      SceneSingleton<EventManagerTyped>.Instance.AddHandler(h);
    }

    /// <summary>
    /// Does nothing when no stored handler matches, because RemoveHandler deletes matches only.
    /// </summary>
    public static void Unsubscribe<E>(E evt, Action callback)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return; // can happen after application teardown
      }
      var h = new Handler0(FullName<E>(evt),callback,AUTO_UNSUBSCRIBE_UNLIMITED); // slight overhead for cheap callback-internal equality test
      SceneSingleton<EventManagerTyped>.Instance.RemoveHandler(h);
    }

    public static void Unsubscribe<E, T1>(E evt, Action<T1> callback)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return; // can happen after application teardown
      }
      var h = new Handler1<T1>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED); // slight overhead for cheap callback-internal equality test
      SceneSingleton<EventManagerTyped>.Instance.RemoveHandler(h);
    }

    public static void Unsubscribe<E, T1, T2>(E evt, Action<T1, T2> callback)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return; // can happen after application teardown
      }
      var h = new Handler2<T1, T2>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED); // slight overhead for cheap callback-internal equality test
      SceneSingleton<EventManagerTyped>.Instance.RemoveHandler(h);
    }

    public static void Unsubscribe<E, T1, T2, T3>(E evt, Action<T1, T2, T3> callback)
    {
      if (!SceneSingleton<EventManagerTyped>.Exists)
      {
        return; // can happen after application teardown
      }
      var h = new Handler3<T1, T2, T3>(FullName<E>(evt), callback, AUTO_UNSUBSCRIBE_UNLIMITED); // slight overhead for cheap callback-internal equality test
      SceneSingleton<EventManagerTyped>.Instance.RemoveHandler(h);
    }

    void AddHandler(IHandler hand)
    {
      List<IHandler> handlers;
      if (_handlers.TryGetValue(hand.eventName, out handlers))
      {
        // An emptied list accepts any handler type, so an event's arity can change once all of its
        // handlers are gone.
        if (handlers.Count > 0 && !handlers[0].Compatible(hand))
        {
          throw new InvalidOperationException("Subscribing for event " + hand.eventName + " with mismatched type parameters!");
        }
        for (int i = 0; i < handlers.Count; i++)
        {
          if (handlers[i].Same(hand))
          {
            throw new InvalidOperationException("Subscribing for event " + hand.eventName + " multiple times.");
          }
        }
        handlers.Add(hand);
      }
      else
      {
        var evtHandlers = new List<IHandler>();
        evtHandlers.Add(hand);
        // The first subscription for a key creates its list. The list stays in the dictionary even
        // after every handler has been removed.
        _handlers[hand.eventName] = evtHandlers;
      }
    }

    /// <summary>
    /// Returns the stored list itself, so RemoveHandler's deletions change the real handler set. An
    /// unknown key gets a fresh empty list, which is not stored.
    /// </summary>
    List<IHandler> GetHandlers(string key)
    {
      List<IHandler> handlers;
      if (_handlers.TryGetValue(key, out handlers))
      {
        return handlers;
      }
      return new List<IHandler>();
    }

    void RemoveHandler(IHandler hand)
    {
      var handlers = GetHandlers(hand.eventName);
      // Loops backwards so that RemoveAt skips nothing, and removes every match.
      for (int i = handlers.Count - 1; i >= 0; --i)
      {
        if (handlers[i].Same(hand))
        {
          handlers.RemoveAt(i);
        }
      }
    }
  }
}
