using UnityEngine;

namespace Ixviro.V1_0
{
	// The 2D animation of a view; its frames are drawn moved by the matrices of the view's layout.
	public class Anim2d : MonoBehaviour
	{
		public Matrix4x4 offset = Matrix4x4.identity;
		public Matrix4x4 postOffset = Matrix4x4.identity;

		public void SetOffsetMatrix(Matrix4x4 offsetMatrix, Matrix4x4 postOffsetMatrix)
		{
			offset = offsetMatrix;
			postOffset = postOffsetMatrix;
		}
	}
}
