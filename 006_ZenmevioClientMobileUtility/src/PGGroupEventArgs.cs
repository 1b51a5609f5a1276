/*
 * Event data for a group operation: the action performed, a status code with its message, and the
 * groups involved, held either in a HybridDictionary or in an ArrayList. The status starts as HTTP
 * 200 with the message "OK", so an event raised without setting them reads as success. Both group
 * collections start null, and the two-argument constructor fills only the dictionary and the
 * action, so handlers must check whichever collection the raiser filled. The total group count and
 * page size default to zero.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;

namespace Zenmevio.Client.Mobile.Utility
{
    public class PGGroupEventArgs : EventArgs
    {
        private HybridDictionary _objPGGroupArr = null;
        private ArrayList _PGGroupArrList = null;
        //处理的动作类型
        private PGGroupAction _enmAction = PGGroupAction.Unknown;
        //错误代码
        private int _intStatusCode = (int)HttpStatusCode.OK;
        private string _strErrorMessage = "OK";
        private int _intTotalGroupCount = 0;
        private int _intPageSize = 0;

        public PGGroupEventArgs()
        {
        }

        /// <summary>
        /// Leaves StatusCode, ErrorMessgae, the list and both paging values at their defaults.
        /// </summary>
        public PGGroupEventArgs(HybridDictionary p_objPGGroupArr, PGGroupAction p_enmAction)
        {
            _objPGGroupArr = p_objPGGroupArr;
            _enmAction = p_enmAction;
        }

        public HybridDictionary PGGroupArr
        {
            get
            {
                return _objPGGroupArr;
            }
            set
            {
                _objPGGroupArr = value;
            }
        }

        public ArrayList PGGroupArrList
        {
            get
            {
                return _PGGroupArrList;
            }
            set
            {
                _PGGroupArrList = value;
            }
        }

        /// <summary>
        /// 处理的动作类型
        /// </summary>
        public PGGroupAction Action
        {
            get
            {
                return _enmAction;
            }
            set
            {
                _enmAction = value;
            }
        }
        /// <summary>
        /// HTTP / SIP Status Code
        /// </summary>
        public int StatusCode
        {
            get
            {
                return _intStatusCode;
            }
            set
            {
                _intStatusCode = value;
            }
        }
        public string ErrorMessgae
        {
            get
            {
                return _strErrorMessage;
            }
            set
            {
                // Null or blank becomes an empty string rather than going back to "OK", and other
                // text is trimmed, so " timeout " is stored as "timeout".
                _strErrorMessage = (value == null || value.Trim().Length < 1) ? string.Empty : value.Trim();
            }
        }
        /// <summary>
        /// 搜索的群记录总数
        /// </summary>
        public int TotalGroupCount
        {
            get
            {
                return _intTotalGroupCount;
            }
            set
            {
                _intTotalGroupCount = value;
            }
        }
        /// <summary>
        /// 搜索结果的最大值
        /// </summary>
        public int PageSize
        {
            get
            {
                return _intPageSize;
            }
            set
            {
                _intPageSize = value;
            }
        }
    }
}
