/*
 * Shows a map side box that holds either a promo panel, a costumes panel or a list of life and
 * flower gifts and requests, and keeps that list current. Once the age gate is passed, a
 * "RefreshMessages" message, a one-second timer coroutine and the login/logout handlers all call
 * Refresh(bool), which drops any call made while a refresh is still running. The refresh coroutine
 * fills five request lists, waits until all four Facebook callbacks have cleared their flags, then
 * wipes ScrollContent and builds one prefab row per request group. InvokedUpdate polls the row
 * count four times a second to drive the counter label, and a press on the box collider stops the
 * next gesture from hiding the box.
 */
using TMPro;
using System;
using System.Linq;
using Facebook.Unity;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
 
public class MapBoxController : MonoBehaviour
{
	// Public Members

	public GameObject FacebookMessagePrefab;
	public Text title;
	public GameObject messages;
	public GameObject xPromo;
	public GameObject messagesList;
	public GameObject ScrollContent;
	public GameObject NoMessages;
	public GameObject NoLogIn;
	public TextMeshProUGUI messagesNumber;
	public Animator messagesTextAnimator;
	public Button messagesBtn;
	public CostumesUIManager costumesUIManager;

	// Private Members
	
	bool waitingResponse;
	
	int numMessages;
	/// <summary>
	/// Seconds between automatic refreshes, counted by RefreshTimer through refreshedTimeStamp.
	/// </summary>
	int refreshTime = 30;
	int refreshedTimeStamp;

	/// <summary>
	/// These four flags are set before the Facebook queries start, and each one is cleared by its
	/// own callback; the refresh coroutine waits until all are false.
	/// </summary>
	bool gettingLivesRequests;
	bool gettingPendingLives;
	bool gettingFlowersRequests;
	bool gettingPendingFlowers;
	/// <summary>
	/// True while the messages panel is shown; a refresh that did not come from login waits until
	/// this is false before it rebuilds rows.
	/// </summary>
	bool showingMessages;
	bool isIpad;
	/// <summary>
	/// Set by OnMouseDown and cleared by the next gesture, so a press on the box itself does not
	/// hide it.
	/// </summary>
	bool touched;

	BoxCollider boxCollider;
	RectTransform rectTransform;

	// Hidden Members

	[HideInInspector]
	List<FacebookRequestData> PendingIMessagesLives = new List<FacebookRequestData>();
	[HideInInspector]
	List<FacebookRequestData> PendingLives  = new List<FacebookRequestData>();
	[HideInInspector]
	List<FacebookRequestData> LiveRequests  = new List<FacebookRequestData>();
	[HideInInspector]
	List<FacebookRequestData> PendingFlowers = new List<FacebookRequestData>();
	[HideInInspector]
	List<FacebookRequestData> FlowerRequests = new List<FacebookRequestData>();

	void Start()
	{    
		// Matches a 4:3 screen: 1024x768 gives an aspect of 1.333 and passes, while 16:9 gives
		// 1.778 and fails.
		if(Mathf.Abs(Camera.main.aspect - 1.333333f) <= 0.1f){
			CustomBoxResizeForIpad();
		}

		if (Singleton<AgeGate>.Instance.AgeGatePassed())
		{
			Messenger.AddListener("RefreshMessages", Refresh);
			Refresh();
			
			StartCoroutine(RefreshTimer());
			// Polls the row count every 0.25 s, starting at once.
			InvokeRepeating("InvokedUpdate", 0f, 0.25f);
		}
		else
		{
			// Without a passed age gate the message button is hidden and no refresh triggers are
			// set up.
			messagesBtn.gameObject.SetActive(false);
		}

		FingerGestures.OnGestureEvent += OnGesture;
		rectTransform = GetComponent<RectTransform>();
		boxCollider = GetComponent<BoxCollider>();
		// Starts at 1.2 times the rect width but stays disabled until Show; InvokedUpdate later
		// resizes it.
		boxCollider.size = new Vector3(rectTransform.rect.width * 1.2f, rectTransform.rect.height, 0);
		boxCollider.enabled = false;

        // Login events are subscribed whether or not the age gate was passed.
        FrozenPeggleFacebookManager.OnUserLoggedInEvent += OnUserLoggedIn;
        FrozenPeggleFacebookManager.OnUserLoggedOutEvent += OnUserLoggedOut;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener("RefreshMessages", Refresh);

        FrozenPeggleFacebookManager.OnUserLoggedInEvent -= OnUserLoggedIn;
        FrozenPeggleFacebookManager.OnUserLoggedOutEvent -= OnUserLoggedOut;
        // Removes the one-shot handler that OnUserLoggedIn may have added if user info never
        // arrived.
        Singleton<SaveManager>.Instance.OnUserInfoReceived -= RefreshMessagesAfterLogin;

		FingerGestures.OnGestureEvent -= OnGesture;  
	}

	IEnumerator RefreshTimer()
	{
		while(true)
		{
			// The counter goes up before each one-second wait and is checked after it, so with
			// refreshTime 30 a refresh comes about every 30 s.
			refreshedTimeStamp++;
			yield return new WaitForSeconds(1f);

			if(refreshedTimeStamp >= refreshTime)
			{
				refreshedTimeStamp = 0;
				Refresh();
			}
		}
	}

	void CustomBoxResizeForIpad()
	{
		isIpad = true;

		RectTransform rect = GetComponent<RectTransform>();
		if(rect != null){  
			var min = rect.anchorMin;
			// Raises the bottom anchor by a fifth of the anchored height; with anchors from 0 to 1
			// the bottom moves to 0.2.
			min.y += (rect.anchorMax.y - min.y) * 0.2f;
			rect.anchorMin = min;
			var offset = rect.offsetMin;
			offset.y = 0;
			rect.offsetMin = offset;
		}
	}
	
	void InvokedUpdate()
	{
		int childs = ScrollContent.transform.childCount;
		messagesNumber.text = childs.ToString();
		// For a width of 500 the collider is 300 wide with its centre at -150, so it spans local x
		// from -300 to 0.
		boxCollider.size = new Vector3(rectTransform.rect.width * 0.6f, rectTransform.rect.height, 0);
		boxCollider.center = new Vector3(-rectTransform.rect.width * 0.3f, 0, 0);

		// The counter bounces only when the row count grows; numMessages keeps the last count for
		// this check and for AnimIfNeeded.
		if (childs > numMessages)
		{
			messagesTextAnimator.Play("BoxNumber_Bounce");
		}

		numMessages = childs;
	}

	private void OnMouseDown()
	{
		touched = true;
	}
	
	void OnGesture(Gesture gesture)
	{	
		// Any gesture that did not start with a press on the box collider hides the box; touched
		// is reset after every gesture.
		if(!touched && MapUIController.Instance != null)
		{
			MapUIController.Instance.HideBox();
		}
        touched = false;
	}

	public void Show(BoxContent boxContent)
	{	
		// Leaving the messages panel clears this flag, which lets a refresh waiting in the
		// coroutine go on.
		showingMessages = boxContent == BoxContent.Messages;

		xPromo.SetActive(boxContent == BoxContent.Promo);

		messages.SetActive(boxContent == BoxContent.Messages);
		costumesUIManager.Show(boxContent == BoxContent.Costumes);

		string titleKey = string.Empty;

		switch (boxContent)
		{
			case BoxContent.Promo:
				titleKey = "more_disney";
				break;
			case BoxContent.Messages:
				titleKey = "messages";
				break;
			case BoxContent.Costumes:
				titleKey = "costumes";
				break;
		}

		title.text = Singleton<Localization>.Instance.Get(titleKey);
		// The collider is only active while the box is shown, so OnMouseDown can mark presses
		// inside it.
		boxCollider.enabled = true;
	}

	public void Hide()
	{
		boxCollider.enabled = false;
	}

	public void Hidden()
	{
		// Clearing this flag releases a refresh coroutine that is waiting for the messages panel
		// to close.
		showingMessages = false;
	}

	// The "RefreshMessages" listener: a Callback takes no arguments.
	void Refresh()
	{
		// Passes false, so this refresh holds back its rows while the messages panel is open.
		Refresh(false);
	}

	public void Refresh(bool fromLogin=false)
	{
		// A call made while a refresh is running is dropped, not queued.
		if(waitingResponse) return;
		StartCoroutine(refresh(fromLogin));
	}
	
	public void AnimIfNeeded()
	{
		// Uses the count from the last InvokedUpdate poll.
		if(numMessages > 0)
		{
			messagesTextAnimator.Play("BoxNumber_Bounce");
		}
	}

    private void OnUserLoggedIn(bool loggedIn)
    {
        if (loggedIn)
        {
            // Pushes the timer one second short of its limit, so the timer refreshes within about
            // two seconds after login.
            refreshedTimeStamp = refreshTime - 1;
            Singleton<SaveManager>.Instance.OnUserInfoReceived += RefreshMessagesAfterLogin;
        }
    }

    private void RefreshMessagesAfterLogin()
    {
        // Unsubscribes first, so each login refreshes only once when user info arrives.
        Singleton<SaveManager>.Instance.OnUserInfoReceived -= RefreshMessagesAfterLogin;
        Refresh(true);
    }

    private void OnUserLoggedOut(bool loggedOut)
    {
        if (loggedOut)
        {
            // Empties the Facebook lists; the refresh then rebuilds rows for the logged-out state,
            // where only iMessages lives can appear.
            PendingLives.Clear();
            LiveRequests.Clear();
            PendingFlowers.Clear();
            FlowerRequests.Clear();
            Refresh(true);
        }
    }

    IEnumerator refresh(bool fromLogin)
	{  
		// Set for the whole coroutine, across every frame it yields, so Refresh drops overlapping
		// calls.
		waitingResponse = true;

		PendingIMessagesLives.Clear();
		PendingLives.Clear();
		LiveRequests.Clear();
		PendingFlowers.Clear();
		FlowerRequests.Clear();
		// Resets the NoLogIn prompt and the list offsets to the full layout before the login state
		// is checked again.
		NoLogIn.SetActive(false);
		(messagesList.transform as RectTransform).offsetMax = Vector2.zero;
		(NoLogIn.transform as RectTransform).offsetMax = Vector2.zero;
		(NoLogIn.transform as RectTransform).offsetMin = Vector2.zero;

		// Each saved iMessages id becomes a SEND request with a fixed sender, so it can be drawn
		// with the same prefab as Facebook lives.
		foreach(string requestId in Singleton<SaveManager>.Instance.User.PendingLivesRequests)
		{
			PendingIMessagesLives.Add(new FacebookRequestData
			{
				id = requestId,
				fromId = "iMessages",
				fromFirstName = "iMessages contact",
				actionType = OGActionType.SEND
			});
		}

		// Stays true unless the user is logged out with no iMessages lives; in that case the
		// NoLogIn prompt is shown and NoMessages is not.
		bool canShowNoMessages = true;

		if (FB.IsInitialized)
		{
			if (FB.IsLoggedIn)
			{
				gettingLivesRequests = true;              
				gettingPendingLives = true;              
				gettingFlowersRequests = true;              
				gettingPendingFlowers = true;              

                FrozenPeggleFacebookManager.GetPendingLives(OnPendingLivesReceived, true);
                FrozenPeggleFacebookManager.GetLivesRequests(OnLiveRequestsReceived, true);
                FrozenPeggleFacebookManager.GetPendingFlowers(OnPendingFlowersReceived, true);
                FrozenPeggleFacebookManager.GetFlowersRequests(OnFlowerRequestsReceived, true);

				while (gettingLivesRequests || gettingPendingLives || gettingFlowersRequests || gettingPendingFlowers)
				{
					yield return null;
				}

				// Rows are not replaced while the messages panel is open, unless the refresh came
				// from a login.
				while(showingMessages && !fromLogin)
				{
					yield return null;
				}
			}
			else
			{
				// When iMessages lives exist, the list is lowered from the top by 200 units (160
				// on iPad) and the prompt is placed in that strip above it.
				NoLogIn.SetActive(true);

				if (PendingIMessagesLives.Count > 0)
				{
					(messagesList.transform as RectTransform).offsetMax = new Vector2(0f, isIpad ? -160 : -200f);
					(NoLogIn.transform as RectTransform).offsetMax = new Vector2(isIpad ? -16 : -20, isIpad ? 124.8f : 156f);
					(NoLogIn.transform as RectTransform).offsetMin = new Vector2(isIpad ? 16 : 20, isIpad ? 160f : 200f);
				}
				else
				{
					canShowNoMessages = false;
				}
			}
		}

		// Rows are built in this order: iMessages lives, pending lives, life requests, pending
		// flowers, then flower requests.
		Reset();

		DrawPendingIMessagesLives();
		DrawPendingLives();
		DrawLiveRequests();
		DrawPendingFlowers();
		DrawFlowerRequests();

		// If Facebook is not initialized, no prompt is shown and NoMessages depends only on the
		// row count.
		NoMessages.SetActive(ScrollContent.transform.childCount == 0 && canShowNoMessages);

		waitingResponse = false;
	}

    public void OnPendingLivesReceived(FacebookRequestData[] requests)
    {
        PendingLives.AddRange(requests);
        gettingPendingLives = false;
    }

	void DrawPendingIMessagesLives()
	{
		if (PendingIMessagesLives != null && PendingIMessagesLives.Count > 0)
		{
			List<FacebookRequestData> selectedRequest = new List<FacebookRequestData>();
			// PlayerPrefs keep one selected request id and the count of the others. With A, B and
			// C and no saved id, this draws [A], then [B, C], and saves A and 2. If A later goes
			// and two remain, 2 >= 2 draws them as one row. If a third arrives, the first one
			// becomes the new selection.
			string selectedPendingLiveId = PlayerPrefs.GetString("SelectedPendingIMessagesLiveId");

			if (!string.IsNullOrEmpty(selectedPendingLiveId))
			{
				selectedRequest = PendingIMessagesLives.Where(request => string.Compare(selectedPendingLiveId, request.id, StringComparison.Ordinal) == 0).ToList<FacebookRequestData>();
			}

			if (selectedRequest.Count == 0)
			{
				if (PlayerPrefs.HasKey("OtherPendingIMessagesLivesLength") && PlayerPrefs.GetInt("OtherPendingIMessagesLivesLength") >= PendingIMessagesLives.Count)
				{
					DrawPendingLiveMessage(PendingIMessagesLives);
				}
				else
				{
					selectedRequest = PendingIMessagesLives.Take<FacebookRequestData>(1).ToList<FacebookRequestData>();
					DrawPendingLiveMessage(selectedRequest);

					PlayerPrefs.SetString("SelectedPendingIMessagesLiveId", selectedRequest[0].id);

					if (PendingIMessagesLives.Count > 1)
					{
						DrawPendingLiveMessage(PendingIMessagesLives.Skip(1).ToList<FacebookRequestData>());

					    PlayerPrefs.SetInt("OtherPendingIMessagesLivesLength", (PendingIMessagesLives.Count - 1));
					}
					else
					{
						PlayerPrefs.DeleteKey("OtherPendingIMessagesLivesLength");
					}
				}
			}
			else if (selectedRequest.Count == 1)
			{
				DrawPendingLiveMessage(selectedRequest);

				if (PendingIMessagesLives.Count > 1)
				{
					DrawPendingLiveMessage(PendingIMessagesLives.Where(request => !(string.Compare(selectedPendingLiveId, request.id, StringComparison.Ordinal) == 0)).ToList<FacebookRequestData>());
				    PlayerPrefs.SetInt("OtherPendingIMessagesLivesLength", (PendingIMessagesLives.Count - 1));
				}
				else
				{
					PlayerPrefs.DeleteKey("OtherPendingIMessagesLivesLength");
				}
			}
			else
			{
				// Only reached when more than one request has the saved id; nothing is drawn for
				// this group then.
				Debug.LogWarning("selectedRequest unexpected length.");
			}
		}
	}

	void DrawPendingLives()
	{
		if (PendingLives != null && PendingLives.Count > 0)
		{
			List<FacebookRequestData> selectedRequest = new List<FacebookRequestData>();
			// Works like DrawPendingIMessagesLives but with its own PlayerPrefs keys, and it only
			// warns in debug builds.
			string selectedPendingLiveId = PlayerPrefs.GetString("SelectedPendingLiveId");

			if(!string.IsNullOrEmpty(selectedPendingLiveId))
			{
				selectedRequest = PendingLives.Where(request=> string.Compare(selectedPendingLiveId, request.id, StringComparison.Ordinal) == 0).ToList<FacebookRequestData>();
			}

			if (selectedRequest.Count == 0)
			{
				if (PlayerPrefs.HasKey("OtherPendingLivesLength") && PlayerPrefs.GetInt("OtherPendingLivesLength") >= PendingLives.Count)
				{
					DrawPendingLiveMessage(PendingLives);
				}
				else
				{
					selectedRequest = PendingLives.Take<FacebookRequestData>(1).ToList<FacebookRequestData>();
					DrawPendingLiveMessage(selectedRequest);

					PlayerPrefs.SetString("SelectedPendingLiveId", selectedRequest[0].id);

					if (PendingLives.Count > 1)
					{
						DrawPendingLiveMessage(PendingLives.Skip(1).ToList<FacebookRequestData>());

						PlayerPrefs.SetInt("OtherPendingLivesLength", (PendingLives.Count - 1));
					}
					else
					{
						PlayerPrefs.DeleteKey("OtherPendingLivesLength");
					}
				}
			}
			else if (selectedRequest.Count == 1)
			{
				DrawPendingLiveMessage(selectedRequest);

				if (PendingLives.Count > 1)
				{
					DrawPendingLiveMessage(PendingLives.Where(request => !(string.Compare(selectedPendingLiveId, request.id, StringComparison.Ordinal) == 0)).ToList<FacebookRequestData>());
					PlayerPrefs.SetInt("OtherPendingLivesLength", (PendingLives.Count-1));
				}
				else
				{
					PlayerPrefs.DeleteKey("OtherPendingLivesLength");
				}
			}               
			else
			{
				if (Debug.isDebugBuild)
					Debug.LogWarning("selectedRequest unexpected length.");
			}
		}
	}

	/// <summary>
	/// Each call adds one row that holds every request in the list as a LIVE SEND message; an empty
	/// or null list adds nothing.
	/// </summary>
	void DrawPendingLiveMessage(List<FacebookRequestData> requests)
	{
		if (requests != null && requests.Count > 0)
		{
			GameObject mapBoxLive = Instantiate(FacebookMessagePrefab);
			mapBoxLive.GetComponent<FacebookMessage>().objectType = FacebookObject.LIVE;
			mapBoxLive.GetComponent<FacebookMessage>().actionType = OGActionType.SEND; 
			mapBoxLive.GetComponent<FacebookMessage>().Requests = requests.ToArray();

			Transform transform = mapBoxLive.transform;
			transform.SetParent(ScrollContent.transform);
			transform.localRotation = Quaternion.Euler(Vector3.zero);
			// Keeps the prefab's local x and y but puts z at 0 under the scroll content.
			transform.localPosition = new Vector3(mapBoxLive.transform.localPosition.x, mapBoxLive.transform.localPosition.y, 0);
		}
	}

    public void OnLiveRequestsReceived(FacebookRequestData[] requests)
    {
        LiveRequests.AddRange(requests);
        gettingLivesRequests = false;
    }

	/// <summary>
	/// Every life request goes into a single ASKFOR row.
	/// </summary>
	void DrawLiveRequests()
	{
		if (LiveRequests != null && LiveRequests.Count > 0)
		{
			GameObject mapBoxLive = Instantiate(FacebookMessagePrefab);
			mapBoxLive.GetComponent<FacebookMessage>().objectType= FacebookObject.LIVE;
			mapBoxLive.GetComponent<FacebookMessage>().actionType = OGActionType.ASKFOR; 
			mapBoxLive.GetComponent<FacebookMessage>().Requests = LiveRequests.ToArray();
			
			mapBoxLive.transform.SetParent(ScrollContent.transform);
			mapBoxLive.transform.localRotation = Quaternion.Euler(Vector3.zero);
			mapBoxLive.transform.localPosition = new Vector3(mapBoxLive.transform.localPosition.x, mapBoxLive.transform.localPosition.y, 0);
		}
	}

    public void OnPendingFlowersReceived(FacebookRequestData[] requests)
    {
        // Pending flowers are kept only while the user is at a roadblock; otherwise they are
        // deleted through the manager and no row is shown. The flag is cleared either way.
        if (MapController.IsUserInRoadblock)
        {
            PendingFlowers.AddRange(requests);
        }
        else
        {
            FrozenPeggleFacebookManager.DeleteRequests(requests);
        }

        gettingPendingFlowers = false;
    }

	void DrawPendingFlowers()
	{
		if (PendingFlowers != null && PendingFlowers.Count > 0)
		{
			GameObject mapBoxFlower = Instantiate(FacebookMessagePrefab);
			mapBoxFlower.GetComponent<FacebookMessage>().objectType= FacebookObject.FLOWER;
			mapBoxFlower.GetComponent<FacebookMessage>().actionType = OGActionType.SEND; 
			// The first pending flower gets its own row and any others share a second row; no
			// selection is saved in PlayerPrefs.
			mapBoxFlower.GetComponent<FacebookMessage>().Requests = PendingFlowers.Take<FacebookRequestData>(1).ToArray();
			
			mapBoxFlower.transform.SetParent(ScrollContent.transform);
			mapBoxFlower.transform.localRotation = Quaternion.Euler(Vector3.zero);
			mapBoxFlower.transform.localPosition = new Vector3(mapBoxFlower.transform.localPosition.x, mapBoxFlower.transform.localPosition.y, 0);

			if (PendingFlowers.Count > 1)
			{
				GameObject mapBoxFlower1 = Instantiate (FacebookMessagePrefab);
				mapBoxFlower1.GetComponent<FacebookMessage>().objectType = FacebookObject.FLOWER;
				mapBoxFlower1.GetComponent<FacebookMessage>().actionType = OGActionType.SEND; 
				mapBoxFlower1.GetComponent<FacebookMessage>().Requests = PendingFlowers.Skip<FacebookRequestData>(1).ToArray();
				
				mapBoxFlower1.transform.SetParent(ScrollContent.transform);
				mapBoxFlower1.transform.localRotation = Quaternion.Euler(Vector3.zero);
				mapBoxFlower1.transform.localPosition = new Vector3(mapBoxFlower1.transform.localPosition.x, mapBoxFlower1.transform.localPosition.y, 0);
			}
		}
	}

    public void OnFlowerRequestsReceived(FacebookRequestData[] requests)
    {
        FlowerRequests.AddRange(requests);
        gettingFlowersRequests = false;
    }

	/// <summary>
	/// Every flower request goes into a single ASKFOR row.
	/// </summary>
	void DrawFlowerRequests()
	{
		if (FlowerRequests != null && FlowerRequests.Count > 0)
		{
			GameObject mapBoxFlower = Instantiate(FacebookMessagePrefab);
			mapBoxFlower.GetComponent<FacebookMessage>().objectType = FacebookObject.FLOWER;
			mapBoxFlower.GetComponent<FacebookMessage>().actionType = OGActionType.ASKFOR; 
			mapBoxFlower.GetComponent<FacebookMessage>().Requests = FlowerRequests.ToArray();

			mapBoxFlower.transform.SetParent(ScrollContent.transform);
			mapBoxFlower.transform.localRotation = Quaternion.Euler(Vector3.zero);
			mapBoxFlower.transform.localPosition = new Vector3(mapBoxFlower.transform.localPosition.x, mapBoxFlower.transform.localPosition.y, 0);
		}
	}
    
	void Reset()
	{
		for (var i = 0; i < ScrollContent.transform.childCount; i++)
		{
			// Destroy only takes effect at the end of the frame, so the loop still sees every
			// child.
			Destroy(ScrollContent.transform.GetChild(i).gameObject);
		}
		// Detaching right away sets childCount to 0, so the new rows, the NoMessages check and
		// InvokedUpdate count only rows built by this refresh.
		ScrollContent.transform.DetachChildren();
	}
}
