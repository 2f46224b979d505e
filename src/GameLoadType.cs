/*
 * Plain data types: a serializable string pair, a tween-mode enum and two int structs.
 */
using UnityEngine;

[System.Serializable]
public struct LanguageSet
{
    public string key;
    public string value;
}

public enum TweenMode
{
    /// <summary>
    /// Starts at 1, so default(TweenMode), 0, matches no member.
    /// </summary>
    Once = 1,

    Loop = 2,

    PingPong = 3,
}

//显示逻辑
public struct ProductionLogic
{
    public int requirements;       //相関 
    public int exclusions;        //排他
}

// 符号范围数据
public struct SymbolRange
{
    public int min;                 //最低值
    public int max;                 //最高值
    public string symbol;           //后缀
}
