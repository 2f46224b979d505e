/*
 * Runs a game-over revive offer: Show stores three caller callbacks, opens the dialog with the
 * best and current distances, and shows a native container at the screen bottom. Revive runs the
 * video callback; continue runs its callback and plays the hide animation, and OnHidePlayed then
 * runs the hide callback and deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewReviveDialog : MonoBehaviour {
    [SerializeField] Button btnRevive;
    [SerializeField] Button btnContinue;
    [SerializeField] Text textHighScore;
    [SerializeField] Text textCurrentDistance;
    [SerializeField] NativeContainer native;
    [SerializeField] Keys keys;

    System.Action onShow, onContinue, onHide;

    void Start() {
        btnRevive.onClick.AddListener(OnReviveClick);
        btnContinue.onClick.AddListener(OnContinueClick);
    }

    public void Show(System.Action showVideo, System.Action continueGame, System.Action onHide) {
        onShow = showVideo;
        onContinue = continueGame;
        this.onHide = onHide;

        this.gameObject.SetActive(true);
        GetComponent<Animator>().Play("NewReviveShow");

        textHighScore.text = GameData.GetTravelledDistanceMax().ToString("F0");
        textCurrentDistance.text = GameOverScreen.cachedDistance.ToString("F0");

        keys.UpdateKeyImages();
        native.SetScreenBottom();
        native.Show(null);

        // Without a reward video only revive is hidden, so continue keeps whatever active state it
        // had; with one, continue appears 2.5 seconds later.
        if (EvreToManager.Instance.IsRewardVideoAvailable) {
            btnRevive.gameObject.SetActive(true);
            btnContinue.gameObject.SetActive(false);
            // Invoke finds the method by this name string, so renaming ShowContinueBtn silently
            // breaks it.
            Invoke("ShowContinueBtn", 2.5f);
        } else {
            btnRevive.gameObject.SetActive(false);
        }
    }

    void OnDisable() {

    }

    void OnHidePlayed() {
        if (onHide != null) {
            onHide();
        }
        Invoke("Hide", 0.2f);
    }

    void Hide() {
        this.gameObject.SetActive(false);
    }

    void ShowContinueBtn() {
        btnContinue.gameObject.SetActive(true);
    }

    public void OnReviveClick() {
        if (onShow != null) {
            onShow();
        }
        // Only the native container is hidden here; the dialog itself stays active.
        native.Hide(null);
    }

    public void OnContinueClick() {
        if (onContinue != null) {
            onContinue();
        }
        GetComponent<CanvasGroup>().alpha = 1;
        GetComponent<Animator>().Play("NewReviveHide");
    }
}
