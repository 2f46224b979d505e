using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using Random = System.Random;


public class BannerSystem : MonoBehaviour
{
	// internal config
	private const int NUM_BANNER_SLOTS = 3;
	
	/// <summary>
	/// The first NUM_BANNER_SLOTS children of this object are the slots, in order; "Banners" must
	/// come after them.
	/// </summary>
	private Transform[] bannerSlots = new Transform[NUM_BANNER_SLOTS];
	
	/// <summary>
	/// The groups are static, so their shuffle order and position carry over between instances and
	/// fills.
	/// </summary>
	private static BannerGroup earnBannerGroup = new BannerGroup();
	private static BannerGroup spendBannerGroup = new BannerGroup();
	private static BannerGroup promoBannerGroup = new BannerGroup();
	
	public float bannerSequenceDelay = 0.15f;
	
	// banner system config
	private static Transform bannerRoot;

	private List<Banner> earn = new List<Banner>();
	private List<Banner> spend = new List<Banner>();
	private List<Banner> promo = new List<Banner>();
	
	public enum BannerType {
		Earn,
		Spend,
		Promo
	}
	
	
	// convenience
	private Transform coinAdBlingRoot;
	/// <summary>
	/// Static and recreated in each Awake; Banner's constructor reads the static bannerRoot, so
	/// Awake must run before any AddBanner call.
	/// </summary>
	private static Dictionary<string, Banner> banners;
	
	// internal
	private bool setup;
	
	public void Awake()
	{
		if (setup) {
			return;
		}
		
		for (int i=0; i<NUM_BANNER_SLOTS; i++) {
			bannerSlots[i] = transform.GetChild(i);
		}
		
		bannerRoot = transform.Find("Banners");
		banners = new Dictionary<string, Banner>();
		
		setup = true;
	}
	
	public Banner AddBanner(BannerType type, string ID, Action onClick = null, Func<Banner, bool> isEligible = null)
	{
		var bnr = new Banner(ID, onClick, isEligible);
		switch (type) {
		case BannerType.Earn:
			earn.Add(bnr);
			break;
		case BannerType.Spend:
			spend.Add(bnr);
			break;
		case BannerType.Promo:
			promo.Add(bnr);
			break;
		}
		
		// A repeated ID replaces the dictionary entry but stays in the type list, and both Banner
		// objects add a listener to the same button.
		banners[ID] = bnr;
		return bnr;
	}

	public Banner AddBanner(BannerType type, string ID, Action onClick = null, Func<Banner, bool> isEligible = null, Action onTrackingShow = null)
	{
		var bnr = new Banner(ID, onClick, isEligible);
		switch (type) {
		case BannerType.Earn:
			earn.Add(bnr);
			break;
		case BannerType.Spend:
			spend.Add(bnr);
			break;
		case BannerType.Promo:
			promo.Add(bnr);
			break;
		}
		
		bnr.onAdjustTrackingShow = onTrackingShow;
		banners[ID] = bnr;
		return bnr;
	}
	
	/// <summary>
	/// Call after you've added banners for the next session, the banner system will then setup, and start evaluting whether banners are to be made visible
	/// </summary>
	public void FillComplete()
	{
		earnBannerGroup.Setup(earn.ToArray());
		spendBannerGroup.Setup(spend.ToArray());
		promoBannerGroup.Setup(promo.ToArray());
		
		int bannerTally = 0;
		// Earn and Spend each ask for one banner; Promo passes -1, which never reaches 0, so it
		// fills whatever slots are left.
		earnBannerGroup.	Evaluate(ref bannerTally, AddBanner, 1);
		spendBannerGroup.	Evaluate(ref bannerTally, AddBanner, 1);
		promoBannerGroup.	Evaluate(ref bannerTally, AddBanner, -1);
		
		StartCoroutine(AnimateEntry());
	}
	
	public void SetActive(bool on)
	{
		gameObject.SetActive(on);
	}

	private void AddBanner(Banner banner)
	{
		for (int i=0; i<bannerSlots.Length; i++) {
			// A banner goes into the first empty slot. If every slot is full, it stays under
			// "Banners".
			if (bannerSlots[i].childCount == 0) {
				banner.root.SetParent(bannerSlots[i], false);
				banner.SetActive(true);
				break;
			}
		}
	}
	
	
	
	private void RemoveBanner(Banner banner)
	{
		banner.SetActive(false);
		banner.root.SetParent(bannerRoot, false);
	}
	
	
	private IEnumerator AnimateEntry()
	{
		for (int i=0; i<bannerSlots.Length; i++) {
			// Empty slots are hidden as whole slots. Filled slots stay active with their banner
			// hidden, so the loop below reveals only those.
			if (bannerSlots[i].childCount != 1){
				bannerSlots[i].gameObject.SetActive(false);
			}
			else {
				bannerSlots[i].GetChild(0).gameObject.SetActive(false);
			}
		}
		
		for (int i=0; i<bannerSlots.Length; i++) {
			
			if (bannerSlots[i].gameObject.activeSelf) {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
				bannerSlots[i].GetChild(0).gameObject.SetActive(true);
				yield return new WaitForSeconds(bannerSequenceDelay);
			}
		}
	}
	
	
	/// <summary>
	/// A banner represents a reward or content offer you provide the player. It functions as a button that can take the player to a new part of 
	/// content or invoke some other function.
	/// </summary>
	public class Banner
	{
		
		// internal refs
		public Transform root;
		private GameObject onAppear;
		private GameObject onConsume;
		
		private Text onAppearTxt;
		private Text onConsumeTxt;
		
		/// <summary>
		/// Called when the user clicks this banner
		/// </summary>
		public Action onClick;
		public Func<Banner, bool> eligibilityCheck;

		private Button button;
		
		public Action onAdjustTrackingShow;
		
		public bool eligible {
			get {
				return eligibilityCheck == null || eligibilityCheck(this);
			}
		}
		
		public bool active {
			get {
				// A banner counts as active once it has been moved out of "Banners" into a slot.
				return root.parent != bannerRoot;
			}
		}
		
		public Banner(string ID, Action onClick = null, Func<Banner, bool> eligibilityCheck = null)
		{
			root = bannerRoot.Find(ID);
			
			button = root.GetComponent<Button>();
			
			this.onClick = onClick;
			
			button.onClick.AddListener(OnClick);

			onAppear = root.Find("OnAppear").gameObject;
			onAppearTxt = onAppear.transform.Find("Text").GetComponent<Text>();
			
			var onConsumeRoot = root.Find("OnConsume");
			if (onConsumeRoot != null) {
				onConsume = onConsumeRoot.gameObject;
				onConsumeTxt = onConsume.transform.Find("Text").GetComponent<Text>();
			}
			
			this.eligibilityCheck = eligibilityCheck;
		}
		
		public void SetFillState(string onAppearMessage = "", string onConsumeMessage = "")
		{
			var doAppear = !string.IsNullOrEmpty(onAppearMessage);
			var doConsume = !string.IsNullOrEmpty(onConsumeMessage);
			
			onAppear.SetActive(doAppear);
			if (doAppear) {
				onAppearTxt.text = onAppearMessage;
				
				if (onAdjustTrackingShow != null) {
					onAdjustTrackingShow();
				}
			}
			
			if (onConsume != null) {
				onConsume.SetActive(doConsume);
				if (doConsume) {
					onConsumeTxt.text = onConsumeMessage;
				}
			}
			
			button.interactable = doAppear;
		}
		
		public void SetVisibleState(bool showOnAppear)
		{
			onAppear.SetActive(showOnAppear);
			if (onConsume != null) {
				onConsume.SetActive(!showOnAppear);
			}
			button.interactable = showOnAppear;
		}
		
		public void Flash()
		{
			if (!active) {
				return;
			}
			// Toggling the object off and on restarts its enable-driven animations.
			SetActive(false);
			SetActive(true);
		}
		
		public void SetActive(bool on)
		{
			root.gameObject.SetActive(on);
		}
		
		private void OnClick()
		{
			if (onClick != null) {
				onClick();
			}
		}
	}
	
	private class BannerGroup {
		private Banner[] banners;
		private int[] indices;
		private int lastBannerIndex;

		public void Setup(Banner[] banners)
		{
			this.banners = banners;
			// The index order is kept across refills unless the banner count changes.
			if (this.indices == null || this.indices.Length != banners.Length) {
				this.indices = Enumerable.Range(0,banners.Length).ToArray();
				this.lastBannerIndex = 0;
				Shuffle();
			}
		}
		
		/// <summary>
		/// Walks the groups list of banners, finds banners that are eligible and adds them to open slot in the system
		/// </summary>
		/// <param name="bannerTally">Banner tally.</param>
		/// <param name="requestedAmount">Requested amount.</param>
		public void Evaluate(ref int bannerTally, Action<Banner> addBanner, int requestedAmount=-1)
		{
			// The walk starts where the last Evaluate stopped, so fills rotate through the group.
			int start = lastBannerIndex;
			// An empty group has nothing to place, and the modulo below would divide by zero.
			if (banners.Length == 0) {
				return;
			}
			while (bannerTally < NUM_BANNER_SLOTS) {
				
				var banner = banners[indices[lastBannerIndex]];
				
				if (banner.eligible) {
					addBanner(banner);
					bannerTally++;
					requestedAmount--;
				}

				// continue walking banner list until that banner is eligibile
				lastBannerIndex = (lastBannerIndex+1) % banners.Length;
				if (lastBannerIndex == 0 && start == 0) {
					Shuffle();
				}
				
				// Stops when the quota is met or after one full lap. A reshuffle happens only when
				// a lap that began at index 0 has ended.
				if (requestedAmount == 0 || lastBannerIndex == start) {
					// we've exhausted our opportunties
					break;
				}
				
			}
		}
		
		private void Shuffle()
		{
			// Groups smaller than the slot count keep a fixed order.
			if (banners.Length < NUM_BANNER_SLOTS) {
				return;
			}

			System.Random rng = new System.Random();

			for (int i = 0; i < indices.Length; i++)
			{
				int r = rng.Next(0, indices.Length);
				int tmp = indices[i]; indices[i] = indices[r]; indices[r] = tmp;
			}
		}
	}
	
	public void SendAdjustTracking(string url)
	{
		StartCoroutine(_SendAdjustTracking(url));
	}
	
	private IEnumerator _SendAdjustTracking(string url)
	{
		WWW www = new WWW(url);
		yield return www;
	}
}
