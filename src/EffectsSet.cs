/*
 * Serializable settings for one prop effect: particle type, sound, spawn transform, rotation
 * choice, material and tint.
 */
using UnityEngine;

[System.Serializable]
public class EffectsSet
{
    public FXManager.FXType effect;
    public AudioManager.SoundType sound;

    public Transform location;
    public bool useTransformRotation;
    public Material material;
    public Color particleTint = Color.white;
}
