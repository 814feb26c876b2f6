// Stand-in for the Unity engine: ParticleSystem keeps its settings, play state and emitted particles; nothing is simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		List<Particle> particles = new List<Particle>();
		bool emitting = true;
		Vector3 box = Vector3.one;

		public struct Particle
		{
			public Vector3 position { get; set; }
			public Color32 startColor { get; set; }
			public float remainingLifetime { get; set; }
			public float lifetime { get { return remainingLifetime; } set { remainingLifetime = value; } }
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
		}

		public struct EmissionModule
		{
			internal ParticleSystem system;
			public bool enabled { get { return system.emitting; } set { system.emitting = value; } }
		}

		public struct ShapeModule
		{
			internal ParticleSystem system;
			public Vector3 box { get { return system.box; } set { system.box = value; } }
		}

		public EmissionModule emission { get { return new EmissionModule { system = this }; } }
		public ShapeModule shape { get { return new ShapeModule { system = this }; } }
		public bool isPlaying { get; private set; }
		public int particleCount { get { return particles.Count; } }
		public float time { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float startLifetime { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public float startRotation { get; set; }
		public float playbackSpeed { get; set; } = 1f;
		public int maxParticles { get; set; } = 1000;

		public void Play(bool withChildren = true) { SetState(withChildren, true); }
		public void Stop(bool withChildren = true) { SetState(withChildren, false); }

		void SetState(bool withChildren, bool playing)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
			{
				p.isPlaying = playing;
			}
		}

		public void Clear(bool withChildren = true)
		{
			foreach (ParticleSystem p in withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this })
			{
				p.particles.Clear();
			}
		}

		public void Emit(int count) { Emit(new EmitParams(), count); }

		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count && particles.Count < maxParticles; i++)
			{
				// Each particle is placed at emitParams.position, which is zero when unset, as in
				// Emit(count). Unity places particles by the shape module unless the params set a
				// position.
				particles.Add(new Particle { position = emitParams.position, startColor = startColor, remainingLifetime = startLifetime });
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int n = Mathf.Min(particles.Length, this.particles.Count);
			this.particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			this.particles = new List<Particle>(particles);
			this.particles.RemoveRange(size, particles.Length - size);
		}
	}

	public class ParticleSystemRenderer : Renderer { }
}
