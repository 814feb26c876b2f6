using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class RandomShine: MonoBehaviour
{
    /// <summary>
    /// This is a per-frame chance for each active shine. With 4 active shines it is 0.008, about
    /// one hit in 125 frames, before the cooldown in Update applies.
    /// </summary>
    private const float FREQUENCY = 0.002f;

	public GameObject[] shiningElements;
	public Sprite shineSprite;
	public AnimationCurve sizeCurve;
	public float rotationSpeed;
    public bool shineOnEnable = false;

    private QualityLevel qualityLevel;
    private GameObject[] _shines;

    private bool _shining;
    private float _duration;
    private float _timestamp;
    private GameObject _element;

    void Awake()
    {
        // The effect lasts until the time of the curve's last key, so the curve needs at least one
        // key.
        _duration = sizeCurve.keys[sizeCurve.length - 1].time;
        _shines = new GameObject[shiningElements.Length];
        for (int i = 0; i < shiningElements.Length; i++)
        {
            if (shiningElements[i] != null)
            {
                // Each shine is stored at the same index as its element, so _shines[i] belongs to
                // shiningElements[i]. A null element leaves a null slot.
                GameObject shine = new GameObject("Shine");
                shine.AddComponent<Image>().sprite = shineSprite;
                shine.transform.SetParent(shiningElements[i].transform);

                _shines[i] = shine;
            }
        }
    }

    void OnEnable ()
	{
        // Below medium quality the component disables itself, so Update never rolls shines.
        if (Singleton<AppConfig>.Instance.Quality >= QualityLevel.MEDIUM)
        {
		    RectTransform rectTransform;
		    for ( int i = 0; i < _shines.Length; ++i )
		    {
                if (_shines[i] != null)
                {
                    rectTransform = _shines[i].GetComponent<RectTransform>();
                    rectTransform.anchorMin = Vector2.one;
                    rectTransform.anchorMax = Vector2.one;
                    rectTransform.anchoredPosition = -Vector2.one * rectTransform.parent.GetComponent<RectTransform>().rect.height / 4f;

				    _shines[i].transform.localPosition = Vector3.zero;
				    // Shines stay invisible at scale zero until a Shine coroutine scales them.
				    _shines[i].transform.localScale = Vector3.zero;
                }
            }
            if (shineOnEnable)
            {
                // With shineOnEnable, every shine plays once in turn after 0.35 s, and random
                // shining only begins when that sequence ends.
                this.DelayedAction(0.35f, StartShine);
            }
            else
            {
                _shining = true;
            }

        }
        else
        {
            enabled = false;
        }
    }

    public void StartShine()
    {
        if (this.enabled)
        {
            StartCoroutine(SerialShining(0.25f));
        }
    }

    private IEnumerator SerialShining(float interval)
    {
        for ( int i = 0; i < shiningElements.Length; ++i )
        {
            if (_shines[i] == null || !_shines[i].activeInHierarchy) continue;

            StartCoroutine(Shine(_shines[i]));

            yield return new WaitForSeconds(interval);
        }

        _shining = true;
    }

    void Update ()
	{
        int nActiveShines = 0;
        for (int i = 0; i < _shines.Length; i++)
        {
            if (_shines[i] != null && _shines[i].activeInHierarchy)
            {
                nActiveShines++;
            }
        }
        // With no active shines the threshold is 0, which Random.value is never below, so the pick
        // loop always has an active shine to find. A new shine waits until 1.7 s after the
        // previous one's full duration.
        if ( _shining && UnityEngine.Random.value < FREQUENCY * nActiveShines && Time.time - this._timestamp > _duration + 1.7f )
		{
            _element = _shines[Random.Range(0, shiningElements.Length)];
            while (_element == null || !_element.activeInHierarchy)
            {
                _element = _shines[Random.Range(0, shiningElements.Length)];
            }
            StartCoroutine( Shine( _element ) );
		}
	}

	void OnDisable()
	{
		this._shining = false;
        foreach (var element in _shines)
        {
            if (element != null)
            {
                element.transform.localScale = Vector3.zero;
            }
        }
    }

	#region FX

	private IEnumerator Shine(GameObject shine )
	{
		// Sets the start time that the cooldown in Update measures from. Serial shines set it too.
		this._timestamp = Time.time;

		float t = 0;

		while ( t < _duration )
		{
			shine.transform.localScale = Vector3.one * sizeCurve.Evaluate( t );

			t += Time.deltaTime;
            // rotationSpeed is in turns per second, taken from global time rather than from the
            // shine's own start.
            shine.transform.rotation = Quaternion.Euler(0, 0, Time.time * rotationSpeed * 360);
            yield return null;
		}

		shine.transform.localScale = Vector3.zero;
	}

	#endregion
}
