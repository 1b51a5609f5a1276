using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    /// <summary>
    /// 指定排序顺序
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// 正顺序（A~Z, 1~9）
        /// </summary>
        Ascending,
        /// <summary>
        /// 倒序（Z~A, 9~1）
        /// </summary>
        Descending
    }
}
