/*
 * Each frame, pulls every live particle of the attached ParticleSystem toward target.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class particleAttractorLinear : MonoBehaviour {

	ParticleSystem ps;
	ParticleSystem.Particle[] m_Particles;
	public Transform target;
	int numParticlesAlive;
	public float speed = 5;

	// Use this for initialization
	void Start ()
	{
		ps = GetComponent<ParticleSystem>();	
		if(!(GetComponent<Transform>()))
			GetComponent<Transform>();
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_Particles = new ParticleSystem.Particle[ps.main.maxParticles];
		numParticlesAlive = ps.GetParticles(m_Particles);
		
		// Fraction of the remaining distance covered this frame: speed 5 at a 0.02 s frame gives
		// 0.1, or 10 percent. Because the lerp is unclamped, a fraction above 1 overshoots the
		// target.
		float lerpTime = speed * Time.deltaTime;				
		
		for(int i = 0; i < numParticlesAlive; i++)
		{
			m_Particles[i].position = Vector3.LerpUnclamped(m_Particles[i].position, target.position, lerpTime);
		}
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
