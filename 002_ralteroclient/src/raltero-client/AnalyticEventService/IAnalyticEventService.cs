/*
 * Distributes IAnalyticEvent objects handed to Publish. Listeners subscribe per AnalyticEventClass
 * or through AllEvents, and extenders register per class or through AllExtenders.
 */
namespace Raltero.Api {
 public delegate void AnalyticEventDelegate(IAnalyticEvent analyticEvent);

 public interface IAnalyticEventService {
  event AnalyticEventDelegate AllEvents;
  event AnalyticEventDelegate AllExtenders;
  void RegisterExtender(AnalyticEventClass eventClass, AnalyticEventDelegate extender);
  void UnregisterExtender(AnalyticEventClass eventClass, AnalyticEventDelegate extender);
  void RegisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventDelegate eventListener);
  void UnregisterForClassEvents(AnalyticEventClass eventClass, AnalyticEventDelegate eventListener);
  void Publish(IAnalyticEvent analyticEvent);
 }
}
