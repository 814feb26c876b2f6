/*
 * Shows one subtitle line inside SubtitlesController's container. On Start it fades in while
 * scaling up to the highlighted size, and it counts its lifetime in real seconds. Once its
 * duration passes while it is the current element, it asks the controller to advance and shrinks
 * back to normal size. It fades out and destroys itself when it scrolls below the lower limit, or
 * when it outlives maxTimeAlive and no subtitles are left. On destroy it scrolls the controller
 * back by its height plus spacing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public struct SubtitleElementData 
{
	public string key;
	public float time;
	public float fadeInTime;
	public float fadeOutTime;
	public float height;
	public Color color;

	public SubtitleElementData(string key, float time, float height, Color color)
	{
		this.key = key;
		this.time = time;
		this.height = height;
		this.color = color;
		// -1 marks a fade time as unset; SubtitleElement treats any negative fade time as the
		// controller's default.
		this.fadeInTime = -1f;
		this.fadeOutTime = -1f;
	}
}

public class SubtitleElement : MonoBehaviour {
	public string key;
	public float duration;
	public float fadeInTime;
	public float fadeOutTime;
	public float height;
	public Color color;
	Color _transparentColor;
	public Text text;
	/// <summary>
	/// Stops RemoveSelf from starting the fade-out a second time.
	/// </summary>
	bool _removingSelf = false;
	bool _hiding = false;
	float _timeAlive;

	float _alpha;

	/// <summary>
	/// Summed position that is compared with the controller's lowerLimit; below it, the element is
	/// removed.
	/// </summary>
	float Offset { 
		get {
			return SubtitlesController.instance.bounds.rect.height + SubtitlesController.instance.container.anchoredPosition.y + SubtitlesController.instance.container.rect.height + GetComponent<RectTransform>().anchoredPosition.y;
		}
	}

	void Start()
	{
		_timeAlive = 0f;
		_transparentColor = new Color(color.r, color.g, color.b, 0f);
		text.color = _transparentColor;

		GetComponent<LayoutElement>().preferredHeight = height;
		// Clears any running coroutine so only one fade drives alpha.
		StopAllCoroutines();
		StartCoroutine(AppearCoroutine(fadeInTime < 0 ? SubtitlesController.instance.appearTime : fadeInTime));
	}

	void OnDestroy()
	{
		// Scrolling by minus height and spacing closes the gap this element leaves behind.
		SubtitlesController.instance.Scroll(-height - SubtitlesController.instance.spacing, true);
	}

	void Update()
	{
		RemoveIfOutsideBounds();
		// Unscaled delta time keeps lifetime in real seconds while the game is slowed or
		// paused.
		_timeAlive += Time.unscaledDeltaTime;
		if (_timeAlive > duration)
		{
			if (SubtitlesController.instance.CurrentElement == this)
			{
				// The shrink back to normal size starts only if the controller reports it
				// advanced.
				if (SubtitlesController.instance.ToNext())
				{
					StartCoroutine(ScaleToNormal(0.4f));
				}
			}
		}
		
		if (_timeAlive > SubtitlesController.instance.maxTimeAlive 
		    && SubtitlesController.instance.SubtitlesLeft == 0
		    && !_removingSelf)
		{
			RemoveSelf();
		}
	}

	public void RemoveIfOutsideBounds()
	{
		if (Offset < SubtitlesController.instance.lowerLimit && !_removingSelf)
		{
			RemoveSelf();
		}
	}

	void RemoveSelf()
	{
		_removingSelf = true;
		// Stops the appear or shrink coroutines so they stop changing scale and colour while the
		// element fades out.
		StopAllCoroutines();
		StartCoroutine(HideCoroutine(fadeOutTime < 0 ? SubtitlesController.instance.disappearTime : fadeOutTime));
	}

	IEnumerator AppearCoroutine(float fadeTime)
	{
		text.text = Singleton<Localization>.Instance.Get(key);
		while (_alpha < 1f)
		{
			// SmoothStep clamps its input, so the scale reaches highlightedSize when alpha is only
			// 0.25.
			transform.localScale = Vector3.one * Mathf.SmoothStep(1f, SubtitlesController.instance.highlightedSize, _alpha * 4f);
			text.color = Color.Lerp(_transparentColor, color, _alpha);
			// Each tick is 1/60 s, so fadeTime 0.5 adds about 0.033 per tick and takes roughly 30
			// ticks.
			_alpha += 1f/fadeTime * 0.0166666676f;
			yield return new WaitForSeconds(0.0166666676f);
		}
		// Snaps to full alpha because the last step can overshoot 1.
		_alpha = 1f;
		text.color = color;
		transform.localScale = Vector3.one * SubtitlesController.instance.highlightedSize;
	}

	IEnumerator HideCoroutine(float fadeTime)
	{
		// Fades from the current alpha, so an element removed mid-appear fades out from partial
		// opacity.
		while (_alpha > 0)
		{
			text.color = Color.Lerp(_transparentColor, color, _alpha);
			_alpha -= 1f/fadeTime * 0.0166666676f;
			yield return new WaitForSeconds(0.0166666676f);
		}
		Destroy(gameObject);
		yield break;
	}

	IEnumerator ScaleToNormal(float time)
	{
		float _t = 0f;
		while (_t < 1f)
		{
			// Scale goes from highlightedSize back to 1 as _t rises; 0.4 s takes about 24 ticks.
			transform.localScale = Vector3.one * Mathf.SmoothStep(1f, SubtitlesController.instance.highlightedSize, 1f - _t);
			text.color = Color.Lerp(_transparentColor, color, _alpha);
			_t += 1f/time * 0.0166666676f;
			yield return new WaitForSeconds(0.0166666676f);
		}
		transform.localScale = Vector3.one;
	}
}
