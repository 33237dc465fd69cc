using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Raltero.Api;
using Raltero.Network;

/// <summary>
/// Our core class which is responsible for loading audio clips and playing it in the scene
/// Throughout projects we are loading clips, spawning new objects (with audio sources), destroying them, etc.
/// Check if the audio clip exists in the cache - if not load it up, otherwise play from the cache
/// </summary>
public class CoreAudioFactory : MonoBehaviour
{
    #region members

    private const string
    AudioFactoryName = "coreAudioFactory";

    private IDictionary<Asset, AudioClip> audioCache;   // Key is the asset, value is the cached clip
    private IDictionary<Asset, AudioClip> tempAudioCache;
    private Camera audioCamera;                         // Camera at which audio will place relative to

    #endregion members

    #region properties
    /// <summary>
    /// Gets the singleton, creating it if it doesn't exist in the scene
    /// </summary>
    public static CoreAudioFactory Instance
    {
        get
        {
            GameObject audioFactoryGameObject = GameObject.Find(AudioFactoryName);
            if(audioFactoryGameObject == null)
            {
                audioFactoryGameObject = new GameObject();
                audioFactoryGameObject.name = AudioFactoryName;
                audioFactoryGameObject.AddComponent<CoreAudioFactory>();
            }
            return audioFactoryGameObject.GetComponent<CoreAudioFactory>();
        }
    }

    /// <summary>
    /// Global camera that the audio player will play from, using the root camera position
    /// Ability to override this for split screens, clip placement, etc.
    /// </summary>
    public UnityEngine.Camera AudioCamera
    {
        get
        {
            if(!audioCamera)
            {
                // No camera set, default to the main camera
                return Camera.main;
            }

            return audioCamera;
        }
        set
        {
            audioCamera = value;
        }
    }

    public ResolvePathDelegate PathResolver
    {
        get
        {
            return AssetResolver.PathResolver;
        }
        set
        {
            AssetResolver.PathResolver = value;
        }
    }

    private AssetResolver AssetResolver
    {
        get
        {
            return UnityUtils.GetOrCreateComponent<AssetResolver>(this.gameObject);
        }
    }

    #endregion properties

    #region methods

    // Cache the audio files for load episodes (we don't want a costly load per audio play)
    void Awake()
    {
        // Don't cache the assets here - The parent GameObject may be cached and reused with different resource paths
        audioCache = new Dictionary<Asset, AudioClip>();
        tempAudioCache = new Dictionary<Asset, AudioClip>();
    }

    void OnDestroy()
    {
        // Destroy all cached audio data when we are destroyed
        foreach (var audioClip in audioCache.Values)
        {
            Resources.UnloadAsset(audioClip);
        }

        audioCache.Clear();
    }

    public void Reset()
    {
        // Destroy all cached audio data
        foreach (var audioClip in audioCache.Values)
        {
            Resources.UnloadAsset(audioClip);
        }

        audioCache.Clear();
    }
    #endregion methods

    #region calls

    /// <summary>
    /// Plays the audio asynchronously, caching it so we don't have to reload the clip during re-spins
    /// </summary>
    /// <param name='audioAsset'>
    /// Asset to play
    /// </param>
    public void PlayAudio(Asset audioAsset)
    {
        AudioClip audioClip;

        if (!audioCache.TryGetValue(audioAsset, out audioClip))
        {
            StartCoroutine(PlayAudioAsync(audioAsset));
        }
        else
        {
            PlayClipAtPoint(audioClip, this.AudioCamera);
        }
    }

    /// <summary>
    /// Plays the audio asynchronously, caching it so we don't have to reload the clip during re-spins
    /// </summary>
    /// <param name='audioAsset'>
    /// Asset to play
    /// </param>
    /// <param name='audioSource'>
    /// Audio source to play the asset through (grabs 3D positioning, attributes etc.)
    /// </param>
    public void PlayAudio(Asset audioAsset, AudioSource audioSource)
    {
        AudioClip audioClip;

        if (!audioCache.TryGetValue(audioAsset, out audioClip))
        {
            StartCoroutine(PlayAudioAsync(audioAsset, audioSource));
        }
        else
        {
            PlayClipAtPoint(audioClip, audioSource);
        }
    }

    /// <summary>
    /// Plays the audio.
    /// </summary>
    /// <param name='audioAsset'>
    /// Asset to play
    /// </param>
    /// <param name='audioProperties'>
    /// Audio properties.
    /// </param>
    public void PlayAudio(Asset audioAsset, CoreAudioProperties audioProperties)
    {
        var localAudioProperties = new CoreAudioProperties(audioProperties);

        if (!audioCache.ContainsKey(audioAsset))
        {
            StartCoroutine(LoadAndPlayAsync(audioAsset, localAudioProperties));
        }
        else
        {
            PlayAudio(audioAsset.Name, audioCache[audioAsset], localAudioProperties);
        }
    }

    /// <summary>
    /// Plays the audio.
    /// </summary>
    /// <param name='name'>
    /// Name.
    /// </param>
    /// <param name='audioClip'>
    /// Audio clip.
    /// </param>
    /// <param name='audioProperties'>
    /// Audio properties.
    /// </param>
    public void PlayAudio(string name, AudioClip audioClip, CoreAudioProperties audioProperties)
    {
        if (audioClip == null)
        {
            return;
        }

        GameObject audioObject = new GameObject("Audio - " + name);
        if(AudioCamera != null)
        {
            audioObject.transform.position = AudioCamera.transform.position;
        }

        AudioSource audioSource = audioObject.AddComponent<AudioSource>();
        audioSource.clip = audioClip;
        audioProperties.ApplyProperties(ref audioSource);

        // Seconds expressed as a ulong (they want it in frames)
        audioSource.Play((ulong)(audioProperties.Delay * audioClip.frequency));

        // Only clean up non looping audio - cleanup after the clip completes and is finished
        if (!audioProperties.Loop)
        {
            Destroy(audioObject, audioClip.length + audioProperties.Delay);
        }
    }

    /// <summary>
    /// Fades an audio source out by its'source component
    /// </summary>
    /// <param name='source'>
    /// Source.
    /// </param>
    /// <param name='fadeTime'>
    /// Fade time.
    /// </param>
    public void FadeAudioOut(AudioSource source, float fadeTime)
    {
        // Add a tweener to the gameobject to fade out the volume smoothly
        TweenVolume volumeTweener    = UITweener.Begin<TweenVolume>(source.gameObject, fadeTime);
        volumeTweener.eventReceiver  = GameObject.Find(AudioFactoryName);
        volumeTweener.callWhenFinished = "AudioFadeOutComplete";
        volumeTweener.from = source.volume;
        volumeTweener.to = 0.0f;
    }

    /// <summary>
    /// Fades an audio source out by the name of its asset
    /// </summary>
    /// <param name='audioAsset'>
    /// Asset being played.
    /// </param>
    /// <param name='fadeTime'>
    /// Fade time.
    /// </param>
    public void FadeAudioOut(Asset audioAsset, float fadeTime)
    {
        // Find the gameobject with the audio name, and pass it to our standard FadeAudioOut function
        GameObject obj = GameObject.Find("Audio - " + audioAsset.Name);
        if (obj != null)
        {
            AudioSource source = obj.GetComponent<AudioSource>();
            if (source != null)
            {
                FadeAudioOut(source, fadeTime);
            }
            else
            {
                RalteroApplication.LogWarning("Unable to find AudioSource for audio clip " + audioAsset.Name + " to fade out");
            }
        }
        else
        {
            RalteroApplication.LogWarning("Unable to find audio clip " + audioAsset.Name + " to fade out");
        }
    }

    /// <summary>
    /// Plays an audio clip at the position of the audio camera.
    /// </summary>
    /// <param name='audioClip'>
    /// Audio clip.
    /// </param>
    /// <param name='audioCamera'>
    /// Audio camera.
    /// </param>
    public static void PlayClipAtPoint(AudioClip audioClip, Camera audioCamera)
    {
        if (audioClip != null)
        {
            var playPosition = audioCamera != null ? audioCamera.transform.position : Vector3.zero;
            AudioSource.PlayClipAtPoint(audioClip, playPosition);
        }
    }

    /// <summary>
    /// Play an audio clip from the specified audio source.
    /// </summary>
    /// <param name='audioClip'>
    /// Audio clip.
    /// </param>
    /// <param name='audioSource'>
    /// Audio source.
    /// </param>
    public static void PlayClipAtPoint(AudioClip audioClip, AudioSource audioSource)
    {
        if (audioClip != null)
        {
            audioSource.clip = audioClip;
            audioSource.Play();
        }
    }

    /// <summary>
    /// Loads the audio clip.
    /// </summary>
    /// <param name='audioAsset'>
    /// Audio asset.
    /// </param>
    /// <param name='assetResolved'>
    /// Audio resolved.
    /// </param>
    public void LoadAudioClip(Asset audioAsset, AssetResolved<AudioClip> assetResolved)
    {
        StartCoroutine(LoadAudioClipAsync(audioAsset, assetResolved));
    }

    public IEnumerator LoadAudioClipAsync(Asset audioAsset, AssetResolved<AudioClip> assetResolved)
    {
        // If we are not caching this resource - we will load it async and free it afterwards
        AudioClip result = null;
        if (!this.audioCache.TryGetValue(audioAsset, out result))
        {
            yield return this.StartCoroutine(this.AssetResolver.LoadAssetAsType<AudioClip>(audioAsset, (assetId, asset) =>
            {
                result = asset;
                if (audioAsset.Cache)
                {
                    this.audioCache[audioAsset] = asset;
                }
                else
                {
                    this.tempAudioCache[audioAsset] = asset;
                }
            }));
        }

        assetResolved(audioAsset, result);
    }

    public AudioClip GetCachedAudioClip(Asset audioAsset)
    {
        AudioClip audioClip;
        if (!this.audioCache.TryGetValue(audioAsset, out audioClip))
        {
            this.tempAudioCache.TryGetValue(audioAsset, out audioClip);
        }

        return audioClip;
    }

    #endregion calls

    #region helpers

    private IEnumerator LoadAudioClipAsync(Asset audioAsset)
    {
        yield return this.StartCoroutine(this.AssetResolver.LoadAssetAsType<AudioClip>(audioAsset, (assetId, asset) =>
        {
            if (audioAsset.Cache)
            {
                this.audioCache[audioAsset] = asset;
            }
            else
            {
                this.tempAudioCache[audioAsset] = asset;
            }
        }));
    }

    private IEnumerator PlayAudioAsync(Asset audioAsset)
    {
        yield return StartCoroutine(LoadAudioClipAsync(audioAsset));

        AudioClip audioClip;
        if (audioAsset.Cache)
        {
            audioCache.TryGetValue(audioAsset, out audioClip);
        }
        else
        {
            tempAudioCache.TryGetValue(audioAsset, out audioClip);
            tempAudioCache.Remove(audioAsset);

            Instance.StartCoroutine(DestroyAudio(audioClip));
        }

        PlayClipAtPoint(audioClip, AudioCamera);
    }

    private static IEnumerator DestroyAudio(AudioClip audioClip)
    {
        yield return new WaitForSeconds(audioClip.length + 0.2f);
        Resources.UnloadAsset(audioClip);
    }

    private IEnumerator PlayAudioAsync(Asset audioAsset, AudioSource audioSource)
    {
        yield return StartCoroutine(LoadAudioClipAsync(audioAsset));

        AudioClip audioClip;
        if (audioAsset.Cache)
        {
            audioCache.TryGetValue(audioAsset, out audioClip);
        }
        else
        {
            tempAudioCache.TryGetValue(audioAsset, out audioClip);
            tempAudioCache.Remove(audioAsset);
            Instance.StartCoroutine(DestroyAudio(audioClip));
        }

        PlayClipAtPoint(audioClip, audioSource);
    }
    // Our completion callback when we are fading audio out
    void AudioFadeOutComplete(TweenVolume tween)
    {
        // Stop playing and remove our audio tween
        tween.GetComponent<AudioSource>().Stop();

        // Kill the gameobject which played this sound after we finish playing it
        Destroy(tween.audioSource.gameObject);
    }

    private IEnumerator LoadAndPlayAsync(Asset loopAudio, CoreAudioProperties audioProperties)
    {
        yield return StartCoroutine(LoadAudioClipAsync(loopAudio));

        AudioClip audioClip;
        if (!audioCache.TryGetValue(loopAudio, out audioClip))
        {
            tempAudioCache.TryGetValue(loopAudio, out audioClip);
            tempAudioCache.Remove(loopAudio);

            // Looping clips keep playing, so they are not unloaded on a timer
            if (audioClip != null && !audioProperties.Loop)
            {
                Instance.StartCoroutine(DestroyAudioAfterDelay(audioClip, (float)audioProperties.Delay));
            }
        }

        PlayAudio(loopAudio.Name, audioClip, audioProperties);
    }

    private static IEnumerator DestroyAudioAfterDelay(AudioClip audioClip, float delay)
    {
        yield return new WaitForSeconds(audioClip.length + delay + 0.2f);
        Resources.UnloadAsset(audioClip);
    }

    #endregion helpers

}
