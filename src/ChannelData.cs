/*
 * Serializable holder for purchased pack identifiers; it starts as an empty list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ChannelData
{
    public List<string> purchasedPack;

    public ChannelData()
    {
        this.purchasedPack = new List<string>();
    }
}
