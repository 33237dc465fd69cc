/*
 * delay seconds after Start, replaces the selected axes of this object's position with
 * targetPosition, in local or world space according to isLocal.
 */
using UnityEngine;

public class PositionAfterDelay : MonoBehaviour
{
  public Vector3 targetPosition;
  public bool setX;
  public bool setY;
  public bool setZ;
  public bool isLocal;

  public float delay;

	// Use this for initialization
	void Start ()
	{
    Invoke("Reposition",delay);
	}

  private void Reposition()
  {
    // Reads and writes in the same space, so axes that are left unset keep their exact values.
    Vector3 pos = !isLocal ? transform.position : transform.localPosition;

    if (setX)
    {
      pos.x = targetPosition.x;
    }

    if (setY)
    {
      pos.y = targetPosition.y;
    }

    if (setZ)
    {
      pos.z = targetPosition.z;
    }

    if (isLocal)
    {
      transform.localPosition = pos;
    }
    else
    {
      transform.position = pos;
    }
  }
}
