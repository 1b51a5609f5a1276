/*
 * Exposes four predefined Win32 registry roots as static RegistryKey objects, each created once
 * from its standard handle value and root name.
 */
namespace Zenmevio.Client.Mobile.Utility
{
	public sealed class Registry {
		/// <summary>
		/// The handle values are the Win32 predefined HKEY constants, so they must stay unchanged.
		/// </summary>
		public static readonly RegistryKey LocalMachine = new RegistryKey(0x80000002u, "HKEY_LOCAL_MACHINE", true, true);
		public static readonly RegistryKey CurrentUser  = new RegistryKey(0x80000001u, "HKEY_CURRENT_USER",  true, true);
		public static readonly RegistryKey ClassesRoot  = new RegistryKey(0x80000000u, "HKEY_CLASSES_ROOT",  true, true);
		public static readonly RegistryKey Users        = new RegistryKey(0x80000003u, "HKEY_USERS",       true, true);
	}
}
