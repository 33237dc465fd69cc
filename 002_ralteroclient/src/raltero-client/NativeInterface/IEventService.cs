/*
 * Publishes EventArgs to EventHandler listeners registered under a string event type.
 */
using System;

namespace Raltero.Api {
 public interface IEventService {
  void AddListener(string eventType, EventHandler listener);
  void RemoveListener(string eventType, EventHandler listener);
  void Publish(string eventType, EventArgs eventArgs);
 }
}
