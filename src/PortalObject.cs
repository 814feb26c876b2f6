/*
 * Teleports balls between portals. Each portal holds a list of weighted destinations, and
 * BouncePositionModifier picks one by weight and returns its position, while the velocity passes
 * through unchanged. A dictionary shared by all portals records where each ball was sent, so the
 * destination portal does not throw the ball straight back. That record is cleared when the ball
 * leaves the destination's trigger. InitLegacy turns the older key/value and single-destination
 * fields into the config list, and OnDrawGizmos draws an arrow to each destination.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pairs one destination portal with its relative weight for the random pick.
/// </summary>
[System.Serializable]
public class PortalObjectConfig
{
    public PortalObject portal;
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
    /// Shared by every portal. Each portal's Start creates a new dictionary, and each OnDestroy
    /// removes the records that point to that portal.
    /// </summary>
    private static Dictionary<Ball, PortalObject> _travellingBalls;

    // Legacy version
    [HideInInspector]
    public Rigidbody2D destinationPortal;
    [HideInInspector]
    public List<Rigidbody2D> _portalKeys = new List<Rigidbody2D>();
    [HideInInspector]
    public List<float> _portalValues = new List<float>();

    public List<PortalObjectConfig> _portalConfigs = new List<PortalObjectConfig>();

    /// <summary>
    /// Converts only when the config list is empty. Each key takes the weight at the same index in
    /// _portalValues, so that list must be at least as long as the keys. Without keys, a lone
    /// destinationPortal becomes one config with weight 1.
    /// </summary>
    public void InitLegacy()
    {
        if(_portalConfigs.Count == 0)
        {
            if(_portalKeys.Count > 0)
            {
                for(int i = 0; i < _portalKeys.Count; i++)
                {
                    _portalConfigs.Add(new PortalObjectConfig(_portalKeys[i].GetComponent<PortalObject>(), _portalValues[i]));
                }
            }
            else if(destinationPortal != null)
            {
                _portalConfigs.Add(new PortalObjectConfig(destinationPortal.GetComponent<PortalObject>(), 1.0f));
            }
        }
    }

    private void OnDrawGizmos()
    {
        Color portalColor = new Color(240f / 255f, 80f / 255f, 210f / 255f);
        Color portalLineColor = new Color(124f / 255f, 50f / 255f, 110f / 255f);

        Gizmos.color = portalColor;
        Gizmos.DrawSphere(this.transform.position, 0.45f);

        // The legacy keys are drawn only when no configs exist, which matches which data
        // InitLegacy would use.
        if(_portalConfigs == null || _portalConfigs.Count == 0)
        {
            for(int i = 0; i < _portalKeys.Count; i++)
            {
                if(_portalKeys[i] != null)
                {
                    Vector3 destination = _portalKeys[i].position;
                    Vector3 origin = this.transform.position;

                    Vector3 dir = (destination - origin);

                    Vector3 offsetVector = new Vector2(dir.y , -dir.x).normalized * 0.1f;

                    origin += offsetVector;
                    destination += offsetVector;

                    Gizmos.color = portalLineColor;
                    // Both ends are pulled in by 0.55, so the line starts and stops just outside
                    // the 0.45 spheres.
                    Gizmos.DrawLine(origin + dir.normalized * 0.55f, destination - dir.normalized * 0.55f);

                    Vector3 arrowOrigin = destination - dir.normalized * 0.55f;
                    // Rotating Vector3.up by the line's angle plus 90° points it back along the
                    // line. The ±45° turns then splay the two 0.2-long barbs of the arrowhead.
                    Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg + 90.0f, Vector3.forward);
                    Gizmos.DrawLine(arrowOrigin, arrowOrigin + rotation * Quaternion.Euler(0,0,-45) * Vector3.up * 0.2f);
                    Gizmos.DrawLine(arrowOrigin, arrowOrigin + rotation * Quaternion.Euler(0,0,45) * Vector3.up * 0.2f);
                }
            }
        }
        else
        {
            foreach(PortalObjectConfig config in _portalConfigs) {
                if(config != null && config.portal != null)
                {
                    Vector3 destination = config.portal.transform.position;
                    Vector3 origin = this.transform.position;

                    Vector3 dir = (destination - origin);

                    Vector3 offsetVector = new Vector2(dir.y , -dir.x).normalized * 0.1f;

                    origin += offsetVector;
                    destination += offsetVector;

                    Gizmos.DrawLine(origin + dir.normalized * 0.55f, destination - dir.normalized * 0.55f);

                    Vector3 arrowOrigin = destination - dir.normalized * 0.55f;
                    Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(dir.y, dir.x)*Mathf.Rad2Deg + 90.0f, Vector3.forward);
                    Gizmos.DrawLine(arrowOrigin, arrowOrigin + rotation * Quaternion.Euler(0,0,-45) * Vector3.up * 0.2f);
                    Gizmos.DrawLine(arrowOrigin, arrowOrigin + rotation * Quaternion.Euler(0,0,45) * Vector3.up * 0.2f);
                }
            }
        }
        
    }

    protected override void Start()
    {
        base.Start();

        // The first child is switched on at play time.
        transform.GetChild(0).gameObject.SetActive(true);

        _travellingBalls = new Dictionary<Ball, PortalObject>();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if(_travellingBalls != null)
        {
            List<Ball> arrivedBalls = new List<Ball>();
            foreach(KeyValuePair<Ball, PortalObject> entry in _travellingBalls)
            {
                if(entry.Value == this)
                {
                    arrivedBalls.Add(entry.Key);
                }
            }
            foreach(Ball arrivedBall in arrivedBalls)
            {
                _travellingBalls.Remove(arrivedBall);
            }
        }
    }

    public override bool BounceVelocityModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject previousCurvedObject, out Vector2 velocityResult, out bool recalculatePrediction)
    {
        // The ball keeps its incoming velocity through the teleport. Only a new prediction is
        // requested.
        velocityResult = incomingVelocity;
        recalculatePrediction = true;
        return true;
    }

    public override bool BouncePositionModifier(Ball ball, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out Vector2 positionResult)
    {
        bool ballTeleported = false;
        positionResult = Vector2.zero;

        PortalObjectConfig config = null;
        if(_portalConfigs.Count > 0)
        {
            // With one destination no random pick is made. With several, each is chosen in
            // proportion to its weight.
            config = _portalConfigs.Count > 1 ? _portalConfigs.RandomWeighted(x => x.weight) : _portalConfigs[0];
        }
        
        if(config == null || config.portal == null)
        {
            Debug.LogError("Null destination portal!");
            return false;
        }

        if(ball != null)
        {
            PortalObject travellerPortal = null;
            // travellerPortal is the portal this ball was last sent to, or null if it has no
            // record.
            _travellingBalls.TryGetValue(ball, out travellerPortal);

            // A ball that has just arrived here is not sent on again. For example, a ball
            // teleported from A to B is recorded under B, so B declines it. Once it exits B's
            // trigger the record is dropped, and B can send it again.
            if(config.portal != null && travellerPortal != this)
            {
                _travellingBalls[ball] = config.portal;
                positionResult = config.portal.transform.position;

                ballTeleported = true;
            }
        }
        else
        {
            // With no ball there is no record to check or keep, so the destination is always
            // returned.
            positionResult = config.portal.transform.position;

            ballTeleported = true;
        }

        return ballTeleported;
    }

    public override void OnTriggerEnter2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();

        // The sound plays only for balls, and only when the portal has somewhere to send them.
        if(ball && _portalConfigs.Count > 0)
        {
            if(SoundManager.Instance != null)
            {
                if(SoundManager.Instance.GameSounds != null) {
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.portalEnteredSound);
                }
            }
        }
    }

    public override void OnTriggerExit2D(Collider2D other)
    {
        Ball ball = other.GetComponent<Ball>();

        if(ball == null)
        {
            return;
        }

        var contains = _travellingBalls.ContainsKey(ball);

        if(contains)
        {
            PortalObject portal = _travellingBalls[ball];

            // Only leaving the destination portal clears the record. Leaving the portal the ball
            // came from keeps it.
            if(portal == this)
            {
                _travellingBalls.Remove(ball);
            }
        }
    }
}
