using UnityEngine;

public class PaintParticlesOnStart : MonoBehaviour {

	public PaintColor color;

	void Start () {
		// One shared property block tints every child particle renderer through _Color without
		// creating material instances.
		MaterialPropertyBlock props = new MaterialPropertyBlock ();
		props.SetColor("_Color", PaintBucket.GetTintColor(color));
		foreach (ParticleSystemRenderer particle in GetComponentsInChildren<ParticleSystemRenderer>()) {
			particle.SetPropertyBlock (props);
		}
	}
}
