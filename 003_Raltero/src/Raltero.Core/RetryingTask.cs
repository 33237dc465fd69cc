using System;
using System.Collections;
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using UnityEngine;

namespace Raltero.Core
{
    /// <summary>
    /// Logic to retry a method invokation until its result is "acceptable"
    /// </summary>
    public class RetryingTask
    {
        /// <summary>
        /// Helper class that allows us to audit our get calls
        /// </summary>
        private AuditHelper auditHelper;

        /// <summary>
        /// Gets the audit helper.
        /// </summary>
        /// <value>The audit helper.</value>
        private AuditHelper AuditHelper
        {
            get
            {
                if(this.auditHelper == null)
                {
                    this.auditHelper = new AuditHelper(this);
                }

                return this.auditHelper;
            }
        }

        /// <summary>
        /// Gets or sets the retryable task.
        /// </summary>
        /// <value>The retryable task.</value>
        private RetryableTask RetryableTask { get; set; }

        /// <summary>
        /// Gets or sets the acceptable result delegate.
        /// </summary>
        /// <value>The acceptable result delegate.</value>
        private AcceptableResult AcceptableResult { get; set; }

        /// <summary>
        /// Gets or sets the complete handler.
        /// </summary>
        /// <value>The complete handler.</value>
        private AsyncResultHandler OnCompleteHandler { get; set; }

        /// <summary>
        /// Gets or sets the arguments for the invocation.
        /// </summary>
        /// <value>The arguments.</value>
        private object[] Args { get;  set; }

        /// <summary>
        /// Gets or sets the result.
        /// </summary>
        /// <value>The result.</value>
        private AsyncCallResult Result { get; set; }

        /// <summary>
        /// Whether the last result was judged acceptable.
        /// </summary>
        private bool resultAccepted;

        /// <summary>
        /// The retry wait time given when the last result was judged.
        /// </summary>
        private TimeSpan? resultRetryWaitTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.RetryingTask"/> class.
        /// </summary>
        /// <param name="task">Task.</param>
        /// <param name="acceptResult">Accept result.</param>
        /// <param name="onCompleteHandler">On complete handler.</param>
        /// <param name="args">Arguments.</param>
        protected RetryingTask(RetryableTask task, AcceptableResult acceptResult, AsyncResultHandler onCompleteHandler, object[] args)
        {
            this.RetryableTask = task;
            this.AcceptableResult = acceptResult;
            this.OnCompleteHandler = onCompleteHandler;
            this.Args = args;
        }

        /// <summary>
        /// Runs the retrying task with the specified params. This class handles invoking the 'retryMethod' until
        /// 'retryingTaskHelper.CanAccept' returns true, once it is 'retryingTaskHelper.OnCompleteHandler' is invoked with the result
        /// </summary>
        /// <param name="retryMethod">The method to retry</param>
        /// <param name="retryingTaskHelper">An instance of the IRetryingTaskHelper interface which tells this class what to retry and when the task is completed</param>
        /// <param name="methodArgs">The arguments to pass to the 'retryMethod'</param>
        public static void RunRetryingTask(RetryableTask retryMethod, IRetryPolicy retryingTaskHelper, params object[] methodArgs)
        {
            var pager = new RetryingTask(
                retryMethod,
                new AcceptableResult(retryingTaskHelper.CanAccept),
                new AsyncResultHandler(retryingTaskHelper.OnCompleteHandler),
                methodArgs
            );

            //Start the task
            pager.Run();
        }

        /// <summary>
        /// Runs the task.
        /// </summary>
        public void Run()
        {
            this.AuditHelper.AuditDebug("Retrying Task", "Run", string.Format("Beginning running the retrying Task for method '{0}'", this.RetryableTask));
            RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(this.StartTrying());
        }

        /// <summary>
        /// Start the retrying of the method
        /// </summary>
        /// <returns>The trying.</returns>
        private IEnumerator StartTrying()
        {
            //Make the first try
            this.AuditHelper.AuditDebug("Retrying Task", "StartTyring", string.Format("Making the first try at running the Task for method '{0}'", this.RetryableTask));
            this.RetryableTask(this.ResultHandler, this.Args);

            //Continue checking the return result until it is acceptable
            this.AuditHelper.AuditDebug("Retrying Task", "StartTrying", "Yielding on TryUntilDone Coroutine");
            yield return RalteroApplication.Instance.RalteroBehaviour.StartCoroutine(this.TryUntilDone());
        }

        /// <summary>
        /// Trys the until done.
        /// </summary>
        /// <returns>The until done.</returns>
        private IEnumerator TryUntilDone()
        {
            var done = false;
            while(!done)
            {
                //Wait until we have a result;
                while (this.Result == null)
                {
                    yield return new WaitForSeconds(.5f);
                }

                //Has the result without an exception, we are done
                TimeSpan? retryWaitTime = this.resultRetryWaitTime;
                if (this.Result.HasException && !this.resultAccepted)
                {
                    this.AuditHelper.AuditDebug("Retrying Task", "TryingUntilDone", string.Format("Result was an exception '{0}' we do not want to accept, will try again in '{1:n2}' seconds", this.Result.Exception, retryWaitTime.Value.TotalSeconds));
                    this.Result = null;
                    yield return new WaitForSeconds((float)retryWaitTime.Value.TotalSeconds);
                    this.RetryableTask(this.ResultHandler, this.Args);
                }
                else
                {
                    this.AuditHelper.AuditDebug("Retrying Task", "TryingUntilDone", "Result was acceptable, no more trying");
                    done = true;
                }
            }

            yield return new WaitForEndOfFrame();
        }

        /// <summary>
        /// Handle result. checks if we have a non exception result and we are done, then checks
        /// if there was an exception if we are done, if neither, we are not done.
        /// 
        /// If we are done we store the result and invoke the OnCompleteHandler handler
        /// </summary>
        /// <param name="result">Get result.</param>
        private void ResultHandler(AsyncCallResult result)
        {
            //Has the result without an exception, we are done
            if (result.HasResult)
            {
                this.AuditHelper.AuditDebug("Retrying Task", "ResultHandler", "Result had result, calling OnCompleteHandler");
                this.resultAccepted = true;
                this.OnCompleteHandler(result);
            }
            //Has an acceptable exception, we are done
            else
            {
                TimeSpan? retryWaitTime;
                this.resultAccepted = this.AcceptableResult(result, out retryWaitTime);
                this.resultRetryWaitTime = retryWaitTime;
                if (this.resultAccepted)
                {
                    this.AuditHelper.AuditDebug("Retrying Task", "ResultHandler", "Result had exception, but was acceptable exception, calling OnCompleteHandler");
                    //An exception is acceptable stop trying at this point
                    this.OnCompleteHandler(result);
                }
            }

            this.Result = result;

            //Else try again, coroutine will take care of requerying in a little while
        }
    }
}
