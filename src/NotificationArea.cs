/*
 * Shows pending notifications in a fixed pool of stub objects, stacked top-down in slots. Stubs
 * come from the pool as they are added and report back through onRemoved when they close. The
 * remaining stubs then shift up, and if the pool had been full, pending notifications are fetched
 * again. A tap-hint animation repeats while notifications are visible and the user has not yet
 * interacted.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationArea : MonoBehaviour
{
    /// <summary>
    /// Every NotificationStub under Root, inactive ones included; its length caps how many
    /// notifications can show at once.
    /// </summary>
    NotificationStub[] notifications;
    /// <summary>
    /// Visible stubs in slot order; a stub's list index is its vertical slot.
    /// </summary>
    List<NotificationStub> stubsShown;
    Animator tapHint;
    bool userInteracted;
    float timeSinceNotificationAppeared;

    void Awake()
    {
        notifications = transform.Find("Root").GetComponentsInChildren<NotificationStub>(true);
        stubsShown = new List<NotificationStub>(notifications.Length);
        tapHint = GetComponent<Animator>();
    }

    void Start()
    {
        foreach (NotificationStub stub in notifications)
        {
            stub.gameObject.SetActive(false);
            stub.onRemoved += OnStubRemoved;
            stub.onSelected += OnStubSelected;
        }
        CheckNotifications();
    }

    void OnEnable()
    {
        DraranorMessages.notificationAdded += OnNotificationAdded;
    }

    void OnDisable()
    {
        DraranorMessages.notificationAdded -= OnNotificationAdded;
    }

    void Update()
    {
        UpdateHint();
    }

    void UpdateHint()
    {
        // Uses unscaled time, so the hint keeps firing while time scale is zero; the first removal
        // or selection stops it for the rest of this component's life.
        if (stubsShown.Count == 0 || userInteracted) return;
        timeSinceNotificationAppeared += Time.unscaledDeltaTime;
        if (timeSinceNotificationAppeared > 7.0f)
        {
            timeSinceNotificationAppeared = 0f;
            tapHint.SetTrigger("ShowHint");
        }
    }

    NotificationStub FindStubForNotification(DraranorMessages.Notification notification)
    {
        return Array.Find(notifications, stub => stub.notification == notification);
    }

    //retrieving the notifications is what notifies the system that the local notifications have been handled
    //we should only retrieve them if the system is ready to handle them
    void CheckNotifications()
    {
        // This local hides the pool field; FindStubForNotification still searches the pool.
        var notifications = DraranorMessages.GetNotifications();
        if (notifications == null) return;
        // Nothing is shown until the games-played count reaches 2.
        if (AppsflyerManager.GamePlayed < 2) return;

        List<DraranorMessages.Notification> playSoundNotifications = new List<DraranorMessages.Notification>();
       
        foreach (var note in notifications)
        {
            if(note.id.Contains("PLAY_"))
                playSoundNotifications.Add(note);
        }

        // At most one notification whose id contains PLAY_ is shown, picked at random, and only if
        // none of them is already on screen.
        if (playSoundNotifications.Count > 0 && !playSoundNotifications.Exists(n => FindStubForNotification(n) != null))
        {
            var addSound = playSoundNotifications[UnityEngine.Random.Range(0, playSoundNotifications.Count)];
            AddStub(addSound);
        }

        foreach (var note in notifications)
        {
            if (FindStubForNotification(note) != null) continue;
            if (note.id.Contains("PLAY_"))
                continue;
            var stub = AddStub(note);
            // A null stub means every pool stub is active, so the remaining notifications are left
            // until a slot frees.
            if (stub == null) break;
        }
    }

    void OnNotificationAdded(DraranorMessages.Notification notification)
    {
        // The this != null test catches a destroyed component still attached to the static event;
        // while the area is inactive, this handler shows nothing.
        if (this != null && isActiveAndEnabled) AddStub(notification);
    }

    void SetStubPosition(NotificationStub stub, int slot)
    {
        RectTransform rect = stub.transform as RectTransform;
        float height = rect.sizeDelta.y;
        // Slots are measured from the top edge to each stub's centre: with a height of 80, slot 0
        // sits at -40 and slot 1 at -120.
        float newY = height / 2f + (height * slot);
        rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -newY);
    }

    NotificationStub AddStub(DraranorMessages.Notification notification)
    {
        NotificationStub stub = Array.Find(notifications, ns => !ns.gameObject.activeSelf);
        if (stub != null)
        {
            SetStubPosition(stub, stubsShown.Count);
            stubsShown.Add(stub);
            stub.Show(notification);
        }
        return stub;
    }

    void OnStubRemoved(NotificationStub stub)
    {
        userInteracted = true;

        // This has to be read before removal: with a pool of 3 and 3 shown, closing one frees the
        // first slot in a while, so pending notifications are checked again.
        bool wasFull = stubsShown.Count == notifications.Length;
        int removedIndex = stubsShown.IndexOf(stub);
        stubsShown.RemoveAt(removedIndex);

        //shift the other notifications one slot up
        for (; removedIndex < stubsShown.Count; removedIndex++)
        {
            SetStubPosition(stubsShown[removedIndex], removedIndex);
        }

        //notification area was full previously, check for notifications now
        if (wasFull) CheckNotifications();
    }

    void OnStubSelected(NotificationStub stub)
    {
        userInteracted = true;
    }

    public void EnableInteraction(bool enable)
    {
        foreach (var stub in notifications)
        {
            stub.EnableInteraction(enable);
        }
    }
}
