/*
 * Sends the named message to the assigned reciever GameObject when Send runs.
 */
using UnityEngine;

public class AE_SendMessage : MonoBehaviour
{
    public GameObject reciever;
    public string message;

    public void Send()
    {
        reciever.SendMessage(message);
    }
}
