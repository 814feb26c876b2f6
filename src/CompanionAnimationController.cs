/*
 * Swaps the animator controller of three companion characters in Awake, based on the tutorial of
 * the selected level. Start then subscribes to power-up selection and reports the animator to the
 * game controller. Awake reads character and _animator from the base class, so it runs only after
 * base.Awake. The listener added in Start is removed in OnDestroy. Selecting a power-up fires an
 * impressed animation a quarter second later, at most once every 20 seconds.
 */
using UnityEngine;

public class CompanionAnimationController : CharacterAnimationController 
{
    /// <summary>
    /// Time.time of the last impressed reaction. It starts at 0, so the first reaction can only
    /// come after more than 20 seconds of game time.
    /// </summary>
    private float wowTime;

    protected override void Awake()
    {
        base.Awake();

        // Any other character keeps the controller its animator already has.
        if (character == Character.ANNA || character == Character.KRISTOFF || character == Character.OLAF)
        {
            RuntimeAnimatorController runtimeAnimatorController = null;

            // The tutorial is looked up by the selected level's codified index, so the choice is
            // fixed for the level at the moment the companion wakes.
            Tutorials tutorial = Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex);

            // Levels with these four tutorial kinds get controllers that include an intro
            // sequence; every other tutorial gets the plain per-character controller.
            if (tutorial == Tutorials.NONE || tutorial == Tutorials.HEART || tutorial == Tutorials.HOLES
                || tutorial == Tutorials.PAINT)
            {
                switch (character)
                {
                    case Character.ANNA:
                        runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Anna_With_Tutorial_Intro", typeof(RuntimeAnimatorController));
                        break;
                    case Character.KRISTOFF:
                        if (tutorial == Tutorials.HEART)
                        {
                            runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Kristoff_With_Heart_Intro", typeof(RuntimeAnimatorController));
                        }
                        else if (tutorial == Tutorials.PAINT)
                        {
                            runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Kristoff_With_Sven_Intro", typeof(RuntimeAnimatorController));
                        }
                        else
                        {
                            runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Kristoff_AnimationController", typeof(RuntimeAnimatorController));
                        }
                        break;
                    case Character.OLAF:
                        runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Olaf_With_Holes_Intro", typeof(RuntimeAnimatorController));
                        break;
                }
            }
            else
            {
                switch (character)
                {
                    case Character.ANNA:
                        runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Anna_AnimationController", typeof(RuntimeAnimatorController));

                        break;
                    case Character.KRISTOFF:
                        runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Kristoff_AnimationController", typeof(RuntimeAnimatorController));

                        break;
                    case Character.OLAF:
                        runtimeAnimatorController = (RuntimeAnimatorController)Resources.Load("OnDemand/Controllers/Olaf_AnimationController", typeof(RuntimeAnimatorController));

                        break;
                }
            }
            // Replaces whatever controller the scene gave these three characters.
            _animator.runtimeAnimatorController = runtimeAnimatorController;
        }
    }

    protected override void Start () 
    {
        base.Start();

        // Added here and removed in OnDestroy, so each subscription has a matching removal over
        // the object's life.
        Messenger.AddListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);

        if (GameController.instance != null)
        {
            GameController.instance.CharacterLoaded(_animator, character);
        }
	}
	
	protected override void OnDestroy () 
    {
        base.OnDestroy();

        Messenger.RemoveListener<PowerUpType>("PowerUpSelected", OnPowerUpSelected);
	}

    private void OnPowerUpSelected(PowerUpType powerUp)
    {
        // Example: a selection at Time.time 30 with wowTime 5 passes (25 > 20) and sets wowTime to
        // 30, so every selection until after 50 is ignored. SNOWGIES never reacts and never resets
        // the timer.
        if ((Time.time - wowTime) > 20 && powerUp != PowerUpType.SNOWGIES)
        {           
            wowTime = Time.time;
            // Invoke finds the method by its name string, so DoImpressed must keep this exact
            // name.
            Invoke("DoImpressed", 0.25f);
        }
    }

    private void DoImpressed()
    {
        _animator.SetTrigger("PowerUp");
    }

    public void IntroAnimLoaded(){}
}
