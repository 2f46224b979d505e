/*
 * Keeps particles inside a box the size of the shape module's scale, centered on this transform,
 * by wrapping any particle that leaves through one face back in through the opposite face. The
 * particle buffer is sized to the system's maximum particle count in Awake and reused every frame.
 */
using UnityEngine;

public class BoundedParticleSystem : MonoBehaviour
{
    private ParticleSystem pSystem;
    private ParticleSystem.Particle[] particles;
    private Transform xForm;

    void Awake()
    {
        xForm = transform;
        Initialize();
    }

    void LateUpdate()
    {
        Vector3 size = pSystem.shape.scale;
        Vector3 halfSize = size * 0.5f;
        Vector3 minCorner = xForm.position - halfSize;

        int count = pSystem.GetParticles(particles);
        for (int i = 0; i < count; i++)
        {
            Vector3 relativePos = particles[i].position - minCorner;
            // Mathf.Repeat wraps each axis into the box. With a size of 10 and a center at 0, the
            // minimum corner is at -5, so a particle at x 6 gives 11, wraps to 1, and is placed at
            // -4.
            relativePos.x = Mathf.Repeat(relativePos.x, size.x);
            relativePos.y = Mathf.Repeat(relativePos.y, size.y);
            relativePos.z = Mathf.Repeat(relativePos.z, size.z);
            particles[i].position = relativePos + minCorner;
        }
        pSystem.SetParticles(particles, count);
    }

    private void Initialize()
    {
        if (pSystem == null)
        {
            pSystem = GetComponent<ParticleSystem>();
        }

        // The buffer is reallocated only when it is missing or smaller than the current maximum.
        if (particles == null || particles.Length < pSystem.main.maxParticles)
        {
            particles = new ParticleSystem.Particle[pSystem.main.maxParticles];
        }
    }
}
