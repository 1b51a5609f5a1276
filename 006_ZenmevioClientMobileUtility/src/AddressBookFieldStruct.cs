/*
 * Plain record that pairs a field name and value with a maximum length.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class AddressBookFieldStruct
    {
        public string sName;
        public string sValue;      //这个东西涉及到PIM和电话联系人添加所需字段，所以必须提供接口,主要是名称与弹窗对话框的控件名绑定。
        public int nMaxLenght;
    }
}
