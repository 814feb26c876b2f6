using UnityEngine;

/// <summary>
/// Base of the characters' animation scripts: which character this is and its animator, which
/// stops while the game's physics are paused.
/// </summary>
public class CharacterAnimationController : MonoBehaviour
{
	[SerializeField]
	protected Character character;
	protected Animator _animator;

	protected virtual void Awake()
	{
		_animator = GetComponentInChildren<Animator>();
	}

	protected virtual void Start()
	{
		Messenger.AddListener<bool>("PausePhysics", OnPausePhysics);
	}

	protected virtual void OnDestroy()
	{
		Messenger.RemoveListener<bool>("PausePhysics", OnPausePhysics);
	}

	private void OnPausePhysics(bool pause)
	{
		_animator.speed = pause ? 0f : 1f;
	}
}
