/*
 * Sign-in reward data: each item holds an index, a reward type and a quantity, and the asset also
 * holds gold, vehicle and costume sprites.
 */
using UnityEngine;

[System.Serializable]
public class SignBoardItem
{
    public int index;
    public SignBoardRewardType type;
    public int quantity;
}

[CreateAssetMenu]
public class SignBoardConfig : ScriptableObject
{
    public Sprite goldSprite;
    public Sprite vehicleSprite;
    public Sprite costumeSprite;
    public SignBoardItem[] signBoardItems;
}
