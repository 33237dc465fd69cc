// Stands in for the Swrve SDK's SwrveComponent: the scene's Swrve object with its SDK and config.
using Swrve;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent instance;

    public SwrveSDK SDK = new SwrveSDK();
    public SwrveConfig Config = new SwrveConfig();

    // The one in the scene; one is made when the scene has none.
    public static SwrveComponent Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<SwrveComponent>();
                if (!instance)
                {
                    instance = new GameObject("SwrveComponent").AddComponent<SwrveComponent>();
                }
            }
            return instance;
        }
    }

    public void Init(int appId, string apiKey)
    {
        SDK.Init(appId, apiKey, Config);
    }
}
