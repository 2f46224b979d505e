/// <summary>
/// Byte-backed and numbered from 0, so an uninitialized value reads as Gold.
/// </summary>
public enum SignBoardRewardType : byte{
    Gold,               // 金币
    NormalVehicle,      // 一般车辆
    Costume,            // 普通皮肤
    SpecialVehicle,     // 超级车辆
}
