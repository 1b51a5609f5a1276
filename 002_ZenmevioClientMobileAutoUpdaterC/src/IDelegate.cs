/*
 * Declares a callback taking a message string and an integer progress value.
 */
namespace Zenmevio.Client.Mobile.AutoUpdater.Common
{
	public delegate void ShowMessage(string p_strMessage, int p_intProgress);
}
