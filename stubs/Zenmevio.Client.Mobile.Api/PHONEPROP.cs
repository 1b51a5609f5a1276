// Stand-in for the Windows Mobile device API: the POOM contact property ids (Poom.PHONEPROP).
namespace Zenmevio.Client.Mobile.Api.Poom
{
    public enum PHONEPROP
    {
        FIRST_NAME = 1,
        LAST_NAME,
        MIDDLE_NAME,
        NICKNAME,
        MOBILE_TELEPHONE_NUMBER,
        HOME_TELEPHONE_NUMBER,
        HOME2_TELEPHONE_NUMBER,
        BUSINESS_TELEPHONE_NUMBER,
        BUSINESS2_TELEPHONE_NUMBER
    }
}
