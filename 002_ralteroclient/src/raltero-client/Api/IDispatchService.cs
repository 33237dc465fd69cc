using System;

namespace Raltero.Api
{
 /// <summary>
 /// Defines a method that serves as a callback and is called after a given time has elapsed.
 /// </summary>
 public delegate void DispatchAction();

 /// <summary>
 /// A service allowing creation of custom timed delegate and action handlers to be
 /// called after a given waitTime has elapsed.
 /// </summary>
 public interface IDispatchService {
  /// <summary>
  /// Adds a timed callback to be called after waitTime has elapsed.
  /// </summary>
  /// <param name="action">Simple delegate that acts as a timed callback with no parameters.</param>
  /// <param name="waitTime">Wait time to elapse before delegate is called.</param>
  void AddCallback(DispatchAction action, float waitTime);

  /// <summary>
  /// Adds a timed callback to be called after waitTime has elapsed.
  /// </summary>
  /// <param name="action">Simple Action delegate that acts as a timed callback with single object[] parameter.</param>
  /// <param name="waitTime">Wait time to elapse before delegate is called.</param>
  /// <param name="args">Arguments to pass to the action.</param>
  void AddCallback(Action<object[]> action, float waitTime, params object[] args);

  /// <summary>
  /// Adds a timed callback to be called after waitTime has elapsed.
  /// </summary>
  void AddCallback(Delegate callback, float waitTime, params object[] args);

  /// <summary>
  /// Adds a timed callback to be called after waitTime has elapsed.
  /// </summary>
  void AddCallback(CoroutineDelegate coroutine, float waitTime);

  /// <summary>
  /// Removes the specified action delegate from the callback queue.
  /// </summary>
  /// <param name="action">A simple DispatchAction delegate.</param>
  void Remove(DispatchAction action);

  /// <summary>
  /// Removes the specified action delegate from the callback queue.
  /// </summary>
  /// <param name="action">An Action delegate with single object[] parameter.</param>
  void Remove(Action<object[]> action);

  /// <summary>
  /// Removes the specificed delegate from the callback queue.
  /// </summary>
  /// <param name="callback">The delegate to be removed.</param>
  void Remove(Delegate callback);

  /// <summary>
  /// Removes the specified coroutine delegate from the callback queue.
  /// </summary>
  /// <param name="coroutine">The coroutine delegate to be removed.</param>
  void Remove(CoroutineDelegate coroutine);

  /// <summary>
  /// Clears all queued callback delegates.
  /// </summary>
  void Clear();

  /// <summary>
  /// Suspends calling of callback delegates.
  /// </summary>
  void Suspend();

  /// <summary>
  /// Resumes calling of callback delegates.
  /// </summary>
  void Resume();

  /// <summary>
  /// Flag that indicates whether or not callback delegates are being called.
  /// </summary>
  bool Suspended { get; }
 }
}
