/*
 * Turns FingerGestures finger and gesture callbacks into the game's own input events, filtered by
 * an on/off switch, a short suppression window after UI actions, and the layer of the touched
 * object. Awake subscribes to the two global FingerGestures events and OnDestroy removes them; the
 * dispatchers route each event by name or exact gesture type to a handler that raises the matching
 * public event. UI code reports its actions through the UIOn methods, which set
 * avoidTouchesInScene and, except for drag, schedule its reset. The raycast methods edit the
 * Cameras array of the ScreenRaycaster on the same GameObject. EnableTouches gates every finger
 * and gesture handler.
 */
using System.Collections.Generic;
using ElmeNex.Core;
using UnityEngine;

public class GeneraInputManager : PersistentSingleton<GeneraInputManager>
{

    #region Lifecycle

    void Awake()
    {
        // The raycast methods below dereference this static field with no null check, so they
        // require Awake to have found a ScreenRaycaster on this GameObject.
        raycaster = gameObject.GetComponent<ScreenRaycaster>();

        // Paired with the removals in OnDestroy so the global FingerGestures events stop calling
        // this instance once it is destroyed.
        FingerGestures.OnFingerEvent += HandleOnFingerEvent;
        FingerGestures.OnGestureEvent += HandleOnGestureEvent;
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        FingerGestures.OnFingerEvent -= HandleOnFingerEvent;
        FingerGestures.OnGestureEvent -= HandleOnGestureEvent;
    }

    #endregion
    #region Core

    /// <summary>
    /// Finger and gesture events are raised only while enableTouches is true; the UI events are
    /// raised regardless of it.
    /// </summary>
    public event System.Action<InputEventArgs> Tap;
    public event System.Action<InputEventArgs> Drag;
    public event System.Action<InputEventArgs> Pinch;
    public event System.Action<InputEventArgs> Swipe;
    public event System.Action<InputEventArgs> CustomGesture;
    public event System.Action<UIInputEventArgs> UIClick;
    public event System.Action<UIInputEventArgs> UIPress;
    public event System.Action<UIInputEventArgs> UIDoubleClick;
    public event System.Action<UIInputEventArgs> UIPressEnded;
    public event System.Action<UIInputEventArgs> UIDrag;
    public event System.Action<UIInputEventArgs> UIDragEnd;
    public event System.Action<UIInputEventArgs> UIDrop;
    public event System.Action<TouchesEnabledEventArgs> ToggleTouchesEnabled;
    public event System.Action<InputFingerEventArgs> FingerDown;
    public event System.Action<InputFingerEventArgs> FingerHover;
    public event System.Action<InputFingerEventArgs> FingerStationary;
    public event System.Action<InputFingerEventArgs> FingerMove;
    public event System.Action<InputFingerEventArgs> FingerUp;

    /// <summary>
    /// Routes by the event's Name string and casts to the type that name implies; names not listed
    /// are ignored. Stationary and move both arrive as FingerMotionEvent.
    /// </summary>
    private void HandleOnFingerEvent(FingerEvent eventData)
    {
        switch (eventData.Name)
        {
            case "OnFingerDown":
                OnFingerDown((FingerDownEvent)eventData);
                break;
            case "OnFingerHover":
                OnFingerHover((FingerHoverEvent)eventData);
                break;
            case "OnFingerStationary":
                OnFingerStationary((FingerMotionEvent)eventData);
                break;
            case "OnFingerMove":
                OnFingerMove((FingerMotionEvent)eventData);
                break;
            case "OnFingerUp":
                OnFingerUp((FingerUpEvent)eventData);
                break;
        }
    }

    private void HandleOnGestureEvent(Gesture gesture)
    {
        // GetType() is compared exactly, so a subclass of one of these gesture types matches no
        // branch and is dropped.
        if (gesture.GetType() == typeof(DragGesture))
        {
            OnDrag((DragGesture)gesture);
        }
        else if (gesture.GetType() == typeof(TapGesture))
        {
            OnTap((TapGesture)gesture);
        }
        else if (gesture.GetType() == typeof(SwipeGesture))
        {
            OnSwipe((SwipeGesture)gesture);
        }
        else if (gesture.GetType() == typeof(PinchGesture))
        {
            OnPinch((PinchGesture)gesture);
        }
        else if (gesture.GetType() == typeof(PointCloudGesture))
        {
            OnCustomGesture((PointCloudGesture)gesture);
        }
    }

    void OnFingerDown(FingerDownEvent fingerEvent)
    {
        if (!enableTouches)
            return;

        // Both branches raise FingerDown the same way, so neither the selection nor
        // avoidTouchesInScene changes the outcome; hover, stationary, move and up follow the same
        // pattern.
        if (fingerEvent.Selection == null || avoidTouchesInScene)
        {
            if (FingerDown != null)
                FingerDown(new InputFingerEventArgs(fingerEvent));
        }else
        {
            if (FingerDown != null)
                FingerDown(new InputFingerEventArgs(fingerEvent));
        }
    }

    void OnFingerHover(FingerHoverEvent fingerEvent)
    {
        if (!enableTouches)
            return;

        if (fingerEvent.Selection == null || avoidTouchesInScene)
        {
            if (FingerHover != null)
                FingerHover(new InputFingerEventArgs(fingerEvent));
        }
        else
        {
            if (FingerHover != null)
                FingerHover(new InputFingerEventArgs(fingerEvent));
        }
    }

    void OnFingerStationary(FingerMotionEvent fingerEvent)
    {
        if (!enableTouches)
            return;

        if (fingerEvent.Selection == null || avoidTouchesInScene)
        {
            if (FingerStationary != null)
                FingerStationary(new InputFingerEventArgs(fingerEvent));
        }
        else
        {
            if (FingerStationary != null)
                FingerStationary(new InputFingerEventArgs(fingerEvent));
        }
    }

    void OnFingerMove(FingerMotionEvent fingerEvent)
    {
        if (!enableTouches)
            return;

        if (fingerEvent.Selection == null || avoidTouchesInScene)
        {
            if (FingerMove != null)
                FingerMove(new InputFingerEventArgs(fingerEvent));
        }
        else
        {
            if (FingerMove != null)
                FingerMove(new InputFingerEventArgs(fingerEvent));
        }
    }

    void OnFingerUp(FingerUpEvent fingerEvent)
    {
        if (!enableTouches)
            return;

        if (fingerEvent.Selection == null || avoidTouchesInScene)
        {
            if (FingerUp != null)
                FingerUp(new InputFingerEventArgs(fingerEvent));
        }
        else
        {
            if (FingerUp != null)
                FingerUp(new InputFingerEventArgs(fingerEvent));
        }
    }
    #endregion

    #region Gestures

    /// <summary>
    /// Set by every UIOn method; while true, taps and drags take the no-selection path even when
    /// something in the scene was hit.
    /// </summary>
    private bool avoidTouchesInScene;
    private static ScreenRaycaster raycaster;

    /// <summary>
    /// Hidden from the inspector, so it is set from code; it decides whether taps with no
    /// selection, or taps during UI suppression, still reach Tap listeners.
    /// </summary>
    [HideInInspector]
    public bool NotifyNullTap;

    void OnTap(TapGesture gesture)
    {
        if (!enableTouches)
            return;

        // Example: a tap on a scene object 0.1 s after UIOnClick finds avoidTouchesInScene true,
        // takes this branch, and reaches listeners only if NotifyNullTap is set, still carrying
        // its Selection.
        if (gesture.Selection == null || avoidTouchesInScene)
        {
            if (NotifyNullTap && Tap != null)
            {
                Tap(new InputEventArgs(gesture));
            }
            return;
        }

        // Layers are looked up by name on every tap; if a name is not defined, NameToLayer returns
        // -1, which never equals a real layer, so that check never blocks.
        if (gesture.Selection.layer == LayerMask.NameToLayer("UI") ||
            gesture.Selection.layer == LayerMask.NameToLayer("Messages"))
            return;

        if (Tap != null)
            Tap(new InputEventArgs(gesture));
    }

    void OnDrag(DragGesture gesture)
    {
        if (!enableTouches)
            return;

        // Unlike taps, drags with no selection or during suppression are always forwarded, with no
        // NotifyNullTap gate.
        if (gesture.Selection == null || avoidTouchesInScene)
        {
            if (Drag != null)
                Drag(new InputEventArgs(gesture));
            return;
        }
         
            if (gesture.Selection.layer == LayerMask.NameToLayer("UI") ||
                gesture.Selection.layer == LayerMask.NameToLayer("Messages"))
                return;
            if (Drag != null)
                Drag(new InputEventArgs(gesture));
    }

    void OnPinch(PinchGesture gesture)
    {
        if (!enableTouches)
            return;

        // Pinch, swipe and custom gestures require a selection but ignore avoidTouchesInScene, so
        // they still fire during the UI window when the hit object is not on the UI or Messages
        // layer.
        if (gesture.Selection == null)
            return;

        if (gesture.Selection.layer == LayerMask.NameToLayer("UI") ||
            gesture.Selection.layer == LayerMask.NameToLayer("Messages"))
            return;

        if (Pinch != null)
            Pinch(new InputEventArgs(gesture));
    }

    void OnSwipe(SwipeGesture gesture)
    {
        if (!enableTouches)
            return;

        if (gesture.Selection == null)
            return;

        if (gesture.Selection.layer == LayerMask.NameToLayer("UI") ||
            gesture.Selection.layer == LayerMask.NameToLayer("Messages"))
            return;

        if (Swipe != null)
            Swipe(new InputEventArgs(gesture));

    }

    void OnCustomGesture(PointCloudGesture gesture)
    {
        if (!enableTouches)
            return;

        if (gesture.Selection == null)
            return;

        if (gesture.Selection.layer == LayerMask.NameToLayer("UI") ||
            gesture.Selection.layer == LayerMask.NameToLayer("Messages"))
            return;

        if (CustomGesture != null)
            CustomGesture(new InputEventArgs(gesture));
    }

    /// <summary>
    /// Called by name through Invoke in the UI methods, so renaming it breaks those calls without a
    /// compile error.
    /// </summary>
    void EnableTouchesInScene()
    {
        avoidTouchesInScene = false;
    }
    #endregion

    #region UI

    public void UIOnClick(UIInputEventArgs args)
    {
        // The flag is set before listeners run so they already see suppression. Earlier pending
        // Invokes are not cancelled: clicks at t=0 and t=0.2 clear the flag at 0.3, not at 0.5.
        avoidTouchesInScene = true;

        if(UIClick != null)
            UIClick(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    public void UIOnDoubleClick(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIDoubleClick != null)
            UIDoubleClick(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    public void UIOnPress(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIPress != null)
            UIPress(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    public void UIOnPressEnded(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIPressEnded != null)
            UIPressEnded(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    /// <summary>
    /// No reset is scheduled here, so suppression lasts through a UI drag until another UIOn
    /// method, such as UIOnDragEnd or UIOnDrop, schedules EnableTouchesInScene.
    /// </summary>
    public void UIOnDrag(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIDrag != null)
            UIDrag(args);
    }

    public void UIOnDragEnd(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIDragEnd != null)
            UIDragEnd(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    public void UIOnDrop(UIInputEventArgs args)
    {
        avoidTouchesInScene = true;

        if (UIDrop != null)
            UIDrop(args);

        Invoke("EnableTouchesInScene", 0.3f);
    }

    #endregion

    #region Raycasting

    public void AddNewCameraForRaycast(Camera newCamera)
    {
        // Reads newCamera.name before any check, so a null argument fails here.
        Debug.Log("--- SetNewCamera: " + newCamera.name);
        bool exists = false;

        // Linear scan so a camera already present is not added twice; the array is left untouched
        // in that case.
        for (int i = 0; i < raycaster.Cameras.Length; i++)
        {
            if (raycaster.Cameras[i] == newCamera)
            {
                exists = true;
                break;
            }
        }
        if (!exists)
        {
            List<Camera> newCameraList = new List<Camera>(raycaster.Cameras);
            // Unity's == treats destroyed cameras as null, so adding a camera also prunes
            // destroyed entries.
            newCameraList.RemoveAll(item => item == null);

            newCameraList.Add(newCamera);
            raycaster.Cameras = newCameraList.ToArray();
        }
    }
    public void RemoveCameraForRaycast(Camera camera)
    {
        // List.Remove drops only the first matching entry, and the array is replaced only when the
        // camera was present.
        List<Camera> currentCameraList = new List<Camera>(raycaster.Cameras);
        if (currentCameraList.Contains(camera))
        {
            currentCameraList.Remove(camera);
            raycaster.Cameras = currentCameraList.ToArray();
        }
    }

    public void CleanNullCameras()
    {
        List<Camera> currentCameraList = new List<Camera>(raycaster.Cameras);
        // Keeps live cameras in their order and discards unassigned or destroyed slots.
        currentCameraList.RemoveAll(item => item == null);
        raycaster.Cameras = currentCameraList.ToArray();
    }

    public void RemoveCameraForRaycast(string tag)
    {
        // FindGameObjectWithTag returns one active object with the tag; if none exists, or it has
        // no Camera component, nothing changes.
        GameObject taggedObject = GameObject.FindGameObjectWithTag(tag);
        if (taggedObject == null)
            return;
        Camera camera = taggedObject.GetComponent<Camera>();
        if (camera != null)
            RemoveCameraForRaycast(camera);
    }
    #endregion

    #region Toogle

    /// <summary>
    /// enableTouches is the gate the handlers read; isEnableTouches is a public mirror updated only
    /// by EnableTouches, so writing it directly does not change gating.
    /// </summary>
    private bool enableTouches = true;
    public bool isEnableTouches=true;
    public void EnableTouches(bool enable)
    {
        enableTouches = enable;
        isEnableTouches = enable;
        // Listeners are notified on every call, even when the value did not change.
        TouchesEnabledEventArgs args = new TouchesEnabledEventArgs(enable);
        if (ToggleTouchesEnabled != null)
        {
            ToggleTouchesEnabled(args);
        }
    }

    #endregion
}
