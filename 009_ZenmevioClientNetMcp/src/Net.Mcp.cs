/*
 * Builds and reads a compact binary message format. Each frame holds a two-byte big-endian length,
 * a version byte whose top bit marks a response and a header-count byte. Requests then carry a
 * method and a URI or domain, and responses a two-byte status; headers and a tag-encoded body
 * follow. McpRequest and McpResponse write themselves through ToMcp and decode through their
 * static Parse methods, while McpParser buffers incoming bytes across calls, splits them into
 * frames by the version byte and raises an event for each decoded message. McpBody holds the body
 * as bytes that are written through Add calls and frozen by Flush, after which Peek and Read walk
 * it as element, attribute, end and text fragments. A message and its body point at each other so
 * the body can qualify tag codes with the message's method and event.
 */
namespace Zenmevio.Client.Net.Mcp;

using Zenmevio.Client.Mobile.Utility;
using System;
using System.Collections;
using System.Text;
using System.Xml;


/// <summary>
/// Has two phases in one object. While _blnIsWriting is true, bytes collect in _arlBody and all
/// readers return nothing. Flush copies them into _byeArrBody and turns writing off; after that Add
/// calls are ignored, and Peek, Read, Contains and ToMcp work on the frozen array. Clear returns
/// the body to the writing phase with nothing in it.
/// </summary>
public class McpBody
{
    /// <summary>
    /// Owning message, read by the Method and Event properties to put method and event bits into
    /// decoded element and attribute codes; when it is null both come back empty.
    /// </summary>
    private McpMessage _objMcpMessage;
    /// <summary>
    /// Reader cursor: the nesting depth after the last Read and the byte offset of the next
    /// fragment in _byeArrBody. RefreshReader resets both.
    /// </summary>
    private int _intDepth = 0;
    private int _intOffSet = 0;
    private bool _blnIsWriting = true;
    /// <summary>
    /// Fragment produced by the last successful Read; null before the first one and after
    /// RefreshReader.
    /// </summary>
    private McpBodyFragment _objMpcBodyFragment = null;
    /// <summary>
    /// Write buffer of boxed bytes. _byeArrBody is its snapshot taken at Flush, so the two differ
    /// if BeginWrite reopens writing and more bytes are added.
    /// </summary>
    private ArrayList _arlBody = new ArrayList();
    private byte[] _byeArrBody = null;

    public McpBody() { }

    public McpBody(McpMessage p_objMcpMessage)
    {
        _objMcpMessage = p_objMcpMessage;
    }

    /// <summary>
    /// Assign leaves the body unflushed when the buffer is null or empty, so such a body stays in
    /// the writing phase and ToMcp returns an empty array.
    /// </summary>
    public McpBody(McpMessage p_objMcpMessage, byte[] p_byeArrBuffer)
    {
        _objMcpMessage = p_objMcpMessage;
        Assign(p_byeArrBuffer);
    }

    /// <summary>
    /// Takes p_intLength bytes starting at p_intStartPos and flushes them. p_intStartPos is passed
    /// by value into this constructor, so the caller's position does not move.
    /// </summary>
    public McpBody(McpMessage p_objMcpMessage, byte[] p_byeArrBuffer, int p_intStartPos, int p_intLength)
    {
        _objMcpMessage = p_objMcpMessage;
        Assign(p_byeArrBuffer, ref p_intStartPos, p_intLength);
    }

    public McpBodyFragment CurrentFragment
    {
        get
        {
            return _objMpcBodyFragment;
        }
    }

    /// <summary>
    /// Counts the write buffer, not the flushed array that Length reports.
    /// </summary>
    public int BinCount
    {
        get
        {
            return _arlBody.Count;
        }
    }

    /// <summary>
    /// True when the first byte has bit 7 set, meaning the body opens with a tag byte rather than a
    /// text marker. Bodies built by Assign(string) or AddText start with a 0 byte and so report
    /// false. It reads the write buffer, which still holds its bytes after Flush.
    /// </summary>
    public bool IsXML
    {
        get
        {
            bool blnResult = false;
            if (_arlBody.Count < 1)
                return blnResult;
            blnResult = (((byte)_arlBody[0]) & 0x80) > 0;
            return blnResult;
        }
    }

    /// <summary>
    /// Method used to qualify codes: a request's own method, else the method in a response's CSeq
    /// header, else Method.Empty. The cast to McpRequest relies on every non-response message being
    /// one.
    /// </summary>
    private Method Method
    {
        get
        {
            if (_objMcpMessage == null)
                return Method.Empty;
            else if (_objMcpMessage.IsResponse == false)
                return ((McpRequest)_objMcpMessage).Method;
            else if (_objMcpMessage.McpCSeqHeader != null)
                return _objMcpMessage.McpCSeqHeader.Method;
            else
                return Method.Empty;
        }
    }

    /// <summary>
    /// Event taken from the owning message's Event header, or Event.Empty when there is no message
    /// or no such header.
    /// </summary>
    private Event Event
    {
        get
        {
            return (_objMcpMessage == null || _objMcpMessage.McpEventHeader == null) ? Event.Empty : _objMcpMessage.McpEventHeader.Event;
        }
    }

    public bool IsWriting
    {
        get
        {
            return _blnIsWriting;
        }
    }

    public McpMessage McpMessage
    {
        get { return _objMcpMessage; }
        set { _objMcpMessage = value; }
    }

    public int Length
    {
        get
        {
            return _byeArrBody == null ? 0 : _byeArrBody.Length;
        }
    }

    /// <summary>
    /// Reads the write buffer; any index outside it returns 0 instead of throwing.
    /// </summary>
    public byte this[int p_intIndex]
    {
        get
        {
            return (p_intIndex >= 0 && p_intIndex < _arlBody.Count) ? (byte)_arlBody[p_intIndex] : (byte)0;
        }
    }

    /// <summary>
    /// Trims the text and writes it between two 0 bytes; the leading 0 is what Peek recognises as a
    /// text fragment. Null, empty or whitespace-only text writes nothing.
    /// </summary>
    public void AddText(string p_strText)
    {
        if (_blnIsWriting == false)
            return;
        if (p_strText == null || p_strText.Trim().Length < 1)
            return;
        byte[] byeArrBuffer = CommonTools.GetBytes(p_strText.Trim());
        Add(0);
        AddRange(byeArrBuffer);
        Add(0);
    }

    /// <summary>
    /// Writes only the low byte of the enum; Peek rebuilds the method and event bits above it from
    /// the owning message when it decodes the tag.
    /// </summary>
    public void AddElement(Element p_enmElement)
    {
        Add((byte)p_enmElement);
    }

    /// <summary>
    /// Sets bit 5 of the element byte, which turns a 110xxxxx start tag into a 111xxxxx end tag.
    /// For example 0xC3 becomes 0xE3, and Peek clears that bit again so both map to the same
    /// Element.
    /// </summary>
    public void AddElementEnd(Element p_enmElement)
    {
        Add((byte)(((int)p_enmElement) | 0x20));
    }

    /// <summary>
    /// Writes the attribute's low byte, then the value bytes, then a 0 terminator. A null or empty
    /// value still writes the code and the terminator, because AddRange skips an empty array but
    /// Add does not.
    /// </summary>
    public void AddAttribute(Attribute p_enmAttribute, string p_strAttributeVaue)
    {
        Add((byte)(((int)p_enmAttribute) & 0xff));
        byte[] byeArrValue = CommonTools.GetBytes(p_strAttributeVaue == null ? string.Empty : p_strAttributeVaue);
        AddRange(byeArrValue);
        Add(0);
    }

    /// <summary>
    /// Ignored after Flush. Every other writer goes through this method or AddRange, so the same
    /// rule holds for all of them.
    /// </summary>
    public void Add(byte p_byeData)
    {
        if (_blnIsWriting == false)
            return;
        _arlBody.Add(p_byeData);
    }

    public void AddRange(byte[] p_byeArrBuffer)
    {
        if (_blnIsWriting == false || p_byeArrBuffer == null || p_byeArrBuffer.Length < 1)
            return;
        _arlBody.AddRange(p_byeArrBuffer);
    }

    /// <summary>
    /// Copies the slice and moves the caller's position past it; on a bad range nothing is added
    /// and the position stays as it was. Example: start 10 and length 4 on a 20-byte buffer adds
    /// bytes 10..13 and sets the position to 14.
    /// </summary>
    public void AddRange(byte[] p_byeArrBuffer, ref int p_intStartPos, int p_intLength)
    {
        if (_blnIsWriting == false || p_byeArrBuffer == null || p_intStartPos < 0 || p_intLength <= 0 || (p_intStartPos + p_intLength) > p_byeArrBuffer.Length)
            return;
        byte[] byeArrValue = new byte[p_intLength];
        Array.Copy(p_byeArrBuffer, p_intStartPos, byeArrValue, 0, p_intLength);
        AddRange(byeArrValue);
        p_intStartPos = p_intStartPos + p_intLength;
    }

    /// <summary>
    /// Replaces the body with the string wrapped in 0 bytes and flushes, so it reads back as one
    /// text fragment. Does nothing once the body is flushed, so Clear or BeginWrite must come
    /// first.
    /// </summary>
    public void Assign(string p_strBodyValue)
    {
        if (_blnIsWriting == false || p_strBodyValue == null || p_strBodyValue.Length < 1)
            return;
        byte[] byeArrValue = CommonTools.GetBytes(p_strBodyValue);
        Clear();
        Add(0);
        AddRange(byeArrValue);
        Add(0);
        Flush();
    }

    /// <summary>
    /// Replaces the body with the raw bytes and flushes. Null or empty input, or a body that is
    /// already flushed, leaves the current content untouched.
    /// </summary>
    public void Assign(byte[] p_byeArrBuffer)
    {
        if (_blnIsWriting == false || p_byeArrBuffer == null || p_byeArrBuffer.Length < 1)
            return;
        Clear();
        AddRange(p_byeArrBuffer);
        Flush();
    }

    /// <summary>
    /// Frame parsers call this with the bytes left in a frame; when that count is 0 the body is not
    /// flushed and stays in the writing phase.
    /// </summary>
    public void Assign(byte[] p_byeArrBuffer, ref int p_intStartPos, int p_intLength)
    {
        if (_blnIsWriting == false || p_byeArrBuffer == null || p_intStartPos < 0 || p_intLength <= 0 || (p_intStartPos + p_intLength) > p_byeArrBuffer.Length)
            return;
        Clear();
        AddRange(p_byeArrBuffer, ref p_intStartPos, p_intLength);
        Flush();
    }

    /// <summary>
    /// Reopens writing without clearing, so later Add calls append to the existing bytes and the
    /// next Flush snapshots all of them. The reader cursor is not reset.
    /// </summary>
    public void BeginWrite()
    {
        _blnIsWriting = true;
    }

    /// <summary>
    /// Freezes the body; a second call returns early and changes nothing.
    /// </summary>
    public void Flush()
    {
        if (_blnIsWriting == false)
            return;
        _byeArrBody = (byte[])_arlBody.ToArray(typeof(byte));
        _blnIsWriting = false;
    }

    /// <summary>
    /// Resets the cursor, drops both buffers and returns to the writing phase.
    /// </summary>
    public void Clear()
    {
        RefreshReader();
        _arlBody.Clear();
        _byeArrBody = null;
        _blnIsWriting = true;
    }

    public void RefreshReader()
    {
        _intDepth = 0;
        _intOffSet = 0;
        _objMpcBodyFragment = null;
    }

    /// <summary>
    /// Decodes the fragment at the cursor without moving it; Read commits the result. The lead
    /// byte's high bits pick the kind: bit 7 clear is text, 10xxxxxx an attribute, 110xxxxx an
    /// element and 111xxxxx an end element. Returns false while writing or at the end of the body.
    /// </summary>
    public bool Peek(out McpBodyFragment p_objMcpBodyFragment)
    {
        p_objMcpBodyFragment = null;
        bool blnResult = false;
        Event evtEvent = Event.Empty;
        Attribute attrTemp = Attribute.Empty;
        string strTemp = string.Empty;
        int intOffSet;
        int intDepth;
        XmlNodeType nodeType = XmlNodeType.Whitespace;

        if (_blnIsWriting || _byeArrBody == null || _byeArrBody.Length <= _intOffSet)
            return blnResult;
        Method enmMethod = this.Method;
        evtEvent = this.Event;
        intOffSet = _intOffSet;
        intDepth = _intDepth;
        // Depth counts the element just opened or closed, so a top-level start tag reports depth 1
        // and its end tag depth 0.
        nodeType = _enmGetNodeType(_byeArrBody, intOffSet);
        if (nodeType == XmlNodeType.Element)
            intDepth++;
        else if (nodeType == XmlNodeType.EndElement)
            intDepth--;
        // Steps over the lead byte, which is the 0 marker for text and the tag byte itself for
        // tags.
        intOffSet++;
        p_objMcpBodyFragment = new McpBodyFragment(nodeType, intDepth);
        // CommonTools.GetString reads the text after the marker and moves intOffSet past what it
        // consumed.
        if (nodeType == XmlNodeType.Text)
            p_objMcpBodyFragment.Value = CommonTools.GetString(_byeArrBody, ref intOffSet);
        else if (nodeType == XmlNodeType.Element || nodeType == XmlNodeType.EndElement)
        {
            // Element code puts the method in bits 16-23, the event in bits 8-15 and the tag byte
            // with bit 5 cleared in bits 0-7. Example: method value 2, event value 1 and end-tag
            // byte 0xE3 give 0x020000 | 0x0100 | 0xC3 = 0x0201C3, the same code as the start tag.
            p_objMcpBodyFragment.Element = (Element)(((((int)enmMethod) << 16) & 0xff0000) | (((int)evtEvent) << 8 & 0xff00) | (((byte)_byeArrBody[intOffSet - 1]) & 0xdf));
            // Attribute bytes directly after a tag belong to it, each being a code byte followed
            // by a string. The loop stops at the first byte that is not an attribute, including
            // the end of the buffer, where _enmGetNodeType returns Whitespace.
            while (_enmGetNodeType(_byeArrBody, intOffSet) == XmlNodeType.Attribute)
            {
                // Attribute codes carry the same method and event bits, so Attributes lookups need
                // keys built for the owning message's method and event.
                attrTemp = (Attribute)(((((int)enmMethod) << 16) & 0xff0000) | (((int)evtEvent) << 8 & 0xff00) | (((byte)_byeArrBody[intOffSet]) & 0xff));
                intOffSet++;
                strTemp = CommonTools.GetString(_byeArrBody, ref intOffSet);
                p_objMcpBodyFragment.Attributes[attrTemp] = strTemp;
            }
        }
        p_objMcpBodyFragment.OffSet = intOffSet;
        // The whole span consumed, which Read adds to the cursor.
        p_objMcpBodyFragment.Length = intOffSet - _intOffSet;
        blnResult = true;
        return blnResult;
    }

    /// <summary>
    /// Classifies one byte by its top three bits; an index outside the buffer gives Whitespace.
    /// </summary>
    private XmlNodeType _enmGetNodeType(byte[] p_byeArrBuffer, int p_intIndex)
    {
        XmlNodeType nodeType = XmlNodeType.Whitespace;
        if (p_byeArrBuffer == null || p_intIndex < 0 || p_intIndex >= p_byeArrBuffer.Length)
            return nodeType;

        if ((p_byeArrBuffer[p_intIndex] & 0x80) != 0x80)
            nodeType = XmlNodeType.Text;
        else if ((p_byeArrBuffer[p_intIndex] & 0xc0) != 0xc0)
            nodeType = XmlNodeType.Attribute;
        else if ((p_byeArrBuffer[p_intIndex] & 0xe0) != 0xe0)
            nodeType = XmlNodeType.Element;
        else
            nodeType = XmlNodeType.EndElement;

        return nodeType;
    }

    /// <summary>
    /// Moves past the peeked fragment and makes it CurrentFragment. When nothing is left it returns
    /// false and the cursor stays where it was.
    /// </summary>
    public bool Read()
    {
        McpBodyFragment objMcpBodyFragment = null;
        bool blnResult = Peek(out objMcpBodyFragment);
        if (blnResult)
        {
            _intOffSet += objMcpBodyFragment.Length;
            _intDepth = objMcpBodyFragment.Depth;
            _objMpcBodyFragment = objMcpBodyFragment;
        }
        return blnResult;
    }

    /// <summary>
    /// Restarts the reader and looks for the trimmed substring in text values and in the attribute
    /// values of start tags. Read runs before the result is checked, so the cursor ends one
    /// fragment past a match, or at the end. Returns false while writing or for blank input.
    /// </summary>
    public bool Contains(string p_strValue)
    {
        bool blnResult = false;
        if (_blnIsWriting || _arlBody.Count < 1 || p_strValue == null || p_strValue.Trim().Length < 1)
            return blnResult;
        RefreshReader();
        while (Read() && blnResult != true)
            switch (_objMpcBodyFragment.NodeType)
            {
                case XmlNodeType.Text:
                    if (_objMpcBodyFragment.Value.IndexOf(p_strValue.Trim()) >= 0)
                        blnResult = true;
                    break;
                case XmlNodeType.Element:
                    foreach (Attribute attrItem in _objMpcBodyFragment.Attributes.Keys)
                        if (_objMpcBodyFragment.Attributes[attrItem].ToString().IndexOf(p_strValue.Trim()) > -1)
                        {
                            blnResult = true;
                            break;
                        }
                    break;
            }
        return blnResult;
    }

    /// <summary>
    /// Compares full element codes, method and event bits included, so the argument must carry the
    /// same bits the owning message produces.
    /// </summary>
    public bool Contains(Element p_enmElement)
    {
        bool blnResult = false;
        if (_blnIsWriting || _byeArrBody == null || _byeArrBody.Length < 1)
            return blnResult;
        RefreshReader();
        while (Read() && blnResult != true)
            if (_objMpcBodyFragment.NodeType != XmlNodeType.Element)
                continue;
            else if (_objMpcBodyFragment.Element == p_enmElement)
                blnResult = true;
        return blnResult;
    }

    /// <summary>
    /// Matches a substring against the trimmed value of one attribute across all start tags; a null
    /// value returns false before any scan.
    /// </summary>
    public bool Contains(Attribute p_enmAttribute, string p_strValue)
    {
        bool blnResult = false;
        if (_blnIsWriting || _byeArrBody == null || _byeArrBody.Length < 1 || p_strValue == null)
            return blnResult;
        string strTemp = string.Empty;
        RefreshReader();
        while (Read() && blnResult != true)
            if (_objMpcBodyFragment.NodeType != XmlNodeType.Element)
                continue;
            else
            {
                strTemp = _objMpcBodyFragment.Attributes[p_enmAttribute] as string;
                if (strTemp != null && strTemp.Trim().IndexOf(p_strValue.Trim()) >= 0)
                    blnResult = true;
            }
        return blnResult;
    }

    /// <summary>
    /// True if any start tag carries the attribute, whatever its value. Like the other Contains
    /// overloads it resets and moves the shared cursor, so calling it inside a Read loop disturbs
    /// that loop.
    /// </summary>
    public bool Contains(Attribute p_enmAttribute)
    {
        bool blnResult = false;
        if (_blnIsWriting || _byeArrBody == null || _byeArrBody.Length < 1)
            return blnResult;
        string strTemp = string.Empty;
        RefreshReader();
        while (Read() && blnResult != true)
            if (_objMpcBodyFragment.NodeType != XmlNodeType.Element)
                continue;
            else
            {
                strTemp = _objMpcBodyFragment.Attributes[p_enmAttribute] as string;
                if (strTemp != null)
                    blnResult = true;
            }
        return blnResult;
    }

    /// <summary>
    /// Returns the frozen array itself rather than a copy, or an empty array while writing.
    /// </summary>
    public byte[] ToMcp()
    {
        if (_blnIsWriting || _byeArrBody == null)
            return new byte[0];
        return _byeArrBody;
    }

    public override string ToString()
    {
        return IsWriting ? string.Empty : CommonTools.McpBinArrayToString(_byeArrBody);
    }

    /// <summary>
    /// Restarts the reader and joins the text form of each fragment, leaving the cursor at the end.
    /// </summary>
    public string ToText()
    {
        StringBuilder sbTemp = new StringBuilder();
        RefreshReader();
        while (Read())
            sbTemp.Append(_objMpcBodyFragment.ToText());
        return sbTemp.ToString();
    }
}

/// <summary>
/// One decoded body item as built by McpBody.Peek: its kind, the depth after it, its byte span, and
/// either a text value or an element code with attributes.
/// </summary>
public class McpBodyFragment
{
    private XmlNodeType _enmNodeType = XmlNodeType.Whitespace;
    /// <summary>
    /// Set by Peek: the offset just after the fragment and the number of bytes it spans.
    /// </summary>
    private int _intOffSet = 0;
    private int _intLength = 0;
    private int _intDepth = 0;
    private Element _enmElement = Element.Empty;
    private string _strValue = string.Empty;
    /// <summary>
    /// Maps attribute codes to string values; the keys are Attribute values that include method and
    /// event bits.
    /// </summary>
    private Hashtable _hstAttributeCollection = new Hashtable();

    public McpBodyFragment(XmlNodeType p_enmNodeType, int p_intDepth)
    {
        _enmNodeType = p_enmNodeType;
        _intDepth = p_intDepth;
    }

    public XmlNodeType NodeType
    {
        get
        {
            return _enmNodeType;
        }
    }

    public int OffSet
    {
        get { return _intOffSet; }
        set { _intOffSet = value; }
    }

    public int Length
    {
        get { return _intLength; }
        set { _intLength = value; }
    }

    public int Depth
    {
        get
        {
            return _intDepth;
        }
    }

    public Element Element
    {
        get { return _enmElement; }
        set { _enmElement = value; }
    }

    public Hashtable Attributes
    {
        get
        {
            return _hstAttributeCollection;
        }
    }

    public string Value
    {
        get { return _strValue; }
        // Null becomes empty and other values are trimmed, so leading and trailing spaces in body
        // text are lost.
        set { _strValue = value == null ? string.Empty : value.Trim(); }
    }

    /// <summary>
    /// Renders XML-like text. Attribute order follows Hashtable enumeration, which is unspecified.
    /// End tags print no attributes, and attribute fragments print nothing.
    /// </summary>
    public string ToText()
    {
        StringBuilder sbTemp = new StringBuilder();
        switch (_enmNodeType)
        {
            case XmlNodeType.Element:
                sbTemp.Append("<" + _enmElement.ToString());
                foreach (Attribute attrItem in _hstAttributeCollection.Keys)
                    sbTemp.Append(string.Format(" {0}=\"{1}\"", attrItem.ToString(), _hstAttributeCollection[attrItem].ToString()));
                sbTemp.Append(">");
                break;
            case XmlNodeType.EndElement:
                sbTemp.Append(string.Format("</{0}>", _enmElement.ToString()));
                break;
            case XmlNodeType.Text:
                sbTemp.Append(_strValue);
                break;
            case XmlNodeType.Attribute:
                break;
        }
        return sbTemp.ToString();
    }
}

/// <summary>
/// Groups headers by Header kind in a Hashtable; a second header of the same kind is appended to
/// the first instead of getting its own entry.
/// </summary>
public class McpHeaderCollection
{
    private Hashtable _hstContainer = new Hashtable();
    public McpHeaderCollection() { }

    /// <summary>
    /// Sums each entry's own Count, so it counts header values rather than kinds. The frame
    /// builders write this sum as one byte, keeping only its low 8 bits.
    /// </summary>
    public int Count
    {
        get
        {
            int intCount = 0;
            McpHeader objMcpHeader = null;
            foreach (object objItem in _hstContainer.Values)
            {
                objMcpHeader = objItem as McpHeader;
                if (objMcpHeader != null)
                    intCount += objMcpHeader.Count;
            }
            return intCount;
        }
    }

    /// <summary>
    /// Hashtable returns null for a missing key, so an absent kind yields null.
    /// </summary>
    public McpHeader this[Header p_enmHeader]
    {
        get
        {
            return (McpHeader)_hstContainer[p_enmHeader];
        }
    }

    public void Clear()
    {
        _hstContainer.Clear();
    }

    /// <summary>
    /// Ignores null. When a header of the same kind already exists, the new one is merged through
    /// Append and is not stored itself.
    /// </summary>
    public void Add(McpHeader p_objMcpHeader)
    {
        if (p_objMcpHeader == null)
            return;
        McpHeader objTempMcpHeader = _hstContainer[p_objMcpHeader.Header] as McpHeader;
        if (objTempMcpHeader != null)
            objTempMcpHeader.Append(p_objMcpHeader);
        else
            _hstContainer[p_objMcpHeader.Header] = p_objMcpHeader;
    }

    public void Remove(Header p_enmHeader)
    {
        _hstContainer.Remove(p_enmHeader);
    }

    /// <summary>
    /// Matches values by reference. The break right after Remove leaves the loop before the
    /// enumerator moves again, which Hashtable would reject once the table has changed.
    /// </summary>
    public void Remove(McpHeader p_objMcpHeader)
    {
        if (p_objMcpHeader == null)
            return;
        foreach (object objItem in _hstContainer.Keys)
            if (_hstContainer[objItem] == p_objMcpHeader)
            {
                _hstContainer.Remove(objItem);
                break;
            }
    }

    /// <summary>
    /// Joins each entry's bytes in Hashtable enumeration order, which is unspecified.
    /// </summary>
    public byte[] ToMcp()
    {
        ArrayList arlResult = new ArrayList();
        McpHeader objTempMcpHeader = null;
        foreach (object objItem in _hstContainer.Keys)
        {
            objTempMcpHeader = _hstContainer[objItem] as McpHeader;
            if (objTempMcpHeader == null)
                continue;
            arlResult.AddRange(objTempMcpHeader.ToMcp());
        }
        return (byte[])arlResult.ToArray(typeof(byte));
    }

    public ICollection Keys
    {
        get
        {
            return _hstContainer.Keys;
        }
    }

    /// <summary>
    /// Writes one line per entry, each ended with CRLF; McpMessage.ToText adds the blank line after
    /// them.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sbTemp = new StringBuilder();
        McpHeader objTempMcpHeader = null;
        foreach (object objItem in _hstContainer.Keys)
        {
            objTempMcpHeader = _hstContainer[objItem] as McpHeader;
            if (objTempMcpHeader == null)
                continue;
            sbTemp.Append(objTempMcpHeader.ToString());
            sbTemp.Append("\r\n");
        }
        return sbTemp.ToString();
    }
}

/// <summary>
/// Signature of McpParser.ParseError.
/// </summary>
public delegate void McpErrorReceivedEventHandler(object sender, McpErrorReceivedEventArgs e);
/// <summary>
/// Common base for requests and responses. It holds the response flag, the headers, a body bound
/// back to this message, the protocol version and the send time, and exposes typed header getters.
/// Subclasses supply Method, the text first line and the binary encoding.
/// </summary>
public abstract class McpMessage
{
    protected McpBody _objMcpBody;
    protected bool _blnIsResponse;

    protected McpMessage(bool p_blnIsResponse)
    {
        _blnIsResponse = p_blnIsResponse;
        // The body keeps a reference to this message so it can read the method and event when
        // decoding tags.
        _objMcpBody = new McpBody(this);
    }

    protected McpMessage(bool p_blnIsResponse, byte[] p_byeBody)
    {
        _blnIsResponse = p_blnIsResponse;
        _objMcpBody = new McpBody(this, p_byeBody);
    }

    protected McpMessage(bool p_blnIsResponse, byte[] p_byeBody, int p_intStartingPos, int p_intLength)
    {
        _blnIsResponse = p_blnIsResponse;
        _objMcpBody = new McpBody(this, p_byeBody, p_intStartingPos, p_intLength);
    }

    public bool IsResponse
    {
        get
        {
            return _blnIsResponse;
        }
    }

    protected McpHeaderCollection _objHeaderCollection = new McpHeaderCollection();
    public McpHeaderCollection Headers
    {
        get
        {
            return _objHeaderCollection;
        }
    }

    public McpBody Body
    {
        get { return _objMcpBody; }
        set
        {
            // Rebinding the assigned body changes what it reads as method and event; a body shared
            // with another message then follows this one.
            _objMcpBody = value;
            if (_objMcpBody != null)
                _objMcpBody.McpMessage = this;
        }
    }

    protected abstract string _strFirstLine
    {
        get;
    }
    
    // The version byte keeps 7 bits (bit 7 marks a response), so 148 goes out as 20.
    protected int _intProtocolVersion = 148 & 0x7f;
    public int ProtocolVersion
    {
        get { return _intProtocolVersion; }
        set { _intProtocolVersion = value; }
    }

    /// <summary>
    /// Guards _dtmSentTime so SentTime can be read and set from different threads.
    /// </summary>
    private object _objSentTimeLocker = new object();
    private DateTime _dtmSentTime = DateTime.Parse("2100-01-01 00:00:00");
    public Event Event
    {
        get
        {
            return this.McpEventHeader == null ? Event.Empty : this.McpEventHeader.Event;
        }
    }

    /// <summary>
    /// Returns -1 when there is no CallID header; CSeqNumber below does the same for CSeq.
    /// </summary>
    public long CallID
    {
        get { return this.McpCallIdHeader == null ? -1 : this.McpCallIdHeader.CallID; }
    }

    public int CSeqNumber
    {
        get { return this.McpCSeqHeader == null ? -1 : this.McpCSeqHeader.CSeqNum; }
    }

    /// <summary>
    /// Empty string when the header is absent; ToUri works the same way.
    /// </summary>
    public string FromUri
    {
        get
        {
            string strResult = string.Empty;
            if (this.McpFromHeader != null)
                strResult = this.McpFromHeader.Uri;
            return strResult;
        }
    }

    public string ToUri
    {
        get
        {
            string strResult = string.Empty;
            if (this.McpToHeader != null)
                strResult = this.McpToHeader.URI;
            return strResult;
        }
    }

    public DateTime SentTime
    {
        get
        {
            DateTime dtmRe = DateTime.Parse("2100-01-01 00:00:00");
            lock (_objSentTimeLocker)
            {
                dtmRe = _dtmSentTime;
            }
            return dtmRe;
        }
        set
        {
            lock (_objSentTimeLocker)
            {
                _dtmSentTime = value;
            }
        }
    }
    /// <summary>
    /// Each typed getter returns the header stored under its kind, cast to the expected class, or
    /// null when that kind is absent.
    /// </summary>
    public McpAuthorizationHeader McpAuthorizationHeader
    {
        get
        {
            return (McpAuthorizationHeader)_objGetHeader(Header.Authorization);
        }
    }

    public McpCallIdHeader McpCallIdHeader
    {
        get
        {
            return (McpCallIdHeader)_objGetHeader(Header.CallID);
        }
    }

    public McpContactHeader McpContactHeader
    {
        get
        {
            return (McpContactHeader)_objGetHeader(Header.Contact);
        }
    }

    public McpContentEncodingHeader McpContentEncodingHeader
    {
        get
        {
            return (McpContentEncodingHeader)_objGetHeader(Header.ContentEncoding);
        }
    }

    public McpContentLengthHeader McpContentLengthHeader
    {
        get
        {
            return (McpContentLengthHeader)_objGetHeader(Header.ContentLength);
        }
    }

    public McpContentTypeHeader McpContentTypeHeader
    {
        get
        {
            return (McpContentTypeHeader)_objGetHeader(Header.ContentType);
        }
    }

    public McpCSeqHeader McpCSeqHeader
    {
        get
        {
            return (McpCSeqHeader)_objGetHeader(Header.CSeq);
        }
    }

    public McpDateHeader McpDateHeader
    {
        get
        {
            return (McpDateHeader)_objGetHeader(Header.Date);
        }
    }

    public McpEventHeader McpEventHeader
    {
        get
        {
            return (McpEventHeader)_objGetHeader(Header.Event);
        }
    }

    public McpExpiresHeader McpExpiresHeader
    {
        get
        {
            return (McpExpiresHeader)_objGetHeader(Header.Expires);
        }
    }

    public McpFromHeader McpFromHeader
    {
        get
        {
            return (McpFromHeader)_objGetHeader(Header.From);
        }
    }

    public McpMessageIDHeader McpMessageIDHeader
    {
        get
        {
            return (McpMessageIDHeader)_objGetHeader(Header.MessageId);
        }
    }

    public McpReferredByHeader McpReferredByHeader
    {
        get
        {
            return (McpReferredByHeader)_objGetHeader(Header.ReferredBy);
        }
    }

    public McpReferToHeader McpReferToHeader
    {
        get
        {
            return (McpReferToHeader)_objGetHeader(Header.ReferTo);
        }
    }

    public McpRequireHeader McpRequireHeader
    {
        get
        {
            return (McpRequireHeader)_objGetHeader(Header.Require);
        }
    }

    public McpSourceHeader McpSourceHeader
    {
        get
        {
            return (McpSourceHeader)_objGetHeader(Header.Source);
        }
    }

    public McpSubjectHeader McpSubjectHeader
    {
        get
        {
            return (McpSubjectHeader)_objGetHeader(Header.Subject);
        }
    }

    public McpSupportHeader McpSupportHeader
    {
        get
        {
            return (McpSupportHeader)_objGetHeader(Header.Support);
        }
    }

    public McpToHeader McpToHeader
    {
        get
        {
            return (McpToHeader)_objGetHeader(Header.To);
        }
    }

    public McpUnsupportedHeader McpUnsupportedHeader
    {
        get
        {
            return (McpUnsupportedHeader)_objGetHeader(Header.Unsupported);
        }
    }

    public McpViaHeader McpViaHeader
    {
        get
        {
            return (McpViaHeader)_objGetHeader(Header.Via);
        }
    }

    public McpWWWAuthenticateHeader McpWWWAuthenticateHeader
    {
        get
        {
            return (McpWWWAuthenticateHeader)_objGetHeader(Header.WWWAuthenticate);
        }
    }

    public override string ToString()
    {
        return CommonTools.McpBinArrayToString(ToMcp());
    }

    public abstract Method Method
    {
        get;
        set;
    }

    /// <summary>
    /// Text form: first line, CRLF, headers each ending in CRLF, a blank CRLF, then the body text.
    /// Building it restarts the body's reader.
    /// </summary>
    public virtual string ToText()
    {
        StringBuilder sbTemp = new StringBuilder();
        sbTemp.Append(_strFirstLine);
        sbTemp.Append("\r\n");
        sbTemp.Append(_objHeaderCollection.ToString());
        sbTemp.Append("\r\n");
        sbTemp.Append(_objMcpBody.ToText());
        return sbTemp.ToString();
    }

    public virtual string ToMcpBodyText()
    {
        return _objMcpBody.ToText();
    }

    public abstract byte[] ToMcp();

    /// <summary>
    /// Shared lookup behind all typed header properties.
    /// </summary>
    private McpHeader _objGetHeader(Header p_enmHeader)
    {
        return _objHeaderCollection[p_enmHeader];
    }
}

public delegate void McpMessageReceivedEventHandler(object sender, McpMessage e);
/// <summary>
/// Turns a byte stream that may split or join frames into messages. Bytes are appended to
/// _byeBuffer, and complete frames are decoded from the front and raised through ParseMcpMessage in
/// order. Any incomplete tail moves to the start and waits for the next call.
/// </summary>
public class McpParser
{
    public event McpErrorReceivedEventHandler ParseError;
    public event McpMessageReceivedEventHandler ParseMcpMessage;

    /// <summary>
    /// Starts at 65536 bytes and only grows; _intLength is how much of it holds unparsed data.
    /// </summary>
    private byte[] _byeBuffer = new byte[65535 + 1];
    private int _intLength = 0;
    public McpParser()
    {
    }

    /// <summary>
    /// Drops any partial frame held from earlier calls.
    /// </summary>
    public void Clear()
    {
        _intLength = 0;
    }

    public void Parse(byte[] p_byeArrBuffer, int p_intLength)
    {
        McpResponse objMcpResponse = null;
        McpRequest objMcpRequest = null;
        int intIndex = 0;
        bool blnIsSucceed = true;

        // When the new chunk would not fit, grows the buffer to exactly the held bytes plus the
        // chunk.
        if (p_intLength > _byeBuffer.Length - _intLength)
            Array.Resize(ref _byeBuffer, _intLength + p_intLength);
        Array.Copy(p_byeArrBuffer, 0, _byeBuffer, _intLength, p_intLength);
        _intLength += p_intLength;
        try
        {
            // The kind is read from the version byte, the third of a frame; a shorter tail waits.
            while (intIndex + 2 < _intLength && blnIsSucceed != false)
                if ((_byeBuffer[intIndex + 2] & 0x80) > 0)
                {
                    // A false result means the frame is not yet complete. intIndex then stays at
                    // its start and the loop ends, so the tail is kept.
                    blnIsSucceed = McpResponse.Parse(_byeBuffer, _intLength, ref intIndex, out objMcpResponse);
                    // Handlers run synchronously inside this call; an exception thrown by one
                    // lands in the catch below and drops the buffered data.
                    if (ParseMcpMessage != null)
                        if (blnIsSucceed && objMcpResponse != null)
                            ParseMcpMessage(this, objMcpResponse);
                }
                else
                {
                    blnIsSucceed = McpRequest.Parse(_byeBuffer, _intLength, ref intIndex, out objMcpRequest);
                    if (ParseMcpMessage != null)
                        if (blnIsSucceed && objMcpRequest != null)
                            ParseMcpMessage(this, objMcpRequest);
                }

            // Moves the unparsed tail to the front. Example: 100 bytes held, one 60-byte frame
            // parsed and 40 bytes of an incomplete frame left; intIndex is 60, bytes 60..99 move
            // to 0..39 and _intLength becomes 40.
            if (intIndex < _intLength)
            {
                Array.Copy(_byeBuffer, intIndex, _byeBuffer, 0, _intLength - intIndex);
                _intLength -= intIndex;
            }
            else if (intIndex == _intLength)
                _intLength = 0;
            else
                throw new Exception("Parse Error: Index=" + intIndex + ";");
        }
        catch (Exception)
        {
            // Any failure, including reading past the data of a malformed frame, drops everything
            // held and reports it. The event gets the buffer itself rather than a copy, so a
            // handler that keeps the bytes must copy them before the next Parse call reuses the
            // buffer.
            int intErrorLength = _intLength;
            _intLength = 0;
            if (ParseError != null)
                ParseError(this, new McpErrorReceivedEventArgs(_byeBuffer, intErrorLength));
        }
    }
}

/// <summary>
/// A request frame: the method, then a URI for methods that address a target or a one-byte domain
/// for the others, then headers and body.
/// </summary>
public class McpRequest : McpMessage
{
    protected CommandID _commandID;
    public CommandID eCommandID
    {
        get
        {
            return _commandID;
        }
        set
        {
            _commandID = value;
        }
    }

    /// <summary>
    /// Domain starts at a constant from Consts, and the URI starts empty.
    /// </summary>
    private Method _enmMethod;
    private int _intDomain = Consts.DOMAIN_FETION;
    private string _strURI = string.Empty;

    public McpRequest() : base(false) { }
    public McpRequest(Method p_enmMethod) : base(false)
    {
        _enmMethod = p_enmMethod;
    }

    public McpRequest(Method p_enmMethod, string p_strUri) :
        base(false)
    {
        _enmMethod = p_enmMethod;
        _strURI = p_strUri == null ? string.Empty : p_strUri.Trim();
    }

    public override Method Method
    {
        get { return _enmMethod; }
        set { _enmMethod = value; }
    }

    public int Domain
    {
        get { return _intDomain; }
        set { _intDomain = value; }

    }

    public string URI
    {
        get { return _strURI; }
        set { _strURI = value == null ? string.Empty : value.Trim(); }
    }

    /// <summary>
    /// Text first line is 'Method target version', where target is the URI for the eight
    /// URI-carrying methods and the domain number for the rest; a Message request to URI u with
    /// version 20 prints 'Message u 20'.
    /// </summary>
    protected override string _strFirstLine
    {
        get
        {
            string strUri = string.Empty;
            if (this.Method == Method.Message || this.Method == Method.Subscribe || this.Method == Method.Invite || this.Method == Method.Notify || this.Method == Method.Register || this.Method == Method.Regist || this.Method == Method.Service || this.Method == Method.Forward)
                strUri = URI;
            else
                strUri = Domain.ToString();
            return string.Format("{0} {1} {2}", this.Method.ToString(), strUri, ProtocolVersion.ToString());
        }
    }

    /// <summary>
    /// Layout: two length bytes, the version with bit 7 clear, the header count, the method, then a
    /// 0-terminated URI or one domain byte, then headers and body. Example: a URI that encodes to 2
    /// bytes, no headers and an empty body give 2+1+1+1+2+1 = 8 bytes.
    /// </summary>
    public override byte[] ToMcp()
    {
        ArrayList arlBuffer = new ArrayList();
        byte[] byeArrLength = new byte[2];
        arlBuffer.AddRange(byeArrLength);
        arlBuffer.Add((byte)(_intProtocolVersion & 0x7f));
        arlBuffer.Add((byte)(_objHeaderCollection.Count));
        arlBuffer.Add((byte)this.Method);
        if (this.Method == Method.Message || this.Method == Method.Subscribe || this.Method == Method.Invite || this.Method == Method.Notify || this.Method == Method.Register || this.Method == Method.Regist || this.Method == Method.Service || this.Method == Method.Forward)
        {
            arlBuffer.AddRange(CommonTools.GetBytes(URI));
            arlBuffer.Add((byte)0);
        }
        else
            arlBuffer.Add((byte)Consts.DOMAIN_FETION);
        arlBuffer.AddRange(_objHeaderCollection.ToMcp());
        arlBuffer.AddRange(_objMcpBody.ToMcp());
        // Fills the placeholders last with the total count, the length bytes included, high byte
        // first: a 300-byte frame gets 0x01 then 0x2C.
        arlBuffer[1] = (byte)((arlBuffer.Count) & 0xff);
        arlBuffer[0] = (byte)(((arlBuffer.Count) >> 8) & 0xff);
        return (byte[])arlBuffer.ToArray(typeof(byte));
    }

    /// <summary>
    /// Decodes one request frame that starts at p_intIndex, within the first p_intBufferLength
    /// bytes. When the declared length runs past the data it returns false with a null request and
    /// leaves p_intIndex unchanged; otherwise it moves p_intIndex past what was read.
    /// </summary>
    public static bool Parse(byte[] p_byeArrBuffer, int p_intBufferLength, ref int p_intIndex, out McpRequest p_objMcpRequest)
    {
        bool blnResult = false;
        p_objMcpRequest = null;
        int intLength = 0;
        int intHeaderCount = 0;

        int intIndex = p_intIndex;
        int intStartPos = p_intIndex;
        intLength += (p_byeArrBuffer[intIndex++] & 0xff) << 8;
        intLength += p_byeArrBuffer[intIndex++] & 0xff;
        // The declared length counts from the frame start and includes its two length bytes, so a
        // frame at offset 10 with length 8 needs at least 18 bytes.
        if (intLength + intStartPos > p_intBufferLength)
            return blnResult;
        p_objMcpRequest = new McpRequest();
        p_objMcpRequest.ProtocolVersion = p_byeArrBuffer[intIndex++] & 0x7f;
        intHeaderCount = p_byeArrBuffer[intIndex++] & 0xff;
        p_objMcpRequest.Method = (Method)(p_byeArrBuffer[intIndex++] & 0xff);
        if (p_objMcpRequest.Method == Method.Message || p_objMcpRequest.Method == Method.Subscribe || p_objMcpRequest.Method == Method.Invite || p_objMcpRequest.Method == Method.Notify || p_objMcpRequest.Method == Method.Register || p_objMcpRequest.Method == Method.Regist || p_objMcpRequest.Method == Method.Service || p_objMcpRequest.Method == Method.Forward)
            p_objMcpRequest.URI = CommonTools.GetString(p_byeArrBuffer, ref intIndex);
        else
            p_objMcpRequest.Domain = p_byeArrBuffer[intIndex++] & 0xff;
        // Each McpHeader.Parse moves intIndex forward, and McpHeaderCollection.Add merges headers
        // of the same kind.
        for (int i = 0; i < intHeaderCount; i++)
            p_objMcpRequest.Headers.Add(McpHeader.Parse(p_byeArrBuffer, ref intIndex));
        // The body is whatever the declared length leaves after the fixed part and the headers;
        // when nothing is left, Assign does nothing and the body stays unflushed.
        p_objMcpRequest.Body.Assign(p_byeArrBuffer, ref intIndex, intLength - (intIndex - intStartPos));
        p_intIndex = intIndex;
        blnResult = true;
        return blnResult;
    }
}

/// <summary>
/// A response frame: the version with bit 7 set, the header count, a two-byte status code, then
/// headers and body. Its method is not stored but taken from the CSeq header.
/// </summary>
public class McpResponse : McpMessage
{
    private int _intStatusCode = 200;
    public McpResponse() : base(true) { }
    public McpResponse(int p_intStatusCode)
        : base(true)
    {
        _intStatusCode = p_intStatusCode;
    }

    /// <summary>
    /// Copies the request's header objects by reference and takes over its body, which is rebound
    /// to this response, so later changes to those header objects or to the body are seen by both
    /// messages.
    /// </summary>
    public McpResponse(McpRequest p_objMcpRequest, int p_intStatusCode) :
        base(true)
    {
        _intStatusCode = p_intStatusCode;
        if (p_objMcpRequest == null)
            return;
        foreach (object objItem in p_objMcpRequest.Headers.Keys)
            this.Headers.Add(p_objMcpRequest.Headers[(Header)objItem]);
        this.Body = p_objMcpRequest.Body;
    }

    public int StatusCode
    {
        get { return _intStatusCode; }
        set { _intStatusCode = value; }
    }

    public override Method Method
    {
        get
        {
            if (this.McpCSeqHeader == null)
                return Method.Empty;
            return this.McpCSeqHeader.Method;
        }
        // Ignores assignments, because Method follows the CSeq header.
        set { }
    }

    /// <summary>
    /// Text first line is 'version status reason', with the reason phrase from
    /// CommonTools.GetReasonPhrase.
    /// </summary>
    protected override string _strFirstLine
    {
        get
        {
            return string.Format("{0} {1} {2}", ProtocolVersion.ToString(), StatusCode.ToString(), CommonTools.GetReasonPhrase(StatusCode));
        }
    }

    /// <summary>
    /// Uses the same framing as McpRequest.ToMcp, but sets bit 7 of the version byte so McpParser
    /// routes the frame here. The status takes two bytes, high first: 200 is written as 0x00, 0xC8.
    /// </summary>
    public override byte[] ToMcp()
    {
        ArrayList arlBuffer = new ArrayList();
        byte[] byeArrLength = new byte[2];
        arlBuffer.AddRange(byeArrLength);
        arlBuffer.Add((byte)(_intProtocolVersion | 0x80));
        arlBuffer.Add((byte)(_objHeaderCollection.Count));
        arlBuffer.Add((byte)((StatusCode >> 8) & 0xff));
        arlBuffer.Add((byte)(StatusCode & 0xff));
        arlBuffer.AddRange(_objHeaderCollection.ToMcp());
        arlBuffer.AddRange(_objMcpBody.ToMcp());
        arlBuffer[1] = (byte)((arlBuffer.Count) & 0xff);
        arlBuffer[0] = (byte)(((arlBuffer.Count) >> 8) & 0xff);
        return (byte[])arlBuffer.ToArray(typeof(byte));
    }

    /// <summary>
    /// Mirrors McpRequest.Parse for responses, with the same length check and return rules; the
    /// status is read as a big-endian 16-bit value.
    /// </summary>
    public static bool Parse(byte[] p_byeArrBuffer, int p_intBufferLength, ref int p_intIndex, out McpResponse p_objMcpResponse)
    {
        bool blnResult = false;
        p_objMcpResponse = null;
        int intLength = 0;
        int intHeaderCount = 0;

        int intIndex = p_intIndex;
        int intStartPos = p_intIndex;
        intLength += (p_byeArrBuffer[intIndex++] & 0xff) << 8;
        intLength += p_byeArrBuffer[intIndex++] & 0xff;
        if (intLength + intStartPos > p_intBufferLength)
            return blnResult;
        p_objMcpResponse = new McpResponse();
        p_objMcpResponse.ProtocolVersion = p_byeArrBuffer[intIndex++] & 0x7f;
        intHeaderCount = p_byeArrBuffer[intIndex++] & 0xff;
        p_objMcpResponse.StatusCode = (p_byeArrBuffer[intIndex++] & 0xff) << 8;
        p_objMcpResponse.StatusCode += p_byeArrBuffer[intIndex++] & 0xff;
        for (int i = 0; i < intHeaderCount; i++)
            p_objMcpResponse.Headers.Add(McpHeader.Parse(p_byeArrBuffer, ref intIndex));
        p_objMcpResponse.Body.Assign(p_byeArrBuffer, ref intIndex, intLength - (intIndex - intStartPos));
        p_intIndex = intIndex;
        blnResult = true;
        return blnResult;
    }
}

/// <summary>
/// Data for McpParser.ParseError: the parser's own buffer and the number of bytes it held when
/// parsing failed.
/// </summary>
public class McpErrorReceivedEventArgs : EventArgs
{
    public byte[] _byeData;
    public int _intLength;

    public McpErrorReceivedEventArgs() { }

    public McpErrorReceivedEventArgs(byte[] p_byeData, int p_intLength)
    {
        _byeData = p_byeData;
        _intLength = p_intLength;
    }
}
