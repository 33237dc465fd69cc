using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Metrics
{
    /// <summary>
    /// Audit Extender class for the GameEventService.
    /// </summary>
    public class AOGameEventService : IGameEventService
    {
        #region Audit Types

        private static readonly AnalyticEventType HandleGameEventAudit = new AnalyticEventType("Handle Game Event");
        private static readonly AnalyticEventType RegisterHandlerAudit = new AnalyticEventType("Register Game Events Handler");
        private static readonly AnalyticEventType UnregisterHandlerAudit = new AnalyticEventType("Unregister Game Events Handler");

        #endregion

        public AOGameEventService(IGameEventService gameEventService)
        {
            Validation.CheckNotNull(gameEventService, "gameEventService");
            GameEventService = gameEventService;

            // Set the Audit Helper to use the wrapped service as the source when logging events.
            AuditHelper = new AuditHelper(gameEventService);
            AuditHelper.SetAuditHelper(gameEventService);
        }

        private IGameEventService GameEventService { get; set; }

        private AuditHelper AuditHelper { get; set; }

        #region IGameEventService Implementation

        public void HandleGameEvent(IGameEvent gameEvent)
        {
            Validation.CheckNotNull(gameEvent, "gameEvent");
            string auditDetails = string.Format("Handling game event '{0}' for '{1}'", gameEvent.EventName, gameEvent.GameEventMetricPath);
            AuditHelper.Audit(HandleGameEventAudit, AnalyticEventVerb.Start, auditDetails);
            try
            {
                GameEventService.HandleGameEvent(gameEvent);
                AuditHelper.Audit(HandleGameEventAudit, AnalyticEventVerb.Complete, auditDetails);
            }
            catch (Exception ex)
            {
                AuditHelper.AuditError(HandleGameEventAudit, AnalyticEventVerb.Error, ex, auditDetails);
            }
        }

        public void RegisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            string auditDetails = "Registering handler for all game events";
            AuditHelper.Audit(RegisterHandlerAudit, AnalyticEventVerb.Start, auditDetails);
            try
            {
                GameEventService.RegisterAllGameEventsHandler(handler);
                AuditHelper.Audit(RegisterHandlerAudit, AnalyticEventVerb.Complete, auditDetails);
            }
            catch (Exception ex)
            {
                AuditHelper.AuditError(RegisterHandlerAudit, AnalyticEventVerb.Error, ex, auditDetails);
            }
        }

        public void UnregisterAllGameEventsHandler(EventHandler<GameEventArgs> handler)
        {
            string auditDetails = "Unregistering handler for all game events";
            AuditHelper.Audit(UnregisterHandlerAudit, AnalyticEventVerb.Start, auditDetails);
            try
            {
                GameEventService.UnregisterAllGameEventsHandler(handler);
                AuditHelper.Audit(UnregisterHandlerAudit, AnalyticEventVerb.Complete, auditDetails);
            }
            catch (Exception ex)
            {
                AuditHelper.AuditError(UnregisterHandlerAudit, AnalyticEventVerb.Error, ex, auditDetails);
            }
        }

        #endregion
    }
}
