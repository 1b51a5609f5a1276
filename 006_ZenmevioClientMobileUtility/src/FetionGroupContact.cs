/*
 * Group entry that keeps its own member and online counts and stores its introduction in the
 * inherited presence field. Its face comes straight from the inherited _userFace with no default,
 * and the refuse-message icon is loaded lazily and cached.
 */
using System.Drawing;
using Microsoft.VisualBasic;

namespace Zenmevio.Client.Mobile.Utility
{
    public class FetionGroupContact : Contact
    {
        private int _memberCount = 0;
        private int _onlineCount = 0;
        private Image _unShow;
        public string Introduction 
        { 
            // Shares storage with _presence, so writing Introduction replaces the presence text.
            get { return _presence; } 
            set { _presence = value; } 
        }
        public int MemberCount
        {
            get { return _memberCount; }
            set { _memberCount = value; }
        }
        public int OnlineCount
        {
            get { return _onlineCount; }
            set { _onlineCount = value; }
        }

        public Image GetUserFace
        {
            // Returns whatever the base holds, which may be null; no default portrait is loaded
            // here.
            get { return _userFace; }
        }

        public Image GetUnShow
        {
            get
            {
                // Loaded on first read and reused; if the resource lookup returns null, it is
                // tried again on the next read.
                if (_unShow == null)
                    _unShow = ToolsUtility.GetResourceImage("RefuseGroupMessage");
                return _unShow;
            }
        }
        public string GetNickName
        {
            get { return base.GetNickName; }
        }

        public RelationStatus GetApplyStatu
        {
            get { return _relation_status; }
        }

        public int ScoreLevel
        {
            get { return _ScoreLevel; }
        }
    }
}
