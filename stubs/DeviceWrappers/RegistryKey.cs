// Stand-in for the Windows Mobile registry key wrapper (device wrapper compiled into 006 Utility).
// Hands on to Mono's Microsoft.Win32.Registry; the root keys come from 006 Registry.cs.
// The connection manager's GPRS connections key (ConnMgr\Providers\{7C4B7A38-...}\Connections,
// under Comm or SOFTWARE\Microsoft) is there as on a device: opening it first brings in the
// CM_GPRSEntries that the native DMProcessConfigXML (stubs/devicelib) recorded in
// provisioning.log since the last time, each connection a subkey with its DestId, EntryType 2
// (GPRS), Enabled 1 and RequirePw 0; a nocharacteristic removes it. How many documents were
// brought in is kept in the key's value DeviceLibProvisioned. Mono's registry keeps key names in
// lower case: a key made here keeps its name as given in its value DeviceLibKeyName, which
// GetSubKeyNames gives back.
using System;
using System.IO;
using System.Xml;

namespace Zenmevio.Client.Mobile.Utility
{
    public sealed class RegistryKey
    {
        private readonly Microsoft.Win32.RegistryKey _key;
        private readonly bool _isRoot;

        internal RegistryKey(uint hKey, string name, bool writable, bool isRoot)
        {
            _key = Root(hKey);
            _isRoot = isRoot;
        }

        private RegistryKey(Microsoft.Win32.RegistryKey key)
        {
            _key = key;
        }

        public RegistryKey OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        public RegistryKey OpenSubKey(string name, bool writable)
        {
            if (_isRoot && name.EndsWith(GprsConnections, StringComparison.OrdinalIgnoreCase))
            {
                BringInProvisioned(_key.CreateSubKey(name));
            }
            Microsoft.Win32.RegistryKey sub = _key.OpenSubKey(name, writable);
            return sub == null ? null : new RegistryKey(sub);
        }

        public string[] GetSubKeyNames()
        {
            string[] names = _key.GetSubKeyNames();
            for (int i = 0; i < names.Length; i++)
            {
                using (Microsoft.Win32.RegistryKey sub = _key.OpenSubKey(names[i]))
                {
                    names[i] = (string)sub.GetValue("DeviceLibKeyName", names[i]);
                }
            }
            return names;
        }

        public object GetValue(string name)
        {
            return _key.GetValue(name);
        }

        public object GetValue(string name, object defaultValue)
        {
            return _key.GetValue(name, defaultValue);
        }

        public void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            // The 006 kinds carry the registry's own type numbers.
            _key.SetValue(name, value, (Microsoft.Win32.RegistryValueKind)(int)valueKind);
        }

        public void Close()
        {
            // The shared root keys stay open.
            if (!_isRoot)
            {
                _key.Close();
            }
        }

        private const string GprsConnections = @"ConnMgr\Providers\{7C4B7A38-5FF7-4bc1-80F6-5DA7870BB1AA}\Connections";

        private static void BringInProvisioned(Microsoft.Win32.RegistryKey connections)
        {
            string root = Environment.GetEnvironmentVariable("DEVICELIB_ROOT");
            string log = Path.Combine(string.IsNullOrEmpty(root) ? "/tmp/devicelib" : root, "provisioning.log");
            string[] docs = File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            using (connections)
            {
                // A shorter log than before is a new one.
                int done = (int)connections.GetValue("DeviceLibProvisioned", 0);
                for (int i = done > docs.Length ? 0 : done; i < docs.Length; i++)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(docs[i]);
                    foreach (XmlElement entry in doc.SelectNodes("/wap-provisioningdoc/characteristic[@type='CM_GPRSEntries']/*"))
                    {
                        string name = entry.GetAttribute("type");
                        XmlElement destId = (XmlElement)entry.SelectSingleNode("parm[@name='DestId']");
                        if (entry.Name == "nocharacteristic")
                        {
                            connections.DeleteSubKeyTree(name, false);
                        }
                        else if (destId != null)
                        {
                            using (Microsoft.Win32.RegistryKey connection = connections.CreateSubKey(name))
                            {
                                connection.SetValue("DeviceLibKeyName", name);
                                connection.SetValue("DestId", destId.GetAttribute("value"));
                                connection.SetValue("EntryType", 2);
                                connection.SetValue("Enabled", 1);
                                connection.SetValue("RequirePw", 0);
                            }
                        }
                    }
                }
                connections.SetValue("DeviceLibProvisioned", docs.Length);
            }
        }

        private static Microsoft.Win32.RegistryKey Root(uint hKey)
        {
            switch ((RootKeys)hKey)
            {
                case RootKeys.ClassesRoot:
                    return Microsoft.Win32.Registry.ClassesRoot;
                case RootKeys.CurrentUser:
                    return Microsoft.Win32.Registry.CurrentUser;
                case RootKeys.LocalMachine:
                    return Microsoft.Win32.Registry.LocalMachine;
                case RootKeys.Users:
                    return Microsoft.Win32.Registry.Users;
                default:
                    throw new ArgumentException("Unknown root key.", "hKey");
            }
        }
    }
}
