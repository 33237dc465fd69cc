using System;
using System.Collections;
using System.Collections.Generic;
using Raltero.Api;
using Raltero.Core;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Services;

namespace Raltero.Core.Services
{
	/// <summary>
	/// Audit Extender class for the CoroutineService.
	/// 
	/// NOTE: If the Coroutine Service is set to log messages, all the messages from this
	/// service will be sent to the AnalyticsService which will create a loop. 
	/// 
	/// As a result, we purposly do not log any of the lower level messages that are always recorded
	/// regardless of the Detailed Logging flag in analytics service. 
	/// </summary>
	public class AOCoroutineService : ICoroutineService, IServiceExtender
	{
		
		#region Audit Types
		

		private static readonly AnalyticEventType AddCoroutineManagerAudit = new AnalyticEventType("Add Coroutine Manager");
		private static readonly AnalyticEventType RemoveCoroutineManagerAudit = new AnalyticEventType("Remove Coroutine Manager");
		private static readonly AnalyticEventType EnableCoroutineManagerAudit = new AnalyticEventType("Enable Coroutine Manager");
		private static readonly AnalyticEventType DisableCoroutineManagerAudit = new AnalyticEventType("Disable Coroutine Manager");
		private static readonly AnalyticEventType StopCoroutinesAudit = new AnalyticEventType("Stop Coroutines");
		
		private static readonly AnalyticEventType StartCoroutineAudit = new AnalyticEventType("Start Coroutine");
		#endregion
		
		/// <summary>
		/// The Constructor.
		/// </summary>
		/// <param name='coroutineService'>
		/// The coroutine service to extend with auditing.
		/// </param>
		/// <exception cref='ArgumentNullException'>
		/// If the coroutine service is null.
		/// </exception>
		public AOCoroutineService(ICoroutineService coroutineService)
		{
			Validation.CheckNotNull(coroutineService, "coroutineService");
			CoroutineService = coroutineService;
			
			// Set the Audit Helper to use the wrapped service as the source when logging events.
			AuditHelper = new AuditHelper(coroutineService);
			AuditHelper.SetAuditHelper(coroutineService);
		}

		/// <summary>
		/// Gets the coroutine service.
		/// </summary>
		/// <value>
		/// The coroutine service.
		/// </value>
		private ICoroutineService CoroutineService { get; set; }
				
		/// <summary>
		/// Gets or sets the audit helper.
		/// </summary>
		/// <value>
		/// The audit helper.
		/// </value>
		private AuditHelper AuditHelper { get; set; }
		
		#region IServiceExtender

		public void OnStart(IServiceDiscovery serviceProvider)
		{
			IServiceExtender extensions = CoroutineService as IServiceExtender;
			if (extensions != null) extensions.OnStart(serviceProvider);
		}
		

		public void OnStop(IServiceDiscovery serviceProvider)
		{
			IServiceExtender extensions = CoroutineService as IServiceExtender;
			if (extensions != null) extensions.OnStop(serviceProvider);
		}

		#endregion

		#region ICoroutineService Implementation
		
		/// <summary>
		/// Adds the manager.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		public void AddManager(string managerName)
		{
			Validation.CheckNotNull(managerName, "managerName");
			string auditDetails = string.Format("Adding Coroutine Manager '{0}'", managerName);
			AuditHelper.Audit(AddCoroutineManagerAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.AddManager(managerName);
				AuditHelper.Audit(AddCoroutineManagerAudit, AnalyticEventVerb.Complete, auditDetails);
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(AddCoroutineManagerAudit, AnalyticEventVerb.Error, ex, auditDetails);
				throw;
			}
		}

		/// <summary>
		/// Removes the manager.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		public void RemoveManager(string managerName)
		{
			Validation.CheckNotNull(managerName, "managerName");
			string auditDetails = string.Format("Removing Coroutine Manager '{0}'", managerName);
			AuditHelper.Audit(RemoveCoroutineManagerAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.RemoveManager(managerName);
				AuditHelper.Audit(RemoveCoroutineManagerAudit, AnalyticEventVerb.Complete, auditDetails);
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(RemoveCoroutineManagerAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
		}
		
		/// <summary>
		/// Enables the manager.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		/// <param name='enabled'>
		/// Enable or disable the manager
		/// </param>
		public void EnableManager(string managerName, bool enabled)
		{			
			Validation.CheckNotNull(managerName, "managerName");
			string auditDetails = string.Format("Removing Coroutine Manager '{0}'", managerName);
			AuditHelper.Audit(enabled ? EnableCoroutineManagerAudit : DisableCoroutineManagerAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.EnableManager(managerName, enabled);
				AuditHelper.Audit(enabled ? EnableCoroutineManagerAudit : DisableCoroutineManagerAudit, AnalyticEventVerb.Complete, auditDetails);
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(enabled ? EnableCoroutineManagerAudit : DisableCoroutineManagerAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
		}
		
		/// <summary>
		/// Stops the coroutines.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		public void StopCoroutines(string managerName)
		{
			Validation.CheckNotNull(managerName, "managerName");
			string auditDetails = string.Format("Stopping coroutines for Coroutine Manager '{0}'", managerName);
			AuditHelper.Audit(StopCoroutinesAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StopCoroutines(managerName);
				AuditHelper.Audit(StopCoroutinesAudit, AnalyticEventVerb.Complete, auditDetails);	
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StopCoroutinesAudit, AnalyticEventVerb.Error, ex, auditDetails);					
			}
			
		}
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='enumerator'>
		/// An IEnumerator that will be used to create the coroutine
		/// </param>
		public void StartCoroutine(IEnumerator enumerator)
		{
			string auditDetails = "Starting coroutine on Default Coroutine Manager";
			AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StartCoroutine(enumerator);
				AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Complete, auditDetails);	

			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StartCoroutineAudit, AnalyticEventVerb.Error, ex, auditDetails);					
			}
		}
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		/// <param name='enumerator'>
		/// An IEnumerator that will be used to create the coroutine
		/// </param>
		public void StartCoroutine(string managerName, IEnumerator enumerator)
		{
			Validation.CheckNotEmpty(managerName, "managerName");
			string auditDetails = string.Format("Starting coroutine for Coroutine Manager '{0}'", managerName ?? "default");
			AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StartCoroutine(managerName, enumerator);
				AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Complete, auditDetails);					
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StartCoroutineAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
		}
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		/// <param name='callback'>
		/// The callback used to create the enumerator.
		/// </param>
		public void StartCoroutine(string managerName, CoroutineDelegate callback)
		{
			Validation.CheckNotEmpty(managerName, "managerName");
			string auditDetails = string.Format("Starting coroutine for Coroutine Manager '{0}'", managerName ?? "default");
			AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StartCoroutine(managerName, callback);
				AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Complete, auditDetails);					
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StartCoroutineAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
			
		}
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		/// <param name='description'>
		/// The description to help determine exact place in code.
		/// </param>
		/// <param name='enumerator'>
		/// An IEnumerator that will be used to create the coroutine
		/// </param>
		public void StartCoroutine(string managerName, string description, IEnumerator enumerator)
		{
			Validation.CheckNotEmpty(managerName, "managerName");
			Validation.CheckString(description, "description");
			string auditDetails = string.Format("Starting coroutine '{0}' for Coroutine Manager '{1}'", description, managerName ?? "default");
			AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StartCoroutine(managerName, description, enumerator);
				AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Complete, auditDetails);					
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StartCoroutineAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
			
		}
		
		/// <summary>
		/// Starts the coroutine.
		/// </summary>
		/// <param name='managerName'>
		/// Manager name.
		/// </param>
		/// <param name='description'>
		/// The description to help determine exact place in code.
		/// </param>
		/// <param name='callback'>
		/// The callback used to create the enumerator.
		/// </param>
		public void StartCoroutine(string managerName, string description, CoroutineDelegate callback)
		{
			Validation.CheckNotEmpty(managerName, "managerName");
			Validation.CheckString(description, "description");
			string auditDetails = string.Format("Starting coroutine '{0}' for Coroutine Manager '{1}'", description, managerName ?? "default");
			AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, auditDetails);
			try
			{
				CoroutineService.StartCoroutine(managerName, description, callback);
				AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Complete, auditDetails);					
			}
			catch (System.Exception ex)
			{
				AuditHelper.AuditError(StartCoroutineAudit, AnalyticEventVerb.Error, ex, auditDetails);
			}
			
		}

		#endregion
		

	}
}
