/*
 * Runs coroutines on one MonoBehaviour and keeps that behaviour's game object active only while
 * there is work: not paused, and either counted or queued coroutines. Starting a coroutine while
 * paused only queues it; otherwise RunCoroutine counts it, adds it to the running list and starts
 * it inside a wrapper that audits it and, when it ends, removes it and lowers the count. Counts
 * propagate up a chain of parent managers, so each ancestor stays active while any descendant has
 * work. When a count reaches zero the disable is deferred through the dispatch service, and on
 * reactivation the running list is restarted and the queue is drained.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Core.Services
{
	internal class CoroutineManager
	{
		#region Constants

		/// <summary>
		/// Audit event types used for queuing, executing and enabling or disabling coroutines, in
		/// that order.
		/// </summary>
		public static readonly AnalyticEventType StartCoroutineAudit = new AnalyticEventType("Start Coroutine");
		public static readonly AnalyticEventType ExecuteCoroutineAudit = new AnalyticEventType("Execute Coroutine");
		public static readonly AnalyticEventType CoroutineManagerAudit = new AnalyticEventType("Coroutine Manager");

		public static readonly AnalyticEventVerb ExecuteVerb = new AnalyticEventVerb("Execute");

		#endregion

		#region Constructors

		public CoroutineManager(string name, MonoBehaviour behavior)
			: this(name, behavior, null)
		{}

		public CoroutineManager(string name, MonoBehaviour behavior, CoroutineManager parent)
		{
			Validation.CheckString(name, "name");
			Validation.CheckNotNull(behavior, "behavior");

			Name = name;
			Behaviour = behavior;
			Parent = parent;
		
			// Starts with the game object deactivated; SetEnabled activates it once a coroutine is
			// counted, or when unpausing with coroutines queued.
			Enabled = false;
		}

		#endregion

		#region Properties

		// Properties
		public string Name
		{
			get;

			private set;
		}

		public MonoBehaviour Behaviour
		{
			get;

			private set;
		}

		public CoroutineManager Parent
		{
			get;

			private set;
		}

		// Fields 
		private bool paused = false;

		public bool Paused
		{
			get { return paused; }
			set
			{
				// Only a real change recomputes activation. Pausing deactivates the object at
				// once, which stops its Unity coroutines; their descriptors stay in
				// runningCoroutines and are started again when unpausing reactivates the object.
				if (paused != value)
				{
					paused = value;

					SetEnabled();
				}
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Stops every coroutine Unity runs on Behaviour and forgets the running descriptors, so a
		/// later reactivation does not restart them. Queued pending coroutines are kept.
		/// </summary>
		public void StopCoroutines()
		{
			Behaviour.StopAllCoroutines();
			runningCoroutines.Clear();
		}

		public void StartCoroutine(IEnumerator enumerator)
		{
			// defer to named coroutine version with null name
			StartCoroutine(null, enumerator);
		}

        /// <summary>
        /// While paused the descriptor is only queued; it is counted and started when SetEnabled
        /// drains the queue after unpausing. A null description is audited as "&lt;unnamed&gt;".
        /// </summary>
        public void StartCoroutine(string description, IEnumerator enumerator)
        {
			CoroutineDescriptor descriptor = new CoroutineDescriptor(description, enumerator);

			if (Paused)
			{
                if (AuditHelper != null)
                {
                    AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.PauseVerb, "Coroutine '{0}' is pending for Coroutine Manager '{1}'", description ?? "<unnamed>", Name);
                }

				PendingCoroutines.Add(descriptor);
			}
			else
			{
				RunCoroutine(descriptor);
			}
        }

		public void StartCoroutine(CoroutineDelegate coroutineDelegate)
		{
			// defer to named coroutine version with null name
			StartCoroutine(null, coroutineDelegate);
		}

		/// <summary>
		/// Same flow as the enumerator overload, but for a delegate; the descriptor decides whether
		/// it needs Unity's own coroutine runner.
		/// </summary>
		public void StartCoroutine(string description, CoroutineDelegate coroutineDelegate)
		{
			CoroutineDescriptor descriptor = new CoroutineDescriptor(description, coroutineDelegate);

			if (Paused)
			{
                if (AuditHelper != null)
                {
                    AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.PauseVerb, "Coroutine '{0}' is pending for Coroutine Manager '{1}'", description ?? "<unnamed>", Name);
                }

				PendingCoroutines.Add(descriptor);
			}
			else
			{
				RunCoroutine(descriptor);
			}
		}

		/// <summary>
		/// AddCoroutine runs first so the game object is active before Behaviour.StartCoroutine,
		/// which Unity cannot do on an inactive object. The descriptor joins runningCoroutines only
		/// afterwards, so if AddCoroutine reactivates the object and restarts the running list,
		/// this descriptor is not started twice.
		/// </summary>
		private void RunCoroutine(CoroutineDescriptor descriptor)
		{
			AddCoroutine();
			runningCoroutines.Add(descriptor);

			// Unity-dependent coroutines are handed to Unity to run nested; the others are stepped
			// by CoroutineWrapper, which catches their exceptions.
			if (descriptor.RequiresUnity)
			{
                if (AuditHelper != null)
                {
                    AuditHelper.Audit(ExecuteCoroutineAudit, AnalyticEventVerb.Start, "Running Unity Coroutine '{0}' for Coroutine Manager '{1}'", descriptor.Description ?? "<unnamed>", Name);
                }

				Behaviour.StartCoroutine(CoroutineWrapperUnity(descriptor));
			}
			else
			{
				Behaviour.StartCoroutine(CoroutineWrapper(descriptor));
			}
		}

		/// <summary>
		/// Destroys only the MonoBehaviour component, not its game object, and clears Behaviour;
		/// Enabled and the start methods read Behaviour, so the manager is not usable after this.
		/// </summary>
		public void Destroy()
		{
			UnityEngine.Object.Destroy(Behaviour);
			Behaviour = null;
		}

		/// <summary>
		/// Mirrors the game object's own active flag (activeSelf), not whether it is active in the
		/// hierarchy.
		/// </summary>
		public bool Enabled
		{
			get { return Behaviour.gameObject.activeSelf; }
			private set { Behaviour.gameObject.SetActive(value); }
		}

		#endregion

		#region Implementation

		// Fields
		private AuditHelper auditHelper;

		/// <summary>
		/// Every audit call in this class is skipped while this is null.
		/// </summary>
		private AuditHelper AuditHelper
		{
			get { return auditHelper; }
		}

		/// <summary>
		/// Ancestors are incremented before this manager, so each ancestor's count includes all
		/// coroutines of its descendants. Example: one coroutine on a child of the default manager
		/// gives both managers a count of 1.
		/// </summary>
		private void AddCoroutine()
        {
			if (Parent != null)
			{
				Parent.AddCoroutine();
			}
			coroutineCount++;

			SetEnabled();
        }

		// Fields
		private int coroutineCount = 0;
		/// <summary>
		/// Created on first use through PendingCoroutines; holds descriptors started while paused,
		/// which are not yet counted.
		/// </summary>
		private IList<CoroutineDescriptor> pendingCoroutines = null;
		// Started and not yet finished; disabling the game object stops them, so they are started again when it is enabled.
		private IList<CoroutineDescriptor> runningCoroutines = new List<CoroutineDescriptor>();

		private IList<CoroutineDescriptor> PendingCoroutines
		{
			get
			{
				if (pendingCoroutines == null)
				{
					pendingCoroutines = new List<CoroutineDescriptor>();
				}

				return pendingCoroutines;
			}
		}

		/// <summary>
		/// The check keeps the count from going below zero, while the parent is decremented even if
		/// this count was already zero. Reaching zero does not deactivate at once; it schedules
		/// SetEnabled, which rechecks the count when it runs.
		/// </summary>
		private void RemoveCoroutine()
        {
			if (coroutineCount > 0)
			{
				if (--coroutineCount == 0)
				{
                    if (AuditHelper != null)
                    {
                        AuditHelper.Audit(CoroutineManagerAudit, AnalyticEventVerb.DisableVerb, "Pending disable of Coroutine Manager '{0}'", Name);
                    }
					DeferredDisable();
				}
			}

			if (Parent != null)
			{
				Parent.RemoveCoroutine();
			}
		}

		/// <summary>
		/// Needs an IDispatchService registered on the application; CoroutineService registers one
		/// on start if none exists. If a coroutine starts within the 0.05 seconds, the later
		/// SetEnabled sees a nonzero count and leaves the object active.
		/// </summary>
		private void DeferredDisable()
		{
			IDispatchService ds = RalteroApplication.Instance.GetService<IDispatchService>();

			// Use .05 second timer to avoid spurious disable calls w/ associated Unity logging errors
			ds.AddCallback(SetEnabled, 0.05f);
		}

		/// <summary>
		/// Example: not paused, count 0, two pending: enabled becomes true, the object activates,
		/// nothing is restarted, both pending coroutines go through RunCoroutine (count 2) and the
		/// queue is cleared. When the computed state equals the current one, nothing happens.
		/// </summary>
		private void SetEnabled()
		{
			bool enabled = !Paused && (coroutineCount > 0 || (PendingCoroutines.Count > 0));

			if (enabled != Enabled)
			{
                if (AuditHelper != null)
                {
                    if (!enabled)
                    {
                        if (Paused)
                        {
                            AuditHelper.Audit(CoroutineManagerAudit, AnalyticEventVerb.DisableVerb, "Disabling paused Coroutine Manager '{0}'", Name);
                        }
                        else
                        {
                            AuditHelper.Audit(CoroutineManagerAudit, AnalyticEventVerb.DisableVerb, "Disabling idle Coroutine Manager '{0}'", Name);
                        }
                    }
                    else
                    {
                        AuditHelper.Audit(CoroutineManagerAudit, AnalyticEventVerb.ActivateVerb, "Activiating Coroutine Manager '{0}'", Name);
                    }
                }

				Enabled = enabled;

				if (enabled)
				{
					// Deactivation stopped these Unity coroutines, so each is started again from
					// its same descriptor without being counted again. A copy is iterated because
					// a wrapper runs up to its first yield inside StartCoroutine and may already
					// remove its descriptor from runningCoroutines.
					foreach (CoroutineDescriptor descriptor in new List<CoroutineDescriptor>(runningCoroutines))
					{
						Behaviour.StartCoroutine(descriptor.RequiresUnity ? CoroutineWrapperUnity(descriptor) : CoroutineWrapper(descriptor));
					}

					foreach (CoroutineDescriptor descriptor in PendingCoroutines)
					{
		                if (AuditHelper != null)
		                {
		                    AuditHelper.Audit(StartCoroutineAudit, AnalyticEventVerb.Start, "Starting pending Coroutine '{0}' for Coroutine Manager '{1}'", descriptor.Description ?? "<unnamed>", Name);
		                }

						// RunCoroutine calls SetEnabled again, but the object is already active,
						// so that nested call returns without touching this queue.
						RunCoroutine(descriptor);
					}

					PendingCoroutines.Clear();
				}
			}
		}

        /// <summary>
        /// Lets Unity run the coroutine nested and waits for it to finish; only then is the
        /// descriptor removed and the count lowered.
        /// </summary>
        private IEnumerator CoroutineWrapperUnity(CoroutineDescriptor descriptor)
        {
			string description = descriptor.Description ?? "<unnamed>";
			string auditDescription = string.Format("Executing coroutine [{0}] on '{1}': {2}", descriptor.CoroutineId, Name, description);

            if (AuditHelper != null)
            {
                AuditHelper.Audit(ExecuteCoroutineAudit, AnalyticEventVerb.Start, auditDescription);
            }
            yield return Behaviour.StartCoroutine(descriptor.Coroutine);

            if (AuditHelper != null)
            {
                AuditHelper.Audit(ExecuteCoroutineAudit, AnalyticEventVerb.Complete, auditDescription);
            }
			runningCoroutines.Remove(descriptor);
			RemoveCoroutine();
        }

        /// <summary>
        /// Steps the enumerator by hand so exceptions can be caught: C# forbids yield return inside
        /// a try that has a catch, so MoveNext and Current are read in the try and the value is
        /// yielded after it.
        /// </summary>
        private IEnumerator CoroutineWrapper(CoroutineDescriptor descriptor)
        {
			string description = descriptor.Description ?? "<unnamed>";
			string auditDescription = string.Format("Executing coroutine [{0}] on '{1}': {2}", descriptor.CoroutineId, Name, description);

            if (AuditHelper != null)
            {
                AuditHelper.Audit(ExecuteCoroutineAudit, AnalyticEventVerb.Start, auditDescription);
            }

			IEnumerator testEnumerator = descriptor.Coroutine;
			Exception exception = null;
			while (true)
			{
				object current = null;

				try
				{
					if (testEnumerator.MoveNext())
					{
						current = testEnumerator.Current;
					}
					else
					{
						break;
					}
				}
				catch (Exception e)
				{
					// A thrown exception ends the coroutine and is kept only for the audit; it is
					// not rethrown, and the descriptor is still removed and the count lowered
					// below.
					exception = e;
					break;
				}

				yield return current;
			}

            if (AuditHelper != null)
            {
				if (exception != null)
				{
	                AuditHelper.Audit(AuditSeverity.Error, ExecuteCoroutineAudit, AnalyticEventVerb.Error, auditDescription);
				}
				else
				{
	                AuditHelper.Audit(ExecuteCoroutineAudit, AnalyticEventVerb.Complete, auditDescription);
				}
            }
			runningCoroutines.Remove(descriptor);
			RemoveCoroutine();
        }

		#endregion // Implementation
	}
}
