/*
 * Looks up games of type T, either all of them or one by game id.
 */
using System.Collections.Generic;

namespace Raltero.Api
{
	public interface IRalteroManifest<T>
	{
		IEnumerable<T> Games { get; }

		T this[string gameId] { get; }
	}
}
