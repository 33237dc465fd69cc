using UnityEngine;

// The start screen: while it downloads the config, what waits on the config holds on.
public class StartupUI : MonoBehaviour
{
    public static bool isDownloadingConfig;
}
