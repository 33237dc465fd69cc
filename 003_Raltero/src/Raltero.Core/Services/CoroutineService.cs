/*
 * Keeps one default CoroutineManager plus named managers created on demand, keyed by name without
 * regard to case. Each named manager gets its own persistent game object placed under the default
 * manager's object and uses the default manager as its parent, so its coroutine count also keeps
 * the default object active. Start calls validate their arguments, find or create the manager and
 * hand the work to it. OnStart makes sure a dispatch service exists, which managers need for their
 * deferred disable; OnStop destroys the default manager.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Services;

namespace Raltero.Core.Services
{
	// CoroutineService allows the addition and removal of named CoroutineManager instances
	public class CoroutineService : ICoroutineService, IServiceExtender
    {
		#region Constants

		private const string DefaultManagerName = "Coroutines";

		#endregion

		#region Constructors

		public CoroutineService()
        {
        }
        #endregion

		#region IServiceExtender Implementation

		public void OnStart(IServiceDiscovery serviceProvider)
		{
            if (AuditHelper != null)
            {
                AuditHelper.Audit("Start", "Starting Coroutine Service", "Starting coroutine service");
            }

			// A DispatchService is registered only when none is registered yet; CoroutineManager
			// reads one from the application whenever its coroutine count drops to zero.
			if (!RalteroApplication.Instance.HasService(typeof(IDispatchService)))
			{
	            if (AuditHelper != null)
	            {
	                AuditHelper.Audit("Start", "Starting Dispatch Service", "Starting Dispatch Service via Coroutine service");
	            }
	            RalteroApplication.Instance.AddService<IDispatchService>(new DispatchService());
			}
		}

		public void OnStop(IServiceDiscovery serviceProvider)
		{
            if (AuditHelper != null)
            {
                AuditHelper.Audit("Stop", "Stopping Coroutine Service", "Stopping coroutine service and destroying default coroutine manager");
            }
			// Clearing the field lets a later DefaultManager access create a fresh default
			// manager.
			if (defaultManager != null)
			{
				defaultManager.Destroy();
				defaultManager = null;
			}
		}

		#endregion

		#region ICoroutineService Implementation

		/// <summary>
		/// For an existing name nothing is created; only a verbose audit records it.
		/// </summary>
		public void AddManager(string managerName)
		{
			Validation.CheckString(managerName, "managerName");

			// Throw away result
			GetOrCreateCoroutineManager(managerName);
		}

		/// <summary>
		/// An unknown name is ignored. The manager leaves the dictionary before its behaviour is
		/// destroyed, so a later request for the name creates a new one.
		/// </summary>
		public void RemoveManager(string managerName)
		{
			Validation.CheckString(managerName, "managerName");
			CoroutineManager manager;
			if (Managers.TryGetValue(managerName, out manager))
			{
				Managers.Remove(managerName);

				manager.Destroy();
			}
		}

		/// <summary>
		/// Uses the dictionary indexer, so an unknown name throws KeyNotFoundException instead of
		/// creating a manager. Disabling pauses the manager, which queues new coroutines and
		/// deactivates its object.
		/// </summary>
		public void EnableManager(string managerName, bool enabled)
		{
			Validation.CheckString(managerName, "managerName");

			CoroutineManager manager = Managers[managerName];
			manager.Paused = !enabled;
		}

		/// <summary>
		/// Unknown names only produce a warning audit.
		/// </summary>
		public void StopCoroutines(string managerName)
		{
            Validation.CheckString(managerName, "managerName");

			CoroutineManager manager;
			if (Managers.TryGetValue(managerName, out manager))
			{
				manager.StopCoroutines();
			}
			else if (AuditHelper != null)
			{
				AuditHelper.Audit(AuditSeverity.Warning, "Stop Coroutines", AnalyticEventVerb.Cancel, "Unknown Coroutine Manager '{0}'", managerName);
			}
		}

		/// <summary>
		/// Goes to the default manager, creating it on first use.
		/// </summary>
		public void StartCoroutine(System.Collections.IEnumerator enumerator)
		{
            Validation.CheckNotNull(enumerator, "enumerator");
			DefaultManager.StartCoroutine(enumerator);
		}

		/// <summary>
		/// The null branch selects the default manager; any other name is looked up or created.
		/// </summary>
		public void StartCoroutine(string managerName, System.Collections.IEnumerator enumerator)
		{
            Validation.CheckNotEmpty(managerName, "managerName"); Validation.CheckNotNull(enumerator, "enumerator");

			CoroutineManager manager = managerName != null ? GetOrCreateCoroutineManager(managerName) : DefaultManager;
			manager.StartCoroutine(enumerator);
		}

		public void StartCoroutine(string managerName, CoroutineDelegate coroutineDelegate)
		{
            Validation.CheckNotEmpty(managerName, "managerName"); Validation.CheckNotNull(coroutineDelegate, "coroutineDelegate");

			CoroutineManager manager = managerName != null ? GetOrCreateCoroutineManager(managerName) : DefaultManager;
			manager.StartCoroutine(coroutineDelegate);
		}

		/// <summary>
		/// Unlike the two-argument overloads, these pass the description on, so it appears in the
		/// manager's audit messages instead of "&lt;unnamed&gt;".
		/// </summary>
		public void StartCoroutine(string managerName, string description, System.Collections.IEnumerator enumerator)
		{
            Validation.CheckNotEmpty(managerName, "managerName"); Validation.CheckString(description, "description"); Validation.CheckNotNull(enumerator, "enumerator");

			CoroutineManager manager = managerName != null ? GetOrCreateCoroutineManager(managerName) : DefaultManager;
			manager.StartCoroutine(description, enumerator);
		}

		public void StartCoroutine(string managerName, string description, CoroutineDelegate coroutineDelegate)
		{
            Validation.CheckNotEmpty(managerName, "managerName"); Validation.CheckString(description, "description"); Validation.CheckNotNull(coroutineDelegate, "coroutineDelegate");

			CoroutineManager manager = managerName != null ? GetOrCreateCoroutineManager(managerName) : DefaultManager;
			manager.StartCoroutine(description, coroutineDelegate);
		}

		#endregion // ICoroutineService Implementation

		#region Implementation and Data Members // All non-interface private fields and methods should occur here

		private CoroutineManager defaultManager;
		private Dictionary<string, CoroutineManager> managers;
		private AuditHelper auditHelper;

		private AuditHelper AuditHelper
		{
			get { return auditHelper; }
		}
		private Dictionary<string, CoroutineManager> Managers
		{
			get
			{
				if (managers == null)
				{
					// Case-insensitive, so "Audio" and "audio" name the same manager.
					managers = new Dictionary<string, CoroutineManager>(StringComparer.InvariantCultureIgnoreCase);
				}
				return managers;
			}
		}

		private CoroutineManager GetOrCreateCoroutineManager(string managerName)
		{
			CoroutineManager manager;
			if (!Managers.TryGetValue(managerName, out manager))
			{
				// The new manager is stored and assigned in one step, then passed to
				// AuditHelper.SetAuditHelper only when this service has an audit helper.
				Managers[managerName] = manager = CreateCoroutineManager(managerName);

	            if (AuditHelper != null)
	            {
	                AuditHelper.SetAuditHelper(manager);
	            }
			}
			else if (AuditHelper != null)
			{
				AuditHelper.Audit(AuditSeverity.Verbose, "Add Coroutine Manager", AnalyticEventVerb.Cancel, "Coroutine Manager '{0}' already exists", managerName);
			}

			return manager;
		}

		private CoroutineManager CreateCoroutineManager(string name)
		{
			// The default manager is the parent, so this manager's counts propagate to it.
			return new CoroutineManager(name, CreateManagerBehavior(name), DefaultManager);
		}

		private MonoBehaviour CreateManagerBehavior(string name)
		{
			return CreatePersistentBehavior(name, DefaultManager.Behaviour.gameObject);
		}

		/// <summary>
		/// Marks the object to survive scene loads, then attaches it under parent, so named
		/// managers sit beneath the default manager's object.
		/// </summary>
		private MonoBehaviour CreatePersistentBehavior(string name, GameObject parent)
		{
			DummyBehavior behaviour = DummyBehavior.CreateGameObject(name);
			UnityEngine.Object.DontDestroyOnLoad(behaviour);
			behaviour.gameObject.transform.parent = parent.transform;
			return behaviour;
		}

		/// <summary>
		/// Created lazily under the application's game object, with no parent manager; creating any
		/// named manager reaches this first.
		/// </summary>
		private CoroutineManager DefaultManager
		{
			get
			{
				if (defaultManager == null)
				{
					defaultManager = new CoroutineManager(DefaultManagerName, CreatePersistentBehavior(DefaultManagerName, RalteroApplication.Instance.RalteroGameObject));
				}

				return defaultManager;
			}
		}

		#endregion // Implementation
	}
}
