using System.Collections;

namespace Raltero.Api {
 /// <summary>
 /// Defines a method that returns a coroutine enumerator.
 /// </summary>
 public delegate IEnumerator CoroutineDelegate();

 /// <summary>
 /// This should be disposed when the game exits.
 /// </summary>
 public interface ICoroutineService {
  /// <summary>
  /// Add a coroutine manager and  enabled.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  void AddManager(string managerName);

  /// <summary>
  /// Remove a coroutine manager from this service.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  void RemoveManager(string managerName);

  /// <summary>
  /// Changes the state of the manager's coroutine list specified.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  /// <param name="enabled">Flag indicating the new state.</param>
  void EnableManager(string managerName, bool enabled);

  /// <summary>
  /// Stops the specified list of coroutines.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  void StopCoroutines(string managerName);

  /// <summary>
  /// Add a coroutine to the internal list and start execution.
  /// </summary>
  /// <param name="enumerator">The enum.</param>
  void StartCoroutine(IEnumerator enumerator);

  /// <summary>
  /// Add a coroutine to the manager's list and start execution.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  /// <param name="enumerator">The enumerator.</param>
  void StartCoroutine(string managerName, IEnumerator enumerator);

  /// <summary>
  /// Add a coroutine to the manager's list and start execution.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  /// <param name="callback">The callback.</param>
  void StartCoroutine(string managerName, CoroutineDelegate callback);

  /// <summary>
  /// Add a named coroutine to the manager's list and start execution.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  /// <param name="description">The coroutine's name.</param>
  /// <param name="enumerator">The coroutine's enumerator.</param>
  void StartCoroutine(string managerName, string description, IEnumerator enumerator);

  /// <summary>
  /// Add a named anonymous coroutine to the manager's list and start execution.
  /// </summary>
  /// <param name="managerName">The manager's name.</param>
  /// <param name="description">The coroutine's name.</param>
  /// <param name="callback">The callback.</param>
  void StartCoroutine(string managerName, string description, CoroutineDelegate callback);
 }
}
