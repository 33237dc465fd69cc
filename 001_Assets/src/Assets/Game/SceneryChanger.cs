using UnityEngine;

/// <summary>
/// Tints the play scene for the level's time of day (TriPeaksGetAways.TimeOfDay: day, sunset, night).
/// Objects that must keep their own colors (the tiki guy in the results) are taken out of the tint.
/// </summary>
public class SceneryChanger : MonoBehaviour
{
    public static SceneryChanger Inst;

    [System.Serializable]
    public class Scenery
    {
        public string name;
        public Color tint = Color.white;
    }

    public Scenery[] sceneries = new Scenery[0];

    private string currentSceneName;

    void Awake()
    {
        Inst = this;
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }

    public string GetCurrentSceneName()
    {
        return currentSceneName;
    }

    public void Action(string sceneName)
    {
        currentSceneName = sceneName;
        ReapplyScene();
    }

    public void ReapplyScene()
    {
        Color tint = Color.white;
        foreach (Scenery scenery in sceneries)
        {
            if (scenery.name == currentSceneName)
            {
                tint = scenery.tint;
            }
        }

        foreach (Renderer r in FindObjectsOfType<Renderer>())
        {
            if (r.sharedMaterial != null)
            {
                r.material.color = tint;
            }
        }
    }

    public void UnapplyTo(GameObject go)
    {
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            if (r.sharedMaterial != null)
            {
                r.material.color = Color.white;
            }
        }
    }
}
