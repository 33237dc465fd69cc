// Stands in for NGUI's UITexture: holds its texture and shader; no drawing.
using UnityEngine;

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Shader shader;
}
