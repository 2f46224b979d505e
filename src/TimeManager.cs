using UnityEngine;

/// <summary>
/// Keeps a static gamePlayed counter; its Start and Update are empty.
/// </summary>
public class TimeManager : MonoBehaviour{
    public static int gamePlayed = 0;
    // Use this for initialization
    void Start (){
    }
     
    // Update is called once per frame
    void Update () {
    }
}
