/*
 * Reads a store receipt file by walking a DER-encoded PKCS#7 container with a small BER reader,
 * unwrapping the signed content and turning its attribute set into an AppReceipt that holds bundle
 * and version strings, opaque and hash bytes, and one InAppPurchaseReceipt per purchase. BerNode
 * does all byte-level work. Each wrapper class takes a parsed BerNode, checks its tag and child
 * layout, and throws on any mismatch. ParseReceipt chains ContentInfo, SignedData, the inner
 * ContentInfo and AppReceipt in that order. LoadReceiptFile adds the file, genuineness and
 * bundle-identifier checks and turns parse failures into null.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using MiniJSON;

public static class IAP
{
    /// <summary>
    /// Base64 form of a complete receipt, decoded and parsed only by DecodeTest.
    /// </summary>
    const string encodedReceipt = "MIITogYJKoZIhvcNAQcCoIITkzCCE48CAQExCzAJBgUrDgMCGgUAMIIDUwYJKoZIhvcNAQcBoIIDRASCA0AxggM8MAoCAQgCAQEEAhYAMAoCARQCAQEEAgwAMAsCAQECAQEEAwIBADALAgELAgEBBAMCAQAwCwIBDgIBAQQDAgFNMAsCAQ8CAQEEAwIBADALAgEQAgEBBAMCAQAwCwIBGQIBAQQDAgEDMAwCAQoCAQEEBBYCNCswDQIBAwIBAQQFDAMxLjAwDQIBDQIBAQQFAgMBOOYwDQIBEwIBAQQFDAMxLjAwDgIBCQIBAQQGAgRQMjMxMBgCAQQCAQIEECMEIFfkglohlkd9n0AxaFEwGwIBAAIBAQQTDBFQcm9kdWN0aW9uU2FuZGJveDAcAgEFAgEBBBTP9CIhv+BrAXHUNlEdbc0eElfaNDAeAgEMAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NTFaMB4CARICAQEEFhYUMjAxMy0wOC0wMVQwNzowMDowMFowKQIBAgIBAQQhDB9jb20uc3B1bmdlZ2FtZXMuY2FydG9vbnN1cnZpdm9yMDYCAQcCAQEELous0rBFV6DaMpK9hGYv0piVDqpU74cln3Aia7mfXmHIgXRiOrc2wYHupESpUOswQAIBBgIBAQQ4oUw/XrrUK3J4ydGKA24lpyb01Lt+nNYM0zC0ZAGuBqS4BRFt8NjSdJgcBIHL7cTgxrlY3BWhObUwggFNAgERAgEBBIIBQzGCAT8wCwICBqwCAQEEAhYAMAsCAgatAgEBBAIMADALAgIGsAIBAQQCFgAwCwICBrICAQEEAgwAMAsCAgazAgEBBAIMADALAgIGtAIBAQQCDAAwCwICBrUCAQEEAgwAMAsCAga2AgEBBAIMADAMAgIGpQIBAQQDAgEBMAwCAgarAgEBBAMCAQAwDAICBq4CAQEEAwIBADAMAgIGrwIBAQQDAgEAMAwCAgaxAgEBBAMCAQAwEwICBqYCAQEECgwIU2Vhc29uXzIwGwICBqcCAQEEEgwQMTAwMDAwMDE1MjI5NDI4NTAbAgIGqQIBAQQSDBAxMDAwMDAwMTUyMjk0Mjg1MB8CAgaoAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDhaMB8CAgaqAgEBBBYWFDIwMTUtMDQtMjBUMDc6MDE6NDRaoIIOVTCCBWswggRToAMCAQICCBhZQyFydJz8MA0GCSqGSIb3DQEBBQUAMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MB4XDTEwMTExMTIxNTgwMVoXDTE1MTExMTIxNTgwMVoweDEmMCQGA1UEAwwdTWFjIEFwcCBTdG9yZSBSZWNlaXB0IFNpZ25pbmcxLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMRMwEQYDVQQKDApBcHBsZSBJbmMuMQswCQYDVQQGEwJVUzCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALaTwrcPJF7t0jRI6IUF4zOUZlvoJze/e0NJ6/nJF5czczJJSshvaCkUuJSm9GVLO0fX0SxmS7iY2bz1ElHL5i+p9LOfHOgo/FLAgaLLVmKAWqKRrk5Aw30oLtfT7U3ZrYr78mdI7Ot5vQJtBFkY/4w3n4o38WL/u6IDUIcK1ZLghhFeI0b14SVjK6JqjLIQt5EjTZo/g0DyZAla942uVlzU9bRuAxsEXSwbrwCZF9el+0mRzuKhETFeGQHA2s5Qg17I60k7SRoq6uCfv9JGSZzYq6GDYWwPwfyzrZl1Kvwjm+8iCOt7WRQRn3M0Lea5OaY79+Y+7Mqm+6uvJt+PiIECAwEAAaOCAdgwggHUMAwGA1UdEwEB/wQCMAAwHwYDVR0jBBgwFoAUiCcXCam2GGCL7Ou69kdZxVJUo7cwTQYDVR0fBEYwRDBCoECgPoY8aHR0cDovL2RldmVsb3Blci5hcHBsZS5jb20vY2VydGlmaWNhdGlvbmF1dGhvcml0eS93d2RyY2EuY3JsMA4GA1UdDwEB/wQEAwIHgDAdBgNVHQ4EFgQUdXYkomtiDJc0ofpOXggMIr9z774wggERBgNVHSAEggEIMIIBBDCCAQAGCiqGSIb3Y2QFBgEwgfEwgcMGCCsGAQUFBwICMIG2DIGzUmVsaWFuY2Ugb24gdGhpcyBjZXJ0aWZpY2F0ZSBieSBhbnkgcGFydHkgYXNzdW1lcyBhY2NlcHRhbmNlIG9mIHRoZSB0aGVuIGFwcGxpY2FibGUgc3RhbmRhcmQgdGVybXMgYW5kIGNvbmRpdGlvbnMgb2YgdXNlLCBjZXJ0aWZpY2F0ZSBwb2xpY3kgYW5kIGNlcnRpZmljYXRpb24gcHJhY3RpY2Ugc3RhdGVtZW50cy4wKQYIKwYBBQUHAgEWHWh0dHA6Ly93d3cuYXBwbGUuY29tL2FwcGxlY2EvMBAGCiqGSIb3Y2QGCwEEAgUAMA0GCSqGSIb3DQEBBQUAA4IBAQCgO/GHvGm0t4N8GfSfxAJk3wLJjjFzyxw+3CYHi/2e8+2+Q9aNYS3k8NwWcwHWNKNpGXcUv7lYx1LJhgB/bGyAl6mZheh485oSp344OGTzBMtf8vZB+wclywIhcfNEP9Die2H3QuOrv3ds3SxQnICExaVvWFl6RjFBaLsTNUVCpIz6EdVLFvIyNd4fvNKZXcjmAjJZkOiNyznfIdrDdvt6NhoWGphMhRvmK0UtL1kaLcaa1maSo9I2UlCAIE0zyLKa1lNisWBS8PX3fRBQ5BK/vXG+tIDHbcRvWzk10ee33oEgJ444XIKHOnNgxNbxHKCpZkR+zgwomyN/rOzmoDvdMIIEIzCCAwugAwIBAgIBGTANBgkqhkiG9w0BAQUFADBiMQswCQYDVQQGEwJVUzETMBEGA1UEChMKQXBwbGUgSW5jLjEmMCQGA1UECxMdQXBwbGUgQ2VydGlmaWNhdGlvbiBBdXRob3JpdHkxFjAUBgNVBAMTDUFwcGxlIFJvb3QgQ0EwHhcNMDgwMjE0MTg1NjM1WhcNMTYwMjE0MTg1NjM1WjCBljELMAkGA1UEBhMCVVMxEzARBgNVBAoMCkFwcGxlIEluYy4xLDAqBgNVBAsMI0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zMUQwQgYDVQQDDDtBcHBsZSBXb3JsZHdpZGUgRGV2ZWxvcGVyIFJlbGF0aW9ucyBDZXJ0aWZpY2F0aW9uIEF1dGhvcml0eTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBAMo4VKbLVqrIJDlI6Yzu7F+4fyaRvDRTes58Y4Bhd2RepQcjtjn+UC0VVlhwLX7EbsFKhT4v8N6EGqFXya97GP9q+hUSSRUIGayq2yoy7ZZjaFIVPYyK7L9rGJXgA6wBfZcFZ84OhZU3au0Jtq5nzVFkn8Zc0bxXbmc1gHY2pIeBbjiP2CsVTnsl2Fq/ToPBjdKT1RpxtWCcnTNOVfkSWAyGuBYNweV3RY1QSLorLeSUheHoxJ3GaKWwo/xnfnC6AllLd0KRObn1zeFM78A7SIym5SFd/Wpqu6cWNWDS5q3zRinJ6MOL6XnAamFnFbLw/eVovGJfbs+Z3e8bY/6SZasCAwEAAaOBrjCBqzAOBgNVHQ8BAf8EBAMCAYYwDwYDVR0TAQH/BAUwAwEB/zAdBgNVHQ4EFgQUiCcXCam2GGCL7Ou69kdZxVJUo7cwHwYDVR0jBBgwFoAUK9BpR5R2Cf70a40uQKb3R01/CF4wNgYDVR0fBC8wLTAroCmgJ4YlaHR0cDovL3d3dy5hcHBsZS5jb20vYXBwbGVjYS9yb290LmNybDAQBgoqhkiG92NkBgIBBAIFADANBgkqhkiG9w0BAQUFAAOCAQEA2jIAlsVUlNM7gjdmfS5o1cPGuMsmjEiQzxMkakaOY9Tw0BMG3djEwTcV8jMTOSYtzi5VQOMLA6/6EsLnDSG41YDPrCgvzi2zTq+GGQTG6VDdTClHECP8bLsbmGtIieFbnd5G2zWFNe8+0OJYSzj07XVaH1xwHVY5EuXhDRHkiSUGvdW0FY5e0FmXkOlLgeLfGK9EdB4ZoDpHzJEdOusjWv6lLZf3e7vWh0ZChetSPSayY6i0scqP9Mzis8hH4L+aWYP62phTKoL1fGUuldkzXfXtZcwxN8VaBOhr4eeIA0p1npsoy0pAiGVDdd3LOiUjxZ5X+C7O0qmSXnMuLyV1FTCCBLswggOjoAMCAQICAQIwDQYJKoZIhvcNAQEFBQAwYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMB4XDTA2MDQyNTIxNDAzNloXDTM1MDIwOTIxNDAzNlowYjELMAkGA1UEBhMCVVMxEzARBgNVBAoTCkFwcGxlIEluYy4xJjAkBgNVBAsTHUFwcGxlIENlcnRpZmljYXRpb24gQXV0aG9yaXR5MRYwFAYDVQQDEw1BcHBsZSBSb290IENBMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA5JGpCR+R2x5HUOsF7V55hC3rNqJXTFXsixmJ3vlLbPUHqyIwAugYPvhQCdN/QaiY+dHKZpwkaxHQo7vkGyrDH5WeegykR4tb1BY3M8vED03OFGnRyRly9V0O1X9fm/IlA7pVj01dDfFkNSMVSxVZHbOU9/acns9QusFYUGePCLQg98usLCBvcLY/ATCMt0PPD5098ytJKBrI/s61uQ7ZXhzWyz21Oq30Dw4AkguxIRYudNU8DdtiFqujcZJHU1XBry9Bs/j743DN5qNMRX4fTGtQlkGJxHRiCxCDQYczioGxMFjsWgQyjGizjx3eZXP/Z15lvEnYdp8zFGWhd5TJLQIDAQABo4IBejCCAXYwDgYDVR0PAQH/BAQDAgEGMA8GA1UdEwEB/wQFMAMBAf8wHQYDVR0OBBYEFCvQaUeUdgn+9GuNLkCm90dNfwheMB8GA1UdIwQYMBaAFCvQaUeUdgn+9GuNLkCm90dNfwheMIIBEQYDVR0gBIIBCDCCAQQwggEABgkqhkiG92NkBQEwgfIwKgYIKwYBBQUHAgEWHmh0dHBzOi8vd3d3LmFwcGxlLmNvbS9hcHBsZWNhLzCBwwYIKwYBBQUHAgIwgbYagbNSZWxpYW5jZSBvbiB0aGlzIGNlcnRpZmljYXRlIGJ5IGFueSBwYXJ0eSBhc3N1bWVzIGFjY2VwdGFuY2Ugb2YgdGhlIHRoZW4gYXBwbGljYWJsZSBzdGFuZGFyZCB0ZXJtcyBhbmQgY29uZGl0aW9ucyBvZiB1c2UsIGNlcnRpZmljYXRlIHBvbGljeSBhbmQgY2VydGlmaWNhdGlvbiBwcmFjdGljZSBzdGF0ZW1lbnRzLjANBgkqhkiG9w0BAQUFAAOCAQEAXDaZTC14t+2Mm9zzd5vydtJ3ME/BH4WDhRuZPUc38qmbQI4s1LGQEti+9HOb7tJkD8t5TzTYoj75eP9ryAfsfTmDi1Mg0zjEsb+aTwpr/yv8WacFCXwXQFYRHnTTt4sjO0ej1W8k4uvRt3DfD0XhJ8rxbXjt57UXF6jcfiI1yiXV2Q/Wa9SiJCMR96Gsj3OBYMYbWwkvkrL4REjwYDieFfU9JmcgijNq9w2Cz97roy/5U2pbZMBjM3f3OgcsVuvaDyEO2rpzGU+12TZ/wYdV2aeZuTJC+9jVcZ5+oVK3G72TQiQSKscPHbZNnF5jyEuAF1CqitXa5PzQCQc3sHV1ITGCAcswggHHAgEBMIGjMIGWMQswCQYDVQQGEwJVUzETMBEGA1UECgwKQXBwbGUgSW5jLjEsMCoGA1UECwwjQXBwbGUgV29ybGR3aWRlIERldmVsb3BlciBSZWxhdGlvbnMxRDBCBgNVBAMMO0FwcGxlIFdvcmxkd2lkZSBEZXZlbG9wZXIgUmVsYXRpb25zIENlcnRpZmljYXRpb24gQXV0aG9yaXR5AggYWUMhcnSc/DAJBgUrDgMCGgUAMA0GCSqGSIb3DQEBAQUABIIBAKPWWia7JnGXWCkK6p7NSk+fuhl7AjOgOF7tjJDi88J3jXVFfZPVw/yeB3uQmV3a8zKffz7UIs7jFgqNrjAQUxOT7T6XDp20wEWvCSQY+l57cyhP1T+F1kxnbQrCPllyeBl8LHaEEdg3hjOrDzu66z6gM7TDAnLEIq76P9qM/sWUTfcrRziELICkbqOYnN9u8zsXEA5//G+wCFcGdXddQb1FZ8EZbMOr15MOkAd0Fbw/oiUZL5Ktk2HDr3tqkzMLabi5cvBOKz6nD7b6kSuA8MCjYYLz67k6dwgVo0GN8HjShlumRG+nAQnXoShWTgW4fV2PciiUe3cvaDoe5igEU1Q=";
    #region StoreKit Receipt datastructures

    /// <summary>
    /// One BER element located inside a shared byte array: it keeps the whole buffer plus the
    /// offset and length of its content, so reading children or values copies nothing until
    /// ReadRaw.
    /// </summary>
    public class BerNode
    {
        public byte[] data;
        /// <summary>
        /// Index of the first content byte, just after the identifier and length octets.
        /// </summary>
        public uint offset;

        /// <summary>
        /// Content length in bytes, not counting the header.
        /// </summary>
        public uint length;
        /// <summary>
        /// Top two bits of the identifier octet: 0 universal, 1 application, 2 context-specific, 3
        /// private.
        /// </summary>
        public uint typeClass;

        /// <summary>
        /// 1 when the element is constructed and holds child elements, 0 when primitive.
        /// </summary>
        public uint typeConstruct;

        public uint typeTag;

        /// <summary>
        /// Reads the header at cursor and returns the total bytes the element occupies, header plus
        /// content, with maxlength bounding the element. Example: bytes 30 82 01 00 give class 0,
        /// constructed, tag 16 (SEQUENCE), two length bytes meaning 256, offset cursor+4 and a
        /// return value of 260.
        /// </summary>
        public uint Parse(byte[] _data, uint cursor, uint maxlength)
        {
            data = _data;

            var begin = cursor;

            // descriptor octets
            uint descriptor = data[cursor++];

            typeClass = descriptor >> 6;
            typeConstruct = (descriptor >> 5) & 1;
            typeTag = descriptor & 31;

            // long form tag
            if (typeTag == 31)
            {
                typeTag = 0;
                // Long-form tag: each following byte adds seven bits, and a set top bit means
                // another byte follows; 1F 81 05 gives (1<<7)|5 = 133.
                do typeTag = (typeTag << 7) | ((uint)(data[cursor]) & 127);
                while ((data[cursor++] & (1 << 7)) != 0);
            }

            // length octets

            length = 0;
            // A lone 0x80 marks indefinite length, which this reader refuses.
            if (data[cursor] == 128)
                throw new Exception("can't handle indefinite length");

            // Short form: a first byte below 128 is the length itself.
            if (data[cursor] < 128)
                length = data[cursor++];
            else
            {
                // Long form: the low seven bits count the length bytes, read big-endian; with more
                // than four of them the earliest bytes shift out of the 32-bit length.
                var val = (int)(data[cursor++] & 127);
                while (val-- > 0)
                    length = (length << 8) | data[cursor++];
            }

            // check there's enough buffer to read the object
            if (cursor + length > begin + maxlength)
                throw new Exception("bad object length");

            // The check above compares the content end with begin + maxlength, so a child cannot
            // claim bytes beyond what its parent left for it.
            offset = cursor;

            // Header size plus content length; ReadConstruct adds this to reach the next sibling.
            return cursor - begin + length;
        }
        /// <summary>
        /// Decodes the content of node as exactly one nested element, as needed for OCTET STRING
        /// and BIT STRING wrappers; throws when the inner element is shorter or longer than that
        /// content.
        /// </summary>
        public void Parse(BerNode node)
        {
            uint offset, length;

            // The first content byte of a BIT STRING counts unused trailing bits, so it is
            // skipped.
            if (node.IsUniType(BerUniTag.BIT_STRING))
            {
                // skip unused byte from data
                offset = node.offset + 1;
                length = node.length - 1;
            }
            else
            {
                offset = node.offset;
                length = node.length;
            }
            // Parse returns the bytes consumed, so any value other than length means trailing or
            // missing data.
            if (this.Parse(node.data, offset, length) != length)
                throw new Exception();
        }
        /// <summary>
        /// Matches all three identifier parts; PKCS7ContentInfo passes (2,1,0) for the constructed
        /// context-specific [0] wrapper.
        /// </summary>
        public bool IsType(uint berClass, uint berConstruct, uint berTag)
        {
            return typeClass == berClass && typeConstruct == berConstruct && typeTag == berTag;
        }
        /// <summary>
        /// Checks universal class and tag only, ignoring the constructed bit.
        /// </summary>
        public bool IsUniType(BerUniTag type)
        {
            return typeClass == 0 && typeTag == (uint)type;
        }
        public bool IsConstruct()
        {
            return typeConstruct != 0;
        }

        /// <summary>
        /// Tags 12, 19 and 23 are read as UTF-8 and tag 22 as ASCII; any other type returns null,
        /// which Format uses to decide whether to show text.
        /// </summary>
        public string ReadString()
        {
            if (typeClass == 0 && (typeTag == 12 || typeTag == 19 || typeTag == 23))
                return Encoding.UTF8.GetString(data, (int)offset, (int)length);
            if (IsUniType(BerUniTag.IA5_STRING))
                return Encoding.ASCII.GetString(data, (int)offset, (int)length);
            return null;
        }
        /// <summary>
        /// Big-endian accumulation without sign extension: 05 A5 gives 1445; with more than eight
        /// bytes the earliest ones shift out of the long.
        /// </summary>
        public long ReadInt()
        {
            long val = 0;
            for (var i = 0; i < (int)length; ++i)
                val = (val << 8) | (data[offset + i]);
            return val;
        }
        /// <summary>
        /// Copies only the content bytes into a new array, leaving the header out.
        /// </summary>
        public byte[] ReadRaw()
        {
            var val = new byte[length];
            Array.Copy(data, offset, val, 0, length);
            return val;
        }
        /// <summary>
        /// Splits the content into consecutive child elements, each bounded by the bytes left
        /// before end and advanced by its own total size; empty content gives an empty array.
        /// </summary>
        public BerNode[] ReadConstruct()
        {
            var nodes = new System.Collections.Generic.List<BerNode>();
            var end = offset + length;
            for (var i = offset; i < end; )
            {
                var node = new BerNode();
                i += node.Parse(data, i, end - i);
                nodes.Add(node);
            }
            return nodes.ToArray();
        }
        /// <summary>
        /// Builds dotted OID text: the first byte packs two arcs as 40*first+second, and later
        /// bytes carry base-128 groups with the top bit set on every byte of an arc except its
        /// last.
        /// </summary>
        public string ReadOID()
        {
            string val;
            // parse first byte (data[offset]) into 2 numbers
            var j = (int)data[offset] % 40;
            // Example: first byte 42 gives j=2 and i=1, so "1.2"; then bytes 86 48 give (6<<7)|72
            // = 840, producing "1.2.840".
            var i = ((int)data[offset] - j) / 40;
            val = string.Format("{0}.{1}", i, j);

            uint _int = 0;

            // other bytes follow MIDI standard
            for (var k = 1; k < (int)length; ++k)
            {
                _int = (_int << 7) | (uint)(data[offset + k] & 0x7F);
                if (data[offset + k] < 128)
                {
                    val = val + "." + _int;
                    _int = 0;
                }
            }

            return val;
        }

        /// <summary>
        /// Recursive text dump: one tab per depth, universal types shown by enum name with a
        /// decoded value, other classes as class:construct:tag, and children of constructed
        /// elements at indent+1.
        /// </summary>
        public string Format(int indent)
        {
            string val = "";

            for (var i = 0; i < indent; ++i)
                val += "\t";

            if (typeClass == 0)
            {
                // Tags missing from BerUniTag, such as 11, print as their number through
                // Enum.ToString.
                val += string.Format("[{0}] ({1} bytes)", ((BerUniTag)typeTag).ToString(), length);

                // parse string
                var str = ReadString();
                if (str != null)
                    val += " \"" + str + "\"";
                // parse Int
                else if (typeTag == 2)
                {
                    // too big, print hex
                    if (length > 8)
                        for (var i = 0; i < (int)length; ++i)
                            val += " 0x" + data[offset + i].ToString("X2") + ",";
                    else
                        val += " " + ReadInt().ToString();
                }
                // OID
                else if (typeTag == 6)
                    val += " " + ReadOID();

                val += "\n";
            }
            else
                val += string.Format("[{0}:{1}:{2}] ({3} bytes)\n", typeClass, typeConstruct, typeTag, length);

            // parse constructs
            if (typeConstruct != 0)
            {
                var children = ReadConstruct();

                foreach (var node in children)
                    val += node.Format(indent + 1);
            }
            return val;
        }
    }
    // abstraction for PKCS7's ContentInfo structure (a "construct")
    class PKCS7ContentInfo
    {
        public byte[] oid;
        public BerNode content;

        /// <summary>
        /// Expects SEQUENCE { OID, [0] { one element } } and keeps that single inner element as
        /// content; a sequence with fewer than two children throws IndexOutOfRangeException.
        /// </summary>
        public void Parse(BerNode node)
        {
            if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
                throw new Exception();

            var constructs = node.ReadConstruct();
            if (!constructs[0].IsUniType(BerUniTag.OID) || !constructs[1].IsType(2, 1, 0))
                throw new Exception();

            // get oid
            oid = constructs[0].ReadRaw();

            // read optional content - droping extra tag [0]
            var contentInfo = constructs[1].ReadConstruct();
            if (contentInfo.Length != 1)
                throw new Exception();

            content = contentInfo[0];
        }
    }

    // abstraction for PKCS7's SignedData structure
    class PKCS7SignedData
    {
        public PKCS7ContentInfo contentInfo;

        /// <summary>
        /// Index 2 skips the version and digest-algorithm set of the PKCS#7 SignedData layout,
        /// landing on the encapsulated ContentInfo; fewer than three children throw.
        /// </summary>
        public void Parse(BerNode node)
        {
            if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
                throw new Exception();

            var constructs = node.ReadConstruct();

            contentInfo = new PKCS7ContentInfo();
            contentInfo.Parse(constructs[2]);
        }
    }

    // Apple's receipt attributes
    class AppReceiptAttribute
    {
        public long type;
        public long version;
        public BerNode value;

        /// <summary>
        /// Each attribute is SEQUENCE { INTEGER type, INTEGER version, OCTET STRING value }; value
        /// stays unparsed so the caller picks ReadInt, ReadString or raw bytes according to type.
        /// </summary>
        public void Parse(BerNode node)
        {
            if (!node.IsConstruct() || !node.IsUniType(BerUniTag.SEQUENCE))
                throw new Exception();

            var constructs = node.ReadConstruct();
            // make sure the types are correct
            if (!constructs[0].IsUniType(BerUniTag.INTEGER) || !constructs[1].IsUniType(BerUniTag.INTEGER) || !constructs[2].IsUniType(BerUniTag.OCTET_STRING))
                throw new Exception();

            type = constructs[0].ReadInt();
            version = constructs[1].ReadInt();
            value = constructs[2];
        }

        /// <summary>
        /// Decodes the octet string's content as one nested INTEGER; any other inner type throws.
        /// </summary>
        public long ReadInt()
        {
            var node = new BerNode();
            node.Parse(value);
            if (!node.IsUniType(BerUniTag.INTEGER))
                throw new Exception();
            return node.ReadInt();
        }

        /// <summary>
        /// Accepts only a nested UTF8String or IA5String.
        /// </summary>
        public string ReadString()
        {
            var node = new BerNode();
            node.Parse(value);
            if (!node.IsUniType(BerUniTag.UTF8_STRING) && !node.IsUniType(BerUniTag.IA5_STRING))
                throw new Exception();
            return node.ReadString();
        }
    }

    // Apple's IAP attributes
    public class InAppPurchaseReceipt
    {
        public long quantity;
        public string product_id;
        public string transaction_id;
        public string purchase_date;
        public string original_transaction_id;
        public string original_purchase_date;

        /// <summary>
        /// payload is the OCTET STRING of a type-17 attribute, whose content must be one SET of
        /// attributes. Types 1701 to 1706 fill the fields and other types are ignored. A repeated
        /// type overwrites the earlier value, and fields whose type is absent stay null or 0.
        /// </summary>
        public void Parse(BerNode payload)
        {
            var set = new BerNode();
            set.Parse(payload);
            if (!set.IsUniType(BerUniTag.SET))
                throw new Exception();

            foreach (var node in set.ReadConstruct())
            {
                var attribute = new AppReceiptAttribute();
                attribute.Parse(node);

                switch (attribute.type)
                {
                    case 1701: quantity = attribute.ReadInt(); break; // INTEGER
                    case 1702: product_id = attribute.ReadString(); break; // UTF-8
                    case 1703: transaction_id = attribute.ReadString(); break; // IA5
                    case 1704: purchase_date = attribute.ReadString(); break; // IA5
                    case 1705: original_transaction_id = attribute.ReadString(); break; // IA5
                    case 1706: original_purchase_date = attribute.ReadString(); break; // IA5
                }
            }
        }
        /// <summary>
        /// Every parsed field is included even when null, while vendorIdentifier is added only when
        /// set.
        /// </summary>
        Dictionary<string, object> ToJsonObject()
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            dict.Add("quantity", quantity);
            dict.Add("product_id", product_id);
            dict.Add("transaction_id", transaction_id);
            dict.Add("purchase_date", purchase_date);
            dict.Add("original_transaction_id", original_transaction_id);
            dict.Add("original_purchase_date", original_purchase_date);
            if (vendorIdentifier != null)
                dict.Add("vendorIdentifier", vendorIdentifier);

            return dict;
        }

        /// <summary>
        /// MiniJSON writes quantity as a number and the other fields as strings or null.
        /// </summary>
        public string ToJson()
        {
            return Json.Serialize(ToJsonObject());
        }
        /// <summary>
        /// Parse never assigns this; ToJsonObject includes it only when non-null.
        /// </summary>
        public string vendorIdentifier;
    }

    // Apple's receipt abstraction
    public class AppReceipt
    {
        public string bundle_id;
        public string application_version; // CFBundleVersion in Info.plist (or higher if passed AppStore)
        public string original_application_version;
        public byte[] opaque;
        public byte[] hash;

        public InAppPurchaseReceipt[] in_app;

        /// <summary>
        /// The whole buffer handed to ParseReceipt, not only the attribute payload.
        /// </summary>
        public byte[] raw;

        /// <summary>
        /// Same SET-of-attributes walk as InAppPurchaseReceipt.Parse; each type-17 attribute
        /// becomes one purchase, kept in receipt order.
        /// </summary>
        public void Parse(BerNode payload)
        {
            var set = new BerNode();
            set.Parse(payload);
            if (!set.IsUniType(BerUniTag.SET))
                throw new Exception();

            var nodes = set.ReadConstruct();
            // This local list shadows the in_app field, which is assigned only after every
            // attribute has parsed, so a throw leaves the field unchanged.
            var in_app = new System.Collections.Generic.List<InAppPurchaseReceipt>();

            foreach (var node in nodes)
            {
                var attribute = new AppReceiptAttribute();
                attribute.Parse(node);

                switch (attribute.type)
                {
                    case 17:
                        InAppPurchaseReceipt iap = new InAppPurchaseReceipt();
                        iap.Parse(attribute.value);
                        in_app.Add(iap);
                        break;
                    case 2: bundle_id = attribute.ReadString(); break; // UTF-8
                    case 3: application_version = attribute.ReadString(); break; // UTF-8
                    case 19: original_application_version = attribute.ReadString(); break; // UTF-8
                    // Opaque value and hash keep the octet string's raw content rather than a
                    // nested element.
                    case 4: opaque = attribute.value.ReadRaw(); break; // Octet
                    case 5: hash = attribute.value.ReadRaw(); break; // Octet
                }
            }
            this.in_app = in_app.ToArray();
        }
    }
    #endregion

    /// <summary>
    /// Unwraps the outer ContentInfo, then SignedData, then its inner ContentInfo, whose content
    /// must be an OCTET STRING holding the attribute set; any layout mismatch throws out of this
    /// method.
    /// </summary>
    static AppReceipt ParseReceipt(byte[] data, uint cursor, uint maxlength)
    {
        BerNode raw = new BerNode();
        raw.Parse(data, cursor, maxlength);

        var content = new PKCS7ContentInfo();
        content.Parse(raw);

        var signedData = new PKCS7SignedData();
        signedData.Parse(content.content);

        if (!signedData.contentInfo.content.IsUniType(BerUniTag.OCTET_STRING))
        {
            throw new Exception();
        }
        AppReceipt receipt = new AppReceipt();
        receipt.Parse(signedData.contentInfo.content); // set
        receipt.raw = data;

        return receipt;
    }
    /// <summary>
    /// Returns null for a null or missing path, when Application.genuine cannot be checked or
    /// reports false, when ParseReceipt throws, or when bundle_id differs from
    /// Application.identifier.
    /// </summary>
    public static AppReceipt LoadReceiptFile(string path)
    {
        if (path == null || !File.Exists(path))
            return null;
        if (!Application.genuineCheckAvailable || !Application.genuine)
            return null;

        var rawReceiptData = File.ReadAllBytes(path);
        AppReceipt returnReceipt = null;
        if (rawReceiptData != null)
        {
            try
            {
                returnReceipt = ParseReceipt(rawReceiptData, 0, (uint)rawReceiptData.Length);
                if (!returnReceipt.bundle_id.Equals(Application.identifier))
                {
                    returnReceipt = null;
                }
            }
            catch
            {
            }
        }
        return returnReceipt;
    }

    /// <summary>
    /// Parses the embedded receipt and discards the result; any parse error propagates to the
    /// caller.
    /// </summary>
    public static void DecodeTest()
    {
        var bytes = Convert.FromBase64String (encodedReceipt);
        ParseReceipt (bytes, 0, (uint)bytes.Length);
    }

    #region Enums used for DER encoding

    /// <summary>
    /// Universal-class tag numbers; tags absent here, such as 11, can still occur and print
    /// numerically in Format.
    /// </summary>
    public enum BerUniTag : uint
    {
        EOC = 0,
        BOOLEAN = 1,
        INTEGER = 2,
        BIT_STRING = 3,
        OCTET_STRING = 4,
        NULL = 5,
        OID = 6,
        OBJ_DESC = 7,
        EXTERNAL = 8,
        REAL = 9,
        ENUMERATED = 10,
        UTF8_STRING = 12,
        RELATIVE_OID = 13,
        SEQUENCE = 16,
        SET = 17,
        NUMERIC_STRING = 18,
        PRINTABLE_STRING = 19,
        IA5_STRING = 22,
        UTCTime = 23
    }
    #endregion
}
