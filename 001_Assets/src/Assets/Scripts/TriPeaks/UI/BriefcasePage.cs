/*
 * References one briefcase page's view, level nodes and level root.
 */
using UnityEngine;
using Ixviro.V1_0;

public class BriefcasePage : MonoBehaviour
{
	public euView euView;
	public GameObject[] levels;
	public GameObject levelRoot;
}
