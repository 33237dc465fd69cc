/*
 * Declares an empty Unity component with no fields or behavior.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class IOSOptInController : MonoBehaviour
{
    
}
