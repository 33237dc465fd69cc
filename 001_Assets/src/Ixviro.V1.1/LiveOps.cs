using UnityEngine;

namespace Ixviro.V1_1
{
	// The live-ops data the game downloads. fullEncoded: its payloads come compressed (Signature decompresses them).
	public class LiveOps : MonoBehaviour
	{
		public static bool fullEncoded;
	}
}
