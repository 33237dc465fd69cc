using System.Collections.Generic;

namespace Raltero.Api
{
	/// <summary>
	/// RALTERO Newsfeed collection.
	/// </summary>
	public interface IRalteroNewsfeed : IEnumerable<RalteroNewsfeedItem>
	{
		/// <summary>
		/// Gets the number of items in the newsfeed collection.
		/// </summary>
		int Count { get; }

		/// <summary>
		/// Gets the <see cref="RalteroNewsfeedItem"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>RalteroNewsfeedItem</returns>
		RalteroNewsfeedItem this[int index] { get; }
	}
}
