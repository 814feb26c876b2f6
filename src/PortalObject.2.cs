/*
 * Teleports balls between portals: on a bounce, a portal picks one destination by weight and moves
 * the ball to that portal's position. A static map shared by all portals records each ball's last
 * destination, so the arriving portal does not send the ball straight back. The entry is cleared
 * only when the ball leaves that destination's trigger. Older serialized links are turned into
 * weighted configs by InitLegacy, and gizmos draw an arrow to each destination.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PortalObjectConfig
{
    public PortalObject portal;
    /// <summary>
    /// The relative chance that this destination is chosen when a portal has more than one config.
    /// </summary>
    public float weight;

    public PortalObjectConfig(PortalObject _portal, float _weight)
    {
        portal = _portal;
        weight = _weight;
    }
}

public class PortalObject : UnbreakableObject
{
    /// <summary>
    /// Maps a ball to the portal it was last sent to. It is shared by all portals and rebuilt by
    /// each portal's Start.
    /// </summary>
    static Dictionary<Ball, PortalObject> _travellingBalls = null;

    public List<PortalObjectConfig> _portalConfigs = new List<PortalObjectConfig>();

    [HideInInspector]
    public Rigidbody2D destinationPortal = null;

    [HideInInspector]
    public List<Rigidbody2D> _portalKeys = new List<Rigidbody2D>();
    [HideInInspector]
    public List<float> _portalValues = new List<float>();

    /// <summary>
    /// Runs only while _portalConfigs is empty. It copies the parallel key/value lists pairwise, so
    /// _portalValues needs at least as many entries as _portalKeys. Without keys it falls back to
    /// the single destinationPortal with weight 1.
    /// </summary>
    public void InitLegacy()
    {
        if (_portalConfigs.Count == 0)
        {
            if (_portalKeys.Count > 0)
            {
                for (int i = 0; i < _portalKeys.Count; i++)
                {
                    _portalConfigs.Add(new PortalObjectConfig(_portalKeys[i].GetComponent<PortalObject>(), _portalValues[i]));
                }
            }
            else if (destinationPortal != null)
            {
                _portalConfigs.Add(new PortalObjectConfig(destinationPortal.GetComponent<PortalObject>(), 1));
            }
        }
    }

    /// <summary>
    /// Each link is drawn shifted 0.1 to the side, so two portals that link to each other show two
    /// parallel arrows instead of one overlapping line. Both ends are pulled in by 0.55 to clear
    /// the 0.45 spheres, and the arrowhead is two 0.2 strokes at ±45°.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.9411765f, 0.3137255f, 0.8235294f);
        Gizmos.DrawSphere(transform.position, 0.45f);

        Color color = new Color(0.4862745f, 0.19607843f, 0.43137255f);
        if (_portalConfigs == null || _portalConfigs.Count == 0)
        {
            //draw portals legacy
            for (int i = 0; i < _portalKeys.Count; i++)
            {
                if (_portalKeys[i] != null)
                {
                    Vector3 targetPos = _portalKeys[i].position;
                    Vector3 curPos = transform.position;
                    Vector3 direction = targetPos - curPos;
                    Vector3 offset = new Vector2(direction.y, -direction.x).normalized * 0.1f;
                    curPos += offset;
                    targetPos += offset;
                    Gizmos.color = color;
                    Gizmos.DrawLine(curPos + direction.normalized * 0.55f, targetPos - direction.normalized * 0.55f);
                    Vector3 direction2 = targetPos - direction.normalized * 0.55f;
                    Quaternion rotation2 = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90, Vector3.forward);
                    Gizmos.DrawLine(direction2, direction2 + rotation2 * Quaternion.Euler(0, 0, -45) * Vector3.up * 0.2f);
                    Gizmos.DrawLine(direction2, direction2 + rotation2 * Quaternion.Euler(0, 0, 45) * Vector3.up * 0.2f);
                }
            }

            return;
        }

        foreach (var config in _portalConfigs)
        {
            if (config == null || config.portal == null)
            {
                continue;
            }

            Vector3 targetPos = config.portal.transform.position;
            Vector3 curPos = transform.position;
            Vector3 direction = targetPos - curPos;
            Vector3 offset = new Vector2(direction.y, -direction.x).normalized * 0.1f;
            curPos += offset;
            targetPos += offset;
            Gizmos.DrawLine(curPos + direction.normalized * 0.55f, targetPos - direction.normalized * 0.55f);
            Vector3 direction2 = targetPos - direction.normalized * 0.55f;
            Quaternion rotation2 = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90, Vector3.forward);
            Gizmos.DrawLine(direction2, direction2 + rotation2 * Quaternion.Euler(0, 0, -45) * Vector3.up * 0.2f);
            Gizmos.DrawLine(direction2, direction2 + rotation2 * Quaternion.Euler(0, 0, 45) * Vector3.up * 0.2f);
        }
    }

    protected override void Start()
    {
        base.Start();
        
        // The first child is switched on at start, so the portal's hierarchy needs at least one
        // child.
        transform.GetChild(0).gameObject.SetActive(true);

        // Each portal's Start resets the shared map. OnDestroy leaves it, so the other portals can
        // still look up their balls.
        _travellingBalls = new Dictionary<Ball, PortalObject>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    /// <summary>
    /// The ball keeps its incoming speed and direction through the portal. The return values mark
    /// the bounce as handled and ask for the predicted path to be recomputed.
    /// </summary>
    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
    {
        velocityResult = incomingVelocity;
        recalculatePrediction = true;

        return true;
    }

    /// <summary>
    /// Returns false with a zero position when there is no usable destination, or when the ball has
    /// just arrived at this portal.
    /// </summary>
    public override bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult)
    {
        bool res = false;
        positionResult = Vector2.zero;

        PortalObjectConfig portalConfig = null;

        if (_portalConfigs.Count > 0)
        {
            if (_portalConfigs.Count > 1)
            {
                // With more than one config, one is picked by its weight, so weights of 1 and 3
                // give roughly 25% and 75%.
                portalConfig = _portalConfigs.RandomWeighted(x => x.weight);
            }
            else
            {
                portalConfig = _portalConfigs[0];
            }
        }

        if (portalConfig == null || portalConfig.portal == null)
        {
            Debug.LogError("Null destination portal!");
        }
        else
        {
            if (ball != null)
            {
                PortalObject outPortal = null;
                _travellingBalls.TryGetValue(ball, out outPortal);

                // A ball sent here from another portal is recorded against this portal, so it is
                // not teleported again until OnTriggerExit2D clears the entry. For example, a ball
                // goes A→B and the map holds B, so B leaves the ball where it is.
                if (portalConfig.portal != null && outPortal != this)
                {
                    _travellingBalls[ball] = portalConfig.portal;

                    positionResult = portalConfig.portal.transform.position;
                    res = true;
                }
            }
            else
            {
                // A null ball is teleported without being recorded, so the map never holds a null
                // key.
                positionResult = portalConfig.portal.transform.position;
                res = true;
            }
        }

        return res;
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        // The enter sound plays only for balls, and only when this portal has at least one
        // destination.
        if (ball != null && _portalConfigs.Count > 0)
        {
            if (SoundManager.Instance != null && SoundManager.Instance.GameSounds != null)
            {
                SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.portalEnteredSound, 1f, 0f, null);
            }
        }
    }

    public override void OnTriggerExit2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();
        if (ball != null && _travellingBalls.ContainsKey(ball))
        {
            PortalObject outPortal = _travellingBalls[ball];
            // Only the destination portal clears the entry, so leaving the source portal's trigger
            // after the teleport does not re-arm the source.
            if (outPortal == this)
            {
                _travellingBalls.Remove(ball);
            }
        }
    }
}
