/*
 * Runs every playing BaseTween from one persistent object, which is created on the first Play.
 * Tweens are kept in a doubly linked list for each update type, with the list heads in startNodes.
 * Play pushes a node at the head and Stop unlinks it. Each Update, FixedUpdate and LateUpdate
 * walks its own list and passes each tween the scaled or unscaled delta.
 */
using System.Collections.Generic;
using UnityEngine;

public class TweenManager : MonoBehaviour
{
    public int tweenCount;

    static TweenManager _instance;

    static void CreateInstance()
    {
        _instance = new GameObject().AddComponent<TweenManager>();
        _instance.name = "TweenManager";
    }

    void Awake()
    {
        // AddComponent in CreateInstance runs this Awake while _instance is still null, so the
        // created object survives; any other copy destroys itself.
        if (_instance != null && _instance != this) {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);

        tweenCount = 0;
    }

    void Update()
    {
        DoUpdate(BaseTween.UpdateType.Update, Time.deltaTime, Time.unscaledDeltaTime);
    }

    void FixedUpdate()
    {
        DoUpdate(BaseTween.UpdateType.FixedUpdate, Time.fixedDeltaTime, Time.fixedUnscaledDeltaTime);
    }

    void LateUpdate()
    {
        DoUpdate(BaseTween.UpdateType.LateUpdate, Time.deltaTime, Time.unscaledDeltaTime);
    }

    public class TweenNode
    {
        public BaseTween tween;
        public BaseTween.UpdateType updateType;
        public TweenNode next;
        public TweenNode prev;
    }

    Dictionary<int, TweenNode> startNodes = new Dictionary<int, TweenNode>();

    void DoUpdate(BaseTween.UpdateType updateType, float deltaTime, float unscaledDeltaTime)
    {
        TweenNode node;
        if (!startNodes.TryGetValue((int)updateType, out node)) {
            return;
        }

        if (node == null)
            return;

        while (node != null) {
            // The next node is read after UpdateTween, and Stop leaves the removed node's next
            // link intact, so a tween that stops during its own update does not cut the walk
            // short. Nodes added during the walk go to the head and are first updated on the next
            // call.
            node.tween.UpdateTween((node.tween.ignoreTimeScale)?unscaledDeltaTime:deltaTime);
            node = node.next;
        }
    }

    void OnDestroy()
    {
        if (_instance != this)
            return;

        _instance = null;
    }

    public static TweenNode Play(BaseTween tween)
    {
        if (_instance == null)
            CreateInstance();

        TweenNode node = new TweenNode();

        TweenNode startNode;
        _instance.startNodes.TryGetValue((int)tween.updateType, out startNode);
        node.next = startNode;
        node.updateType = tween.updateType;
        node.tween = tween;
        if (startNode != null)
            startNode.prev = node;
        _instance.startNodes[(int)node.updateType] = node;

        _instance.tweenCount++;
        return node;
    }

    public static void Stop(TweenNode node)
    {
        if (_instance == null)
            return;

        // The indexer finds the key because Play created an entry for this update type when it
        // added the node.
        if (node == _instance.startNodes[(int)node.updateType])
            _instance.startNodes[(int)node.updateType] = node.next;

        if (node.prev != null)
            node.prev.next = node.next;
        if (node.next != null)
            node.next.prev = node.prev;

        _instance.tweenCount--;
    }
}
