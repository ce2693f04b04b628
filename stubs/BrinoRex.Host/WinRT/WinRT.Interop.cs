// Stand-in for the Windows-runtime interop names that the generated GlobalVtableLookup calls
// (WinRT.ComWrappersSupport and the ABI.System method tables). Registering a lookup does nothing:
// there is no Windows runtime to hand it to here.
using System.Runtime.InteropServices;

namespace WinRT
{
    public static class ComWrappersSupport
    {
        public static void RegisterTypeComInterfaceEntriesLookup(Func<Type, ComWrappers.ComInterfaceEntry[]?> lookup)
        {
        }

        public static void RegisterTypeRuntimeClassNameLookup(Func<Type, string?> lookup)
        {
        }
    }
}

namespace ABI.System
{
    public static class IDisposableMethods
    {
        public static Guid IID { get; } = new("30D5A829-7FA4-4026-83BB-D75BAE4EA99E");
        public static IntPtr AbiToProjectionVftablePtr => IntPtr.Zero;
    }
}

namespace ABI.System.Collections
{
    public static class IListMethods
    {
        public static Guid IID { get; } = new("393DE7DE-6FD0-4C0D-BB71-47244A113E93");
        public static IntPtr AbiToProjectionVftablePtr => IntPtr.Zero;
    }

    public static class IEnumerableMethods
    {
        public static Guid IID { get; } = new("036D2C08-DF29-41AF-8AA2-D774BE62BA6F");
        public static IntPtr AbiToProjectionVftablePtr => IntPtr.Zero;
    }
}
