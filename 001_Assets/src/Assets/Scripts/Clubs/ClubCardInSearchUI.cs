using UnityEngine;

/// <summary>
/// The club card shown for the club picked in the club search screen.
/// </summary>
public class ClubCardInSearchUI : MonoBehaviour
{
}
