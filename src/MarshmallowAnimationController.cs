/*
 * Shows the character only on FIGHT_THE_FREEZING levels and tracks its roar. Roar sets the
 * animator trigger and isRoaring, and the AnimationEnded message for the Roar state clears the
 * flag. ThrowSnow toggles the particle object.
 */
using UnityEngine;

public class MarshmallowAnimationController : MonoBehaviour 
{
    public GameObject particles;
    private Animator _animator;
    public bool isRoaring = false;

    private void Start()
    {
        // On other level types the object becomes inactive, but the rest of Start still runs, so
        // the listener is registered either way.
        gameObject.SetActive(Level.Instance.SelectedLevel.type == LevelType.FIGHT_THE_FREEZING);

        Messenger.AddListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener<Animator, AnimatorStateInfo>("AnimationEnded", OnAnimationEnded);
    }

    public void Roar()
    {
        // The animator is fetched lazily here. Until Roar is first called, _animator stays null
        // and OnAnimationEnded ignores every message.
        if (_animator == null)
        {
            _animator = GetComponent<Animator>();
        }
        
        if (_animator != null)
        {
            _animator.SetTrigger("Roar");
            isRoaring = true;

        }
        else
        {
            Debug.LogError("_animator is null");
        }
    }
    public void ThrowSnow(int throwSnow)
    {
        // 1 turns the particles on; any other value turns them off.
        if (throwSnow ==1)
        {
            particles.SetActive(true);
        }
        else
        {
            particles.SetActive(false);
        }
    }

    private void OnAnimationEnded(Animator animator, AnimatorStateInfo info)
    {
        if (animator == _animator)
        {
            if (info.IsName("Roar"))
            {
                isRoaring = false;
            }
        }
    }

    void PlayRoarSound()
    {
        // Skipped when no game sound set is loaded.
        if(SoundManager.Instance.GameSounds != null)
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.marshmallowBlows, 1f);
    }
}
