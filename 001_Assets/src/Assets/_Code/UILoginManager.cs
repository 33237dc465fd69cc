/*
 * Drives the login screens as a chain of prefab views under one panel, reached through a single
 * component that Instance finds by name or creates. Each Show method first sets BackHandler, which
 * ShowPreviousView later calls. ShowView then blocks input by zeroing the event camera mask,
 * closes the current view and adds the new prefab. The new view passes through
 * CreateViewForFadeIn, BeginShowView and ShowComplete as fader callbacks and receives OnBeginShow
 * and OnShow; input comes back only in ShowComplete.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Raltero;
using Raltero.Network;
using Raltero.NetworkPlus;
using Raltero.Utils;

/// <summary>
/// This class manages the initial login flow; an instance is created on first access if it is
/// not already present
/// </summary>
public class UILoginManager : MonoBehaviour
{
	/// <summary>
	/// Instance and Release locate the manager only by this GameObject name, so renaming that
	/// object makes Instance create a second one.
	/// </summary>
	private const string InstanceName = "UILoginManager";
	/// <summary>
	/// When true and preLoginPrefab is set, going back from ShowRalteroRegisterViewFromPreLogin
	/// returns to pre-login instead of the login view.
	/// </summary>
	public bool defaultToPreLogin = false;
	
	public event System.Action onEnterPrelogin;
	public event System.Action onExitPrelogin;
	public GameObject upgradePrefab;
	public GameObject preLoginPrefab;
	public GameObject loginViewPrefab;
    public GameObject ralteroLoginPrefab;
    public GameObject ralteroRegisterPrefab;
    public GameObject contextPickerPrefab;
    public GameObject socialLinkPrefab;
    public GameObject socialLinkLoginPrefab;
    public GameObject forgotPasswordPrefab;
	public Camera viewCamera;
	/// <summary>
	/// When null, DisableEvents and RestoreEvents do nothing, so input stays live during
	/// transitions.
	/// </summary>
	public UICamera eventCamera;

	private GameObject viewPanel;
	/// <summary>
	/// ShowView closes this before creating the next view; the context-picker and social-link
	/// methods read it right after ShowView to reach the new view's component.
	/// </summary>
	private GameObject activeView;
	
	#region Singleton
	public static UILoginManager Instance
	{
		get
		{
			// Returns null once OnApplicationQuit has run, so no manager object is created during
			// shutdown.
			if (quitting)
			{
				return null;
			}
			
			// look for an existing UILoginManager, otherwise create one
			if (GameObject.Find(InstanceName)==null)
			{
				GameObject landing = new GameObject();
				landing.name = InstanceName;
				landing.AddComponent<UILoginManager>();
				Debug.Log("Created UILoginManager Instance!");
			}
			var c = GameObject.Find(InstanceName).GetComponent<UILoginManager>(); 
			
			// in case it didn't start up, enable it immediately
			if (!c.enabled)
			{	
				c.enabled = true;
			}
			return c;
		}
	}

    void OnApplicationQuit()
    {
        quitting = true;
    }
	
	public static void Release()
	{
		GameObject instance = GameObject.Find(InstanceName);
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance);
		}
	}	
	
#endregion	
	/// <summary>
	/// The custom add calls each new subscriber once straight away, so it learns the current
	/// HasBackHandler state without waiting for a change.
	/// </summary>
	public event EventHandler<EventArgs> BackHandlerChanged
	{
		add	
		{
			backHandlerListeners += value;
			value(this, EventArgs.Empty);
		}
		remove { backHandlerListeners -= value; }
	}
		
	
	public GameObject ViewPanel
	{			
		get { return viewPanel;}
		set { viewPanel = value; }
	}
	
	/// <summary>
	/// Every assignment notifies BackHandlerChanged listeners, including a null assignment for a
	/// root view.
	/// </summary>
	Action BackHandler
	{
		get { return backHandler; }
		set
		{
			backHandler = value;
			if (backHandlerListeners != null)
			{
				backHandlerListeners(this, EventArgs.Empty);
			}
		}
	}
	
	public bool HasBackHandler
	{
		get { return BackHandler != null; }
	}
	

	/// <summary>
	/// The view starts on layer 1 and moves to the panel's layer only in BeginShowView. Prefabs
	/// without a UIAnchor get one anchored to the panel's UIPanel.
	/// </summary>
	private GameObject CreateViewForFadeIn(GameObject prefab)
	{
        GameObject view = NGUITools.AddChild(ViewPanel, prefab);
        NGUITools.SetLayer(view, 1);
		if(LoginMain.isUpgradePath)
		{
			GameObject go1 = GameObject.Find("logo");
			if (go1)
			{
				go1.SetActive(false);
			}
			GameObject go2 = GameObject.Find("Label Panel");
			if (go2)
			{
				go2.SetActive(false);
			}				
		}
		
		UIAnchor anchor = view.GetComponent<UIAnchor>();
		if(anchor == null)
		{
			anchor = view.AddComponent<UIAnchor>();
		}
		anchor.panelContainer = viewPanel.GetComponent<UIPanel>();
					
        FadeTarget fader = new FadeTarget(view);
        fader.FadeOut(0.2f, false, BeginShowView);
        return view;
	}
	
	/// <summary>
	/// ShowComplete is passed as the callback of the 0.2 second fade-in.
	/// </summary>
	private void BeginShowView(GameObject view)
	{
		view.SendMessage("OnBeginShow", SendMessageOptions.DontRequireReceiver);
        NGUITools.SetLayer(view, viewPanel.layer);
        FadeTarget fader = new FadeTarget(view);
        fader.FadeIn(0.2f, ShowComplete);
	}
	
	private void ShowComplete(GameObject view)
	{
		// The finally block restores input even if an OnShow receiver throws, because ShowView
		// left the event mask at zero.
		try
		{
			view.SendMessage("OnShow", SendMessageOptions.DontRequireReceiver);	
		}
		finally
		{
			RestoreEvents();
		}
	}
	
	/// <summary>
	/// OnClose is sent at once, and DestroyView is the callback of a 0.2 second fade-out, the same
	/// length as the new view's fade.
	/// </summary>
	private void CloseView(GameObject view)
	{
		view.SendMessage("OnClose", SendMessageOptions.DontRequireReceiver);
        FadeTarget fader = new FadeTarget(view);
        fader.FadeOut(0.2f, true, DestroyView);
	}
	
	private void DestroyView(GameObject view)
	{
		NGUITools.Destroy(view);
	}
	
	/// <summary>
	/// Shows a view by creating the prefab with the <paramref name="prefab"/>.  This will disable events until the prefab
	/// fades in and then close the previously shown view.
	/// </summary>
	/// <param name='prefab'>
	/// A prefab to be instantiated.
	/// </param>
	private void ShowView(GameObject prefab)
	{
		Validation.CheckNotNull(prefab, "prefab");
		
		if(viewPanel == null)
		{
			return;
		}
		
		DisableEvents();
		if (activeView != null)
		{
			CloseView(activeView);
		}
		
		activeView = CreateViewForFadeIn(prefab);
	}
	
	private LayerMask savedEventMask;
	
	/// <summary>
	/// Restores only while the mask is still zero, the marker DisableEvents leaves behind.
	/// </summary>
	private void RestoreEvents()
	{
		if(eventCamera != null)
		{
			if(eventCamera.eventReceiverMask == (LayerMask)(0))
			{
				eventCamera.eventReceiverMask = savedEventMask;
			}
		}
	}
	
	
	private void DisableEvents()
	{
		if(eventCamera != null)
		{
			// Saves only a nonzero mask, so a second DisableEvents during an unfinished transition
			// does not overwrite the saved mask with zero.
			if(eventCamera.eventReceiverMask != (LayerMask)(0))
			{
				savedEventMask = eventCamera.eventReceiverMask;
				eventCamera.eventReceiverMask = (LayerMask)0;
			}
		}
	}
	
	public void ShowPreLoginView()
	{
		BackHandler = null;
		if(preLoginPrefab)
		{
			ShowView(preLoginPrefab);		
		}
		if(onEnterPrelogin != null)
		{
			onEnterPrelogin();
		}
	}

	public void ShowLoginView()
	{
		// Back leads to pre-login only when that prefab exists; otherwise the login view is the
		// root.
		BackHandler = preLoginPrefab != null ? (Action)ShowPreLoginView : null;
		ShowView(loginViewPrefab);
		if(LoginMain.isUpgradePath)
		{
			upgradePrefab.SetActive(true);										
		}
		if(onExitPrelogin != null)
		{
			onExitPrelogin();
		}
	}

	public void ShowRalteroLoginView()
	{
		BackHandler = delegate{ShowLoginView();};
		ShowView(ralteroLoginPrefab);
	}

	public void ShowRalteroRegisterView()
	{
		BackHandler = delegate{ShowLoginView();};
		ShowView(ralteroRegisterPrefab);
	}

    public void ShowRalteroRegisterViewFromPreLogin()
	{
        // Back goes to pre-login only if the prefab exists and defaultToPreLogin is true; with
        // defaultToPreLogin false it goes to ShowLoginView.
        BackHandler = preLoginPrefab != null && defaultToPreLogin ? (Action)ShowPreLoginView : delegate { ShowLoginView(); };
		ShowView(ralteroRegisterPrefab);
	}
	
	public void ShowContextPickerView(UserAccounts userAccounts)
	{
		BackHandler = null;
		ShowView(contextPickerPrefab);
		var contextPicker = activeView.GetComponent<ContextPickerPrefab>();
		contextPicker.SetUserAccounts(userAccounts);
	}
	
	public void ShowSocialLinkView(IDictionary<string, object> socialData)
	{
        object email = null;
        // A missing or null email entry becomes an empty string, which leaves the email field
        // shown and unset.
        socialData.TryGetValue("email", out email);
		ShowSocialLinkView(email != null ? email.ToString() : string.Empty);
	}
	
	public void ShowSocialLinkView()
	{
		ShowSocialLinkView(string.Empty);
	}
	
	public void ShowSocialLinkView(string email)
	{
		BackHandler = delegate{ShowLoginView();};
		ShowView(socialLinkPrefab);
		var socialLink = activeView.GetComponent<SocialLinkPrefab>();
		if(!string.IsNullOrEmpty(email))
		{
			socialLink.Email = email;
			socialLink.HideEmail();
		}
	}
	
	public void ShowSocialLinkLoginView()
	{
		BackHandler = delegate{ShowSocialLinkView();};
		ShowView(socialLinkLoginPrefab);
	}
	
	public void ShowForgotPasswordView()
	{
		BackHandler = delegate{ShowRalteroLoginView();};
		ShowView(forgotPasswordPrefab);
	}
	
	
	public void ShowPreviousView()
	{
		// inBackHandler blocks a second back request while a handler runs, and it is cleared in
		// finally even if the handler throws.
		if(BackHandler != null && !inBackHandler)
		{
			inBackHandler = true;
			try
			{
				BackHandler();
			}
			finally
			{
				inBackHandler = false;
			}
		}
	}
	
	public static bool inBackHandler = false;

	public void Start()
	{		
		ShowPreLoginView();
	}
	

    static bool quitting = false;

    System.Action backHandler;
    EventHandler<EventArgs> backHandlerListeners;
		
}
