/*
 * Fills key slot i when PickupManager.KeyNumber exceeds i: with 2 keys, slots 0 and 1 are filled
 * and the rest cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class Keys : MonoBehaviour
{	
	public Image[] keyImages;

	[SerializeField] Sprite filledSprite;

	public void UpdateKeyImages()
	{
		for (int i = 0; i < keyImages.Length; i++)
		{
			keyImages[i].overrideSprite = (PickupManager.KeyNumber > i) ? filledSprite : null;
		}
	}
}
