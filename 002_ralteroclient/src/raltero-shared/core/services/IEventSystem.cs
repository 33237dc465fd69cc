using System;
using System.Collections.Generic;

namespace Raltero.Api {
 /// <summary>
 /// Defines a system and the protocol for how events are published and how listeners subscribe to events in the system.
 /// </summary>
 public interface IEventSystem {
  /// <summary>Each event system has a single event domain</summary>
  EventDomain EventDomain { get; }

  /// <summary>
  /// Determines whether the system has an event associated with the event identifier.
  /// </summary>
  /// <param name="namedEvent">The event's identifier.</param>
  /// <returns>
  ///     <c>true</c> if the named event is registered; othewise, <c>false</c>.
  /// </returns>
  bool IsRegistered(NamedEvent namedEvent);

  /// <summary>
  /// Determines whether the event associated with the event identifier has listeners.
  /// </summary>
  /// <param name="namedEvent">The event's identifier.</param>
  /// <returns>
  ///     <c>true</c> if the named event has listeners; othewise, <c>false</c>.
  /// </returns>
  bool HasListeners(NamedEvent namedEvent);

  /// <summary>Gets a sequence of known event identifiers.</summary>
  IEnumerable<NamedEvent> Events { get; }

  /// <summary>Gets a sequence of known event id's that have subscribed listeners</summary>
  IEnumerable<NamedEvent> ActiveEvents { get; }

  /// <summary>Registers the event with the delegate type when it's invoked.</summary>
  /// <param name="namedEvent">The event id to notify on.</param>
  /// <param name="delegateType">The delegate type.</param>
  void RegisterEvent(NamedEvent namedEvent, Type delegateType);

  /// <summary>Unregisters the named event, removing all associated listeners.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  void UnregisterEvent(NamedEvent namedEvent);

  /// <summary>Unregister all events, removing all listeners for known events.</summary>
  void UnregisterEvents();

  /// <summary>Adds a single listener.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="listener">The listener.</param>
  void AddListener(NamedEvent namedEvent, Delegate listener);

  /// <summary>Adds an invokes the listener.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="listener">The listener.</param>
  /// <param name="args">The arguments to pass in.</param>
  void AddAndPublish(NamedEvent namedEvent, Delegate listener, params object[] args);

  /// <summary>Removes the listener.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="listener">The listener.</param>
  void RemoveListener(NamedEvent namedEvent, Delegate listener);

  /// <summary>Removes all listeners.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  void RemoveListeners(NamedEvent namedEvent);

  /// <summary>Invokes delegates for the event, with optional arguments.</summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="args">The arguments to pass in.</param>
  void Publish(NamedEvent namedEvent, params object[] args);

  /// <summary>
  /// Invokes all registered delegates for the event, with optional arguments.
  /// Use Dispatch service to enque on main thread. This allows calling this
  /// method from other thread implementations.
  /// </summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="args">The arguments to pass in.</param>
  void PublishAsync(NamedEvent namedEvent, params object[] args);

  /// <summary>
  /// Invokes all registered delegates for the event, with optional arguments.
  /// The event is placed on a queue which will have it processed in a subsequent frame.
  /// </summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="args">The arguments to pass in.</param>
  void PublishAsyncLazy(NamedEvent namedEvent, params object[] args);

  /// <summary>
  /// Determines whether the event system has events awaiting publication.
  /// </summary>
  bool HasQueuedEvents { get; }

  /// <summary>
  /// Queue the event to be published at a later time after it's added, otherwise returns immediately.
  /// </summary>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="args">The arguments to pass in.</param>
  void QueueEvent(NamedEvent namedEvent, params object[] args);

  /// <summary>
  /// Publishes queued events.
  /// </summary>
  /// <param name="sendAsync">
  /// if set to <c>true</c> [send async].
  /// </param>
  void PublishQueueEvents(bool sendAsync);

  /// <summary>
  /// Sends events to a ptentially new single listener
  /// </summary>
  /// <remarks>Internal component for Add and Publish</remarks>
  /// <param name="namedEvent">The event identifier.</param>
  /// <param name="listener">The listener.</param>
  /// <param name="args">The arguments to pass in.</param>
  void Publish(NamedEvent namedEvent, Delegate listener, params object[] args);
 }
}
