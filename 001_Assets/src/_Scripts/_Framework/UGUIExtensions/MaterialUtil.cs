using UnityEngine;

public static class MaterialUtil
{
    // a copy the caller owns (and destroys)
    public static Material Clone(Material material)
    {
        Material copy = new Material(material);
        copy.name = material.name + " (Clone)";
        return copy;
    }
}
