/*
 * Maps a RelationStatus to a localized label through ToolsUtility.rm. Decline and Unknown each
 * have a resource key, and every other value yields an empty string.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	/// <summary>
	/// 所有枚举类型转化为字符串
	/// </summary>
	public class EnumToString
	{
		#region
		public static string ToString(RelationStatus rs)
		{
			switch (rs)
			{
				case  RelationStatus.Decline:
					return ToolsUtility.rm.GetString("Rejected");
				case RelationStatus.Unknown:
					return ToolsUtility.rm.GetString("WaitValidate");
				default :
					return string.Empty;
			}
		}
		#endregion
	}
}
