/*
 * Controls a small creature that sits on a tile and falls to the floor when it is hit or its tile
 * is hit. It then runs to a floor slot and idles there until the game is won. Show or JumpToTile
 * set the tile, and the tile setter subscribes to ObjectHit, while Update keeps the body 0.13
 * above the tile. A hit starts the fall, shrink and jump together. On landing it broadcasts
 * SnowgieInFloor and picks a slot from the game mode's floor count, or runs off-screen and
 * destroys itself when more than four are on the floor. DelayedDeath broadcasts SnowgieDestroyed,
 * which every Snowgie answers with Happy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Adds activity, world position and the dead flag to the mortal-object fields.
/// </summary>
public class SnowgieMemento : MortalObjectMemento
{
    public bool active;
    public Vector3 position;
    public bool dead;
}

public class Snowgie : MortalObject
{
    public bool addedTile = false;
    public bool dead = false;
    public bool destroyed = false;
    /// <summary>
    /// counter lowers the floor depth by counter/2 and shortens the idle delay in Happy. Nothing in
    /// this class changes it.
    /// </summary>
    public int counter = 0;

    public AnimationCurve runCurve;
    public AnimationCurve jumpCurve;

    public ParticleSystem showParticles;
    public ParticleSystem hitParticles;

    protected bool _jumping = false;

    /// <summary>
    /// Nothing in this class assigns these, so Hit sets timeToDie to 0 and calls Die(0) unless a
    /// subclass changes them.
    /// </summary>
    protected float _hitAnimTime = 0;
    protected float _fallAnimTime = 0;

    /// <summary>
    /// This is set on landing. Clearing it in RestoreFromMemento stops the run loop in
    /// MoveToRightAnimation and skips its final snap.
    /// </summary>
    protected bool startExitAnimation = false;

    protected Animator animator;
    protected bool _inRight = false;

    protected Coroutine _idleFloor_c;

    protected bool _gameWon = false;
    protected bool _celebrating = false;

    protected MortalObject _tile = null;

    /// <summary>
    /// This is the depth used from the fall onward. MoveToRightAnimation subtracts counter/2 from
    /// it, so each Snowgie ends up at a different depth.
    /// </summary>
    protected float zPosFalling = -21;

    public MortalObject tile
    {
        get
        {
            return _tile;
        }
        set
        {
            // Removing before adding means reassigning the tile does not register OnObjectHit
            // twice.
            _tile = value;
            addedTile = true;
            Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
            Messenger.AddListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        }
    }

    protected override void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    protected override void Start()
    {
        Messenger.AddListener<GameObject>("BallInScene", OnBallInScene);
        Messenger.AddListener<Ball, Ball>("BallConverted", OnBallConverted);
        Messenger.AddListener<Ball, bool>("BallDied", OnBallDied);
        Messenger.AddListener<Snowgie>("SnowgieDestroyed", Happy);
        Messenger.AddListener("GameWon", GameWon);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Messenger.RemoveListener<CollisionableObject, Ball>("ObjectHit", OnObjectHit);
        Messenger.RemoveListener<Snowgie>("SnowgieDestroyed", Happy);
        Messenger.RemoveListener("GameWon", GameWon);
    }

    protected override void Update()
    {
        // Follows the tile every frame. This stops while jumping, so _JumpToTile controls the
        // position, and while dying, so the fall does.
        if (tile != null && !IsDying && !_jumping)
        {
            transform.position = tile.transform.position + new Vector3(0, 0.13f, 0);
        }
    }

    public override void Illuminate()
    {

    }

    public override void Unilluminate()
    {

    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if (!dead && !_jumping)
        {
            // The collider is disabled first so later balls pass through. The dead and _jumping
            // checks block hits during a jump and a second death.
            this.GetComponent<Collider2D>().enabled = false;
            timeToDie = _hitAnimTime;
            base.Hit(ball, contactPoint, incomingVelocity, 0);
            _hits++;
            dead = true;
            StartHitAnimation();
            Die(_fallAnimTime);
        }
    }

    /// <summary>
    /// Only marks the Snowgie as destroyed and announces it, without calling the base version. The
    /// fall and run coroutines keep moving it.
    /// </summary>
    protected override void DelayedDeath(){

        destroyed = true;
        Messenger.Broadcast<Snowgie>("SnowgieDestroyed", this);
    }



    protected virtual void OnObjectHit(CollisionableObject tileHit, Ball ball)
    {
        // Runs for every hit object, but only a hit on this Snowgie's own tile knocks it down.
        // Unlike Hit, it leaves the collider enabled.
        if (!dead && !_jumping && _tile == tileHit)
        {
            _hits++;
            dead = true;
            StartHitAnimation();
            Die(_fallAnimTime);
        }
    }

    protected void SetLayerRecursively(GameObject obj, int layer)
    {
        // Sets the layer on the object and then, depth-first, on every descendant.
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public virtual void Show(MortalObject newTile)
    {
        // Assigning through the property also subscribes to ObjectHit. The position is then placed
        // straight away instead of waiting for Update.
        tile = newTile;

        transform.position = tile.transform.position + new Vector3(0, 0.13f, 0);

        Idle();

        showParticles.Play();
    }

    public virtual void Idle()
    {
        animator.Play("Idle1_In");
    }

    protected virtual void StartHitAnimation()
    {
        // The fall targets the shared floor reference height, and all three effects start in the
        // same frame.
        StartCoroutine(FallToGround(GameController.instance.SnowgiesFloorRef.position.y));
        StartCoroutine(Scale());
        Jump();
        
    }

    protected virtual IEnumerator FallToGround(float targetHeight)
    {
        Vector2 initialPosition = this.transform.position;
        Vector2 initialVelocity = new Vector2(0, 5.4f);
        int step = 0;

        // Each FixedUpdate advances the simulation one step from the starting point with an upward
        // speed of 5.4. The loop ends once the Snowgie is within 0.2 of the target, then snaps
        // onto it.
        while (transform.position.y - targetHeight > 0.2f)
        {

            Vector2 newPosition = PhysicsSimulation.CalculatePosition(initialPosition, initialVelocity, step, -1);
            transform.position = new Vector3(newPosition.x, newPosition.y, zPosFalling);

            yield return new WaitForFixedUpdate();
            step++;
        }

        transform.position = new Vector3(transform.position.x, targetHeight, zPosFalling);
        Messenger.Broadcast("SnowgieInFloor");

        startExitAnimation = true;

        // The count is read after the SnowgieInFloor broadcast. With more than four on the floor
        // this Snowgie runs off-screen instead of taking a slot.
        int snowgiesInFloor = (GameController.instance.gameMode as GameModeSnowgies).SnowgiesInFloor;

        if (snowgiesInFloor > 4)
        {
            StartCoroutine(MoveToRightAnimation(snowgiesInFloor, true));
        }
        else
        {
            StartCoroutine(MoveToRightAnimation(snowgiesInFloor));
        }
    }

    protected virtual IEnumerator Scale()
    {

        float animTime = 0.3f;
        float animTimeAcum = 0;

        while (animTimeAcum < animTime)
        {
            // Shrinks from 1.6 to 1.6 divided by the level scale over 0.3 s, so a level scale of 2
            // ends at 0.8.
            transform.localScale = Vector3.Lerp(Vector3.one * 1.6f, Vector3.one * 1.6f / Level.Instance.SelectedLevel.scale, (animTimeAcum / animTime));
            animTimeAcum += Time.deltaTime;
            yield return null;
        }
        transform.localScale = Vector3.one * 1.6f / Level.Instance.SelectedLevel.scale;
    }

    public virtual void Jump()
    {
        animator.Play("Jump_In");
        hitParticles.Play();
    }

    protected virtual IEnumerator MoveToRightAnimation(int position, bool outCamera = false)
    {

        Run();

        Vector3 currentPosition = transform.position;
        Vector3 newPosition;

        if (outCamera)
        {
            // x of 25 is the off-screen target to the right.
            newPosition = new Vector3(25, transform.position.y, zPosFalling - (counter / 2f));
        }
        else
        {
            // Slots fill leftward from x 7.2 in steps of 0.8, then are divided by the level scale.
            // With scale 1, position 2 gives x 5.6.
            newPosition = new Vector3(((7.2f) - position * 0.8f) / Level.Instance.SelectedLevel.scale, transform.position.y, zPosFalling - (counter / 2f));
        }

        yield return new WaitForSeconds(0.3f);

        // The run lasts distance divided by 5, so the speed is 5 units per second. If the slot is
        // not to the right, the Snowgie stays where it is.
        if (newPosition.x > currentPosition.x)
        {
            //Snowgies are going to right
            float timeAnim = (newPosition.x - currentPosition.x) / 5f;
            float timeAcum = 0;

            // Checking startExitAnimation every frame lets a memento restore stop the run partway
            // without snapping to the target.
            while (timeAcum < timeAnim && startExitAnimation)
            {
                transform.position = Vector3.Lerp(currentPosition, newPosition, runCurve.Evaluate(timeAcum / timeAnim));
                timeAcum += Time.deltaTime;
                yield return null;
            }
            if (startExitAnimation)
                transform.position = newPosition;
        }

        // Only off-screen runners are destroyed. The others start idling and set _inRight, which
        // enables Happy and the win celebration.
        if (outCamera)
        {
            Destroy(gameObject);
            yield break;
        }
        IdleFloor();
        _inRight = true;
    }

    public virtual void Run()
    {
        animator.Play("Jump_Out");
    }

    public virtual void IdleFloor()
    {
        animator.Play("RunTurn");
        _idleFloor_c = StartCoroutine(IdleFloor_c());
    }

    /// <summary>
    /// After firstDelay this loops forever. From IdleFloor it cross-fades to Idle. From any state
    /// other than Idle it waits the clip length plus 4 s, then plays a random Idle_Jump1 to
    /// Idle_Jump6, since the integer Range excludes 7.
    /// </summary>
    protected virtual IEnumerator IdleFloor_c(float firstDelay = 7)
    {
        yield return new WaitForSeconds(firstDelay);
        // If the game was won during the delay, the win celebration runs instead of the idle loop.
        if (!_gameWon)
        {
            while (true)
            {
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

                if (stateInfo.IsName("IdleFloor"))
                {
                    animator.CrossFade("Idle", 0.05f);
                }

                if (!stateInfo.IsName("Idle"))
                {


                    yield return new WaitForSeconds(stateInfo.length + 4);
                    string animation = "Idle_Jump" + UnityEngine.Random.Range(1, 7);
                    animator.CrossFade(animation, 0.05f);
                }

                yield return null;
            }
        }
        else
        {
            GameWon();
        }

    }

    public virtual void Balance()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle1_Loop"))
        {
            animator.CrossFade("Balance", 0.05f);
        }
    }

    public virtual void Dancing()
    {
        if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle1_Loop"))
        {
            animator.CrossFade("Dancing", 0.05f);
        }
    }

    /// <summary>
    /// Runs on every Snowgie when any one is destroyed, but only those already in a floor slot
    /// react. They restart the idle loop with a delay shortened by 0.5 s per counter step: counter
    /// 3 gives 7 - 4 × 0.5 = 5 s.
    /// </summary>
    public virtual void Happy(Snowgie snowgie)
    {
        if (_inRight)
        {
            animator.CrossFade("IdleFloor", 0.05f);


            // Stopping the previous loop keeps a single idle coroutine per Snowgie.
            if (_idleFloor_c != null)
                StopCoroutine(_idleFloor_c);

            _idleFloor_c = StartCoroutine(IdleFloor_c(7 - (counter + 1) * (0.5f)));
        }
    }

    public virtual void JumpToTile(MortalObject newTile)
    {
        // _jumping is set before the tile changes, so Update, Hit and OnObjectHit all ignore the
        // Snowgie while it jumps.
        _jumping = true;
        tile = newTile;
        
        StartCoroutine(_JumpToTile());
    }

    protected virtual IEnumerator _JumpToTile()
    {
        bool rightDir = transform.position.x < tile.transform.position.x;
        animator.CrossFade(rightDir ? "JumpRight_In" : "JumpLeft_In", 0.05f);
        yield return new WaitForSeconds(0.3f);


        // Arc height grows with distance and is clamped to 2..5: a distance of 8 gives 8 × 3 / 12
        // = 2, and 16 gives 4.
        float jumpForce = Mathf.Clamp((Vector3.Distance(transform.position, tile.transform.position) * 3f) / 12f, 2f, 5f);
        BezierCurve curve = BezierCurve.GetParabola(this.transform.position, tile.transform.position + new Vector3(0, 0.13f, 0), jumpForce, jumpForce);

        bool landed = false;

        // t advances in seconds, so the flight takes about one second after the 0.3 s wind-up.
        // jumpCurve reshapes the progress along the curve, and the Vector3.forward term keeps the
        // current z.
        float t = 0f;
        while (t < 1f)
        {
            transform.position = (Vector3)curve.GetPoint(jumpCurve.Evaluate(t)) + Vector3.forward * transform.position.z;

            // The landing clip starts once, when 90% of the jump is done.
            if (t > 0.9 && !landed)
            {
                landed = true;
                animator.Play(rightDir ? "JumpRight_Out" : "JumpLeft_Out");
            }
            t += Time.deltaTime;
            yield return null;
        }
        // Snaps onto the tile's offset point in case the last frame stopped short of it.
        transform.position = tile.transform.position + new Vector3(0, 0.13f, 0);

        animator.CrossFade("Idle1_Loop", 0.05f);


        _jumping = false;
    }

    public virtual void JumpAndStop()
    {

        this.gameObject.transform.localRotation = Quaternion.identity;

        animator.Play("Jump_In");
        

        StartCoroutine(JumpAndStopAnimation());
    }

    protected virtual IEnumerator JumpAndStopAnimation()
    {
        // Over 0.6 s this moves in local space to a fixed point, adds runCurve as a vertical hop,
        // and grows to 2.5. Disabling the Animator at the end freezes the final pose.
        float timeAnim = 0.6f;
        float timeAnimAcum = 0;
        Vector3 originalPos = this.transform.localPosition;
        Vector3 destPos = new Vector3(-3.19f, -1.15f, -22);

        Vector3 originalScale = this.transform.localScale;
        Vector3 destScale = Vector3.one * 2.5f;


        this.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 24f, 0));

        while (timeAnimAcum <= timeAnim)
        {
            Vector3 newPos = Vector3.Lerp(originalPos, destPos, (timeAnimAcum / timeAnim));
            newPos.y += runCurve.Evaluate(timeAnimAcum / timeAnim);
            this.gameObject.transform.localPosition = newPos;
            this.gameObject.transform.localScale = Vector3.Lerp(originalScale, destScale, (timeAnimAcum / timeAnim));
            timeAnimAcum += Time.deltaTime;
            yield return null;
        }
        this.gameObject.transform.localPosition = destPos;
        this.gameObject.transform.localScale = destScale;
        animator.enabled = false;
    }

    public virtual void GameWon()
    {
        // Snowgies already in a slot start celebrating at once. The others only record _gameWon,
        // which IdleFloor_c checks after its delay.
        _gameWon = true;
        if (_inRight && !_celebrating)
        {
            StartCoroutine(IdleWon());
        }
    }

    protected virtual IEnumerator IdleWon()
    {
        // _celebrating stops GameWon from starting a second celebration loop.
        _celebrating = true;

        animator.Play("Idle_Jump" + UnityEngine.Random.Range(1, 7) + "_win");

        // Waiting a frame lets the new state take effect before the loop reads it.
        yield return null;

        while(true)
        {

            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

            if (stateInfo.IsName("IdleFloor"))
            {

                // Each time the Animator reaches IdleFloor, this waits 1 to 2 s, plays a random
                // win jump, then waits 0.5 s so the same IdleFloor state is not read again
                // straight away.
                yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
                animator.CrossFade("Idle_Jump" + UnityEngine.Random.Range(1, 7) + "_win", 0.05f);

                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                yield return null;
            }

        }
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Unlike SnowHeap, this saves even when inactive and records the activity, so a restore
        // can show or hide the Snowgie.
        SnowgieMemento memento = new SnowgieMemento();

        memento.illuminated = _illuminated;
        memento.hits = _hits;
        memento.hitSent = _hitSent;
        memento.deathInvoked = _deathInvoked;
        memento.isCovered = IsCovered;

        memento.active = gameObject.activeSelf;
        memento.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);

        memento.dead = dead;

        caretaker.AddMemento(this, memento);
    }

    public override void RestoreFromMemento(Memento memento)
    {
        SnowgieMemento mem = memento as SnowgieMemento;

        // Any death in progress is stopped before the saved fields are written back.
        StopDying();

        _illuminated = mem.illuminated;
        _hits = mem.hits;
        _hitSent = mem.hitSent;
        _deathInvoked = mem.deathInvoked;

        // Only one direction is handled: a cover that exists now but was absent when saved is
        // deleted.
        if (!mem.isCovered && IsCovered)
        {
            DeleteCover();
        }

        dead = mem.dead;
        // The collider is re-enabled only for a living state, which undoes the disable in Hit.
        if (!dead)
            this.GetComponent<Collider2D>().enabled = true;

        // Clearing this stops any run to a floor slot still in progress.
        startExitAnimation = false;

        gameObject.transform.position = mem.position;
        // Activity is applied last, after the position has been set.
        gameObject.SetActive(mem.active);
    }
}
