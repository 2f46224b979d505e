//驾驶信息
public enum DriverType
{
    /// <summary>
    /// 芬妮
    /// </summary>
    Faily,
    /// <summary>
    /// 安妮塔
    /// </summary>
    Anita
}
