/*
 * Displays a single notification in a pooled stub. Show subscribes to the notification's onRemove,
 * and removal plays the Dismiss trigger or, if the stub is not active, hides it at once. OnDisable
 * with no notification attached resets the images and raises onRemoved, which lets the owning area
 * free the slot. Tapping the body or the close button forwards to the notification's callbacks and
 * may remove it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class NotificationStub : MonoBehaviour
{
    Image image;
    Image sdfImage;
    Image currentImage;
    Text message;
    Text tapMessage;
    Button stubButton;
    Button dismissButton;
    Animator anim;
    Sprite defaultImageSprite;
    [NonSerialized] public DraranorMessages.Notification notification;

    public event System.Action<NotificationStub> onRemoved;
    public event System.Action<NotificationStub> onSelected;

    void Awake()
    {
        anim = GetComponent<Animator>();
        Transform root = transform.Find("Root");
        image = root.Find("Image").GetComponent<Image>();
        defaultImageSprite = image.sprite;
        sdfImage = root.Find("SDFImage").GetComponent<SdfImage>();
        message = root.Find("Text").GetComponent<Text>();
        tapMessage = root.Find("TapText").GetComponent<Text>();
        stubButton = root.GetComponent<Button>();
        dismissButton = root.Find("Close").GetComponent<Button>();
        stubButton.onClick.AddListener(OnSelected);
        dismissButton.onClick.AddListener(Dismiss);
    }

    void OnDestroy()
    {
        // Detaches from a notification still attached so its onRemove does not call into a
        // destroyed stub.
        if (notification != null) notification.onRemove -= OnNotificationRemoved;
    }

    public void Show(DraranorMessages.Notification note)
    {
        notification = note;

        bool useSDFImage = notification.icon.sdf;
        currentImage = useSDFImage ? sdfImage : image;
        currentImage.color = notification.icon.color;
        // Both images stay hidden until the icon is resolved, so a sprite left from an earlier
        // notification is not shown while loading.
        sdfImage.enabled = false;
        image.enabled = false;
        message.text = notification.GetTitle();
        tapMessage.text = notification.GetSubTitle();
        // Persistent notifications get no close button, and Dismiss also refuses them.
        dismissButton.gameObject.SetActive(!notification.persist);
        notification.onRemove += OnNotificationRemoved;

        gameObject.SetActive(true);

        anim.ResetTrigger("Dismiss");
        anim.SetTrigger("Appear");
        if (!string.IsNullOrEmpty(notification.icon.url))
        {
            DraranorMessages.imageCache.FetchSprite(notification.icon.url, (sprite) =>
            {
                // The fetch can finish after the stub is destroyed or reused for a different
                // notification; comparing with the captured note drops those stale results.
                if (this == null || notification != note) return;

                if (sprite != null) currentImage.sprite = sprite;
                currentImage.enabled = true;
            });
        }
        else image.enabled = true;

        if (note.onShown != null) note.onShown.Invoke();
    }

    void OnNotificationRemoved()
    {
        if (this == null) return;

        // Cleared before OnDisable runs so its early return does not trigger and onRemoved is
        // raised.
        if (notification != null) notification.onRemove -= OnNotificationRemoved;
        notification = null;

        if (isActiveAndEnabled)
        {
            anim.SetTrigger("Dismiss");
        }
        else
        {
            gameObject.SetActive(false);
            OnDisable();
        }
    }

    void Dismiss()
    {
        // Ignored when nothing is attached or the notification is persistent.
        if (notification == null || notification.persist) return;
        if (notification.onDismiss != null) notification.onDismiss.Invoke();
        DraranorMessages.RemoveNotification(notification.id);
    }

    void OnSelected()
    {
        if (onSelected != null) onSelected.Invoke(this);
        if (notification == null) return;
        if (notification.onTap != null) notification.onTap.Invoke();
        // autoCancel notifications are removed once tapped; others stay on screen.
        if (notification.autoCancel) DraranorMessages.RemoveNotification(notification.id);
    }
    void OnDisable()
    {
        // Being disabled while a notification is still attached, such as when a parent is hidden,
        // does not count as removal.
        if (notification != null) return;
        image.sprite = defaultImageSprite;
        sdfImage.sprite = null;
        if (onRemoved != null) onRemoved.Invoke(this);
    }

    public void EnableInteraction(bool enable)
    {
        stubButton.interactable = dismissButton.interactable = enable;
    }
}
