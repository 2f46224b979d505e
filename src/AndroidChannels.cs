/// <summary>
/// Members are numbered 0 to 4 by position, so reordering changes every stored value.
/// </summary>
public enum AndroidChannels  //安卓包对于我们手机游戏异性接入版号渠道
{
    Baidu,//百度
    Xiaomi,//小米
    Vivo,//Vivo
    Oppo,//op
    Pailedi//应用宝
}
