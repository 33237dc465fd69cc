using UnityEngine;

namespace Ixviro.V1_0
{
	public enum euClickBehavior
	{
		Ignore,
		Clickable,
		ClickableInverted,
		PassThrough,
	}

	// what the value of an euWidth / euHeight counts
	public enum euSizeType
	{
		CanvasPixels,
		Inches,
		PercentParentWidth,
		PercentParentHeight,
	}

	// where a view sits on its parent; Custom uses the anchor's own parent / self points
	public enum euAnchorType
	{
		Origin,
		Center,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		BottomLeft,
		Left,
		Custom,
	}

	// the sound a view plays on a click event
	[System.Serializable]
	public struct euSFX
	{
		public string soundName;
	}

	// told when the editor builds, plays or saves the scene
	public interface IBuildProcessable
	{
		void OnSetMode(bool isBuilding, bool isPlaying, bool isSaving);
	}
}
