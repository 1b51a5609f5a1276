/*
 * Models the headers of MCP frames. McpHeader holds a Header code and a list of trimmed values,
 * and Append merges another header's values into it. ToMcp writes each value as its own
 * code-prefixed entry, so one object can produce several entries. Parse reads a single entry back
 * and picks the subclass for its code. The subclasses only fix the code and add typed getters,
 * which convert Value again on every read.
 */
namespace Zenmevio.Client.Net.Mcp;

using Zenmevio.Client.Mobile.Utility;
using System;
using System.Collections;

/// <summary>
/// One header of a frame, holding one value or several appended ones. On the wire each value is
/// one entry: the Header code byte, then the value as UTF-8 text ended by 0x00. Numbers travel as
/// decimal text; CSeq as "number method", with the Method code in decimal.
/// </summary>
public class McpHeader
{
    private Header _enmHeader;
    /// <summary>
    /// The list is never empty: the constructor adds one value and Append only adds more.
    /// </summary>
    private ArrayList _arlValues = new ArrayList();

    public McpHeader(Header p_enmHeader, string p_strValue)
    {
        _enmHeader = p_enmHeader;
        // A null value is stored as an empty string, and surrounding spaces are removed before
        // sending, so " abc " goes out as "abc".
        _arlValues.Add(p_strValue == null ? string.Empty : p_strValue.Trim());
    }

    public Header Header
    {
        get { return _enmHeader; }
    }

    public int Count
    {
        get { return _arlValues.Count; }
    }

    /// <summary>The values joined by ','; a single value as it is.</summary>
    public string Value
    {
        // Example: the values "a" and "b" give "a,b".
        get { return string.Join(",", (string[])_arlValues.ToArray(typeof(string))); }
    }

    public void Append(McpHeader p_objMcpHeader)
    {
        // Appending a header to itself is ignored rather than doubling its values. The other
        // header's code is not checked, so its values are taken whatever its code.
        if (p_objMcpHeader != null && p_objMcpHeader != this)
            _arlValues.AddRange(p_objMcpHeader._arlValues);
    }

    public byte[] ToMcp()
    {
        ArrayList arlResult = new ArrayList();
        foreach (string strValue in _arlValues)
        {
            // Example: a CSeq value "3 2" becomes the CSeq code byte, the bytes of "3 2", then
            // 0x00; two values give two such entries.
            arlResult.Add((byte)_enmHeader);
            arlResult.AddRange(CommonTools.GetBytes(strValue));
            arlResult.Add((byte)0);
        }
        return (byte[])arlResult.ToArray(typeof(byte));
    }

    public override string ToString()
    {
        return _enmHeader.ToString() + ": " + Value;
    }

    /// <summary>Reads one entry at p_intIndex and builds the header class of its code.</summary>
    public static McpHeader Parse(byte[] p_byeArrBuffer, ref int p_intIndex)
    {
        // The code byte is read and the index advanced; GetString then leaves the index past the
        // terminator, so repeated Parse calls walk the entries one after another.
        Header enmHeader = (Header)p_byeArrBuffer[p_intIndex++];
        string strValue = CommonTools.GetString(p_byeArrBuffer, ref p_intIndex);
        switch (enmHeader)
        {
            case Header.Authorization: return new McpAuthorizationHeader(strValue);
            case Header.CallID: return new McpCallIdHeader(strValue);
            case Header.Contact: return new McpContactHeader(strValue);
            case Header.ContentEncoding: return new McpContentEncodingHeader(strValue);
            case Header.ContentLength: return new McpContentLengthHeader(strValue);
            case Header.ContentType: return new McpContentTypeHeader(strValue);
            case Header.CSeq: return new McpCSeqHeader(strValue);
            case Header.Date: return new McpDateHeader(strValue);
            case Header.Event: return new McpEventHeader(strValue);
            case Header.Expires: return new McpExpiresHeader(strValue);
            case Header.From: return new McpFromHeader(strValue);
            case Header.MessageId: return new McpMessageIDHeader(strValue);
            case Header.ReferredBy: return new McpReferredByHeader(strValue);
            case Header.ReferTo: return new McpReferToHeader(strValue);
            case Header.Require: return new McpRequireHeader(strValue);
            case Header.Source: return new McpSourceHeader(strValue);
            case Header.Subject: return new McpSubjectHeader(strValue);
            case Header.Support: return new McpSupportHeader(strValue);
            case Header.To: return new McpToHeader(strValue);
            case Header.Unsupported: return new McpUnsupportedHeader(strValue);
            case Header.Via: return new McpViaHeader(strValue);
            case Header.WWWAuthenticate: return new McpWWWAuthenticateHeader(strValue);
            // A code with no subclass still parses, as a plain McpHeader.
            default: return new McpHeader(enmHeader, strValue);
        }
    }
}

public class McpAuthorizationHeader : McpHeader
{
    public McpAuthorizationHeader(string p_strValue) : base(Header.Authorization, p_strValue) { }
}

public class McpCallIdHeader : McpHeader
{
    public McpCallIdHeader(string p_strValue) : base(Header.CallID, p_strValue) { }
    public McpCallIdHeader(long p_lngCallID) : base(Header.CallID, p_lngCallID.ToString()) { }

    public long CallID
    {
        // Convert.ToInt64 throws FormatException when Value is not decimal text.
        get { return Convert.ToInt64(Value); }
    }
}

public class McpContactHeader : McpHeader
{
    public McpContactHeader(string p_strValue) : base(Header.Contact, p_strValue) { }
}

public class McpContentEncodingHeader : McpHeader
{
    public McpContentEncodingHeader(string p_strValue) : base(Header.ContentEncoding, p_strValue) { }
}

public class McpContentLengthHeader : McpHeader
{
    public McpContentLengthHeader(string p_strValue) : base(Header.ContentLength, p_strValue) { }
}

public class McpContentTypeHeader : McpHeader
{
    public McpContentTypeHeader(string p_strValue) : base(Header.ContentType, p_strValue) { }
}

public class McpCSeqHeader : McpHeader
{
    public McpCSeqHeader(string p_strValue) : base(Header.CSeq, p_strValue) { }
    /// <summary>
    /// Example: CSeq 3 with a method whose code is 2 is stored as "3 2".
    /// </summary>
    public McpCSeqHeader(int p_intCSeq, Method p_enmMethod) : base(Header.CSeq, p_intCSeq + " " + (int)p_enmMethod) { }

    public int CSeqNum
    {
        // Splitting on the space gives "3" for CSeqNum and "2" for Method; a value without a space
        // makes the Method getter throw IndexOutOfRangeException.
        get { return Convert.ToInt32(Value.Split(' ')[0]); }
    }

    public Method Method
    {
        get { return (Method)Convert.ToInt32(Value.Split(' ')[1]); }
    }
}

public class McpDateHeader : McpHeader
{
    public McpDateHeader(string p_strValue) : base(Header.Date, p_strValue) { }
}

public class McpEventHeader : McpHeader
{
    public McpEventHeader(string p_strValue) : base(Header.Event, p_strValue) { }
    /// <summary>
    /// The event is stored as its decimal code, and the Event getter converts it back.
    /// </summary>
    public McpEventHeader(Event p_enmEvent) : base(Header.Event, ((int)p_enmEvent).ToString()) { }

    public Event Event
    {
        get { return (Event)Convert.ToInt32(Value); }
    }
}

public class McpExpiresHeader : McpHeader
{
    public McpExpiresHeader(string p_strValue) : base(Header.Expires, p_strValue) { }
    public McpExpiresHeader(int p_intExpires) : base(Header.Expires, p_intExpires.ToString()) { }
}

public class McpFromHeader : McpHeader
{
    public McpFromHeader(string p_strUri) : base(Header.From, p_strUri) { }

    /// <summary>
    /// The URI is returned exactly as it was stored, after trimming.
    /// </summary>
    public string Uri
    {
        get { return Value; }
    }
}

public class McpMessageIDHeader : McpHeader
{
    public McpMessageIDHeader(string p_strValue) : base(Header.MessageId, p_strValue) { }
}

public class McpReferredByHeader : McpHeader
{
    public McpReferredByHeader(string p_strValue) : base(Header.ReferredBy, p_strValue) { }
}

public class McpReferToHeader : McpHeader
{
    public McpReferToHeader(string p_strValue) : base(Header.ReferTo, p_strValue) { }
}

public class McpRequireHeader : McpHeader
{
    public McpRequireHeader(string p_strValue) : base(Header.Require, p_strValue) { }
}

public class McpSourceHeader : McpHeader
{
    public McpSourceHeader(string p_strValue) : base(Header.Source, p_strValue) { }
}

public class McpSubjectHeader : McpHeader
{
    public McpSubjectHeader(string p_strValue) : base(Header.Subject, p_strValue) { }
}

public class McpSupportHeader : McpHeader
{
    public McpSupportHeader(string p_strValue) : base(Header.Support, p_strValue) { }
}

public class McpToHeader : McpHeader
{
    public McpToHeader(string p_strUri) : base(Header.To, p_strUri) { }

    public string URI
    {
        get { return Value; }
    }
}

public class McpUnsupportedHeader : McpHeader
{
    public McpUnsupportedHeader(string p_strValue) : base(Header.Unsupported, p_strValue) { }
}

public class McpViaHeader : McpHeader
{
    public McpViaHeader(string p_strValue) : base(Header.Via, p_strValue) { }
}

public class McpWWWAuthenticateHeader : McpHeader
{
    public McpWWWAuthenticateHeader(string p_strValue) : base(Header.WWWAuthenticate, p_strValue) { }
}
