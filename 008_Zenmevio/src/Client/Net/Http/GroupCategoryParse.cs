/*
 * Parses group-category XML text into a GroupCategory and publishes it through
 * GroupCategoryUtility.GroupCategoryInfo. Each outermost category element becomes a key in
 * Categorys. Its value is an ArrayList of the category elements nested inside it, and each of
 * those points back to it through Parent. Null or empty input returns without touching the
 * published value.
 */
#region

using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using Zenmevio.Client.Mobile.Utility;

#endregion

namespace Zenmevio.Client.Net.Http
{
    public class GroupCategoryParse
    {

        /// <summary>
        /// 解析获得的消息
        /// </summary>
        public static void Parse(string priParseString)
        {
            if (priParseString == null || priParseString == "")
            {
                return;
            }
            var groupCategoryInfo = new GroupCategory();

            MemoryStream ms = null;
            XmlTextReader XmlR = null;
            string strElementName = string.Empty;
            try
            {
                ms = new MemoryStream(Encoding.UTF8.GetBytes(priParseString));
                XmlR = new XmlTextReader(ms);
                XmlR.XmlResolver = null;
                
                // bFlag true means no parent is open, and false means a parent is open. Starting
                // true lets the first category become a parent.
                var bFlag = true;
                var iParentDepth = 0;
                GroupCategory.Category objCategory = null;
                ArrayList arrChildernCategory = null;
                while (XmlR.Read())
                {
                    if (XmlR.NodeType == XmlNodeType.Element)
                    {
                        // A fresh parent and child list are created at each element while no
                        // parent is open. The objects stored for one parent are therefore never
                        // reused for the next.
                        if (bFlag)
                        {
                            objCategory = new GroupCategory.Category();
                            arrChildernCategory = new ArrayList();
                        }
                        strElementName = XmlR.Name;
                        switch (strElementName)
                        {
                            case "group-category":
                                // Version keeps whatever the attribute holds, and it is null when
                                // the attribute is absent.
                                groupCategoryInfo.Version = XmlR.GetAttribute("version");
                                break;
                            case "category":
                                // The first category seen while no parent is open becomes the
                                // parent, and its Depth is remembered. Every later category up to
                                // the parent's end tag goes to the child list with Parent set,
                                // including ones nested deeper.
                                if (bFlag)
                                {
                                    objCategory.Id = XmlR.GetAttribute("id");
                                    objCategory.Name = XmlR.GetAttribute("value");
                                    iParentDepth = XmlR.Depth;
                                    bFlag = false;
                                }
                                else
                                {
                                    GroupCategory.Category objTempCategory = new GroupCategory.Category();
                                    objTempCategory.Id = XmlR.GetAttribute("id");
                                    objTempCategory.Name = XmlR.GetAttribute("value");
                                    objTempCategory.Parent = objCategory;
                                    arrChildernCategory.Add(objTempCategory);
                                }
                                break;
                        }
                    }
                    else if (XmlR.NodeType == XmlNodeType.EndElement && !bFlag && XmlR.Depth == iParentDepth)
                    {
                        // The parent's own end tag stores the current parent with its children and
                        // starts a new group.
                        groupCategoryInfo.Categorys.Add(objCategory, arrChildernCategory);
                        bFlag = true;
                    }
                }

            }
            catch (Exception e)
            {
                ToolsUtility.LogWriter("GetGroupCategory Parse", e.Message);
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
                if (XmlR != null)
                {
                    XmlR.Close();
                }
            }
            // This runs after the try block, so even a partial result replaces the published info.
            GroupCategoryUtility.GroupCategoryInfo = groupCategoryInfo;
        }

    }
}
