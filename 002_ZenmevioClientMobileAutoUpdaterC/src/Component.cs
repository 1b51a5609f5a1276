/*
 * Describes one component of a version: its name, version number, relative install path with the
 * absolute path derived from it, download URL, size, and an optional description and tag. String
 * values are trimmed when assigned, and the constructor also clears the pre- and post-action
 * fields inherited from NodeBase.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
    using System;

    public class Component : NodeBase
    {
        #region Public Constructors

        public Component(NodeType p_enmNodeType) : base(p_enmNodeType)
        {
            _strName = "";
            // -1 marks version and size as not set yet; the dblSize setter only accepts values
            // above zero, so -1 can only come from this constructor.
            _dblVersion = -1;
            _strRelativePath = "";
            _strURL = "";
            _dblSize = -1;
            _strDescripton = null;
            _strTag = null;
            _objPreAction = null;
            _objPostAction = null;
        }

        #endregion

        #region Public Properties

        public string strName
        {
            get { return _strName; }
            set { _strName = value.Trim(); }
        }

        public double dblVersion
        {
            get { return _dblVersion; }
            set { _dblVersion = value; }
        }

        public string strRelativePath
        {
            get { return _strRelativePath; }
            set { _strRelativePath = value.Trim(); }
        }

        /// <summary>
        /// Recomputed from strRelativePath on every read, so a later change to the relative path is
        /// reflected here at once.
        /// </summary>
        public string strAbsolutePath { get { return CommonTools.strGetAbsolutePath(_strRelativePath); } }

        public string strURL
        {
            get { return _strURL; }
            set { _strURL = value.Trim(); }
        }

        public double dblSize
        {
            get { return _dblSize; }
            set
            {
                if (value <= 0) throw(new Exception("Invalid component size"));
                _dblSize = value;
            }
        }

        public string strDescription
        {
            get { return _strDescripton; }
            // Null is stored as null so that an absent description stays absent; any other value
            // is trimmed.
            set { _strDescripton = (value == null ? value : value.Trim()); }
        }

        public string strTag
        {
            get { return _strTag; }
            set { _strTag = (value == null ? value : value.Trim()); }
        }

        #endregion

        #region Private Members

        private string _strName;
        private double _dblVersion;
        private string _strRelativePath;
        private string _strURL;
        private double _dblSize;
        private string _strDescripton;
        private string _strTag;

        #endregion
    }

}
