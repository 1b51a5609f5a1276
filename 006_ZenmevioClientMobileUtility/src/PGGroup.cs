/*
 * Models a group identified by its URI, holding descriptive text, a thumbnail, member counts,
 * status enums and approval data. Update applies a set of string values after test-parsing them,
 * AssignThumbNail replaces the portrait only when its CRC differs, and ToXml writes the current
 * state out as a single group element. Setters normalize input: URI-like strings are trimmed, with
 * null or blank becoming empty; counts are clamped at zero; and a missing CRC becomes "0". Sid is
 * derived from the URI on first read and then cached.
 */
using System;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Text;

namespace Zenmevio.Client.Mobile.Utility
{
    public class PGGroup
    {
        /// <summary>
        /// Cache for Sid; it stays null until the property is first read.
        /// </summary>
        private string _sid;
        private string _strUri = string.Empty;
        private string _strName = string.Empty;
        private string _strCategory = string.Empty;
        private string _strIntroduction = string.Empty;
        private string _strBulletin = string.Empty;
        /// <summary>
        /// The CRC starts as "0", and every writer stores either "0" or a non-null string, so this
        /// field is never null and AssignThumbNail can call ToUpper on it directly.
        /// </summary>
        private string _strThumbCRC = "0";
        private string _strMemberUri = string.Empty;
        private Image _imgThumb = null;

        private int _intVersion = 0;
        /// <summary>
        /// Both dates start at the value parsed from this literal and keep it until DestroyTime or
        /// ReserveBegin is set; Update writes DestroyTime but never ReserveBegin.
        /// </summary>
        private DateTime _dtmDestroyTime = DateTime.Parse("1900-01-01 00:00:00");
        private DateTime _dtmReserveBegin = DateTime.Parse("1900-01-01 00:00:00");
        private PGGroupSearchable _enmSearchable = PGGroupSearchable.Unknown;
        private PGGroupValidateType _enmValidateType = PGGroupValidateType.Unknown;
        private int _intCurrentMemberCount = 0;
        private int _intMemberLimitCount = 0;
        private int _intMemberOnlineCount = 0;
        private PGGroupSubscriptionStatus _enmSubscriptionStatus = PGGroupSubscriptionStatus.Unknown;
        private string _strThumbNailURL = string.Empty;
        private PGGroupApproveResult _objApproveResult = null;
        private bool _isInceptOrNoIncept = true;
        private bool _isStatusCode200 = false;

        /// <summary>
        /// Rejects a null or whitespace-only URI by throwing. Any other value is stored trimmed
        /// through the Uri setter, so "  x  " becomes "x".
        /// </summary>
        public PGGroup(string p_strUri)
        {
            if (p_strUri == null || p_strUri.Trim().Length < 1)
                throw new Exception("p_strUri cannot be null");

            Uri = p_strUri;
        }
        /// <summary>
        /// 得到Sid
        /// </summary>
        public string Sid
        {
            get
            {
                if (_sid == null)
                {
                    // The first two characters of getSidFromUri's result are dropped. The value is
                    // cached here, so setting Uri later does not change Sid.
                    _sid = SipcCodeDefine.getSidFromUri(Uri).Substring(2);
                }
                return _sid;
            }
        }
        #region Set/Get
        public string Uri
        {
            get
            {
                return _strUri == null ? string.Empty : _strUri.Trim();
            }
            set
            {
                // Null or blank becomes an empty string and anything else is trimmed, so Update's
                // identity check compares against this trimmed form.
                _strUri = (value == null || value.Trim().Length < 1) ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// Name, Introduction and Bulletin are stored exactly as given, with no trimming, and hold
        /// null if null is assigned directly.
        /// </summary>
        public string Name
        {
            get
            {
                return _strName;
            }
            set
            {
                _strName = value;
            }
        }
        public string Category
        {
            get
            {
                return _strCategory == null ? string.Empty : _strCategory.Trim();
            }
            set
            {
                _strCategory = (value == null || value.Trim().Length < 1) ? string.Empty : value.Trim();
            }
        }
        public string Introduction
        {
            get
            {
                return _strIntroduction;
            }
            set
            {
                _strIntroduction = value;
            }
        }
        public string MemberUri
        {
            get
            {
                return _strMemberUri == null ? string.Empty : _strMemberUri.Trim();
            }
            set
            {
                _strMemberUri = (value == null || value.Trim().Length < 1) ? string.Empty : value.Trim();
            }
        }
        public string Bulletin
        {
            get
            {
                return _strBulletin;
            }
            set
            {
                _strBulletin = value;
            }
        }
        public int Version
        {
            get
            {
                return _intVersion;
            }
            set
            {
                _intVersion = value;
            }
        }
        public bool IsStatusCode200
        {
            get
            {
                return _isStatusCode200;
            }
            set
            {
                _isStatusCode200 = value;
            }
        }
        public Image ThumbNail
        {
            get
            {
                return _imgThumb;
            }
            set
            {
                _imgThumb = value;
            }
        }
        public string ThumbCRC
        {
            get
            {
                return _strThumbCRC == null ? "0" : _strThumbCRC.Trim();
            }
            set
            {
                // The setter keeps the value untrimmed and the getter trims it, so setting " ab "
                // stores " ab " but reads back "ab".
                _strThumbCRC = value == null ? "0" : value;
            }
        }
        public string ThumbNailURL
        {
            get
            {
                return _strThumbNailURL;
            }
            set
            {
                _strThumbNailURL = (value == null || value.Trim().Length < 1) ? string.Empty : value.Trim();
            }
        }
        public DateTime DestroyTime
        {
            get
            {
                return _dtmDestroyTime;
            }
            set
            {
                _dtmDestroyTime = value;
            }
        }
        public DateTime ReserveBegin
        {
            get
            {
                return _dtmReserveBegin;
            }
            set
            {
                _dtmReserveBegin = value;
            }
        }
        public PGGroupSearchable Searchable
        {
            get
            {
                return _enmSearchable;
            }
            set
            {
                _enmSearchable = value;
            }
        }
        public PGGroupValidateType ValidateType
        {
            get
            {
                return _enmValidateType;
            }
            set
            {
                _enmValidateType = value;
            }
        }
        public PGGroupSubscriptionStatus SubscriptionStatus
        {
            get
            {
                return _enmSubscriptionStatus;
            }
            set
            {
                _enmSubscriptionStatus = value;
            }
        }
        public int CurrentMemberCount
        {
            get
            {
                return _intCurrentMemberCount;
            }
            set
            {
                // Negative counts become 0, so -3 is stored as 0 while 25 stays 25.
                _intCurrentMemberCount = (value < 0) ? 0 : value;
            }
        }
        public int MemberLimitCount
        {
            get
            {
                return _intMemberLimitCount;
            }
            set
            {
                _intMemberLimitCount = (value < 0) ? 0 : value;
            }
        }
        public int MemberOnlineCount
        {
            get
            {
                return _intMemberOnlineCount;
            }
            set
            {
                // Zero and negative values both store 0, the same outcome as the other two counts.
                _intMemberOnlineCount = (value <= 0) ? 0 : value;
            }
        }
        public bool IsInceptOrNoIncept
        {
            get
            {
                return _isInceptOrNoIncept;
            }
            set
            {
                _isInceptOrNoIncept = value;
            }
        }
        public PGGroupApproveResult ApproveResult
        {
            get
            {
                return _objApproveResult;
            }
            set
            {
                _objApproveResult = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns false and changes nothing when the image, CRC or URL is null, when the CRC or
        /// URL is blank, or when the trimmed CRC equals the current one ignoring case; for example,
        /// a current "ab12" and a new " AB12 " count as unchanged. Otherwise it stores the image
        /// with the trimmed CRC and URL and returns true.
        /// </summary>
        public bool AssignThumbNail(Image p_imgThumbNail, string p_strThumbCRC, string p_strThumbNailURL)
        {
            bool result = false;
            if (p_imgThumbNail == null || p_strThumbCRC == null || p_strThumbNailURL == null
                || p_strThumbNailURL.Trim().Length < 1 || p_strThumbCRC.Trim().Length < 1
                || p_strThumbCRC.Trim().ToUpper() == _strThumbCRC.ToUpper())
                return result;

            _imgThumb = p_imgThumbNail;
            _strThumbCRC = p_strThumbCRC.Trim();
            _strThumbNailURL = p_strThumbNailURL.Trim();

            result = true;
            return result;
        }

        /// <summary>
        /// Applies any subset of fields: a null argument leaves that property as it is. Any
        /// exception raised inside is caught and reported as false instead of being thrown to the
        /// caller.
        /// </summary>
        public bool Update(string p_strUri, string p_strName, string p_strCategory, string p_strIntroduction, string p_strBulletin
            , string p_strVersion, string p_strDestroyTime, string p_strSearchable, string p_strValidateType
            , string p_strCurrentMemberCount, string p_strMemberLimitCount, string p_strSubscriptionStatus, string p_strThumbNailURL)
        {
            bool result = false;
            try
            {
                // The URI acts as an identity check using case-sensitive string equality, so " x"
                // fails against a stored "x" and no field is touched.
                if (p_strUri == null || p_strUri != this.Uri)
                    throw new Exception();

                // This block only parses values and discards the results, so a value these parsers
                // reject throws into the catch before the assignment block below starts.
                if (p_strVersion != null)
                    double.Parse(p_strVersion.Trim());

                if (p_strDestroyTime != null)
                    DateTime.Parse(p_strDestroyTime.Trim());

                if (p_strSearchable != null)
                {
                    // Casting an int to an enum does not check that the value names a member, so
                    // any integer string passes and only non-numeric text fails here.
                    PGGroupSearchable checkSearchable = (PGGroupSearchable)int.Parse(p_strSearchable.Trim());
                }

                if (p_strValidateType != null)
                {
                    PGGroupValidateType checkValidateType = (PGGroupValidateType)int.Parse(p_strValidateType.Trim());
                }

                if (p_strCurrentMemberCount != null)
                    int.Parse(p_strCurrentMemberCount.Trim());
                if (p_strMemberLimitCount != null)
                    int.Parse(p_strMemberLimitCount.Trim());
                if (p_strSubscriptionStatus != null)
                    int.Parse(p_strSubscriptionStatus.Trim());

                // Assignments go through the property setters, so Category and ThumbNailURL are
                // trimmed and negative counts are clamped to 0 here as well.
                if (p_strName != null)
                    this.Name = p_strName;
                if (p_strCategory != null)
                    this.Category = p_strCategory;
                if (p_strIntroduction != null)
                    this.Introduction = p_strIntroduction;
                if (p_strBulletin != null)
                    this.Bulletin = p_strBulletin;
                if (p_strVersion != null)
                    this.Version = int.Parse(p_strVersion.Trim());
                if (p_strDestroyTime != null)
                    this.DestroyTime = DateTime.Parse(p_strDestroyTime.Trim());
                if (p_strSearchable != null)
                    this.Searchable = (PGGroupSearchable)int.Parse(p_strSearchable.Trim());
                if (p_strValidateType != null)
                    this.ValidateType = (PGGroupValidateType)int.Parse(p_strValidateType.Trim());

                if (p_strCurrentMemberCount != null)
                    this.CurrentMemberCount = int.Parse(p_strCurrentMemberCount.Trim());

                if (p_strMemberLimitCount != null)
                    this.MemberLimitCount = int.Parse(p_strMemberLimitCount.Trim());
                if (p_strSubscriptionStatus != null)
                    this.SubscriptionStatus = (PGGroupSubscriptionStatus)int.Parse(p_strSubscriptionStatus.Trim());
                if (p_strThumbNailURL != null)
                    this.ThumbNailURL = p_strThumbNailURL;
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
            }
            return result;
        }

        /// <summary>
        /// Serializes the group as one "group" element whose attributes hold the current values,
        /// with enum fields written as their integer values. No XML declaration is written, because
        /// the document start is never called.
        /// </summary>
        public string ToXml()
        {
            MemoryStream objMS = new MemoryStream();
            // The UTF-8 encoding returned by GetEncoding writes a byte-order mark at the start of
            // the stream, and the return line strips it.
            XmlTextWriter objXW = new XmlTextWriter(objMS, Encoding.GetEncoding("UTF-8"));
            objXW.WriteStartElement("group");
            objXW.WriteAttributeString("attributes-version", Version.ToString());
            objXW.WriteAttributeString("uri", Uri);
            objXW.WriteAttributeString("name", Name);
            objXW.WriteAttributeString("category", Category);
            objXW.WriteAttributeString("introduce", Introduction);
            objXW.WriteAttributeString("bulletin", Bulletin);
            objXW.WriteAttributeString("portrait-crc", ThumbCRC);
            objXW.WriteAttributeString("searchable", ((int)Searchable).ToString());
            objXW.WriteAttributeString("join-approved-type", ((int)ValidateType).ToString());
            objXW.WriteAttributeString("current-member-count", CurrentMemberCount.ToString());
            objXW.WriteAttributeString("limit-member-count", MemberLimitCount.ToString());
            objXW.WriteAttributeString("get-group-portrait-hds", ThumbNailURL);
            objXW.WriteEndElement();
            // Flush moves the writer's buffered output into the stream; without it, the bytes read
            // below could be incomplete.
            objXW.Flush();
            // GetBuffer can be longer than the data written, so only the first Length bytes are
            // decoded.
            string strXmlData = System.Text.Encoding.UTF8.GetString(objMS.GetBuffer(), 0, (int)objMS.Length);
            objXW.Close();
            objMS.Close();
            objXW = null;
            objMS = null;
            // The decoded byte-order mark is the first character, so removing one character leaves
            // text that starts at "<group".
            return strXmlData.Remove(0, 1);
        }

    }
}
