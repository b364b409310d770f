/*
 * Cycles stage colours. Each ConcertSceneSequence steps through its colorSequence on its own
 * repeating delay, and each step recolours that sequence's lights, live particles and mesh
 * materials and moves the lit halo in each halo group to the new colour slot. Update counts down
 * one timeout per sequence and calls _Increment, which an OnNext message carrying a sequence index
 * also reaches. Start removes the player HUD and switches every halo off.
 */
using System.Collections.Generic;
using Engine.Messaging;
using UnityEngine;
using Engine.Utility;

public class ConcertScene : MonoBehaviour, IMessageReceiver
{
	[System.Serializable]
	public class HaloListContainer
	{
		public List<GameObject> halos;
	}

	[System.Serializable]
	public class ConcertSceneSequence
	{
		public float delay;

		public List<Color> colorSequence = new List<Color>();

		public List<Light> lights = new List<Light>();

		public List<HaloListContainer> haloColorGroups = new List<HaloListContainer>();

		public List<ParticleSystem> particleSystems = new List<ParticleSystem>();

		public List<MeshRenderer> renderers = new List<MeshRenderer>();
	}

	private const string OnNext = "ConcertScene.OnNext";

	public ConcertSceneSequence[] colorSequences;

	private List<float> _timeoutList = new List<float>();

	/// <summary>
	/// Current colour index per sequence, starting at 0, so the first step shows colour 1.
	/// </summary>
	private List<int> _currIndexList = new List<int>();

	private List<TimerManager.Timer> _timers = new List<TimerManager.Timer>();

	public void OnMessage(string message, object data)
	{
		if (message == OnNext)
		{
			_Increment((int)data);
		}
	}

	private void Start()
	{
		UnityEngine.Object.Destroy(PlayerHUD.GetOrCreateHud().gameObject);
		for (int i = 0; i < colorSequences.Length; i++)
		{
			_timeoutList.Add(colorSequences[i].delay);
			_currIndexList.Add(0);
		}
		foreach (ConcertSceneSequence concertSceneSequence in colorSequences)
		{
			foreach (HaloListContainer haloColorGroup in concertSceneSequence.haloColorGroups)
			{
				foreach (GameObject halo in haloColorGroup.halos)
				{
					halo.SetActive(false);
				}
			}
		}
	}

	private void Update()
	{
		for (int i = 0; i < _timeoutList.Count; i++)
		{
			_timeoutList[i] -= Time.deltaTime;
			if (_timeoutList[i] <= 0f)
			{
				// Adding the delay instead of resetting keeps the overshoot: with delay 0.5 and a
				// frame leaving -0.1, the next step comes 0.4 s later. A delay of zero or less
				// steps once per frame.
				_timeoutList[i] += colorSequences[i].delay;
				_Increment(i);
			}
		}
	}

	private void OnEnable()
	{
		foreach (TimerManager.Timer timer in _timers)
		{
			if (timer != null && timer.IsRunning)
			{
				timer.Resume();
			}
		}
	}

	private void OnDisable()
	{
		foreach (TimerManager.Timer timer in _timers)
		{
			if (timer != null && timer.IsRunning)
			{
				timer.Pause();
			}
		}
	}

	private void _Increment(int index)
	{
		ConcertSceneSequence concertSceneSequence = colorSequences[index];
		// Wraps after the last colour, e.g. with 3 colours the index runs 1, 2, 0, 1; an empty
		// colorSequence makes the modulo throw.
		_currIndexList[index] = (_currIndexList[index] + 1) % concertSceneSequence.colorSequence.Count;
		int colorIndex = _currIndexList[index];
		Color color = concertSceneSequence.colorSequence[colorIndex];
		foreach (Light light in concertSceneSequence.lights)
		{
			if (light != null)
			{
				light.color = color;
			}
		}
		foreach (ParticleSystem particleSystem in concertSceneSequence.particleSystems)
		{
			if (particleSystem == null)
			{
				continue;
			}
			// Particles are read out, recoloured and written back because Particle is a struct;
			// only particles alive at this moment change.
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];
			particleSystem.GetParticles(particles);
			for (int i = 0; i < particles.Length; i++)
			{
				ParticleSystem.Particle particle = particles[i];
				particle.color = color;
				particles[i] = particle;
			}
			particleSystem.SetParticles(particles, particles.Length);
		}
		foreach (HaloListContainer haloColorGroup in concertSceneSequence.haloColorGroups)
		{
			if (haloColorGroup.halos.Count == 0)
			{
				continue;
			}
			// Turns off the previous halo, e.g. with 3 colors and colorIndex 0 halo 2 goes off; each
			// group needs at least as many halos as colors.
			haloColorGroup.halos[(colorIndex - 1 + concertSceneSequence.colorSequence.Count) % concertSceneSequence.colorSequence.Count].SetActive(false);
			haloColorGroup.halos[colorIndex].SetActive(true);
		}
		foreach (MeshRenderer renderer in concertSceneSequence.renderers)
		{
			if (renderer != null)
			{
				// Reading material gives this renderer its own instance, so other objects that
				// share the material keep their colour.
				renderer.material.color = color;
			}
		}
	}
}
