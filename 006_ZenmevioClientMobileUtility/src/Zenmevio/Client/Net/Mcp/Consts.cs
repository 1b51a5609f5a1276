/*
 * Holds protocol constants: the working domain chosen from configuration, the protocol version,
 * and the bit prefixes and masks that tag encoded XML elements, end elements, attributes and MCP
 * response headers.
 */
using System;
using Zenmevio.Client.Mobile.Utility;

namespace Zenmevio.Client.Net.Mcp
{
    /// <summary>
    /// 常量定义类，包括数据包协议头等常量，其中定义的常量都如协议名称命名，全大写，含下划线
    /// </summary>
	public class Consts
	{
        private const int DOMAIN_FETION_PRODUCTION = 1;
        private const int DOMAIN_FETION_TESTING = 2;

        /// <summary>
        /// Private constructor: only the constants and the static property are used.
        /// </summary>
        private Consts() { }

        /// <summary>
        /// 工作域
        /// </summary>
        public static int DOMAIN_FETION
        {
            get
            {
                
                // Trace: Environment true gives 1, false gives 2, and any exception while reading
                // the configuration also gives 1.
                int nDomain = DOMAIN_FETION_PRODUCTION;
                try
                {
                    if(!ToolsUtility._AppConfig.Environment )
                        nDomain = DOMAIN_FETION_TESTING;
                }
                catch { nDomain = 1; }
                return nDomain;
            }
        }        

        #region 数据包头格式常量
        /// <summary>
        /// 协议版本号：148，规定当前是请求MCP2005版本的数据包，版本号是可变的
        /// </summary>
        public const int	VERSION_SIPC		= 148;
        #endregion


        #region Xml元素描述，用来标识是元素还是元素属性，可以比较并组合使用
        /// <summary>
        /// 描述是XML的位：128
        /// </summary>
        public const int	XML_BIT						= 128;

        /// <summary>
        /// 描述是元素的位：64
        /// </summary>
		public const int	ELEMENT_BIT					= 64;

        /// <summary>
        /// 描述是元素头的位：32
        /// </summary>
		public const int	END_ELEMENT_BIT				= 32;

        /// <summary>
        /// 描述是元素的前缀：192
        /// </summary>
		public const int	XML_ELEMENT_PREFIX			= XML_BIT + ELEMENT_BIT;

        /// <summary>
        /// 描述是元素的掩码：0x1F
        /// </summary>
		public const int	XML_ELEMENT_MASK			= 0x1F;

        /// <summary>
        /// 描述是结束元素的前缀：224
        /// </summary>
		public const int	XML_END_ELEMENT_PREFIX		= XML_BIT + ELEMENT_BIT + END_ELEMENT_BIT;

        /// <summary>
        /// 描述是元素头的掩码：0x1F
        /// </summary>
		public const int    XML_END_ELEMENT_MASK		= 0x1F;

        /// <summary>
        /// 描述是属性的前缀：128
        /// </summary>
		public const int	XML_ATTRIBUTE_PREFIX		= XML_BIT;

        /// <summary>
        /// 描述是属性的掩码：0x3F
        /// </summary>
		public const int	XML_ATTRIBUTE_MASK			= 0x3F;

		#endregion

        #region MCP协议中用到的常量
        /// <summary>
        /// 描述是SipcResponse包的位：128
        /// </summary>
        public const int	MCP_RESPONSE_BIT			= 128;

        /// <summary>
        /// 版本掩码：0x7F
        /// </summary>
        public const int	MCP_VERSION_MASK			= 0x7F;

        /// <summary>
        /// 包头分隔符：'`'
        /// </summary>
        public const char MCP_HEADER_SPLITER = '`';
        #endregion
    }
}
