/*
 * When a collider with the configured tag enters, sends the named message to several receivers
 * with SendMessage: the entering object (if messageOther is set), each listed target, and the
 * default receiver.
 */
using UnityEngine;

public class MessageTrigger : MonoBehaviour
{
	public string triggeredByTag = "Player";
	public string defaultRecieverName = "";
	public string message;
	public bool messageOther;
	public GameObject[] targets;
	public GameObject defaultReceiver;

	void Start()
	{
		// The name lookup replaces any receiver assigned in the inspector.
		if (!string.IsNullOrEmpty(defaultRecieverName))
			defaultReceiver = GameObject.Find(defaultRecieverName);	
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag != triggeredByTag) return;

		if (messageOther)
		{
			other.gameObject.SendMessage(message);
		}

		foreach (GameObject target in targets) target.SendMessage(message);
		
		if (defaultReceiver) defaultReceiver.SendMessage(message);
	}
}
