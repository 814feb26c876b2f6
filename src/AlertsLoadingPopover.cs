/*
 * One shared popover shows loading spinners, waiting text, closable messages, confirmations, an
 * unclosable notice and a save-data conflict chooser. Each kind is raised by a Messenger event
 * that Awake registers. Every Show method switches which of the three panels is active and sets
 * whether Escape may close the popover. It calls Show only when the popover is not already shown.
 * Accept and Cancel hide the popover and run the stored callback once, then clear both callbacks.
 * A closable message that arrives while another is on screen is queued and shown after the popover
 * is disabled. Purchase checks poll the backend in a coroutine and end in a success or a pending
 * message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class AlertsLoadingPopover : Popover 
{
	public GameObject genericLoading;
	public GameObject messagePanel;
	public GameObject conflictPanel;
	public GameObject waitingImage;
	public GameObject acceptButton;
	public GameObject closeButton;
	public GameObject okButton;
	public Text infoText;
	public Text waitingText;
	public Text localCoins;
	public Text localProgress;
	public Text cloudCoins;
	public Text cloudProgress;

	/// <summary>
	/// Pairs a queued message with the callback to run when it is accepted or cancelled.
	/// </summary>
	protected class MessageObject
	{
		public MessageObject(string message, Action callback)
		{
			this.Message = message;
			this.Callback = callback;
		}
		public string Message { get; private set; }
		public Action Callback { get; private set; }
	}		

	public bool IsShowed { get; private set; }
	public bool IsWaiting { get; private set; }
	/// <summary>
	/// Gates Escape in Update; it is true only for messages and confirmations that offer a button.
	/// </summary>
	private bool canBeClosed = false;
	/// <summary>
	/// Set by ShowUnclosableMessage; no code here clears it, so afterwards Accept and Cancel do
	/// nothing.
	/// </summary>
	private bool showingRestartApp = false;

	/// <summary>
	/// ShowMessage stores one callback in both fields, so either way of closing runs it; whichever
	/// path runs clears both fields.
	/// </summary>
	private Action onAcceptCallback = null;
	private Action onCancelCallback = null;
	private Action<bool> onDataConflictSolvedCallback = null;

	/// <summary>
	/// Used both as the delay before the first payment check and as the pause between checks.
	/// </summary>
	private float defaultCheckTime = 1f;
	/// <summary>
	/// Compared with the number of polling rounds, not with elapsed seconds; with a one-second
	/// interval the two roughly agree.
	/// </summary>
	private readonly float MAX_CHECK_TIME = 10f;

	private List<MessageObject> messagesQueue = new List<MessageObject>();
	
	private void Awake()
	{
		if(_animator == null)
		{
			_animator = gameObject.GetComponent<Animator>();
		}
		
		_animator.enabled = false;
		IsShowed = false;
		IsWaiting = false;
		// Listeners live from Awake to OnDestroy, so the popover answers events even while hidden;
		// the type arguments must match those in OnDestroy for removal to succeed.
		Messenger.AddListener("ShowGenericLoading", ShowGenericLoading);
		Messenger.AddListener<string>("ShowWaitingMessage", ShowWaitingMessage);
		Messenger.AddListener<string, Action>("ShowMessage", ShowMessage);
		Messenger.AddListener<string, Action, Action>("ShowConfirmationMessage", ShowConfirmationMessage);
		Messenger.AddListener<Action>("CloseLoading", Accept);
		Messenger.AddListener<string>("ShowUnclosableMessage", ShowUnclosableMessage);
		Messenger.AddListener("ShowRestartApp", ShowRestartApp);
		Messenger.AddListener<Action, string>("ShowCheckTransactionPopUp", OnShowCheckTransactionPopUp);
		Messenger.AddListener<FrozenUser, FrozenUser, Action<bool>>("ShowDataConflict", ShowDataConflict);
	}

	private void OnDestroy()
	{
		Messenger.RemoveListener("ShowGenericLoading", ShowGenericLoading);
		Messenger.RemoveListener<string>("ShowWaitingMessage", ShowWaitingMessage);
		Messenger.RemoveListener<string, Action>("ShowMessage", ShowMessage);
		Messenger.RemoveListener<string, Action, Action>("ShowConfirmationMessage", ShowConfirmationMessage);
		Messenger.RemoveListener<Action>("CloseLoading", Accept);
		Messenger.RemoveListener<string>("ShowUnclosableMessage", ShowUnclosableMessage);
		Messenger.RemoveListener("ShowRestartApp", ShowRestartApp);
		Messenger.RemoveListener<Action, string>("ShowCheckTransactionPopUp", OnShowCheckTransactionPopUp);
		Messenger.RemoveListener<FrozenUser, FrozenUser, Action<bool>>("ShowDataConflict", ShowDataConflict);
	}

	protected override void Update()
	{
		// Escape acts as Cancel, and only when the current content allows closing.
		if (Input.GetKeyDown(KeyCode.Escape) && canBeClosed)
		{
			Close(false);
		}
	}

    /// <summary>
    /// Empty override, so showing this popover runs none of the base class's frame-rate logic.
    /// </summary>
    public override void SetTargetFrameRate() { }

	public override void Hide ()
	{
		canBeClosed = false;
		IsWaiting = false;
		base.Hide ();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Shows the next queued message a moment after disabling, so it is not shown from inside
		// the disable callback.
		Invoke("ShowNextMessage", 0.01f);
	}

	private void ShowNextMessage()
	{
		if(messagesQueue.Count > 0)
		{
			// Goes back through ShowMessage, which displays the message only if no closable
			// message is showing; otherwise the message is added again at the end before this
			// entry is removed.
			ShowMessage(messagesQueue[0].Message, messagesQueue[0].Callback);
			messagesQueue.RemoveAt(0);
		}
	}

	public void ShowGenericLoading ()
	{
		canBeClosed = false;

		messagePanel.SetActive(false);
		conflictPanel.SetActive(false);
		genericLoading.SetActive(true);

		if(!IsShowed)
		{
			Show();
			IsShowed = true;
		}
		// Marks the content as replaceable, so a following ShowMessage displays at once instead of
		// queuing.
		IsWaiting = true;
	}

	public void ShowWaitingMessage (string message)
	{
		canBeClosed = false;

		genericLoading.SetActive(false);
		messagePanel.SetActive(true);
		conflictPanel.SetActive(false);
		acceptButton.SetActive(false);

		waitingImage.SetActive(true);
		waitingText.gameObject.SetActive(true);
		waitingText.text = message;
		infoText.text = string.Empty;
		
		if(!IsShowed)
		{
			Show();
			IsShowed = true;
		}
		IsWaiting = true;
	}

	public void ShowMessage (string message, Action callback = null)
	{
		// A message already on screen is not replaced, so the new one waits in the queue; while
		// only loading or waiting content is up, the message takes over directly.
		if(IsShowed && !IsWaiting)
		{
			messagesQueue.Add(new MessageObject(message, callback));
		}
		else
		{
			// A null callback leaves any callback already stored in place.
			if(callback != null)
			{
				onAcceptCallback = callback;
				onCancelCallback = callback;
			}

			Localize accetpButtonText = acceptButton.GetComponentInChildren<Localize>();
			// A "_ok" prefix switches to the OK button; every "_ok" in the text is removed, so
			// "_okSaved" displays as "Saved".
			if(message.StartsWith("_ok"))
			{
				message = message.Replace("_ok", String.Empty);
				okButton.SetActive(true);
				acceptButton.SetActive(false);
			}
			else
			{
				okButton.SetActive(false);
				acceptButton.SetActive(true);
			}

			accetpButtonText.Translate(true);
			canBeClosed = true;
			
			genericLoading.SetActive(false);
			messagePanel.SetActive(true);
			conflictPanel.SetActive(false);
			closeButton.SetActive(false);
			waitingImage.SetActive(false);
			waitingText.gameObject.SetActive(false);
			infoText.text = message;
			
			if(!IsShowed)
			{
				Show();
				IsShowed = true;
			}
			IsWaiting = false;
		}
	}

	public void ShowRestartApp()
	{
		ShowUnclosableMessage("Please, restart the game");
	}

	/// <summary>
	/// Shows text with no buttons and turns off Escape, Accept and Cancel for good.
	/// </summary>
	public void ShowUnclosableMessage (string message)
	{
		canBeClosed = false;
		showingRestartApp = true;

		genericLoading.SetActive(false);
		messagePanel.SetActive(true);
		conflictPanel.SetActive(false);
		acceptButton.SetActive(false);
		closeButton.SetActive(false);
		waitingImage.SetActive(false);
		waitingText.gameObject.SetActive(false);
		infoText.text = message;
		
		if(!IsShowed)
		{
			Show();
			IsShowed = true;
		}
		IsWaiting = false;
	}

	public void ShowConfirmationMessage (string message, Action acceptCallback = null, Action cancelCallback = null)
	{
		if(acceptCallback != null)
		{
			onAcceptCallback = acceptCallback;
		}

		if(cancelCallback != null)
		{
			onCancelCallback = cancelCallback;
		}

		canBeClosed = true;

		genericLoading.SetActive(false);
		messagePanel.SetActive(true);
		conflictPanel.SetActive(false);
		acceptButton.SetActive(true);
		closeButton.SetActive(true);

		waitingImage.SetActive(false);
		waitingText.gameObject.SetActive(false);
		infoText.text = message;
		
		if(!IsShowed)
		{
			Show();
			IsShowed = true;
		}
		IsWaiting = false;
	}

	public void ShowDataConflict(FrozenUser localData, FrozenUser cloudData, Action<bool> callback = null)
	{
		// Keeps the first pending callback, so a second conflict shown before a choice is made
		// reuses it.
		if(onDataConflictSolvedCallback == null)
		{
			onDataConflictSolvedCallback = callback;
		}

		canBeClosed = false;

		genericLoading.SetActive(false);
		messagePanel.SetActive(false);
		conflictPanel.SetActive(true);
		
		localCoins.text = localData.Coins.ToString();
		localProgress.text = Localization.Instance.Get("level") + " " + localData.MaxLevel;
		
		cloudCoins.text = cloudData.Coins.ToString();
		cloudProgress.text = Localization.Instance.Get("level") + " " + cloudData.MaxLevel;

		if(!IsShowed)
		{
			Show();
			IsShowed = true;
		}
		IsWaiting = false;
	}

	/// <summary>
	/// Runs the conflict callback with true for local data or false for cloud data, at most once
	/// per stored callback; it does not hide the popover itself.
	/// </summary>
	public void SelectData(bool local)
	{
		SoundManager.Instance.PlayClickSound();
		if(onDataConflictSolvedCallback != null)
		{
			onDataConflictSolvedCallback(local);
			onDataConflictSolvedCallback = null;
		}
	}

	public override void Deactivate ()
	{
		base.Deactivate ();
		IsShowed = false;
	}
	
	public void Close (bool accept)
	{
		if(accept)
		{
			SoundManager.Instance.PlayClickSound();
			Accept();
		}
		else
		{
			Cancel();	
		}
	}

	public void Accept (Action callback = null)
	{
		// Does nothing when hidden or after an unclosable message.
		if(IsShowed && !showingRestartApp)
		{
			if(callback != null)
			{
				onAcceptCallback = callback;
			}
			// Hide is handed to UIController.PopoverAction before the callback runs; after running
			// the callback, both stored actions are cleared so neither can fire twice.
			UIController.PopoverAction(null, Hide, UISound.NONE);

			if(onAcceptCallback != null)
			{
				onAcceptCallback.Invoke();
				onAcceptCallback = null;
				onCancelCallback = null;
			}
		}
	}

	public void Cancel (Action callback = null)
	{
		if(IsShowed && !showingRestartApp)
		{
			if(callback != null)
			{
				onCancelCallback = callback;
			}
			// Mirrors Accept, but uses the cancel sound and the cancel callback.
			UIController.PopoverAction(null, Hide, UISound.CANCEL);
			
			if(onCancelCallback != null)
			{
				onCancelCallback.Invoke();
				onCancelCallback = null;
				onAcceptCallback = null;
			}
		}
	}

	/// <summary>
	/// Shows a waiting text first, which sets IsWaiting so the final result message can replace it
	/// at once instead of queuing.
	/// </summary>
	public void OnShowCheckTransactionPopUp(Action inAppsManagerCallback, string paymentId)
	{
		ShowWaitingMessage(Localization.Instance.Get("checking_transaction"));
		StartCoroutine(CheckTransactionStatus(inAppsManagerCallback, paymentId));
	}

	private IEnumerator CheckTransactionStatus(Action inAppsManagerCallback, string paymentId)
	{
		yield return new WaitForSeconds(defaultCheckTime);

		float accumTime = 0;
		bool checkingResultOk = false;
		bool waitingResponse = false;
		
		// Worked example: with a one-second interval and a limit of 10, the loop runs eleven
		// rounds, about twelve seconds counting the first delay, unless a completed status arrives
		// sooner.
		while(accumTime <= MAX_CHECK_TIME && !checkingResultOk)
		{
			accumTime++;
			// Only one backend request is in flight at a time; rounds that pass while waiting
			// still count toward the limit.
			if(!waitingResponse)
			{
				waitingResponse = true;
				List<string> payments = new List<string>();
				payments.Add(paymentId);
				// The lambda writes the coroutine's locals, so the while condition sees a success
				// on its next check.
				BackendManager.Instance.CheckPaymentsInfo(payments, (Error, paymentsCompleted) =>
				{
					if(Error != null)
					{
						Debug.Log(Error.Desc);
					}
					else if (paymentsCompleted.Count > 0 && paymentsCompleted[0].Status == "completed")
					{
						checkingResultOk = true;
					}
					waitingResponse = false;
				});
			}
			yield return new WaitForSeconds(defaultCheckTime);
		}

		if(checkingResultOk)
		{
			// The purchase callback becomes the accept action and runs only when the player
			// accepts the success message.
			onAcceptCallback = inAppsManagerCallback;
			ShowMessage(Localization.Instance.Get("purchase_ok"));
		}
		else
		{
			onAcceptCallback = null;
			// An unconfirmed payment is stored as pending on the saved user instead of being
			// granted.
			SaveManager.Instance.User.AddPendingTransaction(paymentId);
			ShowMessage(Localization.Instance.Get("purchase_pending"));
		}
	}	
}
