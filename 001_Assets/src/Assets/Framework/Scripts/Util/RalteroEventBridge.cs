/*
 * Re-exposes the application's StateChange as a static event. The first listener added hooks
 * OnStateChange onto the application, and removing the last listener unhooks it. OnStateChange
 * re-raises each change with the core application as sender.
 */
using System;
using Raltero.Api;
using Raltero.Utils.Events;

public static class RalteroEventBridge
{
  public static event EventHandler<ValueChangedEventArgs<RalteroApplicationState>> StateChange
  {
    add 
    {
      // Checked before adding, so the application subscription is made only on the transition from
      // no listeners.
      if (stateChangeListeners == null)
      {
        RalteroApplication.Instance.StateChange += OnStateChange;
      }
      stateChangeListeners += value; 
    }
    remove
    {
      stateChangeListeners -= value;
      if (stateChangeListeners == null)
      {
        RalteroApplication.Instance.StateChange -= OnStateChange;
      }
    }
  }
  
  private static EventHandler<ValueChangedEventArgs<RalteroApplicationState>> stateChangeListeners;

  private static void OnStateChange(object sender, ValueChangedEventArgs<RalteroApplicationState> eventArgs)
  {
    if (stateChangeListeners != null)
    {
      stateChangeListeners.FireEvent(RalteroApplication.Instance.CoreApplication, eventArgs); 
    }
  }
}
