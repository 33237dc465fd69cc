using UnityEngine.UI;

// The raycaster of the map's canvas, turned off while the map is not in use.
public class BetterGraphicRaycaster : GraphicRaycaster
{
}
