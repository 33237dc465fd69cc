/*
 * Holds settings for path dots: the dot object, the number of dots between nodes and the dot
 * scale.
 */
using UnityEngine;

public class LevelPathGenerator : MonoBehaviour
{
    public GameObject pathDots;
    public int numOfDotsBetweenNodes = 2;
    public float dotScale = 0.45f;

}
