using UnityEngine;

// This is for debugging.
public class DbgDisplayPosition : MonoBehaviour
{
    public static bool show = false;
}
