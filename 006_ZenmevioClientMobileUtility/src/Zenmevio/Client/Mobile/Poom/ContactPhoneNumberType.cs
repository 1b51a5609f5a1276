/*
 * Internal list of six contact phone-number kinds, numbered 0 to 5 in declaration order.
 */
namespace Zenmevio.Client.Mobile.Poom
{
    /// <summary>
    /// 联系人电话号码枚举
    /// </summary>
    internal enum ContactPhoneNumberType
    {
        MobileTelephoneNumber,
        CompanyTelephoneNumber,
        BusinessTelephoneNumber,
        Business2TelephoneNumber,
        HomeTelephoneNumber,
        Home2TelephoneNumber
    };

}
