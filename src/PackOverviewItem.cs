/*
 * Fills a pack card with a name and an icon for each special ability among the bundled vehicles,
 * and binds its button to a caller-supplied action. Awake maps the ability icons by enum name
 * once. Show resolves the item ids through VehicleInfoSet, hides every icon, then turns on those
 * the vehicles need.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackOverviewItem : MonoBehaviour
{
    private Transform xForm;
    private GameObject[] abilityIcons;
    private GameObject piggybankIcon;
    private Text label;
    private Text price;
    private Image icon;
    private Button button;
    private VehicleInfo[] bundleVehicles;

    private void Awake()
    {
        xForm = transform.Find("Root");
        Transform abilityIconsRoot = xForm.Find("SpecialAbilities");
        // Every child but one is an ability icon; child names must match Ability enum names for
        // each index in 0 to childCount minus 2.
        abilityIcons = new GameObject[abilityIconsRoot.childCount - 1];
        for (int i = 0; i < abilityIcons.Length; ++i)
            abilityIcons[i] = abilityIconsRoot.Find(((Vehicle.Ability)i).ToString()).gameObject;
        piggybankIcon = abilityIconsRoot.Find("Money").gameObject;
        label = xForm.Find("Label").GetComponent<Text>();
        button = xForm.GetComponentInChildren<Button>();
        price = xForm.Find("Price").GetComponent<Text>();
    }

    public void Show(string[] itemIds, string name, UnityEngine.Events.UnityAction onPress)
    {
        bundleVehicles = new VehicleInfo[itemIds.Length];
        var set = VehicleInfoSet.instance;
        for (int i = 0; i < bundleVehicles.Length; ++i)
            bundleVehicles[i] = set.data[set.GetIndex(itemIds[i])];

        label.text = name;
        for (int i = 0; i < abilityIcons.Length; ++i)
            abilityIcons[i].SetActive(false);
        piggybankIcon.SetActive(false);

        for (int i = 0; i < bundleVehicles.Length; ++i)
        {
            var ability = bundleVehicles[i].specialAbility;
            if (ability != Vehicle.Ability.None)
            {
                // The vehicle at this index shows the Money icon instead of its own ability icon.
                if (bundleVehicles[i].index == 51)
                    piggybankIcon.SetActive(true);
                else
                    abilityIcons[(int)ability].SetActive(true);
            }
        }
        // Clearing first keeps repeated Show calls from stacking handlers on the same button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(onPress);

    }
}
