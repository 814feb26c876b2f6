using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Ball : MonoBehaviour
{
    public bool IsPainted
    {
        get { return painted; }
    }

    public PaintColor? PaintedColor
    {
        get { return IsPainted ? _paintColor : (PaintColor?)null; }
    }

    private bool isDead;
    public BallType type;
    protected BallType futureType;
    public static float globalGravityScale = 1f;

    public GameObject bouncingParticle;
    public GameObject dieParticle;
    public GameObject splashParticle;
    public GameObject evaporateParticle;
    public GameObject ballInBoxParticle;
    public GameObject extraBallParticle;
    public GameObject trail;

    [HideInInspector]
    public bool onScene;
    [HideInInspector]
    public Vector2 lastVelocity;
    [HideInInspector]
    public Vector2 lastPosition;

    public AnimationCurve extraBallElevationCurve;
    public AnimationCurve extraBallTravelCurve;

    public SpriteRenderer paintedSprite;
    public GameObject paintSplash;
    public GameObject paintSplashSlow;

    protected PaintColor _paintColor;
    protected bool painted;

    public float gravityScale = 1f;
    public float sleepTime = 2f;
    public float extraBallElevation = 1f;
    public float extraBallElevationTime = 0.35f;
    public float extraBallTravelTime = 0.5f;
    public float extraBallYOffset = 0.5f;

    private bool _ballInTheBox;

    [HideInInspector]
    public bool alreadyCollided;
    [System.NonSerialized]
    public bool lastBall;

    private CircleCollider2D _circleCollider2D;
    private Rigidbody2D _rigidbody2D;
    private Renderer _renderer;

    [HideInInspector]
    public bool mustReturnToPool = true;
    private bool skipStopCheck = false;

    [HideInInspector]
    public Vector2 velocityCopy;

    [HideInInspector]
    public Vector2 positionCopy;

    [HideInInspector]
    public float gravityCopy;

    [HideInInspector]
    public bool physicsPaused = false;
    private float startTime;
    private float pauseTime;

    [HideInInspector]
    public Dictionary<CollisionableObject, float> keepCheckingCollisionsWith = new Dictionary<CollisionableObject, float>();
    public float collisionStayTimer = 0.7f;

    public bool spiked;

    private Transform _transform;
    private Vector3 lastLocalPosition;
    private float movingShortDistanceTime = 0;
    private Vector3 startBlockReference;
    private Vector2 collisionNormal;
    private Vector2 contactPoint;
    private bool skipCollision = false;
    private GameObject skipIfCollidedWith;

    private List<GameObject> previousObjectsCollided = new List<GameObject>();
    private List<GameObject> objectsCollided = new List<GameObject>();

    [HideInInspector]
    public float timeStamp = -1f;

    private int _predictionPoints = 0;
    private List<CollisionableObject> _checkIfClosePrediction = new List<CollisionableObject>();
    private float _predictionTimeStep;

    public float radius = 0.192f;

    [HideInInspector]
    public int simulatedBounces = 3;

    private Rigidbody2D splineGemsCollider;
    private float lastDistanceInSpline = -1f;
    private bool incrementalSlide = true;
    private int lastIndexInSpline = -1;

    [HideInInspector]
    public Vector2 originSegmentPoint;
    [HideInInspector]
    public Vector2 initialVelocity;

    [HideInInspector]
    public bool simulated = false;
    [HideInInspector]
    public int step = 0;
    [HideInInspector]
    public int triggerEnterStep = 0;
    private bool fixedVelocity;
    private bool fixedPosition;
    private bool fixedBallType;
    private bool fixedBallTypeWithoutPhysics;
    private bool sameTrigger;

    protected void OnDestroy()
    {
        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.RemoveListener<float, float>("FixedDeltaTimeUpdated", OnFixedDeltaTimeUpdated);
        Messenger.RemoveListener<int, float>("GameLost", OnGameLost);
        Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
    }

    [HideInInspector]
    public CollisionableObject previousCurvedObject;

    private List<Vector3> trajectory = new List<Vector3>();
    private List<Vector3> prediction = new List<Vector3>();

    private Vector2 currentPoint;
    private Vector2 nextPoint;
    private Vector2 outcomingVelocity;
    private Vector2 incomingVelocity;
    private Vector2 direction;
    private RaycastHit2D hit2;
    private CollisionableObject collisionableObject;
    private bool stopCurvedSimulation;
    private bool cancelSimulationIfStopped;
    private int stepsStopped;
    private int lastCurvedCollisionSteps = 0;
    private bool calculateNextPositionRecursively;
    private bool curvedCollision;
    private Collider2D previousTrigger;

    public CircleCollider2D Collider
    {
        get
        {
            if (this._circleCollider2D == null)
            {
                this._circleCollider2D = GetComponent<CircleCollider2D>();
            }
            return this._circleCollider2D;
        }
    }

    public Rigidbody2D RigidBody
    {
        get
        {
            if (this._rigidbody2D == null)
            {
                this._rigidbody2D = GetComponent<Rigidbody2D>();
            }
            return this._rigidbody2D;
        }
    }

    public Renderer Renderer
    {
        get
        {
            if (this._renderer == null)
            {
                this._renderer = GetComponent<Renderer>();
            }
            return this._renderer;
        }
    }

    //.. time alive counter in seconds
    public float timeAlive
    {
        get { return Time.time - startTime; }
    }

    protected virtual void Awake()
    {
        // Start of the timeAlive counter. It is shifted on resume from a pause.
        startTime = Time.time;
        this._rigidbody2D = GetComponent<Rigidbody2D>();
        this._circleCollider2D = GetComponent<CircleCollider2D>();
        this._renderer = GetComponent<Renderer>();
        this._transform = transform;
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // Listeners are removed in OnDestroy.
        Messenger.AddListener<int, float>("GameLost", OnGameLost);
        Messenger.AddListener<float, float>("FixedDeltaTimeUpdated", OnFixedDeltaTimeUpdated);
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
        Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
    }

    private void OnGameLost(int score, float remainingGoals)
    {
        if (this.onScene)
        {
            // Only balls on the scene are hidden when the game is lost.
            gameObject.SetActive(false);
        }
    }

    protected void OnPowerUpSelected(PowerUpType powerUp)
    {
        if (powerUp == PowerUpType.UNDO)
        {
            if (this.onScene)
            {
                // Undo removes the ball with false in BallDied, whereas Die sends true.
                Messenger.Broadcast<Ball, bool>("BallDied", this, false);
                Destroy(this.gameObject);
            }
        }
    }

    protected virtual void OnCollisionEnter2D(Collision2D collision)
    {
        if (this.onScene)
        {
            // After a handover, the collision with the object the simulation just resolved is
            // ignored until the next FixedUpdate resets the flag.
            if (!skipCollision || skipIfCollidedWith != collision.gameObject)
            {
                CollisionAction(collision, collision.gameObject.GetComponent<CollisionableObject>());
            }
        }
    }

    protected virtual void OnCollisionStay2D(Collision2D collision)
    {
        if (this.onScene)
        {
            CollisionableObject component = collision.gameObject.GetComponent<CollisionableObject>();

            if (component != null)
            {
                // A contact held for at least collisionStayTimer (0.7 s) since the last collision
                // is handled again as a new collision. Otherwise it is only recorded for the
                // settle check.
                if (keepCheckingCollisionsWith.ContainsKey(component) && Time.time - keepCheckingCollisionsWith[component] >= collisionStayTimer)
                {
                    CollisionAction(collision, component);
                }
                else
                {
                    objectsCollided.Add(collision.gameObject);
                }
            }
        }
    }

    protected virtual void OnCollisionExit2D(Collision2D collision)
    {
        CollisionableObject component = collision.gameObject.GetComponent<CollisionableObject>();
        if (keepCheckingCollisionsWith != null)
        {
            if (component != null && keepCheckingCollisionsWith.ContainsKey(component))
            {
                // Forgetting the object stops repeated stay collisions. The next contact goes
                // through OnCollisionEnter2D again.
                keepCheckingCollisionsWith.Remove(component);
            }
        }
    }

    protected virtual void CollisionAction(Collision2D collision, CollisionableObject collisionObject)
    {
        // Normal and contact point stay zero when the collision reports no contacts.
        collisionNormal = new Vector2();
        contactPoint = new Vector2();

        if (collision.contacts.Length > 0)
        {
            collisionNormal = collision.contacts[0].normal;
            contactPoint = collision.contacts[0].point;
        }

        if (collisionObject != null)
        {
            keepCheckingCollisionsWith[collisionObject] = Time.time;
        }

        // lastVelocity, recorded before the physics step, is passed as the incoming velocity
        // instead of the rigidbody velocity.
        BaseCollision(collision.collider.gameObject, collisionNormal, this.lastVelocity, contactPoint, collisionObject);
    }

    public virtual void BaseCollision(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, CollisionableObject collisionableObject = null)
    {
        bool recalculatePrediction = true;
        // Floor kills without a particle. Spikes use the default death particle.
        if (objectCollided.CompareTag("Floor"))
        {
            Die(null);
        }
        else if (objectCollided.CompareTag("Spike"))
        {
            Spiked(objectCollided, collisionNormal, incomingVelocity, contactPoint);
        }
        else if (objectCollided.CompareTag("CollisionableObject"))
        {
            Bounce(collisionableObject, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }
        else if (objectCollided.CompareTag("PhysicsObject"))
        {
        }
        else if (objectCollided.CompareTag("TorchWood") && this is Fireball)
        {
            // TorchWood counts as a bounce only for a Fireball, using the CollisionableObject on
            // its parent.
            Bounce(objectCollided.transform.parent.GetComponent<CollisionableObject>(), collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }
        else if (objectCollided.CompareTag("Box"))
        {
            SoundManager.Instance.PlaySnowgiesBoxImpactSound();
        }
        else if (objectCollided.CompareTag("BoxBottom"))
        {
            // Counts only a contact whose normal y is above 0.5 (within 60 degrees of straight
            // up), and only once per ball.
            if (!this._ballInTheBox && collisionNormal.y > 0.5f)
            {
                this._ballInTheBox = true;
                Messenger.Broadcast<Ball>("BallInTheBox", this);
                if(SoundManager.Instance.GameSounds != null)
                    SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.snowgiesBoxIn);

                
                GameObject ballInBoxVFX = Instantiate(ballInBoxParticle);
                ballInBoxVFX.transform.parent = objectCollided.transform;
                // The effect is placed in box space at the ball's current height.
                ballInBoxVFX.transform.localPosition = new Vector3(1.125f, objectCollided.transform.InverseTransformPoint(transform.position).y, -0.7f);
            }
        }

        objectsCollided.Add(objectCollided);
        alreadyCollided = true;

        // Clearing the prediction lets FixedUpdate build a new one if PredictTrajectory has queued
        // objects.
        if (recalculatePrediction)
        {
            prediction.Clear();
            GameController.instance.finalBounceEffect.RecalculatePrediction(this);
        }
        if (this.onScene)
        {
            // Once armed, this stays on. It enables the slow-ball cut-off in Move.
            if (!cancelSimulationIfStopped)
            {
                cancelSimulationIfStopped = true;
            }
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("Hole"))
        {
            Messenger.Broadcast<Hole, Ball>("BallInTheHole", other.GetComponent<Hole>(), this);

            FallsIntoWater(other.GetComponent<Hole>());
        }
        else if (other.gameObject.CompareTag("CollisionableObject"))
        {
            CollisionableObject co =  other.GetComponent<CollisionableObject>();
            // These trigger objects are handled as collisions with an upward normal and a zero
            // contact point.
            if (co != null && (co is Horn || co is PortalObject || co is TriggerUnbreakableObject)) 
            {
                BaseCollision(other.gameObject, Vector2.up, this.lastVelocity, Vector2.zero, co);
            }
            else if(co != null && co is Snowgie)
            {
                ((Snowgie)co).Hit(this, this.transform.position, this.lastVelocity, 0);
            }
        }
    }

    protected virtual void Bounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
    {
        recalculatePrediction = true;
        if(objectHit != null)
        {
            OnBounce(objectHit, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
        }

        // Torch and Steam destroy the ball after the object has handled the bounce.
        if (objectHit is Torch || objectHit is Steam)
        {
            Evaporate(contactPoint);
        }

        // Remembers a curved object so that a following hit on the same curve or a neighbour is
        // treated as continuing the slide.
        previousCurvedObject = objectHit != null && objectHit.Curve != null ? objectHit : null;
    }

    protected virtual void OnBounce(CollisionableObject objectHit, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint, out bool recalculatePrediction)
    {
        objectHit.Bounce(this, collisionNormal, incomingVelocity, contactPoint, out recalculatePrediction);
    }

    public virtual void Paint(PaintColor color)
    {
        if (this is BoosterBall)
        {
            _paintColor = color;
            painted = true;
        }
        else
        {
            _paintColor = color;

            // The first paint hides the child particle system, except on score and fire types.
            if (!painted && type != BallType.SCORE_MULTIPLIER && type != BallType.FIRE && type != BallType.GROWING_FIRE)
            {
                ParticleSystem ps = GetComponentInChildren<ParticleSystem>();

                if (ps != null)
                {
                    ps.GetComponent<ParticleSystemRenderer>().enabled = false;
                    ps.Stop();
                }
            }

            painted = true;

            if (paintedSprite != null)
            {
                // The tinted sprite replaces the normal renderer. A property block tints its
                // particles without creating separate materials.
                this.Renderer.enabled = false;
                paintedSprite.color = PaintBucket.GetTintColor(_paintColor);
                paintedSprite.gameObject.SetActive(true);

                MaterialPropertyBlock _propBlock = new MaterialPropertyBlock();
                _propBlock.SetColor("_Color", paintedSprite.color);
                foreach (ParticleSystemRenderer rend in paintedSprite.GetComponentsInChildren<ParticleSystemRenderer>())
                {
                    rend.SetPropertyBlock(_propBlock);
                }
            }
        }
    }

    protected virtual void FallsIntoWater(Hole hole)
    {
        // Pan maps the level width onto -0.5 to 0.5. For example, xMin gives -0.5 and the midpoint
        // gives 0.
        SoundManager.Instance.PlayFallIntoWaterSound(MathUtils.Remap(transform.position.x,
                                                                  LevelLimitObject.xMin,
                                                                  LevelLimitObject.xMax, -0.5f, 0.5f));
        Instantiate(splashParticle, new Vector3(transform.position.x, GameController.instance.WaterSplashParticleRef.position.y, 0), Quaternion.identity);

        // A gummy ball dies and leaves a cover parented to the hole it fell into.
        if (type == BallType.GUMMY)
        {
            Die(null);

            GameObject g = Instantiate(Resources.Load("OnDemand/Game/GummyHoleCover")) as GameObject;
            g.transform.SetParent(GameController.instance.holeCovers.GetHoleCoverTransform(hole));
            g.transform.localScale = Vector2.one;
            g.transform.localPosition = Vector2.zero;
            g.GetComponent<GummyHoleCover>().SetSprite(hole.id);
        }
    }

    protected virtual void Evaporate(Vector2 contactPoint)
    {
        Die(evaporateParticle);
    }

    protected virtual void Spiked(GameObject objectCollided, Vector2 collisionNormal, Vector2 incomingVelocity, Vector2 contactPoint)
    {
        if(SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.spiked, 1,
                                          MathUtils.Remap(contactPoint.x, LevelLimitObject.xMin, LevelLimitObject.xMax,
                                                          -0.5f, 0.5f));

        spiked = true;
        Die();
    }
        
    public virtual void Die()
    {
        Die(dieParticle);
    }

    public virtual void Die(GameObject particle)
    {
        // Die can be reached several times in one step, for example from two contacts. Only the
        // first call acts.
        if (isDead)
            return;

        isDead = true;
        if (particle != null)
        {
            GameObject dieParticleInstance = Instantiate(particle);
            dieParticleInstance.transform.position = this.transform.position - new Vector3(0, gameObject.GetComponent<Collider2D>().bounds.extents.y, 10);
        }

        if (trail != null)
        {
            // The trail is detached so it survives the ball. It is hidden and removed 2 seconds
            // later.
            this.trail.transform.SetParent(this.transform.parent);
            this.trail.GetComponent<ParticleSystemRenderer>().enabled = false;
            this.trail.AddComponent<SelfDestroy>().timeToDie = 2f;
        }

        // Deactivated before BallDied is broadcast. Destroy itself only takes effect at the end of
        // the frame.
        gameObject.SetActive(false);

        Messenger.Broadcast<Ball, bool>("BallDied", this, true);

        Destroy(gameObject);
    }

    protected virtual void FixedUpdate()
    {
        // While paused, the settle and creep timers are cleared so they restart after resuming.
        if (physicsPaused)
        {
            timeStamp = -1f;
            movingShortDistanceTime = 0f;
            return;
        }

        if (onScene)
        {
            alreadyCollided = false;
            skipCollision = false;

            // A sleeping rigidbody stops sending stay callbacks, so it is woken while repeat
            // checks are pending. This step skips the settle check.
            if (_rigidbody2D.IsSleeping() && keepCheckingCollisionsWith.Count > 0)
            {
                _rigidbody2D.WakeUp();
                skipStopCheck = true;
            }
            if (prediction == null || prediction.Count == 0)
            {
                if (_checkIfClosePrediction.Count > 0)
                {
                    // During simulation the rigidbody does not carry the motion, so the recorded
                    // velocity is used.
                    Vector2 v = simulated ? this.lastVelocity : this._rigidbody2D.velocity;
                    // Prediction points are shared among the live balls. For example, 60 points
                    // with 3 balls gives 20 each. Max(1, ...) covers an empty list.
                    TrajectoryData predictedTrajectory = TrajectoryPredictor.GetTrajectory(gravityScale, this.transform.position, v, -1, radius, GameController.instance.predictionLayerMask, _predictionPoints / Mathf.Max(1, GameController.instance.ballsAlive.Count), _checkIfClosePrediction, IsPainted ? PaintedColor : null, _predictionTimeStep);
                    prediction = predictedTrajectory.trajectory;
                    GameController.instance.gameMode.OnTrajectoryPredicted(this, predictedTrajectory);

                    _checkIfClosePrediction.Clear();
                }
            }

            if (simulated && simulatedBounces > 0 && !physicsPaused)
            {
                Move();
            }
            else if (simulated && simulatedBounces == 0)
            {
                // Hands the ball back to the physics engine at its last simulated position and
                // velocity. skipCollision stops it from re-hitting the object the simulation
                // already resolved.
                simulated = false;
                transform.position = lastPosition;
                _rigidbody2D.isKinematic = false;
                _rigidbody2D.velocity = lastVelocity;
                _rigidbody2D.gravityScale = Ball.globalGravityScale * this.gravityScale;
                _circleCollider2D.enabled = true;
                skipCollision = true;

                lastDistanceInSpline = -1f;
                lastIndexInSpline = -1;

                if (splineGemsCollider != null)
                {
                    Destroy(splineGemsCollider.gameObject);
                }
            }
            else if (simulated == false)
            {
                // Recorded before the next physics step, because collision callbacks need the
                // velocity from before contact.
                lastVelocity = _rigidbody2D.velocity;
                lastPosition = gameObject.transform.position;

                if (fixedBallTypeWithoutPhysics)
                {
                    fixedBallTypeWithoutPhysics = false;
                    this.ConvertBall(futureType);
                }
            }

            lastCurvedCollisionSteps++;
            // Curved-object memory lasts 5 fixed steps at time scale 1, and scales with it. At 0.5
            // it lasts 10 steps.
            if (lastCurvedCollisionSteps >= 5f / Time.timeScale)
            {
                previousCurvedObject = null;
            }

            if (!physicsPaused && !skipStopCheck)
            {
                // True when exactly the same objects were touched as in the previous step. Two
                // empty lists count as the same, so the timer also runs while nothing is touched.
                bool isSame = previousObjectsCollided.Count == objectsCollided.Count;
                foreach (GameObject go in objectsCollided)
                {
                    isSame = isSame && previousObjectsCollided.Contains(go);
                }

                // Touching the same objects for sleepTime seconds reports the ball as settled. The
                // timer restarts, so the report repeats every sleepTime while nothing changes.
                if (isSame && timeStamp < 0)
                {
                    timeStamp = Time.time;
                }
                else if (isSame && Time.time - timeStamp >= sleepTime)
                {
                    timeStamp = Time.time;
                    
                    Messenger.Broadcast<Ball>("BallInTheBox", this);
                }
                else if (!isSame)
                {
                    timeStamp = -1f;
                }

                // Movement under about 0.055 units per step (squared 0.003) counts as creeping.
                // The position where creeping began is remembered.
                if ((lastLocalPosition - this._transform.localPosition).sqrMagnitude < 0.003f)
                {
                    if (movingShortDistanceTime == 0f)
                    {
                        startBlockReference = this._transform.localPosition;
                    }
                    movingShortDistanceTime += Time.deltaTime;
                }
                else
                {
                    startBlockReference = Vector3.zero;
                    movingShortDistanceTime = 0;
                }

                if(movingShortDistanceTime >= this.sleepTime)
                {
                    movingShortDistanceTime = 0;

                    // Skipped when timeStamp equals the current time, which includes the step in
                    // which the contact check just reported the ball.
                    if(!isSame || this.timeStamp != Time.time)
                    {
                        float distanceFromStart = (this.startBlockReference - this._transform.localPosition).sqrMagnitude;
                        // Reports the ball as settled only if, after sleepTime of creeping, it is
                        // still within about 0.045 units (squared 0.002) of where creeping began.
                        if (distanceFromStart < 0.002f)
                        { 
                            Messenger.Broadcast<Ball>("BallInTheBox", this);
                        }
                    }
                    this.startBlockReference = Vector3.zero;
                }
                else if(movingShortDistanceTime > 0)
                {
                    // Touching a MortalObject while creeping resets the creep timer, so the creep
                    // check never reports the ball while it touches one.
                    foreach (GameObject o in objectsCollided)
                    {
                        try
                        {
                            if (o != null)
                            {
                                CollisionableObject colObj = o.GetComponent<CollisionableObject>();
                                if (colObj is MortalObject)
                                {
                                    movingShortDistanceTime = 0;
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {                            
                        }
                    }
                }

                lastLocalPosition = this._transform.localPosition;

                // The contacts from this step become the reference for the next one.
                // OnCollisionStay2D and BaseCollision refill the list.
                previousObjectsCollided.Clear();
                previousObjectsCollided.AddRange(objectsCollided);
                objectsCollided.Clear();
            }
            skipStopCheck = false;
        }

        // Radius follows world scale. For example, collider radius 0.16 at scale 1.2 gives 0.192.
        radius = transform.lossyScale.x * _circleCollider2D.radius;
			
        if (splineGemsCollider != null)
        {
            this.splineGemsCollider.MovePosition(this.RigidBody.position);
        }
    }

    public virtual void SetVelocity(Vector2 newVelocity)
    {
        // During simulation the velocity is stored and applied at the next simulated bounce.
        if (simulated)
        {
            this.lastVelocity = newVelocity;
            fixedVelocity = true;
        }
        else
        {
            _rigidbody2D.velocity = newVelocity;
            this.lastVelocity = newVelocity;
        }
    }

    public virtual void SetPosition(Vector2 newPosition, float delay = 0f)
    {
        // Cancels any pending delayed placement before applying the new one.
        CancelInvoke();
        if (delay <= 0f)
        {
            if (simulated)
            {
                this.lastPosition = newPosition;
                fixedPosition = true;
            }
            else
            {
                transform.position = newPosition;
            }
        }
        else
        {
            // With a delay, the ball is hidden and reappears after the delay at lastPosition with
            // lastVelocity.
            this.lastPosition = newPosition;
            fixedPosition = true;
            if (!simulated)
            {
                this.lastPosition = newPosition;
                transform.position = newPosition;
            }
            gameObject.SetActive(false);
            Invoke("SetPositionDelayed", delay);
        }
    }

    public void SetPositionDelayed()
    {
        gameObject.SetActive(true);
        transform.position = lastPosition;
        _rigidbody2D.velocity = lastVelocity;
    }

    public void SetBallType(BallType newType)
    {
        // The change is deferred. A simulated ball converts at its next simulated collision, any
        // other ball on the next FixedUpdate.
        this.futureType = newType;
        if (simulated)
        {
            this.fixedBallType = true;
        }
        else
        {
            fixedBallTypeWithoutPhysics = true;
        }

    }

    public void OnPausePhysics(bool pause)
    {
        physicsPaused = pause;
        if (!simulated && this.onScene)
        {
            if (pause)
            {
                // Saves motion and freezes the body. Simulated balls only get the flag, and their
                // FixedUpdate returns early.
                positionCopy = transform.position;
                velocityCopy = _rigidbody2D.velocity;
                gravityCopy = _rigidbody2D.gravityScale;
                _rigidbody2D.isKinematic = true;
                _circleCollider2D.enabled = false;
                pauseTime = timeAlive;
            }
            else
            {
                timeStamp = Time.time;
                // timeAlive excludes the pause. For example, paused at 3 s alive and resumed at
                // Time.time 20 gives startTime 17.
                startTime = Time.time - pauseTime;

                transform.position = positionCopy;
                _rigidbody2D.velocity = velocityCopy;
                _rigidbody2D.gravityScale = gravityCopy;
                _rigidbody2D.isKinematic = false;
                _circleCollider2D.enabled = true;
            }
        }
    }

    public Ball ConvertBall(BallType targetType)
    {
        // The prefab choice and the state transfer below must agree: each branch fetches a
        // component that the prefab chosen for that combination must have.
        GameObject ballConverted = (Instantiate(GetFutureBallPrefab(targetType, this), transform.position, transform.rotation) as GameObject);

        switch (targetType)
        {
            case BallType.FIRE:
                if (type == BallType.GROWING || type == BallType.GROWING_SCORE)
                {
                    ballConverted.GetComponent<GrowingFireball>().SetState(this);
                }
                break;
            case BallType.GROWING:
                if (type == BallType.FIRE)
                {
                    ballConverted.GetComponent<GrowingFireball>().initialScale = ballConverted.transform.localScale;
                }
                else if (type == BallType.SCORE_MULTIPLIER)
                {
                    ballConverted.GetComponent<GrowingBall>().SetState(this);
                }
                else if (type != BallType.GROWING_FIRE || this is BoosterBall)
                {
                    if (type == BallType.GROWING)
                    {
                        ballConverted.GetComponent<GrowingBall>().SetState(this);
                    }
                    else
                    {
                        ballConverted.GetComponent<GrowingBall>().initialScale = ballConverted.transform.localScale;
                    }
                }
                break;
            case BallType.GROWING_SCORE:
                if (type == BallType.GROWING)
                {
                    ballConverted.GetComponent<GrowingBall>().SetState(this);
                }
                break;
        }

        // Returns null if the prefab has no Ball. This ball is destroyed either way, so callers
        // must continue with the returned ball.
        Ball ball = ballConverted.GetComponent<Ball>();
        if (ball != null)
        {
            ball.CopyBallAttributes(this);
            Messenger.Broadcast<Ball, Ball>("BallConverted", this, ball);
        }

        gameObject.SetActive(false);
        Destroy(gameObject);
        return ball;
    }

    public static GameObject GetFutureBallPrefab(BallType targetType, Ball actualBall)
    {
        // Any combination not listed falls back to the normal ball prefab, including GROWING from
        // a non-booster GROWING_FIRE.
        GameObject ballPrefab = GameController.instance.specialShotsManager.tileToBooster.normalBallPrefab;
        switch (targetType)
        {
            case BallType.SCORE_MULTIPLIER:
                if (actualBall.type == BallType.GUMMY)
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.gummyScoreBallPrefab;
                }
                else
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.scoreMultiplierBallPrefab;
                }
                break;
            case BallType.FIRE:
                if (actualBall.type == BallType.GROWING || actualBall.type == BallType.GROWING_SCORE)
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingFireBallPrefab;
                }
                else
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.fireBallPrefab;
                }
                break;
            case BallType.GROWING:
                if (actualBall.type == BallType.FIRE)
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingFireBallPrefab;
                }
                else if (actualBall.type == BallType.SCORE_MULTIPLIER)
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingScoreMultiplierBallPrefab;
                }
                else if ((actualBall.type != BallType.GROWING_FIRE || actualBall is BoosterBall))
                {
                    ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingBallPrefab;
                }
                break;
            case BallType.GROWING_FIRE:
                ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingFireBallPrefab;
                break;
            case BallType.GROWING_SCORE:
                ballPrefab = GameController.instance.specialShotsManager.tileToBooster.growingScoreMultiplierBallPrefab;
                break;
            case BallType.GUMMY:
                ballPrefab = GameController.instance.specialShotsManager.tileToBooster.gummyBallPrefab;
                break;
        }

        return ballPrefab;
    }

    public void DuplicateBall(Vector2 position, Vector2 velocityDirection)
    {
        Ball ballCopy = InstantiateNewBall();
        // Speed is kept and direction is taken from the argument, which is scaled by its own
        // length.
        ballCopy.RigidBody.velocity = lastVelocity.magnitude * velocityDirection;
        ballCopy.RigidBody.isKinematic = false;
        ballCopy.Collider.enabled = true;
        ballCopy.transform.position = position;

        if (this is GrowingBall)
        {
            ballCopy.transform.localScale = (this as GrowingBall).initialScale;
        }
        else if (this is GrowingFireball)
        {
            ballCopy.transform.localScale = (this as GrowingFireball).initialScale;
        }
        // The clone copies this object's current state, so it is forced back to plain physics and
        // kept out of the pool.
        ballCopy.simulated = false;
        ballCopy.mustReturnToPool = false;
        if (this.IsPainted)
        {
            if (this.PaintedColor.HasValue)
            {
                ballCopy.Paint(this.PaintedColor.Value);
            }
        }
        Messenger.Broadcast<GameObject>("BallInScene", ballCopy.gameObject);
        Messenger.Broadcast<Ball, Ball>("BallDuplicated", this, ballCopy);
    }

    public virtual Ball InstantiateNewBall()
    {
        // Clones this object as it is now, including type and flags.
        Ball ballClone = (Instantiate(gameObject, transform.position, transform.rotation) as GameObject).GetComponent<Ball>();
        ballClone.transform.SetParent(transform.parent);
        ballClone.transform.localScale = transform.localScale;

        return ballClone;
    }


    public void CopyBallAttributes(Ball ball)
    {
        if (this != null && ball != null)
        {
            if (transform != null && ball.transform != null)
            {
                transform.parent = ball.transform.parent;
            }

            lastPosition = ball.lastPosition;
            lastVelocity = ball.lastVelocity;
            onScene = ball.onScene;
            fixedPosition = ball.fixedPosition;
            fixedVelocity = ball.fixedVelocity;
            initialVelocity = ball.initialVelocity;
            originSegmentPoint = ball.originSegmentPoint;
            previousCurvedObject = ball.previousCurvedObject;
            simulated = ball.simulated;
            simulatedBounces = ball.simulatedBounces;
            step = ball.step;
            mustReturnToPool = ball.mustReturnToPool;
            physicsPaused = ball.physicsPaused;
            timeStamp = ball.timeStamp;
            velocityCopy = ball.velocityCopy;
            positionCopy = ball.positionCopy;
            gravityCopy = ball.gravityCopy;
            lastDistanceInSpline = ball.lastDistanceInSpline;
            incrementalSlide = ball.incrementalSlide;
            lastIndexInSpline = ball.lastIndexInSpline;
            futureType = ball.futureType;
            this.fixedBallType = ball.fixedBallType;
            fixedBallTypeWithoutPhysics = ball.fixedBallTypeWithoutPhysics;

            if (RigidBody != null)
            {
                // The rigidbody takes the recorded velocity, not the source rigidbody's.
                RigidBody.velocity = ball.lastVelocity;
            }

            if (RigidBody != null && ball.RigidBody != null)
            {
                RigidBody.isKinematic = ball.RigidBody.isKinematic;
            }

            if (Collider != null && ball.Collider != null)
            {
                Collider.enabled = ball.Collider.enabled;
            }

            if (trail != null && ball.trail != null)
            {
                trail.SetActive(ball.trail.activeSelf);
            }

            if (ball.IsPainted)
            {
                if (ball.PaintedColor.HasValue)
                {
                    // Paint is re-applied because it changes renderers on the new object.
                    Paint(ball.PaintedColor.Value);
                }
            }
        }
    }

    public void TravelToCannon(Vector3 destination, Action callback)
    {
        // Only a NORMAL ball travels. Any other type is replaced by a NORMAL ball instead.
        if (type != BallType.NORMAL)
        {
            ConvertBall(BallType.NORMAL);
        }
        else
        {
            GameObject particle = Instantiate(extraBallParticle);
            particle.transform.parent = transform;
            particle.transform.localPosition = Vector3.zero;

            StartCoroutine(TravelToCannonCoroutine(destination, callback));
        }
    }


    private IEnumerator TravelToCannonCoroutine(Vector3 destination, Action callback)
    {
        // A ball in the box waits half a second before lifting off.
        if(_ballInTheBox)
        {
            yield return new WaitForSeconds(0.5f);
        }
        RigidBody.isKinematic = true;
        Collider.enabled = false;
        float time = 0f;
        Vector3 originalPosition = transform.position;

        while (time < extraBallElevationTime)
        {
            yield return null;
            time += Time.deltaTime;
            // Rises by the elevation curve, scaled by extraBallElevation. The last frame may
            // sample slightly past 1.
            transform.position = originalPosition + Vector3.up * extraBallElevationCurve.Evaluate(time / extraBallElevationTime) * extraBallElevation;
        }

        originalPosition = transform.position;

        if (SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.multiplierTravels);

        time = 0f;
        Vector3 distance = (destination - originalPosition);
        float y = 0;
        float maxYNormalizedTime = 0.33f;
        float normalizedTime = 0;

        while (time < extraBallTravelTime)
        {
            yield return null;

            time += Time.deltaTime;

            normalizedTime = time / extraBallTravelTime;
            Vector3 newPosition = originalPosition + distance * extraBallTravelCurve.Evaluate(normalizedTime);

            //si és menor que 1/3 dels segons totals
            if (normalizedTime <= maxYNormalizedTime)
            {
                //y = negatiu
                y = originalPosition.y - extraBallTravelCurve.Evaluate(normalizedTime / maxYNormalizedTime) * extraBallYOffset;
            }
            else
            {
                // During the first third of the flight the ball dips by extraBallYOffset. Over the
                // remaining two thirds it climbs to the destination height. For example, with the
                // curve at 1 the height ends at originalPosition.y + distance.y.
                y = originalPosition.y - extraBallYOffset + (distance.y + extraBallYOffset) * extraBallTravelCurve.Evaluate((normalizedTime - maxYNormalizedTime) / (1f - maxYNormalizedTime));
            }


            transform.position = new Vector3(newPosition.x, y, newPosition.z);
        }

        // Snaps to the exact end point, because the last frame can overshoot the travel time.
        transform.position = destination;
        callback();
    }

    public void Move()
    {
        if (simulated)
        {
            nextPoint = new Vector2();
            outcomingVelocity = new Vector2();

            // Velocity and position are computed analytically from the segment origin and the step
            // count, not integrated frame by frame. This is why step must stay consistent with the
            // fixed delta.
            incomingVelocity = PhysicsSimulation.AccummulatedVelocity(initialVelocity, step, -1, gravityScale);

            currentPoint = transform.position;

            nextPoint = PhysicsSimulation.CalculatePosition(originSegmentPoint, initialVelocity, step + 1, -1, gravityScale);

            outcomingVelocity = incomingVelocity;

            direction = new Vector2(nextPoint.x - currentPoint.x, nextPoint.y - currentPoint.y);

            // Sweeps the ball's circle from the current point to the next one, so thin colliders
            // are not skipped between steps.
            hit2 = Physics2D.CircleCast(currentPoint, radius, direction, Vector2.Distance(currentPoint, nextPoint), (int)GameController.instance.ballsLayerMask);

            // While a spline follower collider exists, physics objects are ignored by the cast.
            if (hit2.collider != null && splineGemsCollider != null && hit2.collider.gameObject.CompareTag("PhysicsObject"))
            {
                hit2 = Physics2D.CircleCast(currentPoint, radius, direction, Vector2.Distance(currentPoint, nextPoint), (int)GameController.instance.ballsNoPhysicsObjectsLayerMask);
            }

            if (hit2.collider != null)
            {
                if (hit2.collider.isTrigger)
                {
                    previousTrigger = hit2.collider;
                }
                // Triggers that are not CollisionableObjects, plus Snowgie triggers, are passed
                // through. The enter handler fires once and then not again until 5 steps after
                // leaving the trigger.
                if (hit2.collider.isTrigger 
                    && (!hit2.collider.gameObject.CompareTag("CollisionableObject") 
                    || hit2.collider.GetComponent<Snowgie>() != null))
                {
                    step++;

                    if (!sameTrigger)
                    {
                        OnTriggerEnter2D(hit2.collider);
                        sameTrigger = true;
                        triggerEnterStep = step;
                    }
                }
                else
                {

                    skipIfCollidedWith = hit2.collider.gameObject;

                    curvedCollision = false;
                    collisionableObject = hit2.collider.GetComponent<CollisionableObject>();
                    if (collisionableObject != null && collisionableObject.Curve != null)
                    {
                        // A curved object that is not the previous curved object or one of its
                        // neighbours starts a new bounce and costs one simulated bounce. Hitting
                        // the same curve or an adjacent segment continues the slide along the
                        // spline instead.
                        if (previousCurvedObject == null || previousCurvedObject != collisionableObject.Previous && previousCurvedObject != collisionableObject.Next && previousCurvedObject != collisionableObject)
                        {
                            simulatedBounces--;

                            lastDistanceInSpline = -1f;
                            lastIndexInSpline = -1;

                            if (splineGemsCollider != null)
                            {
                                Destroy(splineGemsCollider.gameObject);
                            }

                            if (collisionableObject.joint != null)
                            {
                                collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 200f, hit2.point);
                            }
                        }
                        else
                        {
                            // While sliding on a spline, simulation is kept alive with at least
                            // one bounce left. A follower collider is created once and moved with
                            // the ball in FixedUpdate.
                            curvedCollision = true;
                            simulated = true; //mirar el següent segment de spline
                            simulatedBounces = Mathf.Max(1, simulatedBounces);

                            //crear collider per l'spline 
                            if (splineGemsCollider == null)
                            {
                                splineGemsCollider = (Instantiate(Resources.Load("OnDemand/Game/TrollGemSplineCollider"), transform.position, Quaternion.Euler(Vector3.zero)) as GameObject).GetComponent<Rigidbody2D>();
                            }
                            if (collisionableObject.joint != null)
                            {
                                // Jointed objects get a much smaller push while the ball slides
                                // along them (35) than on a fresh hit (200).
                                collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 35f, hit2.point);
                            }
                        }
                    }
                    else
                    {
                        // A jointed, non-curved object is only pushed and does not use up a
                        // simulated bounce. A TriggerUnbreakableObject neither uses up a bounce
                        // nor gets a bounce computed.
                        if (collisionableObject != null && collisionableObject.joint != null)
                        {
                            if (splineGemsCollider != null)
                            {
                                Destroy(splineGemsCollider.gameObject);
                            }

                            collisionableObject.GetComponent<Rigidbody2D>().AddForceAtPosition(incomingVelocity * 200f, hit2.point);
                        }
                        else if (!(collisionableObject is TriggerUnbreakableObject))
                        {
                            simulatedBounces--;

                            if (splineGemsCollider != null)
                            {
                                Destroy(splineGemsCollider.gameObject);
                            }

                            lastDistanceInSpline = -1f;
                            lastIndexInSpline = -1;
                        }
                    }

                    lastCurvedCollisionSteps = 0;

                    if (collisionableObject != null && collisionableObject is PortalObject)
                    {
                        // A portal ends the simulation so the ball hands over to the physics
                        // engine on the next FixedUpdate.
                        simulatedBounces = 0; //Facilitates the ball statism
                    }

                    BaseCollision(hit2.collider.gameObject, hit2.normal, incomingVelocity, hit2.point, collisionableObject);
                    if(fixedBallType)
                    {
                        // With a type change pending, the bounce is computed with the radius of
                        // the ball it will become.
                        radius = GetFutureBallPrefab(futureType, this).GetComponent<Ball>().radius * 1;
                    }

                    // Continues an existing slide (lastDistanceInSpline >= 0). The outgoing
                    // velocity keeps its speed but points along the chord from the current
                    // position to the new spline point.
                    if (curvedCollision && lastDistanceInSpline >= 0f)
                    {
                        stopCurvedSimulation = PhysicsSimulation.SimulateCurvedBounce(gravityScale,
                                                           fixedVelocity ? lastVelocity : incomingVelocity,
                                                           this.transform.position, radius,
                                                           lastDistanceInSpline, lastIndexInSpline,
                                                           incrementalSlide, collisionableObject.Curve,
                                                           out outcomingVelocity, out nextPoint,
                                                           out lastDistanceInSpline, out lastIndexInSpline, out calculateNextPositionRecursively);
                        outcomingVelocity = (nextPoint - currentPoint).normalized * outcomingVelocity.magnitude;
                    }
                    else if (!(collisionableObject is TriggerUnbreakableObject))
                    {
                        stopCurvedSimulation = PhysicsSimulation.SimulateBounce(gravityScale, hit2.normal,
                                                           incomingVelocity,
                                                           hit2.point, hit2.centroid, hit2.fraction, this.radius,
                                                           hit2.collider.sharedMaterial,
                                                           collisionableObject != null ? collisionableObject.Curve : null,
                                                           collisionableObject != null && collisionableObject.Index.HasValue ? collisionableObject.Index.Value : 0,
                                                           out outcomingVelocity, out nextPoint,
                                                           out lastDistanceInSpline, out lastIndexInSpline,
                                                           out incrementalSlide, fixedVelocity ? lastVelocity : (Vector2?)null);
                        calculateNextPositionRecursively = true;
                    }

                    // Either simulator can ask to stop. Zero bounces makes the next FixedUpdate
                    // restore rigidbody physics.
                    if (stopCurvedSimulation)
                    {
                        simulatedBounces = 0;
                        lastDistanceInSpline = -1f;
                        lastIndexInSpline = -1;
                        stopCurvedSimulation = false;
                    }

                    // A velocity set from outside during simulation replaces the computed one
                    // once, except while sliding on a curve.
                    if (fixedVelocity)
                    {
                        if (!curvedCollision)
                        {
                            outcomingVelocity = lastVelocity;
                        }
                        fixedVelocity = false;
                    }

                    // A position set from outside during simulation wins over the computed point
                    // and skips the recursive continuation.
                    if (fixedPosition)
                    {
                        nextPoint = lastPosition;
                        fixedPosition = false;
                        calculateNextPositionRecursively = false;
                    }

                    if (!stopCurvedSimulation && calculateNextPositionRecursively)
                    {
                        calculateNextPositionRecursively = false;
                        // Resumes from the ball centre at the moment of contact (contact point
                        // moved one radius toward the centroid). This spends the rest of the step
                        // along the new velocity and can chain further bounces.
                        CalculateFinalPositionRecursively(hit2.point + (hit2.centroid - hit2.point).normalized * radius, outcomingVelocity, hit2.fraction, radius,
                                                           GameController.instance.ballsLayerMask, previousCurvedObject, lastDistanceInSpline, lastIndexInSpline, incrementalSlide, 0, out outcomingVelocity, out nextPoint,
                                                           out lastDistanceInSpline, out lastIndexInSpline, out incrementalSlide);
                    }

                    // Impulse given to the hit object is -mass * (change in ball velocity). For
                    // example, mass 1, incoming (0,-5) and outgoing (0,4) gives a push of (0,-9).
                    Vector2 pushCheckIfPhysicsObject = -(_rigidbody2D.mass * (outcomingVelocity - incomingVelocity));
                    if (hit2.collider.gameObject.CompareTag("PhysicsObject"))
                    {
                        hit2.collider.GetComponent<PhysicsObject>().Push(pushCheckIfPhysicsObject, hit2.point);
                    }
                    // The scaled impulse is only applied to colliders on layer 15, and it is
                    // applied as a continuous force.
                    pushCheckIfPhysicsObject *= 16f; //Buffs impulse
                    if (hit2.collider.gameObject.layer == 15)
                    {
                        hit2.collider.GetComponent<Rigidbody2D>().AddForceAtPosition(pushCheckIfPhysicsObject, hit2.point, ForceMode2D.Force);
                    }

                    // Each bounce starts a new parabola segment: origin at nextPoint, initial
                    // velocity the outgoing one, step back to 0.
                    initialVelocity = outcomingVelocity;
                    step = 0;
                    originSegmentPoint = nextPoint;
                    lastVelocity = outcomingVelocity;
                    lastPosition = nextPoint;
                    transform.position = nextPoint;

                    // A pending type change is applied right after the bounce. A fire ball is then
                    // told it is already passing through the object just hit.
                    if (fixedBallType)
                    {
                        fixedBallType = false;
                        Ball convertedBall = ConvertBall(futureType);

                        if (futureType == BallType.FIRE || futureType == BallType.GROWING_FIRE)
                        {
                            (convertedBall as Fireball).GoingThroughObject(hit2.collider.gameObject, 0);
                        }
                    }
                }
            }
            else
            {
                // Simulated movement raises the exit of a TriggerUnbreakableObject itself once the
                // cast no longer hits it.
                if (previousTrigger != null)
                {
                    TriggerUnbreakableObject unbreakable = previousTrigger.GetComponent<TriggerUnbreakableObject>();
                    if (unbreakable != null)
                    {
                        unbreakable.OnTriggerExit2D(Collider);
                    }
                    previousTrigger = null;
                }

                step++;
                if (step - triggerEnterStep >= 5)
                {
                    sameTrigger = false;
                }

                // Tracks the distance travelled along the spline, adding or subtracting according
                // to the slide direction.
                if (lastDistanceInSpline >= 0f)
                {
                    if (incrementalSlide)
                    {
                        lastDistanceInSpline += Vector2.Distance(transform.position, nextPoint);
                    }
                    else
                    {
                        lastDistanceInSpline -= Vector2.Distance(transform.position, nextPoint);
                    }
                }
            }

            lastVelocity = outcomingVelocity;
            lastPosition = nextPoint;
            this.transform.position = nextPoint;


            // Only after the first collision: a simulated ball slower than 0.15 for more than 5
            // consecutive steps stops simulating.
            if (cancelSimulationIfStopped && simulated && simulatedBounces > 0 && lastVelocity.magnitude < 0.15f)
            {
                stepsStopped++;
            }
            else
            {
                stepsStopped = 0;
            }

            if (stepsStopped > 5)
            {
                simulatedBounces = 0;
            }
        }
    }

    public void CalculateFinalPositionRecursively(Vector2 _ballPosition, Vector2 _velocity, float _fractionConsumed, float _ballRadius, LayerMask _layerMask, CollisionableObject _previousCurvedObject, float _distanceInSpline, int _indexInSpline,
                                                   bool _incremental, int _recursionLevel, out Vector2 _velocityResult, out Vector2 _positionResult, out float _lastDistanceInSpline, out int _lastIndexInSpline, out bool _incrementalSlide, float _timeStep = -1f)
    {
        _recursionLevel++;

        // Only the unconsumed part of the step (1 - _fractionConsumed) is integrated. The result
        // is kept as the answer if nothing is hit.
        _positionResult = PhysicsSimulation.CalculatePosition(_ballPosition, _velocity, 1f - _fractionConsumed, _timeStep, gravityScale);
        _velocity = PhysicsSimulation.AccummulatedVelocity(_velocity, 1f - _fractionConsumed, _timeStep, gravityScale);
        _velocityResult = _velocity;
        _lastDistanceInSpline = _distanceInSpline;
        _lastIndexInSpline = _indexInSpline;
        _incrementalSlide = _incremental;

        // The level is incremented before this check, so one chain of calls resolves at most three
        // bounces. The call that reaches level 4 only returns the free-flight result for the rest
        // of the step.
        if (_fractionConsumed >= 1f || _recursionLevel > 3)
        {
            return;
        }

        RaycastHit2D hit = Physics2D.CircleCast(_ballPosition, _ballRadius, _velocity, Vector2.Distance(_ballPosition, _positionResult), (int)_layerMask);
        // Solid colliders count as hits, and so do triggers tagged Hole or CollisionableObject.
        // Other triggers are passed through.
        if (hit.collider != null 
            && (!hit.collider.isTrigger 
            || hit.collider.CompareTag("Hole")
            || hit.collider.CompareTag("CollisionableObject")))
        {
            // Other balls never stop this continuation.
            if (hit.collider.gameObject.layer != LayerMask.NameToLayer("Ball"))
            {
                CollisionableObject co = hit.collider.gameObject.GetComponent<CollisionableObject>();

                // Converts the hit fraction, which is relative to the remaining part of the step,
                // into a fraction of the whole step. For example, 0.4 already consumed plus a hit
                // halfway through the remaining 0.6 gives 0.5 * 0.6 + 0.4 = 0.7.
                _fractionConsumed = hit.fraction * (1f - _fractionConsumed) + _fractionConsumed;

                if (_fractionConsumed >= 1f || _recursionLevel > 3)
                {
                    return;
                }

                if (co != null && co is PortalObject)
                {
                    simulatedBounces = 0;
                }

                alreadyCollided = false;
                BaseCollision(hit.collider.gameObject, hit.normal, _velocity, hit.point, co);

                PhysicsSimulation.SimulateBounce(gravityScale, hit.normal,
                                   _velocity, hit.point, hit.centroid, hit.fraction, _ballRadius, hit.collider.sharedMaterial,
                                   co != null ? co.Curve : null,
                                   co != null && co.Index.HasValue ? co.Index.Value : 0,
                                   out _velocityResult, out _positionResult,
                                   out _lastDistanceInSpline, out _lastIndexInSpline,
                                   out _incrementalSlide, fixedVelocity ? lastVelocity : (Vector2?)null);

                if (fixedVelocity)
                {
                    fixedVelocity = false;
                }

                // A position set during the collision wins and skips the recursive continuation.
                bool positionFixed = fixedPosition;
                if (fixedPosition)
                {
                    _positionResult = lastPosition;
                    fixedPosition = false;
                }

                if (hit.collider.gameObject.CompareTag("PhysicsObject"))
                {
                    hit.collider.GetComponent<PhysicsObject>().Push(-(_rigidbody2D.mass * (_velocityResult - _velocity)), hit.point);
                }

                if (!positionFixed)
                    CalculateFinalPositionRecursively(hit.point + (hit.centroid - hit.point).normalized * _ballRadius, _velocityResult, _fractionConsumed, _ballRadius,
                                    _layerMask, _previousCurvedObject, _lastDistanceInSpline, _lastIndexInSpline, _incrementalSlide, _recursionLevel,
                                    out _velocityResult, out _positionResult, out _lastDistanceInSpline, out _lastIndexInSpline, out _incrementalSlide);
            }
        }
    }

    private void OnFixedDeltaTimeUpdated(float previousDeltaTime, float newDeltaTime)
    {
        if (onScene)
        {
            // Rescales the step count so the elapsed simulated time stays the same when the fixed
            // delta changes. For example, step 10 at 0.02 becomes 20 at 0.01. CeilToInt rounds up,
            // so step 3 going from 0.02 to 0.03 becomes 2.
            step = Mathf.CeilToInt(step * previousDeltaTime / newDeltaTime);
        }
    }

    public void PredictTrajectory(int points, List<CollisionableObject> checkIfClose, float timeStep = -1)
    {
        // Only queues the request. FixedUpdate builds the prediction. Ignored while a prediction
        // exists or after the game is won.
        if (prediction.Count <= 0 && !GameController.instance.GameWon)
        {
            _checkIfClosePrediction.Clear();
            _checkIfClosePrediction.AddRange(checkIfClose);
            _predictionPoints = points; // points per ball
            _predictionTimeStep = timeStep;
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        foreach (Vector3 point in trajectory)
        {
            Gizmos.DrawWireSphere(point, radius);
        }
        Gizmos.color = Color.red;
        foreach (Vector3 point in prediction)
        {
            Gizmos.DrawWireSphere(point, radius);
        }
    }
}
