using System;
using System.Collections;
using Raltero.Api;

namespace Raltero.Core.Services
{
    /// <summary>
    /// Action dispatch item.
    /// </summary>
    class ActionDispatchItem : TimerEventItem
    {
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public DispatchAction Action { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Services.ActionDispatchItem"/> class.
        /// </summary>
        /// <param name="action">Action.</param>
		public ActionDispatchItem(DispatchAction action) 
            : base()
        {
            this.Action = action;
            this.TimerEvent = this.DispatchRoutine;
        }

        /// <summary>
        /// Dispatchs the routine.
        /// </summary>
        /// <returns>The routine.</returns>
        private IEnumerator DispatchRoutine()
        {
            yield return null;
            try
            {
                this.Action();
            }
            catch (Exception ex)
            {
                RalteroApplication.LogWarning("Dispatch Item Exception: ", ex);
            }
            yield break;
        }
    }

    /// <summary>
    /// Action w/ arguments dispatch item.
    /// </summary>
    class ActionWithArgsDispatchItem : TimerEventItem
    {
        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public Action<Object[]> Action { get; private set; }

        /// <summary>
        /// Gets or sets the arguments.
        /// </summary>
        /// <value>The arguments.</value>
        public Object[] Args { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Services.ActionWithArgsDispatchItem"/> class.
        /// </summary>
        /// <param name="action">Action.</param>
        /// <param name="args">Arguments.</param>
		public ActionWithArgsDispatchItem(Action<Object[]> action, Object[] args) 
            : base()
        {
            this.Action = action;
            this.Args = args;
            this.TimerEvent = this.DispatchRoutine;
        }

        /// <summary>
        /// Dispatchs the routine.
        /// </summary>
        /// <returns>The routine.</returns>
        private IEnumerator DispatchRoutine()
        {
            yield return null;
            try
            {
                this.Action(this.Args);
            }
            catch (Exception ex)
            {
                RalteroApplication.LogWarning("Dispatch Item Exception: ", ex);
            }
            yield break;
        }
    }
}
