/*
 * Reports load progress to the application's GameService: AFTER_CONTAINER_LOAD at Awake, then
 * AVAILABLE at Start. It does neither when no application instance exists.
 */
using UnityEngine;
using Raltero.Api;

public class HideLoadingScreen : MonoBehaviour
{
  // Use this for initialization
  void Awake()
  {
    if (RalteroApplication.Instance != null)
    { 
      RalteroApplication.Instance.GameService.SetActiveGameState(GameActivationState.AFTER_CONTAINER_LOAD);
    }
  }

  // Use this for initialization
  void Start()
  {
    if (RalteroApplication.Instance != null)
    {
      RalteroApplication.Instance.GameService.SetActiveGameState(GameActivationState.AVAILABLE);
    }
  }
}
