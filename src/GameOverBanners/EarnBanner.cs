/*
 * Drives a reward banner with two states: a ready state showing the coins on offer and a reward
 * state showing the amount earned. The constructor finds the child objects under the given
 * transform. It hooks the banner's button to disable itself and then call the supplied action when
 * the manager reports a reward video is available. UpdateBanner keeps the banner while either
 * state applies and otherwise removes it through the caller's callback. SetEarnt switches to the
 * reward state, and ShowBanner shows the banner and re-enables the button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GameOverBanners
{
    class EarnBanner
    {
        private GameObject earnReadyRoot;
        private GameObject earnClaimRoot;
        private Text earnReadyAmount;
        private Text earnRewardAmount;
        private Button earnClaimButton;

        public Transform earnBanner { get; private set; }
        /// <summary>
        /// Expects children named Reward, Reward/Text, Ready and Ready/Coin/Text and a Button on
        /// the transform itself; Find returns null for a missing child, so construction throws if
        /// one is absent.
        /// </summary>
        public EarnBanner(Transform xform, System.Action onClick)
        {
            earnBanner = xform;

            earnClaimRoot = earnBanner.Find("Reward").gameObject;
            earnRewardAmount = earnBanner.Find("Reward/Text").GetComponent<Text>();

            earnReadyRoot = earnBanner.Find("Ready").gameObject;
            earnReadyAmount = earnBanner.Find("Ready/Coin/Text").GetComponent<Text>();

            earnClaimButton = earnBanner.GetComponent<Button>();
            this.earnClaimButton.onClick.AddListener(() =>
            {
                // Disabled before the check so a second tap cannot start another video; ShowBanner
                // enables it again.
                earnClaimButton.interactable = false;
                if (EvreToManager.Instance.IsRewardVideoAvailable)
                    onClick();
            });
        }

        /// <summary>
        /// Hides the ready state before showing the reward state so only one of the two is visible.
        /// </summary>
        public void SetEarnt(Action<Transform> ShowBanner, int rewardAmount)
        {
            earnReadyRoot.SetActive(false);
            earnRewardAmount.text = Translation.Format("gameoverscreen.adreward", rewardAmount);
            earnClaimRoot.SetActive(true);
            ShowBanner(earnBanner);
        }

        /// <summary>
        /// Returns true while the banner stays: always once the reward state is showing, otherwise
        /// only when a video is available and expectedResult is above zero, e.g. 0 coins removes
        /// the banner.
        /// </summary>
        public bool UpdateBanner(Action<Transform> RemoveBanner, string placement, int expectedResult)
        {
            if (earnClaimRoot.activeSelf)
                return true;

            int coinCount = expectedResult;
            if (EvreToManager.Instance.IsRewardVideoAvailable && coinCount > 0)
            {
                earnReadyAmount.text = coinCount.ToString();
                return true;
            }
            else
            {
                RemoveBanner(earnBanner);
                return false;
            }
        }

        public void ShowBanner(Action<Transform> ShowBanner)
        {
            ShowBanner(earnBanner);
            earnClaimButton.interactable = true;
        }
    }
}
