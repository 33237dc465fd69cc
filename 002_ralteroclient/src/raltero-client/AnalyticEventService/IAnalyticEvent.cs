/*
 * A published analytic event carrying its class, type, verb, name, timestamp and a data
 * dictionary. Data is read with a default for keys that may be absent, and the event is
 * JSON-serializable.
 */
using System;
using System.Collections.Generic;

using Raltero.Utils.Json;

namespace Raltero.Api {
 public interface IAnalyticEvent : IJsonSerialization {
  AnalyticEventClass EventClass { get; }
  AnalyticEventType EventType { get; }
  AnalyticEventVerb EventVerb { get; }
  Dictionary<string, object> EventData { get; }
  string Name { get; }
  string FullName { get; }
  DateTime When { get; }
  object this[string key, object defaultValue] { get; }
  T GetData<T>(string key, T defaultValue);
  bool IsEventType(AnalyticEventType eventType);
 }
}
