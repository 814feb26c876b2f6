using UnityEngine;

public class ParticleReady : MonoBehaviour {

	void Awake () 
	{
		// Without scaleShape nothing runs, including the position shift and the other two lists.
		if (scaleShape == null) return;

		float scale = Level.Instance.SelectedLevel.scale;

		// do not change this numbers (works ok)
		transform.position = new Vector3 (transform.position.x, transform.position.y + (1 - scale) * 4.15f / 0.3f, transform.position.z);

		ParticleSystem.ShapeModule shapeModule;
		foreach(ParticleSystem particleScale in scaleShape)
		{
			shapeModule = particleScale.shape;
			// Only the box width follows the level scale.
			shapeModule.box  = new Vector3(shapeModule.box.x * scale, shapeModule.box.y, shapeModule.box.z);
		}	
		foreach(ParticleSystem particleStart in scaleStartSize)
		{
			// Size and lifetime grow by 1.7 whatever the scale.
			particleStart.startSize = (particleStart.startSize * 1.7f);
		}
		foreach(ParticleSystem particleDura in scaleDuration)
		{
			particleDura.startLifetime = (particleDura.startLifetime * 1.7f);
		}
		
	}

	public ParticleSystem[] scaleDuration;
	public ParticleSystem[] scaleShape;
	public ParticleSystem[] scaleStartSize;

}
