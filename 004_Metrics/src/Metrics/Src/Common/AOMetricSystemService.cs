using System;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Services;

namespace Raltero.Metrics
{
    /// <summary>
    /// Audit Extender class for the MetricSystemService.
    /// </summary>
    public class AOMetricSystemService : IMetricSystemService, IServiceExtender
    {
        #region Audit Types

        private static readonly AnalyticEventType AddValueToMetricAudit = new AnalyticEventType("Add Value To Metric");

        #endregion

        public AOMetricSystemService(IMetricSystemService metricSystemService)
        {
            Validation.CheckNotNull(metricSystemService, "metricSystemService");
            MetricSystemService = metricSystemService;

            // Set the Audit Helper to use the wrapped service as the source when logging events.
            AuditHelper = new AuditHelper(metricSystemService);
            AuditHelper.SetAuditHelper(metricSystemService);
        }

        private IMetricSystemService MetricSystemService { get; set; }

        private AuditHelper AuditHelper { get; set; }

        #region IServiceExtender

        public void OnStart(IServiceDiscovery serviceProvider)
        {
            IServiceExtender extensions = MetricSystemService as IServiceExtender;
            if (extensions != null) extensions.OnStart(serviceProvider);
        }

        public void OnStop(IServiceDiscovery serviceProvider)
        {
            IServiceExtender extensions = MetricSystemService as IServiceExtender;
            if (extensions != null) extensions.OnStop(serviceProvider);
        }

        #endregion

        #region IMetricSystemService Implementation

        public void AddValueToMetric(MetricId id, MetricValue value)
        {
            Validation.CheckNotNull(id, "id");
            Validation.CheckNotNull(value, "value");
            string auditDetails = string.Format("Adding {0} to metric '{1}'", value.Current, id);
            AuditHelper.Audit(AddValueToMetricAudit, AnalyticEventVerb.Start, auditDetails);
            try
            {
                MetricSystemService.AddValueToMetric(id, value);
                AuditHelper.Audit(AddValueToMetricAudit, AnalyticEventVerb.Complete, auditDetails);
            }
            catch (Exception ex)
            {
                AuditHelper.AuditError(AddValueToMetricAudit, AnalyticEventVerb.Error, ex, auditDetails);
            }
        }

        #endregion
    }
}
