/*
 * Shows and hides the tweens found on the listed GameObjects as one unit. Show plays each tween
 * forward and Hide plays it backward, turning around any tween that is mid-flight. Once-mode
 * tweens report start and stop through events, and when the last one stops, FinishTween runs the
 * one-shot completion callback. If the set is hidden and disableOnHide is set, FinishTween also
 * deactivates the object. The Immediate variants jump straight to the end or start state without
 * playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TweenSet : MonoBehaviour
{
    public List<GameObject> tweens = new List<GameObject>();

    [SerializeField]
    bool disableOnHide;
    [SerializeField]
    bool startShown;

    bool hasLoaded;
    public bool isShown { get; private set; }

    List<BaseTween> tweenSet;
    System.Action completeCallback;
    int activeTweens;

    public bool isPlaying
    {
        get { return activeTweens > 0; }
    }

    void Awake()
    {
        LoadTweens();

        // Show and Hide set hasLoaded before activating the object, so if they run before Awake,
        // the Awake triggered by activation keeps their state and does not apply startShown.
        if (!hasLoaded) {
            if (startShown)
                ShowImmediate();
            else
                HideImmediate();
        }
    }

    void LoadTweens()
    {
        if (tweenSet == null) {
            tweenSet = new List<BaseTween>();
            foreach (var tween in tweens) {
                tweenSet.AddRange(tween.GetComponents<BaseTween>());
            }

            foreach (var tween in tweenSet) {
                // Only Once tweens end on their own, so only they are counted. The handlers are
                // attached after Stop and Reset so those calls leave activeTweens unchanged.
                // Stopping a tween that is not yet initialized also clears its playOnAwake.
                if (tween.mode == TweenMode.Once) {
                    tween.Stop();
                    tween.Reset();
                    tween.onTweenStart += Tween_onTweenStart;
                    tween.onTweenStop += Tween_onTweenStop;
                }
            }
        }
    }

    void Tween_onTweenStop()
    {
        activeTweens--;
        if (activeTweens == 0)
            FinishTween();
    }

    void Tween_onTweenStart()
    {
        activeTweens++;
    }

    public void ShowImmediate()
    {
        hasLoaded = true;

        gameObject.SetActive(true);

        if (tweenSet == null)
            LoadTweens();

        isShown = true;
        foreach (var tween in tweenSet) {
            // Reset(false) leaves the tween at its end values, which is the shown state.
            tween.Stop();
            tween.Reset(false);
        }

        FinishTween();
    }

    public void HideImmediate()
    {
        hasLoaded = true;

        gameObject.SetActive(true);

        if (tweenSet == null)
            LoadTweens();

        isShown = false;
        foreach (var tween in tweenSet) {
            tween.Stop();
            tween.Reset();
        }

        FinishTween();
    }

    public void Play()
    {
        HideImmediate();
        Show();
    }

    void FinishTween()
    {
        if (completeCallback != null) {
            // The callback is cleared before the call, so a callback that starts another Show or
            // Hide keeps its new callback. If tweens are still running afterwards, disabling waits
            // until they finish.
            var temp = completeCallback;
            completeCallback = null;

            temp();
            if (isPlaying)
                return;
        }

        if (!isShown && disableOnHide)
            gameObject.SetActive(false);
    }

    public void Show(System.Action complete = null)
    {
        hasLoaded = true;

        gameObject.SetActive(true);

        if (tweenSet == null)
            LoadTweens();

        isShown = true;
        if (tweenSet.Count == 0) {
            if (complete != null)
                complete();

            return;
        }

        completeCallback = complete;

        foreach (var tween in tweenSet) {
            // A tween playing backward is turned around and continues from its current time,
            // because Reverse's Play returns early on a playing tween; stopped tweens restart from
            // the beginning.
            if (tween.isPlaying && !tween.isForward) {
                tween.Reverse();
            } else if (!tween.isPlaying) {
                tween.ResetAndPlay();
            }
        }

        // Without Once tweens no stop event ever arrives, so completion runs at once.
        if (!tweenSet.Exists(t => t.mode == TweenMode.Once))
            FinishTween();
    }

    public void Hide(System.Action complete = null)
    {
        hasLoaded = true;

        gameObject.SetActive(true);

        if (tweenSet == null)
            LoadTweens();

        isShown = false;
        if (tweenSet.Count == 0) {
            if (complete != null)
                complete();

            return;
        }

        completeCallback = complete;

        foreach (var tween in tweenSet) {
            if (tween.isPlaying && tween.isForward) {
                tween.Reverse();
            } else if (!tween.isPlaying) {
                tween.ResetAndPlay(false);
            }
        }

        if (!tweenSet.Exists(t => t.mode == TweenMode.Once))
            FinishTween();
    }

    public void Toggle()
    {
        if (isShown)
            Hide();
        else
            Show();
    }
}
