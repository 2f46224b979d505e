/*
 * Displays one pack entry as a tab. Show fills in the render, type icon, name, special-ability
 * icon and bonus-coin badge from a PackItem and stores the press handler, which the button runs at
 * most once per Show.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PackScreenItem : MonoBehaviour {
  [NonSerialized] public Button button;
  Image itemImg, itemIcon;
  GameObject bonusCoinsObj;
  Text bonusCoinsTxt;
  public Sprite[] itemTypes;
  public GameObject[] specialAbilities;
  GameObject specialAbility;
  Text itemName;
  Action onSelect;

  string bonusCoins {
    get {
      return bonusCoinsTxt.text;
    }
    set {
      // The string "0" hides the badge; any other value is shown with a plus sign, so 50 becomes
      // "+50".
      bonusCoinsObj.SetActive(value != "0");
      if (bonusCoinsObj.activeSelf) {
        bonusCoinsTxt.text = "+" + value;
      }
    }
  }

  void Awake () {
    button = transform.GetComponentInChildren<Button>();
    button.onClick.AddListener(OnSelect);
    itemImg = transform.Find("ItemRender").GetComponent<Image>();
    itemIcon = transform.Find("Icon").GetComponent<Image>();
    itemName = transform.Find("Name").GetComponent<Text>();
    specialAbility = transform.Find("SpecialAbility").gameObject;
    Transform specialAbilityIcons = transform.Find("SpecialAbility/Icons");
    specialAbilities = new GameObject[specialAbilityIcons.childCount];
    for (int i = 0; i < specialAbilities.Length; i++) {
      specialAbilities[i] = specialAbilityIcons.GetChild(i).gameObject;
    }
    bonusCoinsObj = transform.Find("BonusCoins").gameObject;
    bonusCoinsTxt = bonusCoinsObj.GetComponentInChildren<Text>();
  }

	public void Show (PackScreen.PackItem data, Action onPress) {
    onSelect = onPress;
    itemImg.sprite = data.itemImage;
    // Indexed by the enum value, so itemTypes must be ordered Vehicle, Costume, Pack.
    itemIcon.sprite = itemTypes[(int)data.type];
    itemName.text = data.label;
    specialAbility.SetActive(data.specialAbility != "None");
    if (specialAbility.activeSelf) {
      // Shows only the icon whose GameObject name equals the ability string; the value "None"
      // hides the whole section.
      foreach (GameObject specialAbility in specialAbilities) {
        specialAbility.SetActive(specialAbility.name == data.specialAbility);
      }
    }
    bonusCoins = data.bonusCoins.ToString();
  }

  void OnSelect () {
    if (onSelect != null) {
      onSelect();
      // Cleared after running, so repeated clicks do nothing until the next Show.
      onSelect = null;
    }
  }
}
