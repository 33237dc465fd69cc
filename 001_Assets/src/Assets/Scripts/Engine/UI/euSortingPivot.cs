using UnityEngine;

/// <summary>
/// For animations that are not being handled as a Stage and need multiple layers
/// </summary>
public class euSortingPivot : MonoBehaviour
{
    private Transform mRoot = null;

    public Transform root { get { return mRoot; } }

    private void Awake()
    {
        mRoot = transform;
    }
}
