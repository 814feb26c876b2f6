/*
 * Right away and every ten seconds, emits one particle at (0, 0, -20) from this object's particle
 * system and restarts playback.
 */
using UnityEngine;

public class ForceParticleRenderMap : MonoBehaviour
{
    private ParticleSystem particles;

    private ParticleSystem.EmitParams emit;

    private void Start()
    {
        this.particles = base.GetComponent<ParticleSystem>();
        this.emit = default(ParticleSystem.EmitParams);
        this.emit.position = Vector3.back * 20f;
        base.InvokeRepeating("Emit", 0f, 10f);
    }

    private void Emit()
    {
        this.particles.Emit(this.emit, 1);
        this.particles.Play();
    }
}
