using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class QuestsDisplayManager : MonoBehaviour
{
	public static QuestsDisplayManager Inst;
	public GameObject QuestsPanel;
	public GameObject[] QuestWindows;

	/// <summary>
	/// Cached in Init from QuestsPanel and used by both show and hide, so QuestsPanel needs an
	/// Animator before either runs.
	/// </summary>
	Animator questsAnim;
	
	void Awake() 
	{
		if (Inst == null) 
		{
			DontDestroyOnLoad(gameObject);
			Inst = this;
		}
	}
	
	
	void onDestroy() {
		if (Inst == this) 
			Inst = null;
	}

	void Start()
	{
		Init();
	}

	void Init()
	{
		questsAnim = QuestsPanel.GetComponent<Animator>();
	}
	
	public void ShowQuests(bool fromMini = false)
	{
		StartCoroutine(DoShowQuests(fromMini));
	}
	
	IEnumerator DoShowQuests(bool fromMini = false)
	{
		if (!fromMini)
		{
			QuestsPanel.SetActive(true);
		}
		else
		{
			QuestsPanel.SetActive(true);
			questsAnim.Play("show");
		}

		yield return new WaitForSeconds(0.4f);
		
		// Windows turn on in array order, 0.15 s apart; with four windows the last appears 0.85 s
		// after the call.
		for (int i = 0; i < QuestWindows.Length; i++)
		{
			QuestWindows[i].SetActive(true);
			yield return new WaitForSeconds(0.15f);
		}
	}
	
	public void HideQuests()
	{
		StartCoroutine(DoHideQuests());
	}
	
	IEnumerator DoHideQuests()
	{
		bool isExit = false;
		questsAnim.Play("hide");
		// Polls layer 0 once per frame until its current state is named "exit", and only then
		// hides the windows and the panel.
		while (true)
		{
			if (!isExit)
			{
				isExit = questsAnim.GetCurrentAnimatorStateInfo(0).IsName("exit");
				yield return null;
			}
			else
				break;
		}
		
		for (int i = 0; i < QuestWindows.Length; i++)
			QuestWindows[i].SetActive(false);

		QuestsPanel.SetActive(false);
	}
	
	public void StartSpinGame()
	{
		HideQuests();
		// HideQuests only starts a coroutine, so the spin intro begins before the hide animation
		// finishes.
		SpinMiniGame.Inst.StartSpinIntro();
	}
}
