/*
 * Keeps one audio source alive across scene loads. PlayMusic fades volume up from its current
 * level only when nothing is playing; StopMusic stops the source at once.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class MusicManager : MonoBehaviour {
	
	// Use this for initialization
	void Awake () {
		DontDestroyOnLoad(gameObject);
	}
	
	public void StopMusic() {
		Debug.Log("StopMusic()");
		StartCoroutine(FadeOutMusic());
	}
	
	public void PlayMusic() {
		Debug.Log("PlayMusic()");
		StartCoroutine(FadeInMusic());
	}
	
	IEnumerator FadeInMusic() {
		var audio = GetComponent<AudioSource>();
		if(!audio.isPlaying)
		{
		    Debug.Log("Starting theme music");
		    audio.Play();
			while (audio.volume < 1.0f)
			{
			    // Each frame closes 2 × deltaTime of the remaining gap; at 60 fps that is about
			    // 3.3%, so 0.5 becomes about 0.517.
			    audio.volume = Mathf.Lerp(audio.volume, 1.0f, Time.deltaTime * 2f);
			    yield return 0;
			}
		    audio.volume = 1;
	    }
		yield return null;
	
	}
	
	IEnumerator FadeOutMusic() {
	    Debug.Log("Stopping theme music");
	    var audio = GetComponent<AudioSource>();
		audio.Stop();
		yield return null;
	
	}
}
