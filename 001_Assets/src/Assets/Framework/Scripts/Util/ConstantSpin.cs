using UnityEngine;

public class ConstantSpin : MonoBehaviour
{
  public Vector3 speed = new Vector3(0f, 0f, 360f);
  // Update is called once per frame
  void Update()
  {
    transform.Rotate(speed * Time.deltaTime);
  }
}
