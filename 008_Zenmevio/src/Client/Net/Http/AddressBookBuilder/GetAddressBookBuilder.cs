/*
 * Turns an address-book XML response into an AddressBookResult. The field table of an already
 * parsed AddressBookConfig decides which attributes of each contact element are read. The status
 * code and paging counters come from the results and contacts elements. Each contact element
 * yields one ArrayList of ContactNameValue pairs. Element names are matched case-insensitively,
 * and other elements are ignored.
 */
#region

using System;
using System.Collections;
using System.IO;
using System.Xml;
using Zenmevio.Client.Mobile.Utility;

#endregion

namespace Zenmevio.Client.Net.Http.AddressBookBuilder
{
    public class GetAddressBookBuilder
    {
        /// <summary>
        /// 解析得到的通讯录
        /// </summary>
        /// <param name="cResultXmlBuffer">得到的xml缓冲区</param>
        /// <param name="addressBookConfig">配置通讯录的配置文件</param>
        /// <returns>通讯录实体类型</returns>
        public static AddressBookResult ParseGetAddressBookResp(byte[] cResultXmlBuffer, AddressBookConfig addressBookConfig)
        {
            var objAddressBookResult = new AddressBookResult();

            MemoryStream ms = null;
            XmlTextReader xmltxt = null;
            ms = new MemoryStream(cResultXmlBuffer);
            xmltxt = new XmlTextReader(ms);
            // Setting XmlResolver to null keeps the reader from fetching any external DTD or
            // entity that the response names.
            xmltxt.XmlResolver = null;
            // With Significant handling, insignificant whitespace between elements is not reported
            // as nodes, so the loop sees mostly elements and end tags.
            xmltxt.WhitespaceHandling = WhitespaceHandling.Significant;

            //Advance the reader to the next element.
            xmltxt.MoveToContent();

            // These config entries are read for every contact below, so the config must be parsed
            // before this method is called.
            var fieldHasTable = addressBookConfig.mFiedHas;

            //建立联系人属性对象
            IDictionaryEnumerator IDE = fieldHasTable.GetEnumerator();

            // The do-while tests the node MoveToContent stopped on before the first Read, so the
            // root element is handled too. A plain while (Read()) loop would skip a root such as
            // results.
            do
            {
                if (xmltxt.NodeType == XmlNodeType.Element)
                {
                    if (xmltxt.Name.ToLower() == "results")
                    {
                        //解析到结果字段,取出其值

                        //<results status-code="200"></results>
                        string strStatusCode = xmltxt.GetAttribute("status-code");
                        // GetAttribute returns null when the attribute is absent, so the value is
                        // trimmed only after this check.
                        if (strStatusCode != null)
                        {
                            // int.Parse throws on a non-numeric status, and nothing here catches
                            // that exception, so it leaves the method.
                            objAddressBookResult.m_nStatusCode = int.Parse(strStatusCode.Trim());
                        }
                    }
                    else if (xmltxt.Name.ToLower() == "contacts")
                    {
                        //解析到结果字段,取出其值
                        //<contacts page-count="2" current-page="1" contacts-count="76">
                        string szPageCount = (xmltxt.GetAttribute("page-count") ?? "").Trim();
                        // Each counter is set only when its attribute is present and not blank;
                        // otherwise it keeps the value it had at construction.
                        if (szPageCount != "")
                        {
                            objAddressBookResult.m_nPageCount = int.Parse(szPageCount);
                        }

                        string szCurrentPage = (xmltxt.GetAttribute("current-page") ?? "").Trim();
                        if (szCurrentPage != "")
                        {
                            objAddressBookResult.m_nCurrentPage = int.Parse(szCurrentPage);
                        }

                        string szContactsCount = (xmltxt.GetAttribute("contacts-count") ?? "").Trim();
                        if (szContactsCount != "")
                        {
                            objAddressBookResult.m_nContactsCount = int.Parse(szContactsCount);
                        }
                    }
                    else if (xmltxt.Name.ToLower() == "contact")
                    {
                        // The same enumerator serves every contact, so Reset rewinds it to the
                        // first configured field for each one.
                        IDE.Reset();
                        var arrFiled = new ArrayList();

                        while (IDE.MoveNext())
                        {
                            var objContactNameValue = new ContactNameValue();
                            objContactNameValue.m_Name = IDE.Key.ToString();
                            // sValue holds the attribute name taken from the config's name
                            // attribute, while the key becomes m_Name. For example, a field keyed
                            // "Mobile" with sValue "mobile" turns mobile=" abc " into the pair
                            // ("Mobile", "abc").
                            string strProperty =
                                (IDE.Value as AddressBookFieldStruct).sValue;
                            string strValue = xmltxt.GetAttribute(strProperty);
                            // A configured attribute that the contact lacks is left out rather
                            // than added with an empty value.
                            if (strValue != null)
                            {
                                objContactNameValue.m_Value = strValue.Trim();
                                arrFiled.Add(objContactNameValue);
                            }
                        }
                        // The list is added even when no configured attribute matched, so
                        // m_ContactArr gets one entry per contact element, possibly empty.
                        objAddressBookResult.m_ContactArr.Add(arrFiled);
                    }
                }
            } while (xmltxt.Read());
            return objAddressBookResult;
        }
    }
}
