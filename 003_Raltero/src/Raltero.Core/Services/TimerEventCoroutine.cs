/*
 * Runs the waiting loop behind TimerEventService: a hidden MonoBehaviour whose TimerRoutine is
 * started by name from UpdateTimer, sleeps for NextTrigger, then starts each due item as its own
 * coroutine.
 */
namespace Raltero.Core.Services
{
    using System.Collections;
    using UnityEngine;

    internal class TimerEventCoroutine : MonoBehaviour
    {
        private IEnumerator TimerRoutine(object service)
        {
            TimerEventService timerEventService = service as TimerEventService;

            while (timerEventService.HasItems)
            {
                yield return new WaitForSeconds((float)timerEventService.NextTrigger.TotalSeconds);

                if (!timerEventService.Suspended)
                {
                    // While set, UpdateTimer calls triggered by removing items only recompute
                    // NextTrigger instead of stopping this running routine.
                    timerEventService.UpdateTimerDisabled = true;

                    try
                    {
                        foreach (var eventItem in timerEventService.GetActiveEventList())
                        {
                            // A failing item is logged so the remaining due items still start.
                            try
                            {
                                this.StartCoroutine(eventItem.GetEnumerator());
                            }
                            catch (System.Exception exception)
                            {
                                Raltero.Api.RalteroApplication.LogWarning("Error starting timer event item", exception);
                            }
                        }
                    }
                    finally
                    {
                        timerEventService.UpdateTimerDisabled = false;
                        // Recomputes the wait from the new first item for the next loop pass.
                        timerEventService.UpdateTimerGently();
                    }
                }
            }
        }
    }
}
