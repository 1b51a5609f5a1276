using System;
using Zenmevio.Client.Mobile.Utility;
using System.Resources;
using System.Windows.Forms;

namespace Zenmevio.Client.Mobile.Controls.TreeViewEx
{
    /// <summary>
    /// 指定 TreeNodeEx 的状态
    /// </summary>
    public enum TreeNodeState
    {
        /// <summary>系统文档定义Normal表示：指定正常显示状态，即指定未按下、未选中和未禁用因此，正常无选择状态</summary>
        Normal,
        /// <summary>系统文档Selected表示：指定选中状态</summary>
        Selected
    }


    /// <summary>
    /// 指定 TreeNodeEx 的显示模式
    /// </summary>
    public enum TreeNodeShowMode
    {
        /// <summary>
        /// 单模式：在一个节点中显示
        /// </summary>
        Single,
        /// <summary>
        /// 双模式：在单独的节点中显示
        /// </summary>
        Double
    }

    /// <summary>
    /// Kinds of tree content: contacts, groups or history.
    /// </summary>
    public enum TreeviewType
    {
        Contact,
        Group,
        History
    }
}
