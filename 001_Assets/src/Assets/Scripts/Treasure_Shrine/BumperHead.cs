/*
 * Holds one bumper's transform and renderer for lighting bumpers near the ball.
 */
using UnityEngine;

public class BumperHead
{
	public Transform xfm;
	public MeshRenderer r;
}
