/*
 * Declares VertexCounting in the Ixviro.V1_1 namespace as a class with no members.
 */
using UnityEngine;

namespace Ixviro.V1_1
{
	public class VertexCounting
	{
	}
	
}//namespace
