using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game score bar. The bar is full at the third star's score; the first two stars sit
/// along it at their scores' share. Added points count up over countTime, and each star lights up
/// once the shown score reaches it. The multiplier label shows the current score multiplier.
/// </summary>
public class ScoreContainer : MonoBehaviour
{
	public TextMeshProUGUI scoreText;
	public TextMeshProUGUI multiplierText;
	public Image scoreBar;
	public RectTransform firstStar;
	public RectTransform secondStar;
	public GameObject[] starsOn = new GameObject[0];
	public float countTime = 0.5f;

	private int[] _stars = new int[3];
	private int _starsReached;
	private float _shown;
	private int _score;
	private float _speed;

	/// <summary>
	/// Places the first two stars along the bar for these three star scores.
	/// </summary>
	public void Initialize(int firstStarScore, int secondStarScore, int thirdStarScore)
	{
		_stars = new int[] { firstStarScore, secondStarScore, thirdStarScore };
		SetAnchorX(firstStar, (float)firstStarScore / thirdStarScore);
		SetAnchorX(secondStar, (float)secondStarScore / thirdStarScore);
		SetScore(0);
		OnMultiplierChanged(Vector3.zero);
	}

	private static void SetAnchorX(RectTransform star, float x)
	{
		star.anchorMin = new Vector2(x, star.anchorMin.y);
		star.anchorMax = new Vector2(x, star.anchorMax.y);
	}

	/// <summary>
	/// Shows this score at once; stars above it go dark again.
	/// </summary>
	public void SetScore(int score)
	{
		_score = score;
		_shown = score;
		_starsReached = 0;
		Show(false);
	}

	public void Add(int points)
	{
		_score += points;
		// The count catches up with the score in countTime, whatever the gap.
		_speed = Mathf.Max(1f, (_score - _shown) / countTime);
	}

	/// <summary>
	/// Shows the multiplier label, "x3" for a multiplier of 3, hidden while it is 1.
	/// </summary>
	public void OnMultiplierChanged(Vector3 position)
	{
		int multiplier = GameController.instance.scoreMultiplier;
		multiplierText.text = "x" + multiplier;
		multiplierText.gameObject.SetActive(multiplier > 1);
	}

	void Update()
	{
		if (_shown < _score)
		{
			_shown = Mathf.Min(_score, _shown + _speed * Time.deltaTime);
			Show(true);
		}
	}

	private void Show(bool playSound)
	{
		scoreText.text = ((int)_shown).ToString();
		scoreBar.fillAmount = _stars[2] > 0 ? _shown / _stars[2] : 0f;

		while (_starsReached < 3 && _stars[_starsReached] > 0 && _shown >= _stars[_starsReached])
		{
			if (playSound && SoundManager.Instance.GameSounds != null && _starsReached < SoundManager.Instance.GameSounds.starCollectedInGame.Count)
				SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.starCollectedInGame[_starsReached]);
			_starsReached++;
		}
		for (int i = 0; i < starsOn.Length; i++)
			starsOn[i].SetActive(i < _starsReached);
	}
}
