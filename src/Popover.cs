using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of the game's popovers. Show activates the popover and triggers its "Show" animation;
/// Hide triggers "Hide" and deactivates it once the animator reports the state finished (a popover
/// without an animator controller deactivates on the next frame). While enabled, a popover asks for
/// its own frame rate, and a drag on its scroll view raises the rate until the scroll settles.
/// </summary>
public class Popover : MonoBehaviour, ITargetFrameRateDefiner
{
	[SerializeField]
	protected ScrollRect scrollRect;
	/// <summary>
	/// When set, the popover destroys itself the next time it is disabled, so its owner builds a
	/// fresh one on the next access.
	/// </summary>
	public bool destroyOnDisable;

	protected Animator _animator;
	protected bool initialized;

	private int _animationFrame;

	public bool IsShowed { get; protected set; }
	public bool IsShowing { get; protected set; }
	public bool IsHiding { get; protected set; }

	/// <summary>
	/// Instantiates the prefab OnDemand/UI/prefabName from Resources under the object named parent
	/// (the popover canvas), at the local position given.
	/// </summary>
	public static Popover InstantiatePopover(string prefabName, string parent, Vector3 position = default(Vector3))
	{
		return InstantiatePopover(Resources.Load<GameObject>(OndemandConstants.UI_PATH + prefabName), parent, position);
	}

	public static Popover InstantiatePopover(GameObject prefab, string parent, Vector3 position = default(Vector3))
	{
		GameObject popover = Instantiate(prefab, GameObject.Find(parent).transform, false);
		popover.transform.localPosition = position;
		return popover.GetComponent<Popover>();
	}

	protected virtual void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	/// <summary>
	/// A popover that was neither initialised nor shown before its first frame is initialised and
	/// hidden, so popovers placed active in a scene start hidden.
	/// </summary>
	protected virtual void Start()
	{
		if (initialized)
			return;
		Init();
		if (!IsShowed && !IsShowing)
			gameObject.SetActive(false);
	}

	public virtual void Init()
	{
		if (_animator == null)
			_animator = GetComponent<Animator>();
		if (scrollRect != null)
			PopoverScrollFramerate.AddTo(scrollRect, this);
		initialized = true;
	}

	/// <summary>
	/// Each popover handles the back key in its own Update, since closing differs between them.
	/// </summary>
	protected virtual void Update()
	{
	}

	/// <summary>
	/// Ends the show or hide once the animator has finished the state it was sent to. Subclasses
	/// replace Update, so this runs in LateUpdate.
	/// </summary>
	private void LateUpdate()
	{
		if ((IsShowing || IsHiding) && Time.frameCount > _animationFrame && AnimationFinished())
		{
			if (IsHiding)
				Deactivate();
			else
				IsShowing = false;
		}
	}

	private bool AnimationFinished()
	{
		if (_animator == null || !_animator.isActiveAndEnabled || _animator.runtimeAnimatorController == null)
			return true;
		return !_animator.IsInTransition(0) && _animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f;
	}

	private void Animate(string trigger)
	{
		_animationFrame = Time.frameCount;
		if (_animator != null)
		{
			_animator.enabled = true;
			_animator.SetTrigger(trigger);
		}
	}

	public virtual void Show()
	{
		gameObject.SetActive(true);
		if (_animator == null)
			_animator = GetComponent<Animator>();
		IsShowed = true;
		IsShowing = true;
		IsHiding = false;
		Animate("Show");
	}

	public virtual void Hide()
	{
		// A popover that is not on screen has nothing to animate.
		if (!gameObject.activeInHierarchy)
		{
			Deactivate();
			return;
		}
		IsShowing = false;
		IsHiding = true;
		Animate("Hide");
	}

	/// <summary>
	/// End of the hide: the popover leaves the screen.
	/// </summary>
	public virtual void Deactivate()
	{
		IsShowed = false;
		IsShowing = false;
		IsHiding = false;
		gameObject.SetActive(false);
	}

	public virtual void FlipScrollState()
	{
		if (scrollRect != null)
			scrollRect.enabled = !scrollRect.enabled;
	}

	/// <summary>
	/// A popover on screen runs at 60 fps; the scene's own definer restores its rate when the
	/// overlay hides.
	/// </summary>
	public virtual void SetTargetFrameRate()
	{
		FramerateLimiter.SetTargetFramerate(60);
	}

	protected virtual void OnEnable()
	{
		SetTargetFrameRate();
	}

	protected virtual void OnDisable()
	{
		if (destroyOnDisable)
			Destroy(gameObject);
	}
}
