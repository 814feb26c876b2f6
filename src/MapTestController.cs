/*
 * Scrubs a camera animation along the map by drag, with inertia after release. Drag events from
 * the input manager singleton reach HandleDrag. While the finger moves, HandleDrag keeps a live
 * offset in currentPositionY; on release it commits that offset into currentMapPosition and
 * derives an inertia value. Every frame, Update plays the "CameraMoveTest" clip at a normalized
 * time: the committed position plus the live offset while touching, or the position pushed by
 * decaying inertia otherwise.
 */
using UnityEngine;
using ElmeNex.Core;

[RequireComponent(typeof(Animator))]
public class MapTestController : MonoBehaviour
{
    #region Public variables
    [Header("Game Objects"), Space(5)]
    public Animator animator;
    /// <summary>
    /// Committed progress through the camera clip as normalized time. It changes only on release
    /// and through inertia, and Update clamps it to between 0 and 0.9999999.
    /// </summary>
    public float currentMapPosition { get; set; }
    #endregion

    #region Private variables
    private bool isTouching;
    /// <summary>
    /// Offset of the drag in progress, in clip units, measured from the drag's start position. It
    /// is added to currentMapPosition only at release and reset to 0 afterwards.
    /// </summary>
    private float currentPositionY;
    /// <summary>
    /// Snapshot of currentPositionY taken every few frames, so release inertia is measured over
    /// that window and not over a single frame.
    /// </summary>
    private float lastPositionY;
    private float inertia;
    private float inertiaDisplacement;
    #endregion

    #region Map settings
    [Header("Map Settings"), Tooltip("Inverse speed, high number is more slow"), Space(5)]
    public float dragSpeed = 10.0f;
    [Tooltip("Frames between previous position to current position")]
    public int frameCounter = 5;
    [Tooltip("The slowing speed of inertia")]
    public float inertiaSpeed = 2.0f;
    [Tooltip("The sensibility of the inertia displacement")]
    public float inertiaSensibility = 0.1f;
    #endregion

    void Awake()
    {
        PersistentSingleton<GeneraInputManager>.Instance.Drag += HandleDrag;

        inertia = 0.0f;

        // Awake overwrites the inspector value, so this field works as the running frame counter.
        // The gate in HandleDrag compares it against a literal 5.
        frameCounter = 0;
    }

    void OnDestroy()
    {
        if (PersistentSingleton<GeneraInputManager>.Instance != null)
        {
            // dettach listener
            PersistentSingleton<GeneraInputManager>.Instance.Drag -= HandleDrag;
        }
    }

    /// <summary>
    /// Here we controll all the drag move
    /// </summary>
    /// <param name="obj">
    /// this gives all the info we need about the gesture, but here we only needs 
    /// positions (start and current) and finger phase (ignore if is end, it isn't important at this point)
    /// </param>
    void HandleDrag(InputEventArgs obj)
    {
        // Set that the user is interacting whit the controller, for inertia
        this.isTouching = true;

        // If the user is dragging wait 5 frames before use the previous position like last position
        // This is needed for hight velocity situations where startposition (just the x from startposition, not y) 
        // is the same of the current position at the end of drag, that leave an inertia of 0
        // We have add a delay of inertia 
        if (obj.gesture.Fingers[0].Phase == FingerGestures.FingerPhase.Moving)
        {
            // If we are ok whit the frame timing, update the last posiition and restart the frame counter
            if (this.frameCounter >= 5)
            {
                this.lastPositionY = this.currentPositionY;
                this.frameCounter = 0;
            }
            // If we aren't oky increase the counter
            else
            {
                this.frameCounter++;
            }

            // Take the composition of position between the start position in the dragging 
            // (the start position don't change, is always the position when the user start the drag) 
            // and the current position
            // Take the start position y (is the height side we want) + current y
            this.currentPositionY = (obj.gesture.StartPosition.y - obj.gesture.Position.y) / Screen.height / this.dragSpeed;
        }
        // This is for when the user end the interaction
        else if (obj.gesture.Fingers[0].Phase == FingerGestures.FingerPhase.None)
        {
            // Releasing hands control to the inertia branch of Update. The final offset uses the
            // same formula as Moving: for example, start y 600 and end y 400 on a 1000 px screen
            // with dragSpeed 10 give (600 - 400) / 1000 / 10 = 0.02 of the clip.
            this.isTouching = false;
            // Take the current position of the gesture to stop the movement, and save it in the current position
            this.currentPositionY = (obj.gesture.StartPosition.y - obj.gesture.Position.y) / Screen.height / this.dragSpeed;

            // Update the map position to get a smooth transition to the next animation move
            this.currentMapPosition += this.currentPositionY;

            // Calculate theh rate between last position and current position when we have stopped the interaction
            // Multiply by 100 we get the rate in percent (if you need get the division of float, use 1000) 
            this.inertia = (this.currentPositionY - this.lastPositionY) * 100;

            // Restart the last position and the current position to wait a new interaction
            this.lastPositionY = this.currentPositionY = 0;
        }
    }

    /// <summary>
    /// Touching shows the live offset without changing the committed position. Otherwise inertia
    /// decays by Lerp toward 0: with dt 0.02 and inertiaSpeed 2 it keeps 96% each frame. A release
    /// with current 0.02 and last 0.015 gives inertia (0.02 - 0.015) × 100 = 0.5 and a first step
    /// of 0.5 × 0.1 × 0.02 = 0.001.
    /// </summary>
    void Update()
    {
        // If the user is draging, we don't need the inertia
        if (this.isTouching)
        {
            // Play the animation whit a normalizedTime of the current map position + the
            // current position 
            // For now we limit the time between 0, 0.999999f (99999999999999% of the animation),
            // but this will curve if we rotate in the axis y
            this.animator.Play("CameraMoveTest", 0, Mathf.Clamp(this.currentMapPosition + this.currentPositionY, 0.0f, 0.9999999f));
        }
        else
        {
            // Use the actual inertia for the next frame, and lerp whit 0, before we need to  multiply the delta for the inertia speed
            this.inertia = Mathf.Lerp(this.inertia, 0, Time.deltaTime * this.inertiaSpeed);

            // How we have, for the next frame, a current inertia for the move, calculate the speed and the delta time
            this.inertiaDisplacement = this.inertia * this.inertiaSensibility * Time.deltaTime;

            // Take this inertia displacement and update the position for the next frame whit this
            this.currentMapPosition += this.inertiaDisplacement;

            // Clamp the position between 0,9999999f to avoid weird behaviours
            this.currentMapPosition = Mathf.Clamp(this.currentMapPosition, 0, 0.9999999f);

            // Play the animation whit the normalized time for the next frame
            this.animator.Play("CameraMoveTest", 0, this.currentMapPosition);
        }
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor. It fills animator from
    /// the Animator that RequireComponent guarantees on this object.
    /// </summary>
    void Reset()
    {
        if (this.animator == null)
        {
            this.animator = this.GetComponent<Animator>();
        }
    }
}
