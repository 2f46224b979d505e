/*
 * Shows a logo splash and loads the next scene after two seconds. If the policy has not been
 * agreed to, the object survives the scene change so its Update can fade in the policy window once
 * the policy scene is active. Agreement is stored in PlayerPrefs; when given through the button,
 * the object is deactivated and destroyed. PlayVideo is a coroutine that plays the clip while
 * loading the next scene in the background, holds activation until the clip ends, then spins a
 * loading indicator.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
namespace WelraRia {
    /// <summary>
    /// Show the logo splash and load the next scene after a short delay.
    /// Until the policy is agreed, the policy window is shown in the policy scene.
    /// </summary>
    [RequireComponent(typeof(VideoPlayer))]
    public class ValvalioVideoSplash : MonoBehaviour {
        /// <summary>
        /// PlayerPrefs key whose value 1 records agreement; any other value, or none, counts as not
        /// agreed.
        /// </summary>
        private const string M_AGREE_KEY = "policy_agreed";
        [HideInInspector]
        public string nextSceneName = "";
        [HideInInspector]
        public string showPolicySceneName = "";
        /// <summary>
        /// When set, the policy counts as agreed without anything being written to PlayerPrefs.
        /// </summary>
        [SerializeField]
        private bool forceAgree = false;
        [SerializeField]
        private bool isShowLoadingWindow;
        [SerializeField]
        private GameObject videoTexture;
        [SerializeField]
        private GameObject policyWindow;
        [SerializeField]
        private Button buttonAgree;
        [SerializeField]
        private GameObject loadingWindow;
        [SerializeField]
        private Image spinningHandle;
        [SerializeField]
        private Text textHealthTips;
        [SerializeField]
        private Image logo;
        // Video player
        private VideoPlayer m_videoPlayer;
        // Loads next scene asyncronously
        private AsyncOperation m_loadScene;
        private CanvasGroup policyCanvasGroup;
        private WaitForFixedUpdate fixedUpdateYield;
        private WaitForSeconds spinUpdateYield;
        /// <summary>
        /// Fade progress of the policy window from 0 to 1; it is never reset, so the fade runs once
        /// per object.
        /// </summary>
        private float alphaLerp = 0;
        private bool agreeFlag;

        void Awake() {
            fixedUpdateYield = new WaitForFixedUpdate();
            spinUpdateYield = new WaitForSeconds(0.1f);
            policyCanvasGroup = policyWindow.GetComponent<CanvasGroup>();
            m_videoPlayer = GetComponent<VideoPlayer>();
            // Force first frame and stop
            m_videoPlayer.frame = -1;

            //if we are not at Chinese language, then disable health tips
            if (Application.systemLanguage != SystemLanguage.ChineseSimplified) {
                textHealthTips.gameObject.SetActive(false);
            }
            buttonAgree.onClick.AddListener(ButtonAgreeClick);
        }

        void Start() {
            //检查是否已经查看过我们的protocol
            agreeFlag = PlayerPrefs.GetInt(M_AGREE_KEY, 0) == 1 || forceAgree;

            // Kept across the scene load only when not agreed, because this object's Update is
            // what shows the policy window in the policy scene.
            if (!agreeFlag) {
                DontDestroyOnLoad(gameObject);
            }

            // Invoke looks the method up by name, so the string must match LoadNextScene; two
            // seconds is the splash time.
            Invoke("LoadNextScene", 2f);
        }

        void Update() {
            // Polled every frame; the window fades in only while the policy scene is active and
            // agreement is missing.
            if (SceneManager.GetActiveScene().name == showPolicySceneName) {
                if (loadingWindow.activeSelf) {
                    loadingWindow.SetActive(false);
                }

                // Do not run if already agreed
                if (agreeFlag) return;

                ShowPolicyWindow();
            }
        }

        /// <summary>
        /// LoadScene completes in the next frame, and the logo is hidden so it does not stay on
        /// screen when this object survives into the loaded scene.
        /// </summary>
        void LoadNextScene() {
            SceneManager.LoadScene(nextSceneName);
            logo.gameObject.SetActive(false);
        }

        IEnumerator PlayVideo() {
            m_videoPlayer.Play();
            //must wait for one frame because IL2CPP initializes isPlaying
            //on the main thread
            yield return null;
            // playedTime counts frame time rather than reading the player. Once it reaches the
            // clip length it stops growing, so the loop keeps polling each frame until the loaded
            // scene takes over or the policy scene is found; e.g. a 3 s clip at 60 fps gets there
            // in about 180 frames.
            float playedTime = 0;
            double totalTime = m_videoPlayer.clip.length;

            m_loadScene = SceneManager.LoadSceneAsync(nextSceneName);
            // Activation is held so the scene loads during playback; Unity stops progress at 0.9
            // until activation is allowed, which is the threshold checked below.
            m_loadScene.allowSceneActivation = false;

            while (playedTime <= (totalTime + 1)) {
                if (SceneManager.GetActiveScene().name == showPolicySceneName) {
                    if (loadingWindow.activeSelf) {
                        loadingWindow.SetActive(false);
                    }

                    // Do not run if already agreed
                    if (agreeFlag) yield break;

                    ShowPolicyWindow();
                } else if (playedTime >= totalTime) {
                    if (videoTexture.activeSelf) {
                        videoTexture.SetActive(false);
                    }
                    //scene is ready, load it
                    if (m_loadScene.progress >= 0.9f) {
                        m_loadScene.allowSceneActivation = true;
                    }
                    textHealthTips.gameObject.SetActive(false);
                    ShowLoadingScreen();
                } else {
                    playedTime += Time.deltaTime;
                }

                yield return null;
            }
        }

        void ShowLoadingScreen() {
            if (!isShowLoadingWindow) return;

            if (!loadingWindow.activeSelf) {
                loadingWindow.SetActive(true);
            }
            // Turns the handle 30 degrees clockwise per call; PlayVideo calls it once per frame,
            // so the spin speed follows the frame rate.
            spinningHandle.transform.Rotate(0, 0, -30f);
        }

        void ShowPolicyWindow() {
            if (!policyWindow.activeSelf) {
                policyCanvasGroup.alpha = 0;
                policyWindow.SetActive(true);
            }

            // alphaLerp grows by 4 × fixedDeltaTime per call, e.g. 0.08 with the default 0.02
            // step, so full opacity is reached on the 13th call.
            if (alphaLerp >= 1) return;

            alphaLerp += 4f * Time.fixedDeltaTime;
            policyCanvasGroup.alpha = Mathf.Lerp(0, 1, alphaLerp);
        }

        /// <summary>
        /// Saves agreement so later launches skip the policy, then deactivates and destroys this
        /// object, ending its Update checks.
        /// </summary>
        public void ButtonAgreeClick() {
            agreeFlag = true;
            PlayerPrefs.SetInt(M_AGREE_KEY, 1);
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }
}
