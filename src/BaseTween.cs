/*
 * Drives a value along curve from 0 to 1 over duration seconds and passes the result to a subclass
 * through Apply. Play registers the tween with TweenManager, which calls UpdateTween every frame
 * of the chosen update type. UpdateTime moves time forward or backward according to direction,
 * handles the end according to mode, and applies curve(time / duration). Each public entry point
 * calls Init lazily, and Init runs OnInit, so subclasses can cache components before the first
 * Apply.
 */
using UnityEngine;

public abstract class BaseTween : MonoBehaviour
{
    public bool ignoreTimeScale;
    public TweenMode mode = TweenMode.Once;

    public UpdateType updateType = UpdateType.Update;
    public enum UpdateType
    {
        Update = 1,
        LateUpdate = 2,
        FixedUpdate = 3,
    }

    /// <summary>
    /// Seconds into the tween, kept within 0..duration by the end handling in UpdateTime; progress
    /// and the isAt checks read it.
    /// </summary>
    float time;

    public float duration = 1;
    [Range(0, 1)]
    public float startTime;
    public bool randomStart;

    public bool playOnAwake = true;
    public bool resetOnDisable = true;
    public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

    bool isInit;
    TweenManager.TweenNode tweenNode;
    bool _isPlaying;
    bool _isForward;

    public bool isPlaying
    {
        get { return _isPlaying; }
    }
    public bool isForward
    {
        get { return _isForward; }
    }
    public float progress
    {
        get
        {
            if (duration <= 0)
                return 0;
            return time / duration;
        }
    }
    public bool isAtEnd
    {
        // Exact comparison works because Once mode clamps time to exactly duration or 0 at the
        // end, and Reset(false) assigns duration directly.
        get { return time == duration; }
    }
    public bool isAtBeginning
    {
        get { return time == 0; }
    }
    public bool isComplete
    {
        get { return (isAtEnd && _isForward) || (isAtBeginning && !_isForward); }
    }

    void Init()
    {
        if (!isInit) {
            isInit = true;
            _isPlaying = false;
            _isForward = true;
            OnInit();
        }
    }

    public void UpdateTween(float deltaTime)
    {
        if (!isInit)
            Init();

        UpdateTime(deltaTime);
    }

    public void SetProgress(float progress)
    {
        if (!isInit)
            Init();

        Apply(curve.Evaluate(progress));
    }

    void UpdateTime(float deltaTime = 0)
    {
        if (!isInit)
            return;
        if (duration <= 0)
            return;

        // Backward tweens subtract the delta, so one time value serves both directions.
        if (!_isForward)
            deltaTime = -deltaTime;

        time += deltaTime;

        bool shouldEnd = false;
        if (_isForward && time >= duration) {
            shouldEnd = true;
        } else if (!_isForward && time <= 0) {
            shouldEnd = true;
        }

        if (shouldEnd) {
            switch (mode) {
                case TweenMode.Once:
                    time = _isForward ? duration : 0;
                    Stop();
                    break;
                case TweenMode.Loop:
                    // Wraps time into 0..duration in either direction: with duration 1, time 1.2
                    // becomes 0.2 and time -0.3 becomes 0.7.
                    time = (time % duration + duration) % duration;
                    break;
                case TweenMode.PingPong:
                    // Mirrors the overshoot back inside the range: forward with duration 1 and
                    // time 1.2 gives 0.8, and backward at -0.3 gives 0.3. Reverse then flips
                    // direction, and its Play returns early because the tween is still playing.
                    time %= duration;
                    if (_isForward)
                        time = duration - time;
                    else
                        time = -time;
                    Reverse();
                    break;
                default:
                    break;
            }
        }

        // Runs after every branch, so a Once tween applies its exact end value on the same step
        // that stops it.
        var t = curve.Evaluate(time / duration);
        Apply(t);
    }

    public void Play()
    {
        if (!isInit)
            Init();

        if (_isPlaying)
            return;

        if (randomStart) {
            time = UnityEngine.Random.Range(0, duration);
        } else {
            // With duration 2 and startTime 0.25, a forward start is at 0.5 seconds; a backward
            // start is at the end.
            time = _isForward ? startTime * duration : duration;
        }

        _isPlaying = true;
        // The returned node is kept so Stop can unlink it without searching the manager's list.
        tweenNode = TweenManager.Play(this);

        if (onTweenStart != null)
            onTweenStart();
    }

    public void Stop()
    {
        // Before Init, Stop clears playOnAwake so the later OnEnable does not start the tween;
        // TweenSet.LoadTweens stops tweens in this way during its Awake.
        if (!isInit && playOnAwake)
            playOnAwake = false;
        if (!isInit)
            Init();

        if (!_isPlaying)
            return;

        _isPlaying = false;
        TweenManager.Stop(tweenNode);
        tweenNode = null;

        if (onTweenStop != null)
            onTweenStop();
    }

    /// <summary>
    /// Flips direction and starts playing if stopped, which resets time from startTime, or from the
    /// end when running backwards.
    /// </summary>
    public void Reverse()
    {
        _isForward = !_isForward;
        Play();
    }

    public void Reset(bool beginning = true)
    {
        if (!isInit)
            Init();
        if (beginning) {
            time = startTime * duration;
            _isForward = true;
        } else {
            time = duration;
            _isForward = false;
        }
        // A zero delta applies the reset position without advancing time; Init must already have
        // run, or UpdateTime returns without applying anything.
        UpdateTime();
    }

    public void ResetAndPlay(bool beginning = true)
    {
        Reset(beginning);
        Play();
    }

    public event System.Action onTweenStart;

    public event System.Action onTweenStop;

    void OnEnable()
    {
        if (playOnAwake)
            Play();
    }

    void OnDisable()
    {
        // Reset runs before Stop, so a disabled object is left at its start values and is then
        // removed from the manager.
        if (resetOnDisable)
            Reset();
        if (_isPlaying)
            Stop();
    }

    protected virtual void OnInit()
    {
        //Empty by design
    }

    protected abstract void Apply(float value);
}
