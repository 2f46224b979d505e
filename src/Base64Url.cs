/*
 * Converts bytes to URL-safe Base64: '+' becomes '-', '/' becomes '_', and trailing '=' padding is
 * dropped.
 */
using System;

public static class Base64Url
{
    public static string Encode(byte[] data)
    {
        var s = Convert.ToBase64String(data);

        s = s.Replace('+', '-').Replace('/', '_');

        int i = s.Length;
        while (i > 0 && s[i - 1] == '=') --i;

        s = s.Substring(0, i);

        return s;
    }
}
