/*
 * Runs popup dialogs one at a time through two ticket queues, one for alerts and one for normal
 * dialogs. StartDialog wraps the caller's coroutine in DoStartDialog, which files a ticket for it
 * and waits until the ticket reaches the head of its queue, with any queued alerts going ahead of
 * dialogs. It then waits while the Pele dialog UI blocks generic dialogs, runs the coroutine, and
 * waits for the dialog to stop showing before it removes the ticket. HasDialogToShow reads the
 * same queues, and Awake keeps only the first instance in Inst.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixviro.V1_1;
using Raltero.Api;

public class PopoutDialogMgr : MonoBehaviour {

	public static PopoutDialogMgr Inst;
	
	public bool HasDialogToShow
	{ 
		get { return GetDialogQueue(DialogType.ALERT).Count != 0 || 
					GetDialogQueue(DialogType.DIALOG).Count != 0; }
	}

	
	public class DialogQueueTicket
	{
		public IPopoutDialogController dialog;
		public int ticketNum;
		
		/// <summary>
		/// The counter is static, so ticket numbers are unique across every manager and every
		/// queue; the waiting loops compare these numbers to find their own ticket at the head.
		/// </summary>
		static int nextTicketNum = 1;

		public DialogQueueTicket(IPopoutDialogController dialog_)
		{
			this.ticketNum = DialogQueueTicket.nextTicketNum++;
			this.dialog = dialog_;
		}
	}
	private Dictionary<DialogType, LinkedList<DialogQueueTicket>> _queueDict=new Dictionary<DialogType, LinkedList<DialogQueueTicket>>();	//primary = kind of dialog, secondary = ticket

	/// <summary>
	/// Creates an empty queue the first time a type is asked for, so callers never get null.
	/// </summary>
	private LinkedList<DialogQueueTicket> GetDialogQueue(DialogType type)
	{
		if (!_queueDict.ContainsKey(type))
		{
			LinkedList<DialogQueueTicket> list = new LinkedList<DialogQueueTicket>();
			_queueDict[type] = list;
		}
		return _queueDict[type];
	}
	
	void Awake()
	{
		if (Inst == null)
			Inst = this;
		else
		{
			Debug.LogError("Multiple instance of pop out mgr...");
			// This removes only this component, not its GameObject, so Inst keeps pointing at the
			// first manager.
			Destroy(this);
		}
	}
	
	void OnDestroy()
	{
		if (Inst == this)
			Inst = null;
	}
	
	public CoroutineHandle StartDialog(IEnumerator function_, SequenceType seqType_, bool syncStart_, DialogType dialogType_, IPopoutDialogController dialog_ = null)
	{
		return UpdateMgr.Inst.StartSequence(this.gameObject, DoStartDialog(function_, dialogType_, dialog_), SequenceType.Normal, true, false);
	}

	IEnumerator DoStartDialog (IEnumerator function_, DialogType dialogType_, IPopoutDialogController dialog_)
	{
		// Add a ticket to for this modal request...
		DialogQueueTicket ticket = new DialogQueueTicket(dialog_);

		LinkedList<DialogQueueTicket> alertQueue = GetDialogQueue(DialogType.ALERT);
		LinkedList<DialogQueueTicket> dialogQueue = GetDialogQueue(DialogType.DIALOG);
		
		switch (dialogType_)
		{
			// A sub dialog does not wait for its turn. Once no alerts are queued it goes to the
			// front of the dialog queue and runs at once. While it sits at the head, DIALOG
			// tickets that are still waiting are held back.
			case DialogType.SUB_DIALOG:
			{
				// Sub dialogs should show before normal dialogs, but after alerts...
				while (alertQueue.Count > 0)
				{
					yield return null;
				}
				dialogQueue.AddFirst(ticket);
				break;
			}
			case DialogType.ALERT:
			{
				// Alerts block everything...
				alertQueue.AddLast(ticket);
				// An alert waits only for earlier alerts. A dialog that is already showing is not
				// interrupted.
				while (alertQueue.First.Value.ticketNum != ticket.ticketNum)
				{
					yield return null;
				}
				break;
			}
			case DialogType.DIALOG:
			{
				// Normal dialogs are blocked by alerts...
				dialogQueue.AddLast(ticket);
				// For example, with dialog tickets 3 and 4 queued, ticket 4 waits until 3 is
				// removed and the alert queue is empty.
				while (alertQueue.Count > 0 || dialogQueue.First.Value.ticketNum != ticket.ticketNum)
				{
					yield return null;
				}
				break;
			}
			default:
			{
				TPL.Error ("Dialog Type is not supported!");
				// The request is never queued, so there is nothing to remove afterwards.
				yield break;
			}
		}

	
		
		while(PeleDialogUIController.Inst !=  null && PeleDialogUIController.Inst.ShouldBlockGenericDialog)
		{
			yield return null;
		}
		
		//Start dialog...
		CoroutineHandle co = CoroutineHelper.StartCoroutine (function_, CoroutineOptions.Default);
		bool registeredBackBtn = false;

		//Pressing Android back btn should close popup
		if (dialog_ != null && co != null)
		{
			// The same key and delegate are passed when unregistering below, so this handler is
			// removed only after the dialog closes.
			HardwareEventsUtils.RegisterBackBtnEvent("PopoutDialogMgr", dialog_.HideDialog);
			registeredBackBtn = true;
		}

		yield return co;

		// The coroutine can finish while the dialog is still visible, so this also polls IsShowing
		// before letting the queue move on.
		while (dialog_ != null && dialog_.IsShowing)
			yield return null;

		if (registeredBackBtn)
			HardwareEventsUtils.UnregisterBackBtnEvent("PopoutDialogMgr", dialog_.HideDialog);
		
		// Dialog is done... let go...
		
		if (dialogType_ == DialogType.ALERT)
		{
			// Removing the ticket lets the next waiting ticket see itself at the head on its next
			// frame.
			alertQueue.Remove(ticket);
		}	
		else
		{
			dialogQueue.Remove(ticket);
		}
	}
}
