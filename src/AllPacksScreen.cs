/*
 * Looks up purchasable packs that contain a given item, and opens the pack contents screen for
 * them. Awake caches the valid pack list and the sibling PackScreen, and every other method reads
 * these, so none of them may run before Awake. GetPackID skips packs whose items are all owned
 * already. GoToPack reuses the contents screen when the same pack is asked for twice in a row. A
 * static deeplink hook lets a "pack" link pass a pack ID to whoever subscribes to onPackDeeplink.
 */
using UnityEngine;

public class AllPacksScreen : MonoBehaviour
{

    private PurchasePacks.Pack[] packs;
    private PackScreen packContentsScreen;
    Transform xForm;
    [System.NonSerialized]
    public int largestPack = 0;
    public static System.Action<string> onPackDeeplink;



    void Awake()
    {
        xForm = transform;
        // Searches from the parent and includes inactive children, so the contents screen is found
        // even while it is hidden.
        packContentsScreen = xForm.parent.GetComponentInChildren<PackScreen>(true);
        packs = PurchasePacks.GetAllValidPacks();
        for (int i = 0; i < packs.Length; i++)
        {
            if (packs[i].productIDs.Length > largestPack)
            {
                largestPack = packs[i].productIDs.Length;
            }
        }
    }
    /// <summary>
    /// Returns the productID of the first pack, in list order, that contains itemID and still has
    /// something unowned. Returns an empty string when no pack matches.
    /// </summary>
    public string GetPackID(string itemID)
    {
        string ID = "";
        for (int i = 0; i < packs.Length; i++)
        {
            // Stops scanning once an earlier pack has matched, so the first match wins.
            if (!string.IsNullOrEmpty(ID))
            {
                break;
            }
            string[] itemIDs = packs[i].productIDs;
            //if not already owned
            if (!IsPackAlreadyOwned(itemIDs))
            {
                for (int j = 0; j < itemIDs.Length; j++)
                {
                    if (itemIDs[j] == itemID)
                    {
                        ID = packs[i].productID;
                        break;
                    }
                }
            }

        }
        return ID;
    }
    /// <summary>
    /// If the pack is already owned we don't want to put it as an obtained pack from a specific item
    /// </summary>
    /// <param name="packIDs"></param>
    /// <returns></returns>
    private bool IsPackAlreadyOwned(string[] packIDs)
    {
        // Returns false as soon as one vehicle or costume in the list is not yet available. IDs
        // found in neither set are ignored, so an empty list, or one holding only unknown IDs,
        // counts as owned.
        for (int i = 0; i < packIDs.Length; i++)
        {
            int index = VehicleInfoSet.instance.GetIndex(packIDs[i]);
            if (index >= 0)
            {
                if (!GameData.GetVehicleAvailable(index))
                {
                    return false;
                }
            }
            else
            {
                index = CostumeInfoSet.instance.GetIndex(packIDs[i]);
                if (index >= 0)
                {
                    if (!GameData.GetCostumeAvailable(index))
                    {
                        return false;
                    }
                }
            }
        }
        return true;
    }
    public string GetPackName(string ID)
    {
        PurchasePacks.Pack pack = GetPack(ID);
        return pack.title;
    }
    private string lastIDShown = "";
    public void GoToPack(string ID)
    {
        // A different pack is shown fresh through Show. Asking again for the pack already shown
        // only reactivates the screen and refreshes its state.
        if (ID != lastIDShown)
        {
            ToPackScreen(false);
            lastIDShown = ID;
            PurchasePacks.Pack pack = GetPack(ID);
            packContentsScreen.Show(pack);
        }
        else
        {
            ToPackScreen(true);
        }
    }
    private PurchasePacks.Pack GetPack(string ID)
    {
        for (int i = 0; i < packs.Length; i++)
        {
            if (packs[i].productID == ID)
            {
                return packs[i];
            }

        }
        return null;
    }
    private void ToPackScreen(bool bUpdateState)
    {
        packContentsScreen.gameObject.SetActive(true);
        if (bUpdateState)
        {
            packContentsScreen.UpdateState();
        }
    }

    /// <summary>
    /// Must be called once before "pack" deeplinks can reach onPackDeeplink. The "id" argument is
    /// passed through as a string, or as null if it is not one.
    /// </summary>
    public static void RegisterDeeplinkHandlers()
    {
        // The pack link: args "id", the pack to show.
        DraranorMessages.Action.RegisterDeeplink("pack", (command, path, args) => {
            if (onPackDeeplink != null)
                onPackDeeplink(args["id"] as string);
        });
    }
}
