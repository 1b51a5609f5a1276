// Stand-in for the Windows Mobile registry key wrapper (device wrapper compiled into 006 Utility).
// Hands on to Mono's Microsoft.Win32.Registry; the root keys come from 006 Registry.cs.
using System;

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
            Microsoft.Win32.RegistryKey sub = _key.OpenSubKey(name, writable);
            return sub == null ? null : new RegistryKey(sub);
        }

        public string[] GetSubKeyNames()
        {
            return _key.GetSubKeyNames();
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
