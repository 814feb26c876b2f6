using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Level overview map that keeps one friend avatar marker per level button positioned over the
/// rendered overview.
/// </summary>
public class Overview : MonoBehaviour
{
	public Camera overviewCamera;
	public RawImage overviewRender;
	public GameObject friendIndicatorPrefab;
	
	private Animator _animator;
	private bool _showing;
	private Dictionary<LevelButton, GameObject> _friends;
	
	private void Start()
	{
		_animator = GetComponent<Animator>();
	}
	
	public void ShowOverview()
	{
		_animator.Play(_showing ? "OverviewHide" : "OverviewShow");
		_showing = !_showing;
	}
	
	private void Update()
	{
		// _showing flips as soon as hiding starts, so markers freeze during the hide animation.
		if (_showing)
		{
			RefreshLevelPositions();
		}
	}
	
	private void RefreshLevelPositions()
	{
		if (_showing && _friends != null)
		{
			foreach (KeyValuePair<LevelButton, GameObject> pair in _friends)
			{
				Vector2 levelPos = overviewCamera.WorldToViewportPoint(pair.Key.transform.position);
				// Viewport 0..1 is scaled to the image rect and offset from its bottom-left. For a
				// 200x100 centered rect, viewport (0.5,0.5) gives (0,0).
				levelPos = overviewRender.rectTransform.rect.position + Vector2.Scale(levelPos, overviewRender.rectTransform.rect.size);
				pair.Value.GetComponent<RectTransform>().anchoredPosition = levelPos;
			}
		}
	}
	
	public void AddFriendIndicator(LevelButton levelButton, string friendId)
	{
		if (_friends == null)
		{
			_friends = new Dictionary<LevelButton, GameObject>();
		}
		
		GameObject indicator = (GameObject)Instantiate(friendIndicatorPrefab);
		indicator.name = "UserPosOverview";
		indicator.transform.SetParent(overviewRender.transform);
		
		Vector2 levelPos = overviewCamera.WorldToViewportPoint(levelButton.transform.position);
		levelPos = overviewRender.rectTransform.rect.position + Vector2.Scale(levelPos, overviewRender.rectTransform.rect.size);
		indicator.GetComponent<RectTransform>().anchoredPosition = levelPos;
		
		FacebookFriendAvatarImage avatarImage = indicator.GetComponentInChildren<FacebookFriendAvatarImage>();
		avatarImage.SetFriendId(friendId);
		
		// A repeated level button still gets a new marker, but only the first one is tracked and
		// repositioned.
		if (!_friends.ContainsKey(levelButton))
		{
			_friends.Add(levelButton, indicator);
		}
	}
}
