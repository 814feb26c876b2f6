using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the friends ranking. Climb and Fall move the row's container to the height of
/// another row, so two rows seem to trade places; the next SetLeaderboardElement puts the
/// container back in its own row with the swapped data.
/// </summary>
public class LeaderboardElementUI : MonoBehaviour
{
	public Text position;
	public Text playerName;
	public Text score;
	public RawImage avatar;
	public RectTransform container;
	public GameObject playerHighlight;

	private Vector3 _rowPosition;

	private void Awake()
	{
		_rowPosition = container.localPosition;
	}

	public void SetLeaderboardElement(LeaderboardElement element, int index)
	{
		container.localPosition = _rowPosition;
		position.text = (index + 1).ToString();
		playerName.text = element.FirstName;
		score.text = element.Score.ToString();
		avatar.texture = element.Avatar != null ? element.Avatar : Singleton<Leaderboard>.Instance.defaultAvatar;
		playerHighlight.SetActive(element.FBUserID == Singleton<SaveManager>.Instance.User.FBUserID);
	}

	public IEnumerator Climb(float y, float time)
	{
		return Move(y, time);
	}

	public IEnumerator Fall(float y, float time)
	{
		return Move(y, time);
	}

	private IEnumerator Move(float y, float time)
	{
		AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		Vector3 from = container.position;
		Vector3 to = new Vector3(from.x, y, from.z);
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			container.position = Vector3.Lerp(from, to, curve.Evaluate(t / time));
			yield return null;
		}
		container.position = to;
	}
}
