/*
 * Turns an XML reply held in a byte buffer into a news entry: either a catalog whose items link to
 * further entries, or an article whose body mixes text and images. ParseNewsInfo blanks out
 * ampersands, finds the first node element and reads its attributes. It then hands the same reader
 * to ParesTitleList or ParesContentList, which consume the rest of the document. Data2Url makes
 * every url attribute absolute against the request URL, which ParseNewsInfo keeps in the static
 * _sUrl. Both static fields are per-call state shared by all callers, and only the catalog pass
 * writes _nChildType.
 */
using System;
using Zenmevio.Client.Mobile.Utility;
using System.Xml;
using System.IO;

namespace Zenmevio.Client.Net.Http.NewsInfoBuilder
{
    public class ParseNewsInfoResponse
    {
        /// <summary>
        /// Base URL of the reply being parsed; ParseNewsInfo sets it before any Data2Url call in
        /// the sub-parsers reads it.
        /// </summary>
        static string _sUrl;
        /// <summary>
        /// Type of the last item element read by ParesTitleList, copied into the returned entry's
        /// nChildType.
        /// </summary>
        static int _nChildType;

        public ParseNewsInfoResponse()
        {
        }

        /// <summary>
        /// Returns null for a null buffer, when no node element is found, when the first node
        /// element's type is neither 0 nor 1, or when anything inside the try throws. The buffer is
        /// changed in place.
        /// </summary>
        public static NewsInfoEntryBase ParseNewsInfo(string sUrl, byte[] cResultXmlBuffer)
        {
            NewsInfoEntryBase tParseResult;
            if (cResultXmlBuffer == null) { return null; }
            // Every '&' byte becomes a space before parsing, so entity references such as "&amp;"
            // never reach the reader and cannot fail as undefined or bare ampersands.
            for (int i = 0, j = cResultXmlBuffer.Length; i < j; i++)
            {
                if (cResultXmlBuffer[i] == '&')
                {
                    cResultXmlBuffer[i] = (byte)' ';
                }
            }


            try
            {
                MemoryStream tMemStream = null;
                XmlTextReader tReader = null;
                _sUrl = sUrl;
                tMemStream = new MemoryStream(cResultXmlBuffer);
                tReader = new XmlTextReader(tMemStream);
                // With no resolver, no external entity or DTD is fetched while reading.
                tReader.XmlResolver = null;
                tReader.WhitespaceHandling = WhitespaceHandling.Significant;
                // MoveToContent lands on the root element, so the do-while tests the root itself
                // before the first Read; a root named node is found this way.
                tReader.MoveToContent();
                do
                {
                    if (tReader.NodeType == XmlNodeType.Element)
                    {
                        // Only the first node element is used, because each typed branch returns
                        // and any other type breaks.
                        if (tReader.Name.ToLower() == "node")
                        {
                            // GetAttribute gives null for a missing attribute, so a node without
                            // type, id, title or timestamp throws on Trim and the method returns
                            // null.
                            string newsType = tReader.GetAttribute("type").Trim();

                            if (newsType == "0")
                            {
                                tParseResult = new NewsInfoCatalogEntry();
                            }
                            else if (newsType == "1")
                            {
                                tParseResult = new NewsInfoContentEntry();
                            }
                            else
                            {
                                tParseResult = new NewsInfoEntryBase();
                            }
                            tParseResult.sID = tReader.GetAttribute("id").Trim();
                            tParseResult.sTitle = tReader.GetAttribute("title").Trim();
                            // iconurl and pid are optional; the other node attributes are
                            // required.
                            if (tReader.GetAttribute("iconurl") != null)
                            {
                                tParseResult.sIconUrl = Data2Url(_sUrl, tReader.GetAttribute("iconurl").Trim());
                            }

                            tParseResult.sTimeStamp = tReader.GetAttribute("timestamp").Trim();
                            if (tReader.GetAttribute("pid") != null)
                                tParseResult.sPid = tReader.GetAttribute("pid").Trim();
                            tParseResult.nType = int.Parse(newsType);
                            if (newsType == "0")
                            {
                                // The sub-parser goes on from the reader's current position to the
                                // end of the document, so the items it takes need only follow the
                                // node element, not sit inside it.
                                tParseResult = ParesTitleList(tParseResult as NewsInfoCatalogEntry, tReader) as NewsInfoEntryBase;
                                tParseResult.nChildType = _nChildType;
                                return tParseResult;
                            }
                            else if (newsType == "1")
                            {
                                tParseResult = ParesContentList(tParseResult as NewsInfoContentEntry, tReader) as NewsInfoEntryBase;
                                tParseResult.nChildType = _nChildType;
                                return tParseResult;
                            }
                            else
                            {
                                // Any other type ends the scan, and the method returns null.
                                break;
                            }
                        }


                    }

                } while (tReader.Read());


            }
            catch (Exception e)
            {
                // The exception goes no further; the caller only sees the null result.
                string err = e.Message;
            }
            return null;
        }
        /// <summary>
        /// Appends one entry per item element, in document order, to oSubCatalogsArr. A missing id,
        /// type, title or url throws and makes the whole parse null. Each item overwrites
        /// _nChildType, so the last item's type is kept.
        /// </summary>
        private static NewsInfoCatalogEntry ParesTitleList(NewsInfoCatalogEntry catlog, XmlTextReader objReader)
        {
            do
            {
                if (objReader.NodeType == XmlNodeType.Element)
                {
                    if (objReader.Name.ToLower() == "item")
                    {
                        NewsInfoEntryBase objNewsInfo = new NewsInfoEntryBase();
                        objNewsInfo.sID = objReader.GetAttribute("id").Trim();
                        string type = objReader.GetAttribute("type").Trim();
                        objNewsInfo.sTimeStamp = objReader.GetAttribute("timestamp");
                        objNewsInfo.nType = int.Parse(type);
                        _nChildType = objNewsInfo.nType;
                        objNewsInfo.sTitle = objReader.GetAttribute("title").Trim();
                        objNewsInfo.sUrl = Data2Url(_sUrl, objReader.GetAttribute("url").Trim());
                        if (objReader.GetAttribute("iconurl") != null)
                        {
                            objNewsInfo.sIconUrl = Data2Url(_sUrl, objReader.GetAttribute("iconurl").Trim());
                        }
                        catlog.oSubCatalogsArr.Add(objNewsInfo);
                    }
                }
            } while (objReader.Read());
            return catlog;
        }
        /// <summary>
        /// Fills content from the rest of the document. Each text element adds its string and each
        /// img element adds a NewsInfoImageEntry to BodyArr, in document order. source, keywords
        /// and author set single fields, and a later one replaces an earlier one.
        /// </summary>
        static NewsInfoContentEntry ParesContentList(NewsInfoContentEntry content, XmlTextReader objReader)
        {
            // When iparse is false, the node under the reader has not been examined yet, so the
            // loop condition skips Read and revisits it. Example: for <text/><img .../>, the Read
            // after the empty text element lands on img, and without this flag the next Read would
            // pass over the image.
            bool iparse = true;
            do
            {
                iparse = true;
                if (objReader.NodeType == XmlNodeType.Element)
                {
                    if (objReader.Name.ToLower() == "text")
                    {
                        if (objReader.Read())
                        {
                            // A CDATA section is not XmlNodeType.Text, so text held in one is not
                            // added.
                            if (objReader.NodeType == XmlNodeType.Text)
                            {
                                content.BodyArr.Add((objReader.Value));
                            }
                            else
                            {
                                iparse = false;
                            }
                        }
                        else
                        {
                            iparse = false;
                        }

                    }
                    else if (objReader.Name.ToLower() == "img")
                    {
                        NewsInfoImageEntry objNewsImage = new NewsInfoImageEntry();
                        objNewsImage.sIconUrl = Data2Url(_sUrl,objReader.GetAttribute("url").Trim());
                        // h and w must be present integers; otherwise the whole parse returns
                        // null.
                        objNewsImage.nHeight = int.Parse(objReader.GetAttribute("h"));
                        objNewsImage.nWidth = int.Parse(objReader.GetAttribute("w"));
                        content.BodyArr.Add((objNewsImage));
                    }
                    else if (objReader.Name.ToLower() == "source")
                    {
                        if (objReader.Read())
                        {
                            if (objReader.NodeType == XmlNodeType.Text)
                            {
                                content.sSource = (objReader.Value);
                            }
                            else
                            {
                                iparse = false;
                            }
                        }
                        else
                        {
                            iparse = false;
                        }
                    }
                    else if (objReader.Name.ToLower() == "keywords")
                    {
                        if (objReader.Read())
                        {
                            if (objReader.NodeType == XmlNodeType.Text)
                            {
                                content.sKeyworks = (objReader.Value);
                            }
                            else
                            {
                                iparse = false;
                            }
                        }
                        else
                        {
                            iparse = false;
                        }
                    }
                    else if (objReader.Name.ToLower() == "author")
                    {
                        if (objReader.Read())
                        {
                            if (objReader.NodeType == XmlNodeType.Text)
                            {
                                content.sAuthor = (objReader.Value);
                            }
                            else
                            {
                                iparse = false;
                            }
                        }
                        else
                        {
                            iparse = false;
                        }
                    }
                }
            } while (!iparse || objReader.Read());
            return content;
        }
        static string Data2Url(string surl, string nurlt)
        {
            surl = surl.Trim();
            nurlt = nurlt.Trim();
            if (nurlt.IndexOf("http://") == 0)
            {
                return nurlt;
            }
            if ((surl.ToLower().IndexOf("http://") != 0) || (surl.Length < 11))
            {
                return "";
            }

            nurlt = nurlt.Trim();
            if ((nurlt.Length == 0) || nurlt == "." || nurlt == "/" || nurlt == "./")
                return "";
            try
            {
                Uri _source = new Uri(surl);
                Uri _result = new Uri(_source, (nurlt));
                return _result.ToString();
            }
            catch
            {
                // A base or relative part that the Uri class rejects yields an empty string
                // instead of an exception.
                return "";
            }
        }
    }
}
