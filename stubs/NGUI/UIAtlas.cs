// Stands in for NGUI's UIAtlas: holds its texture and its replacement atlas.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    public Texture texture;
    public UIAtlas replacement;
}
