/*
 * Shows one localized title-and-message dialog by enabling its canvas, and returns a new Guid for
 * each Show. Either button hides it, and Hide clears the id before calling the onClosed callback
 * passed to the latest Show. HideIfCurrent lets a caller close only the notification it opened, so
 * an outdated id cannot close a newer one. Awake hides the dialog at startup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Polyglot;
using UniRx;

public class NotificationDialog : MonoBehaviour
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button nextButton;
    [SerializeField] private Canvas canvas;

    [SerializeField] private LocalizedTextMeshProUGUI title;
    [SerializeField] private LocalizedTextMeshProUGUI message;

    [SerializeField] private GameObject interactionBlocker;

    /// <summary>
    /// Replaced on every Show, so calling Show again before closing drops the earlier callback.
    /// </summary>
    private Action onClosed;
    private Guid currentNotificationId;

    public Button CloseButton => closeButton;
    public Button NextButton => nextButton;

    protected void Awake()
    {
        Hide();
    }

    private void Start()
    {
        Subscribe();
    }

    public Guid Show(string titleKey, string messageKey, bool allowClose = true, bool allowContinue = false, Action onClosed = null, bool isModal = true)
    {
        this.onClosed = onClosed;

        canvas.enabled = true;

        title.Key = titleKey;
        message.Key = messageKey;

        closeButton.gameObject.SetActive(allowClose);
        nextButton.gameObject.SetActive(allowContinue);

		// The blocker is optional. When it is assigned, it is active only for modal dialogs.
		if(interactionBlocker)
        {
	        interactionBlocker.SetActive(isModal);	   
		}

        // The caller keeps this id to pass to HideIfCurrent later.
        return currentNotificationId = Guid.NewGuid();
    }

    private void Subscribe()
    {
        // AddTo ties both subscriptions to this object's lifetime; the two buttons behave the
        // same.
        closeButton.OnClickAsObservable().Subscribe(_ =>
        {
            Hide();
        }).AddTo(this);

        nextButton.OnClickAsObservable().Subscribe(_ =>
        {
            Hide();
        }).AddTo(this);
    }

    public void Hide()
    {
        canvas.enabled = false;

        // The id is cleared before the callback, which may show the next notification.
        currentNotificationId = default(Guid);
        onClosed?.Invoke();
    }

    public bool HideIfCurrent(Guid guid)
    {
        if (currentNotificationId == guid)
        {
            Hide();
            return true;
        }

        return false;
    }
}
