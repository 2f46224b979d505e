/*
 * Shows the icon child matching the static selectedAbility, which other code sets; Update polls it
 * each frame and refreshes only when it differs from the last value shown.
 */
using UnityEngine;

public class SpecialWindow : MonoBehaviour
{
	public static Vehicle.Ability selectedAbility = Vehicle.Ability.None;

	private Vehicle.Ability lastAbility;

	private GameObject money;

	private GameObject missiles;

	private GameObject shield;

	private GameObject lmg;

	private GameObject armor;

	private void Awake()
	{
		money = base.transform.Find("Money").gameObject;
		missiles = base.transform.Find("Missiles").gameObject;
		shield = base.transform.Find("Shield").gameObject;
		lmg = base.transform.Find("LMG").gameObject;
		armor = base.transform.Find("Armor").gameObject;
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void Refresh()
	{
		// All icons are hidden first so at most one is visible; None, or a value with no case,
		// leaves all hidden.
		money.SetActive(false);
		missiles.SetActive(false);
		shield.SetActive(false);
		lmg.SetActive(false);
		armor.SetActive(false);
		switch (selectedAbility)
		{
		case Vehicle.Ability.Money:
			money.SetActive(true);
			break;
		case Vehicle.Ability.Missiles:
			missiles.SetActive(true);
			break;
		case Vehicle.Ability.Shield:
			shield.SetActive(true);
			break;
		case Vehicle.Ability.LMG:
			lmg.SetActive(true);
			break;
		case Vehicle.Ability.Armor:
			armor.SetActive(true);
			break;
		case Vehicle.Ability.None:
			break;
		}
		// Remembered so Update refreshes only on a change.
		lastAbility = selectedAbility;
	}

	private void Update()
	{
		if (selectedAbility != lastAbility)
		{
			Refresh();
		}
	}
}
