/*
 * At Awake, sets its GameObject's active state to match RalteroApplication.Instance.IsDebug. It
 * leaves the object as it is when no application instance exists.
 */
using UnityEngine;
using Raltero.Api;

public class DebugOnly : MonoBehaviour
{
  void Awake()
  {
    if (RalteroApplication.Instance != null)
    {
      gameObject.SetActive(RalteroApplication.Instance.IsDebug);
    }
  }
}
