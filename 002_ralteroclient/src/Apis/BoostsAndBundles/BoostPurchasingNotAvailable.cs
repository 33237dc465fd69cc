/*
 * Serializable exception for when boost purchasing cannot proceed. It has a default message plus
 * the usual message, inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace Raltero.Api
{
	[Serializable]
	public class BoostPurchasingNotAvailable : Exception
	{
		public BoostPurchasingNotAvailable()
			: base("Boost Purchasing Not Available")
		{
		}

		public BoostPurchasingNotAvailable(string message)
			: base(message)
		{
		}

		public BoostPurchasingNotAvailable(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Used when the exception is deserialized. GetObjectData only calls the base, so no extra
		/// fields are saved.
		/// </summary>
		protected BoostPurchasingNotAvailable(SerializationInfo info, StreamingContext context) :
			base(info, context)
		{
		}

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
		}
	}
}
