using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Swallows the ball, then reveals one weighted random candidate and hides the box.
/// </summary>
public class SurpriseBox : UnbreakableObject
{
    public GameObject lid;
    public Transform randomElementsParent;
    public GameObject box;
    public ParticleSystem idleParticles;
    
    private Animator _animator;
    private SurpriseBoxCandidate chosenCandidate;
    private bool _empty = true;
    private List<SurpriseBoxCandidate> candidates = new List<SurpriseBoxCandidate>();

    /// <summary>
    /// Must run before ShowRenderers or a hit, which use _animator. Active children with a
    /// candidate are hidden and kept; all other children are destroyed.
    /// </summary>
    public void Initialize()
    {
        _animator = GetComponent<Animator>();
        _animator.enabled = false;

        for (int i = 0; i < randomElementsParent.childCount; i++)
        {
            var child = randomElementsParent.GetChild(i);
            var candidate = child.gameObject.GetComponent<SurpriseBoxCandidate>();

            if (candidate != null && child.gameObject.activeSelf)
            {
                candidates.Add(candidate);
                child.gameObject.SetActive(false);
            }
            else
            {
                Destroy(child.gameObject);
            }
        }
    }

    public override void HideRenderers()
    {
        base.HideRenderers();
    }

    public override void ShowRenderers()
    {
        base.ShowRenderers();
        _animator.enabled = true;
    }

    public override void Hit(Ball ball, Vector2 contactPoint, Vector2 incomingVelocity, int hitPower = 0)
    {
        if (ball != null)
            OnBallEntered(ball);
    }
    
    public void OnBallEntered(Ball ball)
    {   
        // Only the first ball opens the box; later entries are ignored until a restore sets _empty
        // back.
        if (!_empty)
            return;
        
        if (SoundManager.Instance.GameSounds != null)
            SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.surpriseBoxOpening);
        
        GetComponent<Collider2D>().enabled = false;
        _empty = false;
        ball.Die();
        lid.SetActive(true);
        PlayBouncerSound();

        chosenCandidate = candidates.RandomWeighted((candidate) => candidate.Weight);
        
        // If no candidate is picked, the box is removed instead of opening.
        if (chosenCandidate != null)
            StartCoroutine(OpenBoxAnim());
        else
        {
            Destroy(gameObject);
        }
    }

    protected void PlayBouncerSound()
    {
        if (SoundManager.Instance.GameSounds == null)
            return;
        
        SoundManager.Instance.PlayOneShot(SoundManager.Instance.GameSounds.bouncer[0]);
    }
    
    private IEnumerator OpenBoxAnim()
    {
        _animator.Play("SurpriseBox_open");

        // Remaining particles play out five times faster once emission stops.
        idleParticles.playbackSpeed = 5f;
        idleParticles.Stop();
        
        foreach (var particle in idleParticles.GetComponentsInChildren<ParticleSystem>())
        {
            particle.playbackSpeed = 5f;
            particle.Stop();
            
        }

        // The item appears 0.85 s after the open animation starts.
        yield return new WaitForSeconds(0.85f);

        if (chosenCandidate.animType == SurpriseBoxCandidateAnimType.Scale ||
            chosenCandidate.animType == SurpriseBoxCandidateAnimType.ScaleAndFade)
        {
            chosenCandidate.gameObject.transform.localScale = Vector3.zero;
        }

        chosenCandidate.gameObject.SetActive(true);
        Renderer[] renderers = chosenCandidate.GetComponentsInChildren<Renderer>();
        AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        float animTime = 0.5f;
        float count = 0;

        // count grows before use, so the ratio can pass 1 on the last frame; Lerp clamps it. At
        // count 0.25 the alpha is 0.5.
        while (count <= animTime)
        {
            count += Time.deltaTime;

            if (chosenCandidate.animType == SurpriseBoxCandidateAnimType.Scale ||
                chosenCandidate.animType == SurpriseBoxCandidateAnimType.ScaleAndFade)
            {
                chosenCandidate.transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, animCurve.Evaluate(count / animTime));
            }

            foreach (var renderer in renderers)
            {
                // Alpha fades in for every anim type; only the scale depends on animType.
                if (renderer.material.HasProperty("_Color"))
                {
                    var color = renderer.material.color;
                    color.a = Mathf.Lerp(0f, 1f, count / animTime);
                    renderer.material.color = color;
                }
            }
            
            yield return null;
        }

        // Snaps to the exact final scale the loop may have fallen short of.
        chosenCandidate.transform.localScale = Vector3.one;

        yield return new WaitForSeconds(1.5f);
        box.SetActive(false);
    }

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Inactive boxes store no memento.
        if (gameObject.activeSelf)
        {
            var memento = new SurpriseBoxMemento();
            memento.empty = _empty;
            caretaker.AddMemento(this, memento);
        }
    }
    
    public override void RestoreFromMemento(Memento memento)
    {
        var surpriseBoxMemento = memento as SurpriseBoxMemento;
        _empty = surpriseBoxMemento.empty;
    }
}
