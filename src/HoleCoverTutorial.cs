using UnityEngine;

/// <summary>
/// Hole cover drawn in the holes tutorial: it only plays the cover's hit and break animations.
/// </summary>
public class HoleCoverTutorial : MonoBehaviour
{
	private Animator _animator;

	void Awake()
	{
		_animator = GetComponentInChildren<Animator>();
	}

	public void HitAnim()
	{
		_animator.Play("Hit");
	}

	public void DieAnim()
	{
		_animator.Play("Die");
	}
}
