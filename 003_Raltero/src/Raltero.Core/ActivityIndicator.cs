/*
 * Ties a platform activity indicator to an object's lifetime. Construction validates the arguments
 * with Validation and starts the activity at (x, y); the parameterless constructor uses (0.5,
 * 0.5). An explicit Dispose stops the activity.
 */
using System;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Core
{
    public class ActivityIndicator : IDisposable
    {
        private const float Center = 0.5f;

        public ActivityIndicator()
            : this(string.Empty, Center, Center)
        {
        }

        public ActivityIndicator(string message, float x, float y)
        {
            Validation.CheckNotNull(message, "message");
            Validation.CheckNormalized(x, "x");
            Validation.CheckNormalized(y, "y");

            RalteroApplication.Instance.PlatformProvider.StartActivity(x, y);
        }

        ~ActivityIndicator()
        {
            Dispose(false);
        }

		/// <summary>
		/// Only the explicit Dispose path passes true and calls StopActivity; when the finalizer
		/// runs it passes false, so the platform is left untouched.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
            if (isDisposing)
            {
                RalteroApplication.Instance.PlatformProvider.StopActivity();
            }
		}

		public void Dispose()
		{
        	Dispose(true);
        	// Once the indicator is stopped, the finalizer has nothing left to do, so it is
        	// skipped.
        	GC.SuppressFinalize(this);
		}
	}
}
