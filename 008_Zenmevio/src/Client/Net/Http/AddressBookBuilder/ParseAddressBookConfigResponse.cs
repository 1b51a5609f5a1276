/*
 * Builds an AddressBookConfig from the server's address-book configuration XML. It reads the
 * status code from the results element and one AddressBookFieldStruct from each field element.
 * Each struct is stored in mFiedHas under the field's display name. GetAddressBookBuilder later
 * walks these entries to map contact attributes to display names.
 */
#region

using System;
using System.IO;
using System.Xml;
using Zenmevio.Client.Mobile.Utility;

#endregion

namespace Zenmevio.Client.Net.Http.AddressBookBuilder
{
    /// <summary>
    /// 解析服务器返回通讯录配置信息
    /// </summary>
    public class ParseAddressBookConfigResponse
    {
        public static AddressBookConfig ParseAddressBookConfig(byte[] cResultXmlBuffer)
        {
            MemoryStream ms = null;
            XmlTextReader xmltxt = null;
            ms = new MemoryStream(cResultXmlBuffer);
            xmltxt = new XmlTextReader(ms);
            xmltxt.XmlResolver = null;
            // No external resources are resolved, and insignificant whitespace nodes are not
            // reported.
            xmltxt.WhitespaceHandling = WhitespaceHandling.Significant;

            //Advance the reader to the next element.
            xmltxt.MoveToContent();

            var objAddressBookConfig = new AddressBookConfig();

            // The do-while examines the root node found by MoveToContent before advancing, so a
            // root results element is not skipped.
            do
            {
                if (xmltxt.NodeType == XmlNodeType.Element)
                {
                    if (xmltxt.Name.ToLower() == "results")
                    {
                        //解析到结果字段,取出其值
                        string strStatusCode = (xmltxt.GetAttribute("status-code") ?? "").Trim();
                        // An empty or missing status leaves nStateCode at its default.
                        if (strStatusCode != null && strStatusCode != "")
                        {
                            objAddressBookConfig.nStateCode = int.Parse(strStatusCode);
                        }
                    }
                    else if (xmltxt.Name.ToLower() == "field")
                    {
                        var temp = new AddressBookFieldStruct();
                        // A field element must carry value, name and max-length attributes. If one
                        // is missing, GetAttribute returns null, Trim throws, and the exception
                        // ends the parse.
                        temp.sName = xmltxt.GetAttribute("value").Trim(); //字段显示名
                        temp.sValue = xmltxt.GetAttribute("name").Trim();
                        string sMaxLenght = xmltxt.GetAttribute("max-length").Trim();
                        // An empty max-length leaves nMaxLenght at its default value.
                        if (sMaxLenght.Length > 0)
                        {
                            temp.nMaxLenght = Convert.ToInt32(sMaxLenght);
                        }
                        // The indexer overwrites, so a later field with the same display name
                        // replaces the earlier one.
                        objAddressBookConfig.mFiedHas[temp.sName] = temp;
                    }
                }
            } while (xmltxt.Read());

            return objAddressBookConfig;
        }
    }
}
