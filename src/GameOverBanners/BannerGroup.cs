/*
 * Fills banner slots by walking a list of banners in a rotating order that picks up where the
 * previous call stopped. Setup stores the transforms and builds an array of indices that sets the
 * visiting order. EvaluateBannerGroup walks that array from lastBanner, asks the caller's
 * eligibility check about each banner, and passes eligible ones to the caller's add callback. When
 * the walk wraps back to the start, the order is reshuffled for groups of more than two banners.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameOverBanners
{
    class BannerGroup
    {
        public Transform[] rotatingBanners;
        public int[] rotatingBannersIters;
        public int lastBanner = 0;

        public void Setup(List<Transform> bannersList)
        {
            rotatingBanners = bannersList.ToArray();
            // The order array and position are rebuilt only when the banner count changes, so
            // repeated Setup calls with the same count keep the rotation position; e.g. three
            // banners start with order [0,1,2].
            if (rotatingBannersIters == null || rotatingBannersIters.Length != rotatingBanners.Length)
            {
                lastBanner = 0;
                rotatingBannersIters = new int[rotatingBanners.Length];
                for (int i = 0; i < rotatingBanners.Length; i++)
                    rotatingBannersIters[i] = i;
            }
        }

        /// <summary>
        /// Returns the updated slot count. A bannersToFill of -1 means no limit other than
        /// NUM_BANNER_SLOTS; any other value stops the walk once that many banners have been added.
        /// </summary>
        public int EvaluateBannerGroup(int bannerCountThusFar, int bannersToFill, int NUM_BANNER_SLOTS, Func<Transform, bool> elibilityCheck, Action<Transform> addBanner)
        {
            int startingBanner = lastBanner;

            while (bannerCountThusFar < NUM_BANNER_SLOTS)
            {
                var banner = rotatingBanners[rotatingBannersIters[lastBanner]];

                if (elibilityCheck(banner))
                {
                    addBanner(banner);
                    bannerCountThusFar++;
                    if (bannersToFill != -1)
                        bannersToFill--;
                }

                // Advances and wraps, e.g. with three banners position 2 becomes 0; the walk also
                // stops after one full lap back to startingBanner, so a group with no eligible
                // banner ends instead of looping.
                lastBanner = (lastBanner + 1) % rotatingBannersIters.Length;

                if (lastBanner == 0 && rotatingBanners.Length > 2)
                {
                    // Each position is swapped with a random one; groups of one or two banners
                    // keep their order.
                    System.Random rand = new System.Random();
                    //Shuffle
                    for (var i = 0; i < rotatingBannersIters.Length; i++)
                    {
                        int randomIndex = rand.Next(0, rotatingBannersIters.Length);
                        int temp = rotatingBannersIters[i];
                        rotatingBannersIters[i] = rotatingBannersIters[randomIndex];
                        rotatingBannersIters[randomIndex] = temp;
                    }
                }

                //Prevent infinite loops if no more banners are ready
                if ((startingBanner == lastBanner) || bannersToFill == 0)
                    break;
            }

            return bannerCountThusFar;
        }
    }
}
