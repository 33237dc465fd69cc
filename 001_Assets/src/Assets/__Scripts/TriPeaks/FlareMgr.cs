using System.Collections;
using UnityEngine;

// The brightness of the scene's lens flares (sun and sparkles): dimmed at night, faded out when leaving the table.
public class FlareMgr : MonoBehaviour
{
	public static FlareMgr Inst;

	public float brightness = 1f;

	CoroutineHandle fadeCo;

	void Awake()
	{
		Inst = this;
	}

	public void SetBrightness(float value)
	{
		if (fadeCo != null)
		{
			UpdateMgr.Inst.StopSequence(fadeCo);
			fadeCo = null;
		}
		brightness = value;
	}

	public void FadeToBrightness(float value = 0f, float duration = 1f)
	{
		SetBrightness(brightness);
		fadeCo = UpdateMgr.Inst.StartSequence(gameObject, DoFade(value, duration));
	}

	IEnumerator DoFade(float value, float duration)
	{
		float start = brightness;
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			brightness = Mathf.Lerp(start, value, t / duration);
			yield return null;
		}
		brightness = value;
		fadeCo = null;
	}
}
