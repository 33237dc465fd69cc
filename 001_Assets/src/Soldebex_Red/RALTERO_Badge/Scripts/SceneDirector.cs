/*
 * Destroys the preloader objects assigned in the inspector, either at once or after a delay
 * handled by a coroutine started by name. Each reference is set to null once its object is
 * destroyed, so a later call, delayed or immediate, skips objects already gone.
 */
using System.Collections;
using UnityEngine;

public class SceneDirector : MonoBehaviour
{
    public GameObject inGameToolbarPreloader = null;
    public GameObject mobilePreloaderTexture = null;
    public GameObject tabletPreloaderTexture = null;
    public GameObject loadingAnimation = null;
    
    public void DestroyPreloader()
    {
        // Cancels a pending delayed destroy. This works only because the coroutine was started by
        // its method name as a string.
        StopCoroutine("DestroyPreloaderAfterWaitTime");
        DoDestroyPreloader();
    }
    
    public void DestroyPreloader(float waitTime)
    {
        StartCoroutine("DestroyPreloaderAfterWaitTime", waitTime);
    }
    
    void DoDestroyPreloader()
    {
        if (this.inGameToolbarPreloader != null)
        {
            GameObject.DestroyObject(this.inGameToolbarPreloader);
            this.inGameToolbarPreloader = null;
        }

        if (this.mobilePreloaderTexture != null)
        {
            GameObject.DestroyObject(this.mobilePreloaderTexture);
            this.mobilePreloaderTexture = null;
        }

        if (this.tabletPreloaderTexture != null)
        {
            GameObject.DestroyObject(this.tabletPreloaderTexture);
            this.tabletPreloaderTexture = null;
        }

        if (this.loadingAnimation != null)
        {
            GameObject.DestroyObject(this.loadingAnimation);
            this.loadingAnimation = null;
        }
    }
    
    public IEnumerator DestroyPreloaderAfterWaitTime(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        this.DoDestroyPreloader();
    }
}
