/*
 * Previews a costume on one of two child driver dolls. Index 0 is the male doll and index 1 the
 * female doll; only the chosen doll is shown, and it plays its new-costume animation.
 */
using UnityEngine;

public class VehicleForcedCostumePreview : MonoBehaviour
{
    private PlayerCostume[] driverDolls;

    private void Awake()
    {
        driverDolls = new PlayerCostume[] {
            transform.Find("DollMale").GetComponent<PlayerCostume>(),
            transform.Find("DollFemale").GetComponent<PlayerCostume>()
        };
    }

    public void SetCostume(int driver, GameObject costume)
    {
        // Driver must be 0 or 1, the only indexes of driverDolls.
        for (int i = 0; i < 2; i++)
        {
            driverDolls[i].gameObject.SetActive(i == driver);
        }

        driverDolls[driver].SetCostume(costume);
        driverDolls[driver].GetComponent<Animator>().SetTrigger("OnNewCostume");
    }

    public void Clear()
    {
        for (int i = 0; i < 2; i++)
        {
            driverDolls[i].gameObject.SetActive(false);
        }
    }

}
