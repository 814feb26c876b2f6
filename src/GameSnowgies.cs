using UnityEngine;
using System.Collections.Generic;

public class GameSnowgies : MonoBehaviour
{
    public Renderer[] renderers;
    public Collider2D[] colliders;
    public Transform rotationReference;

    public AudioClip appearSound;
    public List<AudioClip> snowgiesRunning;

    private Animator snowgiesAnimator;
    private Transform myTransform;

    private float yRotation;

    [Range(1.0f, 20.0f)]
    public float rotationXPerspective = 3.0f;
    [Range(1.0f, 20.0f)]
    public float rotationYPerspective = 8.0f;

    [Range(1.0f, 20.0f)]
    public float repositionTime = 2.0f;


    void Start()
    {
        myTransform = transform;

        // CAMBIO POSICIONES
        myTransform.localScale = myTransform.localScale / Level.Instance.SelectedLevel.scale;
        // Scale is divided by the level scale, and y is shifted down by (1 - scale) * 1.65 / 0.3.
        // At scale 0.7 that is 0.3 * 1.65 / 0.3 = 1.65 units; at scale 1 there is no shift.
        myTransform.localPosition += new Vector3(0, -((1 - Level.Instance.SelectedLevel.scale) * 1.65f / 0.3f), 0);

        snowgiesAnimator = GetComponent<Animator>();

        // ATT: you have to register these events in the Start function because on awake the Level may not exist
        Messenger.AddListener("GameWon", new Messenger.Callback(OnGameWon));
        Messenger.AddListener<int, float>("GameLost", new Messenger.Callback<int, float>(OnGameLost));

        // In the snowgies tutorial on branch 0, the z move waits for the tutorial's end instead of
        // the timer.
        if (Level.Instance.GetTutorialByLevel(Level.Instance.SelectedLevel.codifiedIndex) == Tutorials.SNOWGIES && Level.Instance.SelectedLevel.branch == 0)
        {
            Messenger.AddListener("SnowgiesTutorialFinished", new Messenger.Callback(OnSnowgiesTutorialFinished));
        }
        else
        {
            // Invoke resolves the method by name at runtime, so renaming RepoositionInZ breaks it
            // without a compile error.
            Invoke("RepoositionInZ", repositionTime);
        }
    }

    private void RepoositionInZ()
    {
        Vector3 newPos = myTransform.localPosition;
        newPos.z = 7.62f;
        myTransform.localPosition = newPos;
    }

    private void OnSnowgiesTutorialFinished()
    {
        // Removing with a new delegate works because delegates with the same target and method
        // compare equal.
        Messenger.RemoveListener("SnowgiesTutorialFinished", new Messenger.Callback(OnSnowgiesTutorialFinished));
        RepoositionInZ();
    }

    // Why not a Coroutine? Well, because you can pause the game using the Unity Editor.
    // Update is called once per frame
    void Update()
    {
        if (snowgiesAnimator.enabled)
        {
            // Lerp clamps to 0..1. With rotationYPerspective at 8, a reference x of 1.07 gives 188
            // degrees and -1.25 gives 172.
            yRotation = Mathf.Lerp(0, 1, (-rotationReference.localPosition.x + 1.07f) / 2.32f);
            yRotation = Mathf.Lerp(180 + rotationYPerspective, 180 - rotationYPerspective, yRotation);
            myTransform.localRotation = Quaternion.Euler(rotationXPerspective, yRotation, 0);
        }
    }

    void OnDestroy()
    {
        Messenger.RemoveListener("GameWon", new Messenger.Callback(OnGameWon));
        Messenger.RemoveListener<int, float>("GameLost", new Messenger.Callback<int, float>(OnGameLost));
        Messenger.RemoveListener("SnowgiesTutorialFinished", new Messenger.Callback(OnSnowgiesTutorialFinished));
    }

    void OnGameWon()
    {
        snowgiesAnimator.SetTrigger("Salida");
    }

    void OnGameLost(int score, float remainingGoals)
    {
        snowgiesAnimator.SetTrigger("Salida");
    }
    
    // ATT: This method is CALLED FROM the Snowgies animation. Do not modify signature.
    public void PlayAppearSound()
    {
        SoundManager.Instance.PlayOneShot(appearSound);
    }

    // ATT: This method is CALLED FROM the Snowgies animation. Do not modify signature.
    public void PlayRunSoundLeftToRight()
    {
        // snowgiesRunning needs at least two clips: index 0 is left-to-right, index 1
        // right-to-left.
        SoundManager.Instance.PlayOneShot(snowgiesRunning[0]);
    }

    // ATT: This method is CALLED FROM the Snowgies animation. Do not modify signature.
    public void PlayRunSoundRightToLeft()
    {
        SoundManager.Instance.PlayOneShot(snowgiesRunning[1]);
    }
}
