/*
 * Shows the crash-effect and object-trail previews for a costume. Children of two scene roots,
 * plus matching panels under this window, are looked up by enum value name, and only the one for
 * the requested value is active. UpdateState can arrive before Awake, so it only caches values
 * until Awake has built the arrays and applied them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CostumeSpecialEffectsWindow : MonoBehaviour
{
	private CrashEffect.Effect lastCE;
	private ObjectTrail.Trail lastOT;

	private GameObject[] CEPanels;
	private GameObject[] CEPreviews;
	private GameObject[] OTPreviews;

	bool bInited = false;

	void Awake()
	{
		Transform CEs = GameObject.Find("CrashEffectsPreview").transform;
		CEPreviews = new GameObject[CEs.childCount];
		CEPanels = new GameObject[CEs.childCount];

		for (int i = 0; i < CEs.childCount; i++)
		{
			// Child i belongs to enum value i + 1, so value 0 leaves every preview off; for
			// example, value 2 activates index 1.
			string ceName = ((CrashEffect.Effect)(i + 1)).ToString();
			CEPreviews[i] = CEs.Find(ceName).gameObject;
			CEPanels[i] = transform.Find(ceName).gameObject;
		}

		Transform OTs = GameObject.Find("ObjectTrailPreview").transform;
		OTPreviews = new GameObject[OTs.childCount];
		for (int i = 0; i < OTs.childCount; i++)
		{
			string otName = ((ObjectTrail.Trail)(i + 1)).ToString();
			OTPreviews[i] = OTs.Find(otName).gameObject;
		}

		SetCrashEffect(lastCE);
		SetObjectTrail(lastOT);

		bInited = true;
	}

	void SetCrashEffect(CrashEffect.Effect CE)
	{
		for (int i = 0; i < CEPreviews.Length; i++)
		{
			bool isActive = i == (int)CE - 1;
			CEPanels[i].SetActive(isActive);
			CEPreviews[i].SetActive(isActive);
		}
		lastCE = CE;
	}

	void SetObjectTrail(ObjectTrail.Trail OT)
	{
		for (int i = 0; i < OTPreviews.Length; i++)
		{
			bool isActive = i == (int)OT - 1;
			OTPreviews[i].SetActive(isActive);
		}
		lastOT = OT;
	}

	public void UpdateState(CrashEffect.Effect CE, ObjectTrail.Trail OT)
	{
		if (!bInited)
		{
			lastCE = CE;
			lastOT = OT;
			return;
		}

		if (CE != lastCE)
		{
			SetCrashEffect(CE);
		}

		if (OT != lastOT)
		{
			SetObjectTrail(OT);
		}
	}
}
