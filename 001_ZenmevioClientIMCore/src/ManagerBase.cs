/*
 * Base for IM managers: holds a Common helper, the SipcApp sender, manager type and call ID, and
 * requires an MCP event Handler.
 */
using System;

using Zenmevio.Client.Net.App;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.IMCore 
{
	/// <summary>
	/// IM业务管理器基类
	/// </summary>
	public abstract class ManagerBase
	{
		//所有管理器使用的公共函数
		public Common common=new Common();

		//发送管理类
		protected SipcApp _app;

		//管理器类型
		public ManagerType Type;

		//对应的任务ID
		public long CallID;

		public ManagerBase()
		{
		}

		internal abstract void Handler(McpNetEventArgs args);
	}
}
