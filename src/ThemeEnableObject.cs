/*
 * Once in Awake, activates or deactivates target, or this object if target is unset, from
 * themeEnableStates.result.
 */
using UnityEngine;

public class ThemeEnableObject : ThemeSelectObject
{
    public ThemeSelectBool themeEnableStates;

    //If blank, use self
    public GameObject target;

    void Awake()
    {
        if (target == null)
            target = gameObject;

        target.SetActive(themeEnableStates.result);
    }
}
