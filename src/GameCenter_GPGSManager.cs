using UnityEngine;
using System;

public class GameCenter_GPGSManager : MonoBehaviour
{
	//Only one instance of the manager can exist at once
	public static GameCenter_GPGSManager instance;

    //Whether or not the user is signed in
    public static bool UserSignInComplete { get; private set; }
    public static bool SignInPending { get; private set; }
    public static bool UserSignedIn { get; private set; }

    /// <summary>
    /// Off by default, so a sign-in dialog is not shown until this is set.
    /// </summary>
    private static bool _signInDialogAllowed = false;
    public static bool SignInDialogAllowed
    {
        get { return _signInDialogAllowed; }
        set { _signInDialogAllowed = value; }
    }

    public static event Action<bool> SignedInEvent;

    /// <summary>
    /// Adds the component to the Global object only once; later calls do nothing.
    /// </summary>
    public static void Create()
	{
		if (instance != null)
			return;

		instance = Global.instance.gameObject.AddComponent<GameCenter_GPGSManager>();
	}

    public static void SignIn()
	{
    }

	void Awake()
	{
	}
}
