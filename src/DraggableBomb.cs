using UnityEngine;

/// <summary>
/// A bomb that follows drags inside the game bounds and explodes on a quick tap.
/// </summary>
public class DraggableBomb : Bomb
{
	public MaskedBackground maskedBackground;
	
	private bool drag = false;
	private bool mouseDown = false;
	private bool exploding = false;

	private float timeStamp;

	private Transform _transform;

	private float minX, minY, maxX, maxY;

	private bool enableDrag = true;

	[System.NonSerialized]
	public bool enableExplode = true;

    void Awake()
    {
        _transform = transform;
    }

	protected override void Start ()
	{
		base.Start ();
		Messenger.AddListener<Vector3>("BombMoved", OnBombMoved);
		Messenger.AddListener<Vector3>("Tap", OnTap);
		Messenger.AddListener("FingerUp", OnFingerUp);
		
		if(SoundManager.Instance.GameSounds != null)
			explosionSound = SoundManager.Instance.GameSounds.sunBlastExplodes;
		
		Messenger.Broadcast("BombDrag");

		//Set the boundings here
		minX = GameController.instance.GameBounds.min.x + radius;
		minY = GameController.instance.GameBounds.min.y + radius;
		maxX = GameController.instance.GameBounds.max.x - radius;
		maxY = GameController.instance.GameBounds.max.y - radius;
	}

	void OnDestroy()
	{
		Messenger.RemoveListener<Vector3>("BombMoved", OnBombMoved);
		Messenger.RemoveListener<Vector3>("Tap", OnTap);
		Messenger.RemoveListener("FingerUp", OnFingerUp);
	}
	
	void OnBombMoved(Vector3 newPosition)
	{
		// Set even when dragging is disabled, so any drag suppresses the explosion until FingerUp.
		drag = true;
		
		if(enableDrag)
			MoveToPos(newPosition);
	}

	void MoveToPos(Vector3 newPosition)
	{
		if(newPosition.x < minX)
		{
			newPosition.x = minX;	
		}
		else if(newPosition.x > maxX)
		{
			newPosition.x = maxX;
		}
		
		if(newPosition.y < minY)
		{
			newPosition.y = minY;	    	
		}
		else if(newPosition.y > maxY)
		{
			newPosition.y = maxY;
		}
        _transform.position = new Vector3(newPosition.x, newPosition.y, _transform.position.z);
        maskedBackground.SetMaskPosition(newPosition, true);
	}

	void OnMouseDown()
	{
		mouseDown = true;
		timeStamp = Time.unscaledTime;
	}

	void OnTap(Vector3 newPosition)
	{
		// A tap elsewhere pulls the bomb there, unless the press began on the bomb, it is
		// exploding, or dragging is disabled.
		if(!mouseDown && !exploding && enableDrag)
		{
			MoveToPos(newPosition);
		}
	}

	void OnFingerUp()
	{
		drag = false;
	}

	void OnMouseUp()
	{
		mouseDown = false;
	}

	void OnMouseUpAsButton()
	{
		mouseDown = false;

		// Explodes only when released on the bomb within 0.8 unscaled seconds of the press, with
		// no drag since.
		if(enableExplode && !drag && (Time.unscaledTime - timeStamp) < 0.8f)
		{	
			exploding = true;

			ExplodeDelayed(0f);

			Messenger.Broadcast("BombDragFinished");
		}
	}

	/// <summary>
	/// Skips the bounds clamp and the enableDrag check.
	/// </summary>
	public void MoveBombOnDemand(Vector3 newPosition)
	{
		_transform.position = new Vector3(newPosition.x, newPosition.y, _transform.position.z);
		maskedBackground.SetMaskPosition(newPosition, true);
	}

	public void EnableDrag(bool enable)
	{
		enableDrag = enable;
	}

	public void EnableExplode(bool enable)
	{
		enableExplode = enable;
	}
}
