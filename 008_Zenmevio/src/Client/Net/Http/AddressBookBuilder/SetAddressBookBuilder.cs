/*
 * Reads the status code from an address-book upload response and returns it as an int.
 */
#region

using System;
using System.IO;
using System.Xml;

#endregion

namespace Zenmevio.Client.Net.Http.AddressBookBuilder
{
    public class SetAddressBookBuilder
    {
        public static int ParseSetAddressBookResp(byte[] cResultXmlBuffer)
        {
            // The method returns 1 when the buffer is null or when no results element has a
            // non-blank status-code. Otherwise it returns the value of the last such attribute,
            // e.g. 400 for <results status-code="400" />.
            int nParseSaveResult = 1;
            if (cResultXmlBuffer == null)
                return nParseSaveResult;

            MemoryStream ms = null;
            XmlTextReader xmltxt = null;
            ms = new MemoryStream(cResultXmlBuffer);
            xmltxt = new XmlTextReader(ms);
            xmltxt.XmlResolver = null;
            xmltxt.WhitespaceHandling = WhitespaceHandling.Significant;

            //Advance the reader to the next element.
            xmltxt.MoveToContent();
            // The do-while checks the root node itself, which in the sample response is the
            // results element.
            do
            {
                if (xmltxt.NodeType == XmlNodeType.Element)
                {
                    if (xmltxt.Name.ToLower() == "results")
                    {
                        //解析到结果字段,取出其值

                        //<results status-code="400" />
                        string strStatusCode = (xmltxt.GetAttribute("status-code") ?? "").Trim();
                        if (strStatusCode != null && strStatusCode != "")
                        {
                            // int.Parse throws on a non-numeric code, and the exception is not
                            // caught here.
                            nParseSaveResult = int.Parse(strStatusCode);
                        }
                    }
                }
            } while (xmltxt.Read());

            return nParseSaveResult;
        }
    }
}
