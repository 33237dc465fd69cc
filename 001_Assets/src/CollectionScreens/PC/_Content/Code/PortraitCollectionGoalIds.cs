/*
 * Holds the string ids of five portrait collection goals as static fields and adds no behaviour to
 * the MonoBehaviour it derives from.
 */
using UnityEngine;

public class PortraitCollectionGoalIds : MonoBehaviour
{
	// game milestone goals
	public static string USE15WILD		= "use15wild";
	public static string JOINCLUB		= "joinClub";
	public static string CREATECLUB		= "createClub";

	// two collection goals
	public static string COLLECTION01	= "collection01";
	public static string COLLECTION02	= "collection02";
}
