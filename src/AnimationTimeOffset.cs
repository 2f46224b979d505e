/*
 * Starts the named Animator state at a normalized time, random between 0 and 1 or the fixed time,
 * both on Start and on each re-enable; playbackSpeed is applied only in Start.
 */
using UnityEngine;

public class AnimationTimeOffset : MonoBehaviour
{
    public bool randomTime = true;
    public int layerIndex;
    public float time;
    public string stateName;
    public float playbackSpeed = 1;
    Animator animator;

    void Awake()
    {
        animator = GetComponent<Animator>();
    }

    void Start()
    {
        if (randomTime)
            animator.Play(stateName, layerIndex, Random.Range(0f, 1f));

        else
            animator.Play(stateName, layerIndex, time);

        animator.speed = playbackSpeed;
    }

    void OnEnable()
    {
        if (randomTime)
            animator.Play(stateName, layerIndex, Random.Range(0f, 1f));

        else
            animator.Play(stateName, layerIndex, time);
    }
}
