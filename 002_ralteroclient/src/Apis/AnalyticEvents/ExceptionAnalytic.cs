using System;
using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// An error message analytyic which carries an exception whcih has been caught.
    /// </summary>
    public class ExceptionAnalytic : ErrorMessageAnalytic
    {
        /// <summary>
        /// Constructs an ExceptionAnalytic with a default error message and the specified exception
        /// </summary>
        /// <param name="ex"></param>
        public ExceptionAnalytic(Exception ex) : this("Unexpected Exception", ex)
        {
        }

        /// <summary>
        /// Constructs an ExceptionAnalytic with a specified error message and exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public ExceptionAnalytic(string message, Exception ex) : base (ErrorEventTypes.Exception, message)
        {
            ex.CheckNotNull("ex");
            Exception = ex;
        }

        /// <summary>
        /// Returns the exception that this analytic represents.
        /// </summary>
        public Exception Exception 
        { 
            get { return this.GetData<Exception>("exception", null); }
            private set { this["exception"] = value; }
        }
    }
}
