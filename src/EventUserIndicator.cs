/*
 * Base for an indicator that animates between two pedestals; Initialize stores the scene, and
 * CompleteLevelAnimationFinished sets a flag that subclasses can read.
 */
using UnityEngine;

public abstract class EventUserIndicator : MonoBehaviour
{
    protected bool completeLevelAnimationFinished;
    protected EventScene eventScene;

    public abstract void StartAnimation(EventPedestal fromPedestal, EventPedestal toPedestal);
    public abstract void ResumeAnimation(EventPedestal fromPedestal, EventPedestal toPedestal);

    public virtual void Initialize(EventScene eventScene)
    {
        this.eventScene = eventScene;
    }

    public virtual void CompleteLevelAnimationFinished()
    {
        completeLevelAnimationFinished = true;
    }
}
