/*
 * Builds group search requests and turns search replies into a list of PGGroup objects. The
 * constructor chosen decides the request form. The single-id constructor leaves keywords null, so
 * ToGetRequestMcpBody writes an exact search by id. Non-null keywords send a condition search by
 * category, page and keywords instead. ParseResponse also stores the reply's total count and page
 * size in static fields, which GetGroupCount and GetPageSize read back. Those values are shared by
 * every instance and reflect the last parsed reply that contained a groups element.
 */
namespace Zenmevio.Client.Net.App.GroupsBuilder
{
    using System;
    using System.Collections;
    using Zenmevio.Client.Mobile.Utility;
    using Zenmevio.Client.Net.Mcp;
    using am = Zenmevio.Client.Net.Mcp.Attribute;
    using el = Zenmevio.Client.Net.Mcp.Element;

    public class SearchGroupBuilder : GroupBuilderBase
    {
        private string _strGroupId = null;
        private string _strCagetoryID = null;
        private string _strTags = null;
        /// <summary>
        /// The id constructor leaves this at 0, and the condition search sends it whenever it is
        /// zero or more.
        /// </summary>
        private int _intPageNumber;
        private string _strKeyWords = null;

        /// <summary>
        /// Total and page size of the last search reply; 0 where the reply left one out.
        /// </summary>
        private static int _nGroupCount = 0;
        private static int _nPageSize = 0;

        public SearchGroupBuilder(string p_strSid)
        {
            _strGroupId = p_strSid;
        }

        public SearchGroupBuilder(string p_strCagetoryID, string p_strTags, int p_intPageNumber, string p_strKeyWords)
        {
            _strCagetoryID = p_strCagetoryID;
            _strTags = p_strTags;
            _intPageNumber = p_intPageNumber;
            _strKeyWords = p_strKeyWords;
        }

        public override McpBody ToGetRequestMcpBody()
        {
            // Null alone decides the branch. An empty or blank keywords string still picks the
            // condition search, where the keywords attribute is then left out. Null keywords from
            // the four-argument constructor lead to the exact form.
            if (_strKeyWords != null)//condition search
            {
                return GetConditionSearchMcpBody();
            }
            else //exact serarch
            {
                return GetExactSearchMctBody();
            }
        }

        private McpBody GetExactSearchMctBody()
        {
            objReturnValue.AddElement(el.S_PGSearchGroup_ARGS);

            objReturnValue.AddElement(el.SEARCHGROPUS_EXACT);
            objReturnValue.AddAttribute(am.S_PGSearchGroup_SID, _strGroupId);
            objReturnValue.AddElementEnd(el.SEARCHGROPUS_EXACT);

            objReturnValue.AddElement(el.S_PGSearchGroup_RESULT_FIELDS);
            // Both search forms end with this same result-fields element carrying RTYPE "all".
            objReturnValue.AddAttribute(am.RTYPE, "all");
            objReturnValue.AddElementEnd(el.S_PGSearchGroup_RESULT_FIELDS);

            objReturnValue.AddElementEnd(el.S_PGSearchGroup_ARGS);
            objReturnValue.Flush();
            return objReturnValue;
        }

        private McpBody GetConditionSearchMcpBody()
        {
            objReturnValue.AddElement(el.S_PGSearchGroup_ARGS);

            objReturnValue.AddElement(el.S_PGSearchGroup_CONDITION);
            // Each attribute is optional. Category and keywords are trimmed and dropped when
            // blank, and the page number is dropped only when negative. For example, category " 5
            // ", page -1 and keywords "chess" write category "5" and keywords "chess", with no
            // page attribute.
            if (_strCagetoryID != null && _strCagetoryID.Trim().Length > 0)
            {
                objReturnValue.AddAttribute(am.S_PGSearchGroup_CATEGORY, _strCagetoryID.Trim());
            }
            if (_intPageNumber >= 0)
            {
                objReturnValue.AddAttribute(am.S_PGSearchGroup_PAGE_NO, _intPageNumber.ToString());
            }
            if (_strKeyWords != null && _strKeyWords.Trim().Length > 0)
            {
                objReturnValue.AddAttribute(am.S_PGSearchGroup_KEYWORDS, _strKeyWords.Trim());
            }
            objReturnValue.AddElementEnd(el.S_PGSearchGroup_CONDITION);

            objReturnValue.AddElement(el.S_PGSearchGroup_RESULT_FIELDS);
            objReturnValue.AddAttribute(am.RTYPE, "all");
            objReturnValue.AddElementEnd(el.S_PGSearchGroup_RESULT_FIELDS);

            objReturnValue.AddElementEnd(el.S_PGSearchGroup_ARGS);
            objReturnValue.Flush();
            return objReturnValue;
        }

        public static ArrayList ParseResponse(McpBody p_objMcpBody)
        {
            if (p_objMcpBody == null)
            {
                return null;
            }

            p_objMcpBody.RefreshReader();

            // The list keeps group elements in reply order and keeps duplicates, unlike the
            // dictionaries built by the quit parsers.
            ArrayList objReturnValue = new ArrayList();

            while (p_objMcpBody.Read())
            {
                if (p_objMcpBody.CurrentFragment.NodeType == System.Xml.XmlNodeType.Element)
                {
                    // The groups element carries the totals, and each group element yields one
                    // list entry. Elements with any other name are skipped.
                    if (p_objMcpBody.CurrentFragment.Element == el.S_PGSearchGroup_GROUPS)
                    {
                        //You can get the result count;
                        string strTotalNumber = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_GROUP_COUNT] as string;
                        string strPageSize = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_PAGE_SIZE] as string;
                        // TryParse writes 0 into the static field when the attribute is missing or
                        // not a number. If a reply has no groups element, the values from an
                        // earlier parse stay in place.
                        int.TryParse(strTotalNumber, out _nGroupCount);
                        int.TryParse(strPageSize, out _nPageSize);
                    }
                    else if (p_objMcpBody.CurrentFragment.Element == el.S_PGSearchGroup_GROUP)
                    {
                        //With MUC of Jaber Protocol,it is Pguri
                        string strPGGroupURL = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_URI] as string;
                        PGGroup objPGGroup = new PGGroup(strPGGroupURL);

                        //With MUC of Jaber Protocol,it is Name
                        objPGGroup.Name = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_NAME] as string;

                        objPGGroup.Category = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_CATEGORY] as string;
                        objPGGroup.Introduction = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_INTRODUCE] as string;

                        //current member count
                        string strCurrentMemberCount = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_CURRENT_MEMBER_COUNT] as string;
                        string strMemberLimitCount = p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_LIMIT_MEMBER_COUNT] as string;
                        // An empty attribute counts as 0. A non-numeric value makes int.Parse
                        // throw FormatException, and a missing attribute (null) makes it throw
                        // ArgumentNullException, either of which ends the whole parse.
                        objPGGroup.CurrentMemberCount = strCurrentMemberCount == "" ? 0 : int.Parse(strCurrentMemberCount);
                        objPGGroup.MemberLimitCount = strMemberLimitCount == "" ? 0 : int.Parse(strMemberLimitCount);

                        objPGGroup.ValidateType = GetPGGroupValidateType(p_objMcpBody.CurrentFragment.Attributes[am.S_PGSearchGroup_VALID_TYPE] as string);

                        //Thumbnail picture url
                        objPGGroup.ThumbNailURL = p_objMcpBody.CurrentFragment.Attributes[am.THUMBNAIL] as string;

                        objReturnValue.Add(objPGGroup);
                    }
                }
            }

            return objReturnValue;
        }

        /// <summary>
        /// Static, so it returns the page size from whichever ParseResponse call last met a groups
        /// element, across all instances.
        /// </summary>
        public static int GetPageSize
        {
            get { return _nPageSize; }
        }

        /// <summary>
        /// The total match count from that same last groups element, shared the same way as the
        /// page size.
        /// </summary>
        public static int GetGroupCount
        {
            get { return _nGroupCount; }
        }

        /// <summary>
        /// Maps the code strings "1", "2" and "3" to the three join policies. Null or any other
        /// string falls through to None instead of raising an error.
        /// </summary>
        private static PGGroupValidateType GetPGGroupValidateType(string sValidateType)
        {
            switch (sValidateType)
            {
                case "1":
                    return PGGroupValidateType.AllowAnyoneToJoin;
                case "2":
                    return PGGroupValidateType.RequireApprovalToJoin;
                case "3":
                    return PGGroupValidateType.InviteOnly;
                default:
                    return PGGroupValidateType.None;
            }
        }
    }
}
