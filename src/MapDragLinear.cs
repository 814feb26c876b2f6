/*
 * Drives the map camera's local position from a vertical ScrollRect. The scroll content is sized
 * to the camera's travel range. Each frame, the normalized scroll value plus any mouse wheel input
 * becomes a z between minPos and maxPos, with overscroll past either end squeezed into a small
 * elastic margin. The camera's x and y then follow eased piecewise curves keyed on that z. Start
 * sizes the content before setting the first scroll position, and every scroll change broadcasts
 * "CameraDrag".
 */
using UnityEngine;


using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MapDragLinear : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one stored.
    /// </summary>
    public static MapDragLinear Instance;

    // Scale factor for dragging with respect to finger movement
    [Range(1f, 20f)]
    public float scrollSpeedFactor = 8.8f;
    // Makes the drag elastic with a **Power** given
    [Range(0.01f, 1f)]
    public float elasticPower = 0.5f;
    /// <summary>
    /// Content units set aside as elastic margin at each end; RecalculateDragValues divides this by
    /// the content height to get elasticPortion.
    /// </summary>
    public float elasticQuantity = 40f;

    /// <summary>
    /// Camera z at full overscroll at the bottom; also the lower clamp for level targets.
    /// </summary>
    public float minPos = -247.5f;
    public float maxPos = 80f;
    /// <summary>
    /// Subtracted from a level node's z so the camera stops this far short of the node.
    /// </summary>
    public float levelPositionOffset = 55f;
    public UnityEngine.UI.ScrollRect scrollRect;

    [System.NonSerialized]
    public bool drag = false;
    [System.NonSerialized]
    public float elasticPortion;

    /// <summary>
    /// The search in Update assumes these breakpoints are ordered by ascending z.
    /// </summary>
    public MapPathXOffset[] xOffsets;
    public MapPathYOffset[] yOffsets;
    /// <summary>
    /// Scratch index shared by the x and y searches; each search resets it first.
    /// </summary>
    private int indexOffset = 0;

    /// <summary>
    /// Kept between frames, so an axis with no offsets keeps its last value.
    /// </summary>
    private Vector3 mainCameraTempPos;
    private Transform _transform;
    private RectTransform _scrollTransform;

    private float mouseScrollWheelFactor;

    void Awake()
    {
        MapDragLinear.Instance = this;
        this._transform = this.transform;
    }

    protected virtual void Start()
    {
        // Scales the wheel axis down and negates it, so a positive axis lowers the normalized
        // position.
        this.mouseScrollWheelFactor = -1.0f / 35.0f;
        this.mainCameraTempPos = this._transform.localPosition;
        // Sizes the content and sets elasticPortion before the initial position and the first
        // Update rely on them.
        RecalculateDragValues();
        this.scrollRect.onValueChanged.AddListener(OnValueChanged);
        this.scrollRect.verticalNormalizedPosition = GetInitialCameraPositionNormalized();
        PopoverScrollFramerate.AddTo(this.scrollRect, MapController.instance);
        BroadcastCameraDrag();
    }

    public void RecalculateDragValues()
    {
        if (this._scrollTransform == null) this._scrollTransform = scrollRect.content.GetComponent<RectTransform>();
        // Content height is the camera range times the speed factor: with the defaults, (80 +
        // 247.5) * 8.8 = 2882, so about 8.8 content units of drag move the camera one z unit.
        this._scrollTransform.sizeDelta = new Vector2(0, (maxPos - minPos) * this.scrollSpeedFactor);
        // With the defaults, 40 / 2882 ≈ 0.0139 of the range becomes the margin at each end.
        this.elasticPortion = this.elasticQuantity / this._scrollTransform.sizeDelta.y;
    }

    protected virtual void OnDestroy()
    {
        // Detaches the listener added in Start.
        this.scrollRect.onValueChanged.RemoveListener(OnValueChanged);
    }

    protected virtual void Update()
    {
        // Compute extra scroll value corresponding to mouse scroll input
        float mouseScroll = Input.GetAxis("Mouse ScrollWheel") * mouseScrollWheelFactor;

        // Update scroll rect with mouse scroll
        scrollRect.verticalNormalizedPosition = scrollRect.verticalNormalizedPosition + mouseScroll;

        // Compute final camera position
        this.mainCameraTempPos.z = Mathf.Lerp(minPos, maxPos, this.GetActualPosition(this.scrollRect.verticalNormalizedPosition));

        // Compute x map position
        if (this.xOffsets != null && this.xOffsets.Length > 0)
        {
            // Stops at the first breakpoint whose z is greater than the camera z; if none is,
            // indexOffset ends equal to Length.
            this.indexOffset = 0;
            while (this.indexOffset < this.xOffsets.Length)
            {
                if (mainCameraTempPos.z < this.xOffsets[this.indexOffset].z)
                {
                    break;
                }

                this.indexOffset++;
            }

            if (this.indexOffset > 0 && this.indexOffset < this.xOffsets.Length)
            {
                // t eases from 0 at the previous breakpoint to 1 at the next, so x moves smoothly
                // between the two breakpoint values.
                float t = AnimationCurve.EaseInOut(this.xOffsets[this.indexOffset - 1].z, 0, this.xOffsets[this.indexOffset].z, 1).Evaluate(this.mainCameraTempPos.z);
                this.mainCameraTempPos.x = Mathf.Lerp(this.xOffsets[this.indexOffset - 1].x, this.xOffsets[this.indexOffset].x, t);
            }
            else if (this.indexOffset == 0)
            {
                // Before the first breakpoint, x stays at the first value.
                this.mainCameraTempPos.x = this.xOffsets[0].x;
            }
            else if (this.indexOffset == this.xOffsets.Length)
            {
                // Past the last breakpoint, x stays at the last value.
                this.mainCameraTempPos.x = this.xOffsets.Last().x;
            }
        }

        // Compute y map position
        if (this.yOffsets != null && this.yOffsets.Length > 0)
        {
            // Same search and easing as for x, applied to the y breakpoints.
            this.indexOffset = 0;
            while (this.indexOffset < this.yOffsets.Length)
            {
                if (this.mainCameraTempPos.z < this.yOffsets[this.indexOffset].z)
                {
                    break;
                }

                this.indexOffset++;
            }

            if (this.indexOffset > 0 && this.indexOffset < this.yOffsets.Length)
            {
                float t = AnimationCurve.EaseInOut(this.yOffsets[this.indexOffset - 1].z, 0, this.yOffsets[this.indexOffset].z, 1).Evaluate(this.mainCameraTempPos.z);
                this.mainCameraTempPos.y = Mathf.Lerp(this.yOffsets[this.indexOffset - 1].y, this.yOffsets[this.indexOffset].y, t);
            }
            else if (this.indexOffset == 0)
            {
                this.mainCameraTempPos.y = this.yOffsets[0].y;
            }
            else if (this.indexOffset == this.yOffsets.Length)
            {
                this.mainCameraTempPos.y = this.yOffsets.Last().y;
            }
        }

        // Compared before the new position is written, so this measures movement since the
        // previous frame.
        this.drag = Mathf.Abs(this.mainCameraTempPos.z - this._transform.localPosition.z) > 0.1f;

        // Set final position
        this._transform.localPosition = this.mainCameraTempPos;
    }


    protected void OnValueChanged(Vector2 value)
    {
        BroadcastCameraDrag();
    }

    private void BroadcastCameraDrag()
    {
        Messenger.Broadcast("CameraDrag");
    }

    private float GetActualPosition(float scrollPosition)
    {
        // Inside 0..1, the scroll fills the band between the two elastic margins.
        if (scrollPosition >= 0 && scrollPosition <= 1)
        {
            // Scroll within normal range
            return MathUtils.Remap(scrollPosition, 0, 1f, this.elasticPortion, 1f - this.elasticPortion);
        }
        else if (scrollPosition < 0)
        {
            // Overscroll down to -elasticPower fills the lower margin; anything beyond floors at
            // 0, which is minPos.
            return Mathf.Max(MathUtils.Remap(scrollPosition, -this.elasticPower, 0, 0, this.elasticPortion), 0f);
        }
        else
        {
            // Overscroll up to 1 + elasticPower fills the upper margin and caps at 1, which is
            // maxPos.
            return Mathf.Min(MathUtils.Remap(scrollPosition, 1f, 1f + this.elasticPower, 1f - this.elasticPortion, 1f), 1f);
        }
    }

    public float GetInitialCameraPosition()
    {
        // Target priority: the level after a won level, then the level after the indicator's
        // level, then the level after the saved max level on branch 0.
        LevelNode node = null;
        if (MapController.LevelWon.Number != -1)
        {
            // Center next level after a won one
            node = MapController.instance.GetNode(new Level.LevelIndex(MapController.LevelWon.Number + 1, MapController.LevelWon.Branch));
        }
        else if (MapController.LastIndicatorPosition.Number != -1)
        {
            // Center next level after level the indicator is at
            node = MapController.instance.GetNode(new Level.LevelIndex(MapController.LastIndicatorPosition.Number + 1, MapController.LastIndicatorPosition.Branch));
        }
        else
        {
            // Center player's max level
            node = MapController.instance.GetNode(new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel + 1, 0));
        }

        if (node == null)
        {
            // Falls back to the max level itself when the next node is not found.
            node = MapController.instance.GetNode(new Level.LevelIndex(Singleton<SaveManager>.Instance.User.MaxLevel, 0));
        }

        // Places the camera levelPositionOffset before the node, shifted by the node's extra
        // offset and clamped to the camera range.
        return Mathf.Clamp(node.transform.position.z - levelPositionOffset + node.cameraExtraOffset, minPos, maxPos);
    }

    public float GetInitialCameraPositionNormalized()
    {
        // Maps z onto 0..1 across minPos..maxPos for the ScrollRect; for example, z = maxPos gives
        // 1.
        return Mathf.Clamp01(Mathf.InverseLerp(minPos, maxPos, GetInitialCameraPosition()));
    }

    public void ForceResetCameraPosition()
    {
        this.scrollRect.verticalNormalizedPosition = GetInitialCameraPositionNormalized();
        // Calls Update directly so the camera moves in this frame instead of the next one.
        ForceUpdate();
    }

    public void ForceUpdate()
    {
        Update();
        BroadcastCameraDrag();
    }

    public float GetCameraPositionForLevel(LevelNode levelNode)
    {
        // Same formula as GetInitialCameraPosition, applied to a given node.
        return Mathf.Clamp(levelNode.transform.position.z - levelPositionOffset + levelNode.cameraExtraOffset, minPos, maxPos);
    }

    public float GetNormalizedCameraPositionForLevel(LevelNode levelNode)
    {
        return Mathf.Clamp01(Mathf.InverseLerp(minPos, maxPos, GetCameraPositionForLevel(levelNode)));
    }
}

/// <summary>
/// Breakpoint pairing a camera z with the x the camera takes there.
/// </summary>
[System.Serializable]
public class MapPathXOffset
{
    public float z;
    public float x;
}

/// <summary>
/// Breakpoint pairing a camera z with the y the camera takes there.
/// </summary>
[System.Serializable]
public class MapPathYOffset
{
    public float z;
    public float y;
}
