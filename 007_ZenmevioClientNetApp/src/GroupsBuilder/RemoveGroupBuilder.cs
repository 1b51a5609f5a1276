/*
 * Declares a builder type that holds no state and defines only an empty public constructor.
 */
namespace Zenmevio.Client.Net.App.GroupsBuilder
{
    using System;
    using Zenmevio.Client.Net.Mcp;
    using am = Zenmevio.Client.Net.Mcp.Attribute;
    using el = Zenmevio.Client.Net.Mcp.Element;

    public class RemoveGroupBuilder
    {
        public RemoveGroupBuilder()
        {
        }
    }
}
