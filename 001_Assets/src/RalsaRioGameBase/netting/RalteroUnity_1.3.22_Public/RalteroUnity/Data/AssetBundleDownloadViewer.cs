/*
 * Shows a side-loaded game's download progress on a UISlider found under the child named
 * ProgressBar. Reset, run from Start, finds the slider and hides it. If the sideloading service
 * reports an active download for gameIndentifier, Reset then subscribes to the service's events
 * and shows the slider. The DownloadUpdate handler only stores the reported value, and Update
 * copies it to the slider once per change. OnDestroy removes the subscriptions.
 */
using Raltero.Api;
using Raltero.Utils.Events;
using UnityEngine;

/// <summary>
/// Shows the download progress of a side-loaded game on a child progress bar.
/// </summary>
public class AssetBundleDownloadViewer : MonoBehaviour
{
    /// <summary>
    /// Holds the identifier of the game whose download is tracked.
    /// </summary>
    public string gameIndentifier;

    private UISlider progressSlider;
    private float progress;
    private float lastProgress;

    private void Start ()
    {
        Reset ();
    }

    /// <summary>
    /// Hides the progress bar and starts tracking the download of the game, if one is active.
    /// </summary>
    public void Reset ()
    {
        progressSlider = UnityUtils.FindChild (gameObject, "ProgressBar").GetComponent<UISlider> ();

        // Without an application instance no service can be reached, so the bar stays hidden and
        // tracking is skipped.
        if (RalteroApplication.Instance == null)
        {
            if (progressSlider != null)
            {
                UnityUtils.EnableChildren (progressSlider.gameObject, false);
            }

            return;
        }

        progress = 0f;
        // -1 differs from any reported progress, so the first Update after Reset always pushes the
        // current value to the slider.
        lastProgress = -1f;

        if (progressSlider != null)
        {
            UnityUtils.EnableChildren (progressSlider.gameObject, false);
        }

        BeginDownloadTracking ();
    }

    private void OnDestroy ()
    {
        if (RalteroApplication.Instance == null)
        {
            return;
        }

        ISideloadingService sideloadingService = RalteroApplication.Instance.GetService<ISideloadingService> ();
        if (sideloadingService != null)
        {
            // Unsubscribing stops the service's events from holding and calling into this
            // destroyed component.
            sideloadingService.StateChanged -= HandleSideLoadingServiceStateChanged;
            sideloadingService.DownloadUpdate -= HandleSideLoadingServiceDownloadUpdate;
        }
    }

    private void Update ()
    {
        if (lastProgress != progress)
        {
            // Values within 0.01 of completion count as done: 0.995 gives 1.005, which hides the
            // bar instead of setting the slider.
            if (progress + 0.01f >= 1f)
            {
                if (progressSlider != null)
                {
                    UnityUtils.EnableChildren (progressSlider.gameObject, false);
                }
            }
            else if (progressSlider != null)
            {
                progressSlider.sliderValue = progress;
            }

            // Recorded so the slider is touched only when progress changes between frames.
            lastProgress = progress;
        }
    }

    private void BeginDownloadTracking ()
    {
        ISideloadingService sideloadingService = RalteroApplication.Instance.GetService<ISideloadingService> ();
        if (sideloadingService == null || !sideloadingService.DownloadActive (gameIndentifier))
        {
            return;
        }

        IRalteroManifest<IGameDescriptor> manifest = sideloadingService.RalteroManifest;
        IGameDescriptor gameDescriptor = manifest[gameIndentifier];

        if (gameDescriptor != null)
        {
            sideloadingService.StateChanged += HandleSideLoadingServiceStateChanged;
            sideloadingService.DownloadUpdate += HandleSideLoadingServiceDownloadUpdate;

            if (progressSlider != null)
            {
                UnityUtils.EnableChildren (progressSlider.gameObject, true);
            }

            progress = 0f;
        }
    }

    private void HandleSideLoadingServiceDownloadUpdate (object sender, PropertyValueChangedEventArgs<IGameDescriptor, float> e)
    {
        // Updates carry the game they concern, and values for other games are ignored.
        if (e.Property.GameId == gameIndentifier)
        {
            progress = e.Value;
        }
    }

    private void HandleSideLoadingServiceStateChanged (object sender, PropertyValueChangedEventArgs<IGameDescriptor, GameState> e)
    {
    }
}
