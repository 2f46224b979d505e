/*
 * Grants a coin reward: PresetCoins adds it to saved game data and saves, while BlingCoins only
 * plays the visual bling at blingPos and a sound.
 */
using UnityEngine;

public class AE_CoinBling : MonoBehaviour
{
    public int reward = 20;
    public Transform blingPos;

    public void PresetCoins()
    {
        GameData.AddPresentCoins(reward);
        GameData.Save();
    }

    public void BlingCoins()
    {
        CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.InverseTransformPoint(blingPos.position), reward);
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.PresentAwardMedium);
    }
}
