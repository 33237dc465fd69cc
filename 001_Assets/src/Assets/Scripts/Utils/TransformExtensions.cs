using UnityEngine;

public static class TransformExtensions {	
	public static void SetPositionX(this Transform tr, float v) {
		tr.position = tr.position.WithX(v);
	}
	public static void SetPositionY(this Transform tr, float v) {
		tr.position = tr.position.WithY(v);
	}
	public static void SetPositionZ(this Transform tr, float v) {
		tr.position = tr.position.WithZ(v);
	}
	
	public static void SetLocalPositionX(this Transform tr, float v) {
		tr.localPosition = tr.localPosition.WithX(v);
	}
	public static void SetLocalPositionY(this Transform tr, float v) {
		tr.localPosition = tr.localPosition.WithY(v);
	}
	public static void SetLocalPositionZ(this Transform tr, float v) {
		tr.localPosition = tr.localPosition.WithZ(v);
	}

	/// <param name="tr">Transform to parent</param>
	/// <param name="parent">New parent of 'tr'</param>
	/// <summary>
	/// Sets the parent of a transform without modifying it's localScale.
	/// </summary>
	public static void ParentScaled(this Transform tr, Transform parent) {
		Vector3 scale = tr.localScale;
		tr.parent = parent;
		tr.localScale = scale;
	}

	/// <summary>
	/// Gets the total relative offset of a node from it's root.
	/// Eg, if
	///   A->B->C have relative coordinates (1,1,0), (5,5,0) and (20,20,0),
	///   A.GetTotalOffset() == (0,0,0),
	///   B.GetTotalOffset() == (1,1,0),
	///   C.GetTotalOffset() == (6,6,0)
	/// </summary>
	/// <returns>
	/// The total offset.
	/// </returns>
	/// <param name='tr'>
	/// The transform to get the offset for.
	/// </param>
	/// <param name='countScale'>
	/// If this is true, the offsets will be unscaled based on the parent object scale.
	/// In the example above, if C has a parent with a scale of 5, C.GetTotalOffset() == (35,35,0)
	/// </param>
	public static Vector3 GetTotalOffset(this Transform tr, bool countScale = false) {
		Vector3 vec = Vector3.zero;
		Vector3 scale = Vector3.one;

		Transform t = tr;
		while (t != null) {
			vec += t.localPosition;

			if (countScale) {
				if (t.localScale.x > 0.5f) {
					//Zero scale holds a place in the widget system
					scale.Scale(t.localScale);
				}
			}

			t = t.parent;
		}
		vec.Scale(new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z));

		return vec;
	}

}
