/*
 * Frees unused assets and runs garbage collection before loading the Main scene.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BridgeScene : MonoBehaviour
{
    void Start()
    {
        Resources.UnloadUnusedAssets();
        GC.Collect();
        SceneManager.LoadScene(SceneEnum.Main.ToString());
    }
}
