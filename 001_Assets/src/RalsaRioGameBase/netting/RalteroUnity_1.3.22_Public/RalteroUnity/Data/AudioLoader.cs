using System.Collections;
using System.IO;
using Raltero.Api;
using UnityEngine;

/// <summary>
/// Asset loader that will dynamically load assets into Untity3d from the file system.
/// The pupose of the class is to allow assets stored in download folders to
/// be used by Unity3d at runtime.
/// </summary>
public static class AudioLoader
{
    private static DummyBehavior dummyBehavior;
    
    public static void LoadAudio (string filePath, LoadAudioComplete audioComplete)
    {
        if (File.Exists (filePath))
        {
            Dummy.StartCoroutine (LoadAudioClip (filePath, audioComplete));
        }
        else
        {
            audioComplete (null);
        }
    }

    public static IEnumerator LoadAudioClip (string filePath, LoadAudioComplete audioComplete)
    {
        string url = string.Format ("file://{0}", filePath);
        WWW www = new WWW (url);
        while (!www.isDone)
        {
            yield return www;
        }
        
        AudioClip audioClip = null;
        if (www.error == null)
        {
            audioClip = www.GetAudioClip (false);    
        }
        
        audioComplete (audioClip);
    }

    /// <value>A static MonoBehaviour that can be used to call methods that require a MonoBehaviour. </value>
    private static MonoBehaviour Dummy 
    { 
        get
        {
            lock (typeof(AudioLoader))
            {
                if (dummyBehavior == null)
                {
                    dummyBehavior = DummyBehavior.CreateGameObject ("loadAudioDummy");
                }
            }

            return dummyBehavior; 
        }
    }
}
