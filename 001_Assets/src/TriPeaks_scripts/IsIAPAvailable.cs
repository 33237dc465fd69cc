/*
 * Keeps one persistent component whose isIAPAvailable flag starts false and turns true once
 * GoogleIABManager raises billingSupportedEvent. Inst builds a hidden object on first access, and
 * Awake keeps the first instance and destroys later duplicates.
 */
using UnityEngine;

public class IsIAPAvailable : MonoBehaviour
{
    static IsIAPAvailable inst;
    public bool	isIAPAvailable;

    public static IsIAPAvailable Inst
    {
        get
        {
	        if (inst == null)
	        {
		        GameObject go = new GameObject("IsIAPAvailable", typeof(IsIAPAvailable));
		        DontDestroyOnLoad(go);
		        inst = go.GetComponent<IsIAPAvailable>();
	        }
	        return inst;
        }
    }
    void Awake()
    {
	    if (inst == null)
	    {
		    inst = this;
	    }
	    else if (inst != this)
	    {
		    Destroy(gameObject);
		    return;
	    }

	    Initialize();
    }
    void Initialize()
    {
	    // Once the flag is already true, nothing is subscribed again.
	    if (isIAPAvailable)
	    {
		    return;
	    }

      	isIAPAvailable = false;

      	GoogleIABManager.billingSupportedEvent += () => { isIAPAvailable = true; };
        DontDestroyOnLoad(gameObject);
    }
    void OnDestroy()
    {
	    if (inst == this)
	    {
		    inst = null;
	    }
    }
}
