/*
 * Plain holder pairing a ServersType id with a name and a description.
 */
namespace Zenmevio.Client.Mobile.Utility
{
    public class ServiceInfo
    {
            public ServersType id;
            public string name;
            public string desc;
    }
}
