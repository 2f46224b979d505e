/*
 * Shows what one purchasable pack contains. Show turns the pack's product IDs into PackItem
 * entries by matching them against the vehicle, costume and pack catalogs. It then refills a pool
 * of PackScreenItem tabs and builds gamepad navigation that runs from Back through the tabs to
 * Buy. The tab pool is built on the first Show, sized to the largest pack, and later calls only
 * toggle and refill it. While the screen is enabled, orientation changes switch the grid between a
 * scrolling row and a scrolling column. UpdateState then derives the savings label, the
 * already-owned status and input enabling from isTransacting and packPrice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PackScreen : MonoBehaviour {
  /// <summary>
  /// Found among the parent's children, inactive ones included, and supplies largestPack, which
  /// sizes the tab pool.
  /// </summary>
  AllPacksScreen allPacksScreen;
  /// <summary>
  /// Stays null until the first Show; tab i displays packContents[i].
  /// </summary>
  List<PackScreenItem> packContentTabs;

  UnityEngine.UI.Button backBtn, buyBtn;
  UnityEngine.UI.Text packName, priceText, savingsText;
  ScrollRect itemsView;
  GridLayoutGroup packGrid;
  /// <summary>
  /// The template tab's original sizeDelta; the cell keeps this size along the scroll axis while
  /// the other axis is stretched to the viewport.
  /// </summary>
  Vector2 cellSize;

  PurchasePacks.Pack currentPack;
  GameObject transactionStatus;
  Text transactionStatusText;
  /// <summary>
  /// Set by OnBuy; while it is true, Update ignores gamepad Back and UpdateState keeps every
  /// control non-interactive.
  /// </summary>
  bool isTransacting;
  PackItem[] packContents;
  /// <summary>
  /// Below zero means there is no price to show, so Buy and savings stay hidden; zero or below also
  /// suppresses the savings label.
  /// </summary>
  long packPrice = -1;

  void Awake () {
    backBtn = transform.Find("Back").GetComponent<UnityEngine.UI.Button>();
    backBtn.onClick.AddListener(CloseScreen);
    buyBtn = transform.Find("Buy").GetComponent<UnityEngine.UI.Button>();
    buyBtn.onClick.AddListener(OnBuy);
    priceText = buyBtn.transform.Find("BG/Text").GetComponent<Text>();
    savingsText = transform.Find("Savings").GetComponent<Text>();
    packName = transform.Find("Header/Text").GetComponent<Text>();
    itemsView = GetComponentInChildren<UnityEngine.UI.ScrollRect>();
    packGrid = itemsView.content.GetComponent<GridLayoutGroup>();
    Transform ts = transform.Find("TransactionStatus");
    transactionStatus = ts.gameObject;
    transactionStatusText = ts.GetChild(0).GetComponent<Text>();
    transactionStatus.SetActive(false);
    allPacksScreen = transform.parent.GetComponentInChildren<AllPacksScreen>(true);
  }

  void OnEnable () {
    Gamepad.SetFirstButtonForNavigation(backBtn);
    // Resets the scroll on every enable, so each visit starts at the first item.
    itemsView.horizontalNormalizedPosition = itemsView.verticalNormalizedPosition = 0.0f;
    // Subscribed here and removed in OnDisable, so only a visible screen reacts to orientation
    // events.
    GameManager.onOrientationChanged += UpdateContentOrientation;
  }

  void UpdateContentOrientation () {
    // Counts as landscape only when width is strictly greater than height, so a square screen gets
    // the portrait layout.
    if (Screen.width > Screen.height) {
      packGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
      itemsView.horizontal = true;
      itemsView.vertical = false;
      StartCoroutine(RefreshContentView(true));
    } else {
      packGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
      itemsView.horizontal = false;
      itemsView.vertical = true;
      StartCoroutine(RefreshContentView(false));
    }
  }

  IEnumerator RefreshContentView (bool isLandscape) {
    // Waits one frame so that the viewport rect read below reflects the layout after the
    // constraint and scroll axes changed.
    yield return null;
    itemsView.content.anchoredPosition = Vector2.zero;
    if (isLandscape) {
      // Example: with a 400-high viewport and a 200x150 template, cells become 200x384, filling
      // the row minus a 16-pixel margin.
      packGrid.cellSize = new Vector2(cellSize.x, itemsView.viewport.rect.height - 16.0f);
      itemsView.horizontalNormalizedPosition = 0.0f;
    } else {
      packGrid.cellSize = new Vector2(itemsView.viewport.rect.width - 16.0f, cellSize.y);
      // In a ScrollRect, vertical 1 is the top and horizontal 0 is the left, so both layouts start
      // at the first item.
      itemsView.verticalNormalizedPosition = 1.0f;
    }
  }

  void OnDisable () {
    GameManager.onOrientationChanged -= UpdateContentOrientation;
  }

  void Update () {
    if (!isTransacting && Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
      CloseScreen();
    }
  }

  public void Show (PurchasePacks.Pack pack) {
    currentPack = pack;

    // Built lazily on the first Show, because allPacksScreen.largestPack is only read here.
    if (packContentTabs == null) {
      CreatePackContentTabs(allPacksScreen.largestPack);
    }
    
    packContents = CreatePackContentList(currentPack.productIDs);

    for (int i = 0; i < packContentTabs.Count; i++) {
      // Hides the surplus tabs and refills the visible ones; a Pack-type item gets a null handler,
      // so pressing its tab does nothing.
      packContentTabs[i].gameObject.SetActive(i < packContents.Length);
      if (packContentTabs[i].gameObject.activeSelf) {
        int j = i;
        packContentTabs[i].Show(packContents[j], GetPackContentItemClickHandler(packContents[j]));
      }
    }
    for (int i = 0; i < packContentTabs.Count; i++) {
      if (i > currentPack.productIDs.Length) {
        packContentTabs[i].gameObject.SetActive(false);
      }
    }

    itemsView.horizontalNormalizedPosition = itemsView.verticalNormalizedPosition = 0.0f;
    // Applies the grid layout for the current screen shape right away instead of waiting for an
    // orientation event.
    UpdateContentOrientation();

    //setup button navigation
    List<Button> buttons = new List<Button>(packContentTabs.Count + 1);
    buttons.Add(backBtn.GetComponent<Button>());
    for (int i = 0; i < Mathf.Min(packContentTabs.Count, packContents.Length); i++) {
      buttons.Add(packContentTabs[i].button);
    }
    buttons.Add(buyBtn);

    var navs = new UnityEngine.UI.Navigation[buttons.Count];
    for (int i = 0; i < buttons.Count; i++) {
      navs[i] = buttons[i].navigation;
      navs[i].mode = UnityEngine.UI.Navigation.Mode.Explicit;
    }
    // Example with two tabs: Back down to Tab0, Tab0 down to Tab1, Tab1 down to Buy, with the
    // reverse links for up. The ends do not wrap, and the left and right links keep their previous
    // values.
    for (int i = 0; i < buttons.Count - 1; i++) {
      navs[i].selectOnDown = buttons[i + 1];
      navs[i + 1].selectOnUp = buttons[i];
    }
    // Navigation is a struct, so the edited copies have to be assigned back to take effect.
    for (int i = 0; i < buttons.Count; i++) {
      buttons[i].navigation = navs[i];
    }

    UpdateState();
  }

  /// <summary>
  /// Uses the existing child PackScreenItem as tab 0 and clones it maxItems - 1 times under the
  /// same parent; a maxItems of 1 or less leaves only the template.
  /// </summary>
  void CreatePackContentTabs (int maxItems) {
    PackScreenItem template = GetComponentInChildren<PackScreenItem>(true);
    cellSize = template.GetComponent<RectTransform>().sizeDelta;

    packContentTabs = new List<PackScreenItem>() { template };

    RectTransform templateRectTransform = (template.transform as RectTransform);
    for (int i = 1; i < maxItems; i++) {
      GameObject packContentTabObj = GameObject.Instantiate(template.gameObject);
      packContentTabs.Add(packContentTabObj.GetComponent<PackScreenItem>());
      RectTransform rectTransform = (packContentTabObj.transform as RectTransform);
      // Passing false keeps the template's local layout values instead of preserving the world
      // position.
      rectTransform.SetParent(templateRectTransform.parent, false);
      rectTransform.anchoredPosition = templateRectTransform.anchoredPosition;
      // Appending each clone keeps sibling order equal to list order, so the grid position matches
      // the tab index.
      rectTransform.SetAsLastSibling();
      packContentTabObj.GetComponent<PackScreenItem>().button.transition = Selectable.Transition.Animation;
    }
  }

  /// <summary>
  /// The result follows catalog order (vehicles, then costumes, then packs, each in catalog order),
  /// not the order of IDs. IDs that appear in no catalog are dropped. Example: {"c3","v1","x"}
  /// yields Vehicle v1 and then Costume c3.
  /// </summary>
  public PackItem[] CreatePackContentList (string[] IDs) {
    List<string> unassignedIDs = new List<string>(IDs);
    List<PackItem> packContentList = new List<PackItem>();

    string[][] allItemsLists = {
        Array.ConvertAll(VehicleInfoSet.instance.data, (VehicleInfo info) => {
          return info.id;
        }),
        Array.ConvertAll(CostumeInfoSet.instance.data, (CostumeItemInfo info) => {
          return info.GetId();
        }),
        PurchasePacks.GetPackIDs()
    };

    for (int i = 0; i < allItemsLists.Length; i++) {
      for (int j = 0; j < allItemsLists[i].Length; j++) {
        string item = allItemsLists[i][j];
        // Each catalog entry claims at most one remaining ID, and a matched ID is removed, so a
        // duplicated ID produces only as many items as the catalog entries that carry it.
        for (int k = 0; k < unassignedIDs.Count; k++) {
          string ID = unassignedIDs[k];
          if (item == ID) {
            // The type comes from the list index (0 Vehicle, 1 Costume, 2 Pack), so allItemsLists
            // must stay in the enum's order.
            packContentList.Add(new PackItem((PackItem.Type)i, ID));
            unassignedIDs.RemoveAt(k);
            break;
          }
        }
      }
    }

    return packContentList.ToArray();
  }

  /// <summary>
  /// If the target screen exists as a sibling, the handler jumps to the item and swaps screens in
  /// place. Otherwise it stores the index in the screen's static field and loads the selection
  /// scene. Any other type returns null.
  /// </summary>
  private Action GetPackContentItemClickHandler (PackItem item) {
    switch (item.type) {
      case PackItem.Type.Vehicle:
        Transform vehicleScreen = transform.parent.Find("VehicleScreen");
        if (vehicleScreen) {
          return () => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            vehicleScreen.GetComponent<VehicleScreen>().GoToVehicle(item.itemIndex);
            gameObject.SetActive(false);
            vehicleScreen.gameObject.SetActive(true);
          };
        }
        else {
          return () => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            VehicleScreen.showThisVehicle = item.itemIndex;
            SceneManager.LoadScene(SceneEnum.CarSelection.ToString());
          };
        }
      case PackItem.Type.Costume:
        Transform costumeScreen = transform.parent.Find("CostumeScreen");
        if (costumeScreen) {
          return () => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            costumeScreen.GetComponent<CostumeScreen>().GoToCostume(item.itemIndex);
            gameObject.SetActive(false);
            costumeScreen.gameObject.SetActive(true);
          };
        }
        else {
          return () => {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
            CostumeScreen.showThisCostume = item.itemIndex;
            SceneManager.LoadScene(SceneEnum.CostumeSelection.ToString());
          };
        }
      default:
        return null;
    }
  }

  /// <summary>
  /// Every one of the three sibling screens that exists is reactivated, not just the one that
  /// opened the pack.
  /// </summary>
  void CloseScreen () {
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);
    gameObject.SetActive(false);

    //go back to the previous screen
    Transform vehicleScreen = transform.parent.Find("VehicleScreen");
    if (vehicleScreen) {
      vehicleScreen.gameObject.SetActive(true);
    }
    Transform costumeScreen = transform.parent.Find("CostumeScreen");
    if (costumeScreen) {
      costumeScreen.gameObject.SetActive(true);
    }
    Transform startScreen = transform.parent.Find("StartScreen");
    if (startScreen) {
      startScreen.gameObject.SetActive(true);
    }
  }

  void OnBuy () {
    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
    // Stays set once raised; UpdateState reads it to keep the controls disabled.
    isTransacting = true;
    EnableInteraction(false);
  }

  public void UpdateState () {
    EnableInteraction(!isTransacting);
    transactionStatus.SetActive(false);

    bool anyItemLocked = false;
    float totalCost = 0;
    // When this is true, no savings are shown: either the pack price is not positive, or some
    // item's price is zero or below (PackItem.price defaults to -1).
    bool bonusByOwnership = packPrice <= 0;

    for (int i = 0; i < packContents.Length; i++) {
      anyItemLocked |= !packContents[i].unlocked;
      bonusByOwnership |= packContents[i].price <= 0;
      totalCost += packContents[i].price;
    }

    if (!bonusByOwnership) {
      // Example: item prices 100 and 200 with packPrice 240 give (300 - 240) / 300 * 100 = 20, so
      // the label shows 20.
      savingsText.text = Translation.Format("pack.savings", Convert.ToInt16(((totalCost - packPrice) / totalCost) * 100.0f));
    }
    else {
      savingsText.text = "";
    }
    // When no item is locked, including the case of an empty pack, the already-owned status
    // replaces Buy and the savings label.
    transactionStatusText.text = !anyItemLocked ? Translation.Get("pack.alreadyowned") : "";
    ToggleTransactionStatusText(!anyItemLocked);
  }

  void EnableInteraction (bool interactable) {
    backBtn.interactable = interactable;
    buyBtn.interactable = interactable;
    for (int i = 0; i < packContentTabs.Count; i++) {
      packContentTabs[i].button.interactable = interactable;
    }
  }

  void ToggleTransactionStatusText (bool active) {
    // When packPrice is negative, Buy and savings stay hidden even while the status is off.
    bool hasKeys = packPrice >= 0;
    buyBtn.gameObject.SetActive(!active && hasKeys);
    savingsText.gameObject.SetActive(!active && hasKeys);
    transactionStatus.SetActive(active);
  }

  /// <summary>
  /// Asks whichever of the sibling vehicle and costume screens exist to refresh.
  /// </summary>
  void UpdateParentScene () {
    Transform vehicleScreen = transform.parent.Find("VehicleScreen");
    if (vehicleScreen) {
      vehicleScreen.GetComponent<VehicleScreen>().Refresh();
    }
    Transform costumeScreen = transform.parent.Find("CostumeScreen");
    if (costumeScreen) {
      costumeScreen.GetComponent<CostumeScreen>().Refresh();
    }
  }

  /// <summary>
  /// Resolves one ID into display data from its catalog at construction time; unlocked is evaluated
  /// afresh on each read through the stored delegate.
  /// </summary>
  public class PackItem {
    public Type type;
    public string ID;
    public string label;
    public string specialAbility;
    public int itemIndex;
    public int bonusCoins;
    public Sprite itemImage;
    Func<bool> IsUnlocked;
    public bool unlocked { get { return IsUnlocked(); } }
    public long price = -1;

    public PackItem (Type type, string ID) {
      this.type = type;
      this.ID = ID;
      switch (type) {
        case Type.Vehicle:
          VehicleInfo info = VehicleInfoSet.instance.GetVehicle(ID);
          itemIndex = info.index;
          label = info.getVehicleName();
          specialAbility = info.specialAbility.ToString();
          bonusCoins = info.bonusCoins;
          itemImage = ItemPreviewSystem.instance.RenderSprite(ItemPreviewSystem.ItemType.Vehicle, itemIndex);
          IsUnlocked = delegate {
            return GameData.GetVehiclePurchased(itemIndex) || GameData.GetVehicleUnlocked(itemIndex);
          };
          break;
        case Type.Costume:
          CostumeItemInfo costumeInfo = CostumeInfoSet.instance.GetCostume(ID);
          itemIndex = costumeInfo.index;
          label = costumeInfo.label;
          specialAbility = costumeInfo.specialAbility.ToString();
          bonusCoins = costumeInfo.bonusCoins;
          var itemType = (ItemPreviewSystem.ItemType)((costumeInfo.driver == 0) ? 0 : 1);  //0==driver, 1==rider
          itemImage = ItemPreviewSystem.instance.RenderSprite(itemType, itemIndex);
          IsUnlocked = delegate {
            return GameData.GetCostumePurchased(itemIndex) || GameData.GetCostumeUnlocked(itemIndex);
          };
          break;
        case Type.Pack:
          PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(ID);
          label = pack.title;
          // Pack-type entries never count as unlocked, so they keep anyItemLocked true in
          // UpdateState.
          IsUnlocked = delegate {
            return false;
          };
          break;
      }
    }

    public enum Type {
      Vehicle, Costume,	Pack,	Invalid};
  }
}
