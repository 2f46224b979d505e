/// <summary>
/// 场景
/// </summary>
public enum SceneEnum : byte {
    /// <summary>
    /// Starting at 1 means default(SceneEnum), 0, names no scene. Main is 2, Bridge 3, and so on.
    /// </summary>
    Splash = 1,             // 启动界面
    Main,                   // 主界面
    Bridge,                 // 挑战赛
    CarSelection,           // 汽车选择
    CostumeSelection,       // 皮肤选择
}
