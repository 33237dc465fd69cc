using UnityEngine;
using UnityEngine.UI;

public class ImageColorOscFX : MonoBehaviour {

 public Image image;
 public Color colorA = Color.white;
 public Color colorB = Color.white;
 public float period = 1f;

 private float startTime;

 public void ShowFX() {
  this.startTime = Time.time;
  this.gameObject.SetActive(true);
 }

 public void HideFX() {
  this.gameObject.SetActive(false);
 }

 void Update() {
  if(this.image == null || this.period <= 0f)
   return;
  float t = (Mathf.Sin((Time.time - this.startTime) * 2f * Mathf.PI / this.period) + 1f) * 0.5f;
  this.image.color = Color.Lerp(this.colorA, this.colorB, t);
 }
}
