using UnityEngine;
using UnityEngine.UI;

public class ResizableMapButton : MapButton
{
    public const float MAX_DISTANCE = 110;
    public const float MIN_DISTANCE = 100;

    public const float MAX_FOCUS_SCALE = 1.2f;
    public const float MIN_FOCUS_SCALE = 0.7f;

    public const float SEPARATION = 5.4f;

    public float canvasScaleFactor = 1;
    public float canvasScaleFocusWeight = 3;
    public SplineBase path;
    private SplineTrail trail;

    public float extraSeparation = 0;

    [HideInInspector]
    public float distance;

    public Transform pivot;

    protected Vector3 _defaultCanvasScale;
    protected Vector3 _defaultScale;

    protected virtual void Awake()
    {
        this._defaultScale = this.transform.localScale;

        // On low quality, children whose name contains "Shadow" are turned off, and Start skips
        // the initial scale update.
        if (Singleton<AppConfig>.Instance.Quality == QualityLevel.LOW)
        {
            foreach (var t in this.GetComponentsInChildren<Transform>())
            {
                if (t.name.Contains("Shadow"))
                {
                    t.gameObject.SetActive(false);
                }
            }
        }
    }

    protected override void Start()
    {
        base.Start();
        GetTrail();
        if (Singleton<AppConfig>.Instance.Quality != QualityLevel.LOW)
        {
            UpdateTransform();
        }
    }

    protected override void OnMapDragged ()
    {
        UpdateTransform();
    }

    private float remappedDistance;
    private float focusScaleFactor;
    private float previousScale;

    public virtual void UpdateTransform ()
    {
        if (path != null)
        {
            if (trail != null)
            {
                // Scale goes from 0 to full as the trail moves from 5 to 22 units past this
                // button's distance, both as fractions of path length. With length 1000 and
                // distance 200, it is 0 at 0.205 and full at 0.222.
                remappedDistance = Mathf.InverseLerp((distance + 5f) / path.Length, (distance + 22f) / path.Length, trail.Position);
                // This is always the midpoint of the focus range: (0.7 + 1.2) / 2 = 0.95.
                focusScaleFactor = (MIN_FOCUS_SCALE + MAX_FOCUS_SCALE) / 2f;
                transform.localScale = this._defaultScale * focusScaleFactor * remappedDistance;
                // Forzamos a actualizar la mesh, aplicado a la granja y sus items con las sombras.
                if (this.previousScale == 0)
                {
                    // Images are marked dirty only when scale goes from zero to non-zero,
                    // including the first visible update, since previousScale starts at 0.
                    if (this.transform.localScale.x != 0)
                    {
                        foreach (var image in this.GetComponentsInChildren<Image>())
                        {
                            image.SetAllDirty();
                        }
                    }
                }
                this.previousScale = this.transform.localScale.x;
            }
            else
            {
                // The trail may not exist yet. The lookup is retried and scale is left unchanged
                // on this call.
                GetTrail();
            }
        }

        if (pivot != null && Camera.main.transform.parent != null)
        {
            pivot.forward = Camera.main.transform.parent.forward;
        }
    }

    private void GetTrail()
    {
        var trails = FindObjectsOfType<SplineTrail>();
        foreach (var t in trails)
        {
            // The last matching trail wins. If none matches, trail stays null.
            if (t.Spline == path) trail = t;
        }
    }
}
