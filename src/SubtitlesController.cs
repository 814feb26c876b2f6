#region

using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

#endregion

/// <summary>
/// Plays one named subtitle sequence. Each line is queued from the bundled data, pushed into the
/// container and scrolled by its height. Visibility is the smaller of the sound-driven cap and the
/// fade value.
/// </summary>
public class SubtitlesController : MonoBehaviour
{
    private const string SUBTITLES_DATA_FILE_NAME = "Subtitles";

    public static SubtitlesController instance;

    public GameObject elementPrefab;
    public RectTransform container;
    public CanvasGroup canvasGroup;
    public float fadeInTime;
    public float fadeInDelay;
    public Color[] colors;

    [NonSerialized] [HideInInspector] public RectTransform bounds;

    // Logic
    private Queue<SubtitleElementData> subtitles;
    private SubtitleElement currentElement;

    private float _startTime;
    private float _initialY;
    private float _maxAlpha;
    private float _targetAlpha;

    // Settings
    public float maxTimeAlive = 6;
    public float lowerLimit = 75f;
    public float highlightedSize = 1.1f;
    public float spacing = 10f;

    public float appearTime = 0.5f;
    public float disappearTime = 0.8f;
    public float scrollTime = 1f;

    private bool _firstCheck = true;


    public int SubtitlesLeft
    {
        get { return subtitles.Count; }
    }

    public SubtitleElement CurrentElement
    {
        get { return currentElement; }
    }

    // Use this for initialization
    private void Awake()
    {
        instance = this;

        bounds = container.parent.GetComponent<RectTransform>();

        container.GetComponent<VerticalLayoutGroup>().spacing = spacing;
        canvasGroup.alpha = 0f;
        MuteSwitchButton.InitMuteSwitchButton();

        // Only English polls the sound setting. Other languages always show subtitles at full
        // opacity.
        if (Singleton<Localization>.Instance.language == "English")
        {
            InvokeRepeating("CheckVolume", 0f, 1f);
        }
        else
        {
            _maxAlpha = 1f;
        }
    }

    /// <summary>
    /// Subtitles show only while sound effects are off. The first check sets the cap at once, and
    /// later checks fade it over 0.4 s. This runs every second and starts a new fade each time; the
    /// fade ends at once if the cap is already at its target.
    /// </summary>
    private void CheckVolume()
    {
        if (SoundManager.Instance.soundFxOff)
        {
            // Subtitles On
            if (_firstCheck)
            {
                _firstCheck = false;
                _maxAlpha = 1f;
            }
            else
            {
                StartCoroutine(ChangeMaxAlpha(1f, 0.4f));
            }
        }
        else
        {
            // Subtitles Off
            if (_firstCheck)
            {
                _firstCheck = false;
                _maxAlpha = 0f;
            }
            else
            {
                StartCoroutine(ChangeMaxAlpha(0f, 0.4f));
            }
        }
    }

    private IEnumerator ChangeMaxAlpha(float target, float duration)
    {
        while (_maxAlpha != target)
        {
            // Each tick moves 1/(60·duration) of the range, so 0.4 s takes about 24 ticks from 0
            // to 1. MoveTowards lands exactly on the target, which ends the loop.
            _maxAlpha = Mathf.MoveTowards(_maxAlpha, target, (1f / 60f) / duration);
            yield return new WaitForSeconds(1f / 60f);
        }
    }

    private void Update()
    {
        // Either the sound cap or the fade can hide the captions on its own.
        canvasGroup.alpha = Mathf.Min(_maxAlpha, _targetAlpha);
    }

    private void LoadSubtitles(string subtitlesName)
    {
        subtitles = LoadSubtitlesFromFile(SUBTITLES_DATA_FILE_NAME, subtitlesName);
    }

    private Queue<SubtitleElementData> LoadSubtitlesFromFile(string fileName, string subtitlesName)
    {
        var sData = Resources.Load<TextAsset>(fileName);
        var data = new Queue<SubtitleElementData>();

        if (sData != null)
        {
            var root = Json.Deserialize(sData.text) as Dictionary<string, object>;

            // Only the entry whose key equals subtitlesName is used. If none matches or the file
            // is absent, one placeholder line is returned.
            foreach (var key in root.Keys)
            {
                if (key != subtitlesName) continue;
                var elements = root[key] as List<object>;

                for (var i = 0; i < elements.Count; i++)
                {
                    var element = elements[i] as Dictionary<string, object>;
                    data.Enqueue(DeserializeIntoSubtitleElementData(element));
                }

                return data;
            }
        }

        data.Enqueue(new SubtitleElementData(" SUBTITLES NOT FOUND", 0, 50, Color.white));
        return data;
    }

    private SubtitleElementData DeserializeIntoSubtitleElementData(Dictionary<string, object> subtitleElement)
    {
        var result = new SubtitleElementData();

        result.key = (string) subtitleElement["key"];
        // MiniJSON yields numbers as double or long, so "time" and "height" must be written with a
        // decimal point for these casts.
        result.time = (float) (double) subtitleElement["time"];
        result.height = (float) (double) subtitleElement["height"];
        // "color" is an index into colors and must be within the array.
        result.color = colors[(int) (long) subtitleElement["color"]];

        object o;
        
        if (subtitleElement.TryGetValue("fadeIn", out o))
        {
            result.fadeInTime = (float) (double) o;
        }
        else
        {
            // -1 marks a fade value that the data leaves out.
            result.fadeInTime = -1f;
        }

        if (subtitleElement.TryGetValue("fadeOut", out o))
        {
            result.fadeOutTime = (float) (double) o;
        }
        else
        {
            result.fadeOutTime = -1f;
        }

        return result;
    }

    public void PlaySubtitles(string subtitlesName)
    {
        LoadSubtitles(subtitlesName);

        // The new sequence starts from an unscrolled container.
        container.anchoredPosition = Vector2.zero;

        _startTime = Time.time;

        // WaitForFirst peeks the queue, so it needs at least one entry; the loader always returns
        // at least one.
        StartCoroutine(FadeInSubtitles(fadeInTime, fadeInDelay));
        StartCoroutine(WaitForFirst());
    }

    public void StopSubtitles(float fadeTime = 0f)
    {
        if (subtitles != null)
        {
            StartCoroutine(FadeOutSubtitles(fadeTime));
            subtitles.Clear();
        }
    }

    public void StopIntroSubtitles()
    {
        if(subtitles != null)
        {
            // This also halts waiting, scrolling and any running fade before the fade out.
            StopAllCoroutines();
            // A fadeTime of 0 gives an infinite step, so alpha reaches 0 after the first tick.
            StartCoroutine(FadeOutSubtitles(0f));
            subtitles.Clear();
        }
    }


    private IEnumerator WaitForFirst()
    {
        while ((Time.time - _startTime) < subtitles.Peek().time)
        {
            yield return null;
        }

        AddSubtitle(subtitles.Dequeue());
    }

    /// <summary>
    /// Shows the next queued line. When the queue is empty, it clears the current element and fades
    /// out over 1 s.
    /// </summary>
    public bool ToNext()
    {
        if (subtitles.Count > 0)
        {
            AddSubtitle(subtitles.Dequeue());
            return true;
        }

        currentElement = null;
        StopSubtitles(1f);
        return false;
    }

    public void Scroll(float height, bool fast = false)
    {
        if (!fast)
        {
            StartCoroutine(ScrollCoroutine(height));
        }
        else
        {
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, container.anchoredPosition.y - height);
            _initialY -= height;
        }
    }

    private IEnumerator ScrollCoroutine(float height)
    {
        var _t = 0f;
        _initialY = container.anchoredPosition.y;

        while (_t/scrollTime < 1)
        {
            container.anchoredPosition = new Vector2(container.anchoredPosition.x, _initialY - Mathf.SmoothStep(0, height, _t/scrollTime));
            _t += Time.deltaTime;
            yield return null;
        }

        // Sets the exact end position, because the last frame may stop short of the full height.
        container.anchoredPosition = new Vector2(container.anchoredPosition.x, _initialY - height);
    }

    public void AddSubtitle(SubtitleElementData subtitleData)
    {
        var element = Instantiate(elementPrefab).GetComponent<SubtitleElement>();
        element.transform.SetParent(container);
        // The newest line goes first in the layout order.
        element.transform.SetAsFirstSibling();
        element.transform.localScale = Vector3.one;
        element.transform.localPosition = Vector3.zero;
        element.transform.localRotation = Quaternion.identity;

        element.key = subtitleData.key;
        element.height = subtitleData.height;
        element.color = subtitleData.color;
        element.fadeInTime = subtitleData.fadeInTime;
        element.fadeOutTime = subtitleData.fadeOutTime;
        if (subtitles.Count > 0)
        {
            // The duration is the gap to the next line's start time, so times 2 and 5.5 give 3.5
            // s. The last line uses maxTimeAlive.
            element.duration = subtitles.Peek().time - subtitleData.time;
        }
        else
        {
            element.duration = maxTimeAlive;
        }

        Scroll(element.height + spacing);

        if (currentElement != null)
        {
            currentElement.RemoveIfOutsideBounds();
        }

        currentElement = element;
    }

    #region Fades 

    public IEnumerator FadeInSubtitles(float fadeTime, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        while (_targetAlpha < 1)
        {
            // Each 1/60 s tick adds 1/(60·fadeTime), so a fadeTime of 0.5 reaches 1 after about 30
            // ticks.
            _targetAlpha += (1 / fadeTime) * (1f / 60f);
            yield return new WaitForSeconds(1f / 60f);
        }
        _targetAlpha = 1;
    }

    public IEnumerator FadeOutSubtitles(float fadeTime, float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        while (_targetAlpha > 0)
        {
            _targetAlpha -= (1 / fadeTime) * (1f / 60f);
            yield return new WaitForSeconds(1f / 60f);
        }
        _targetAlpha = 0;
    }

    #endregion
}
