using System.Collections.Generic;

namespace Raltero.Api
{
	public interface IRalteroPromoTracker : IEnumerable<RalteroPromoTrackerItem>
	{
		/// <summary>
		/// Gets the title of the promo tracker dialog.
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Gets the Oodles balance to be shown on the dialog.
		/// </summary>
		long OodlesBalance { get; }
	}
}
