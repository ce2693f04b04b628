/*
 * Gives ComWrappers the COM interface entries and Windows Runtime class names for a fixed set of
 * managed types, so those objects can be exposed to native code. A module initializer registers
 * both lookup callbacks when the module is initialized. Each callback matches on the type's
 * ToString() name and returns null for any type it does not list.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using BrinoRex.Modules.MediaLibrary.Services;
using WinRT.BrinoRex_Modules_MediaLibraryGenericHelpers;

namespace WinRT.BrinoRex_Modules_MediaLibraryGenericHelpers
{
    internal static class GlobalVtableLookup
    {
        [ModuleInitializer]
        internal static void InitializeGlobalVtableLookup()
        {
            // Both lookups use the same type-name strings, so a type added to one switch needs a
            // matching case in the other.
            ComWrappersSupport.RegisterTypeComInterfaceEntriesLookup(LookupVtableEntries);
            ComWrappersSupport.RegisterTypeRuntimeClassNameLookup(LookupRuntimeClassName);
        }

        private static ComWrappers.ComInterfaceEntry[]? LookupVtableEntries(Type type)
        {
            // Type.ToString() puts generic arguments in square brackets and joins nested types
            // with '+', so a renamed type no longer matches and falls through to null.
            switch (type.ToString())
            {
                // The task and both stream types get only the IDisposable entry, which matches
                // IClosable in the class-name lookup.
                case "System.Threading.Tasks.Task`1[BrinoRex.Modules.MediaLibrary.Services.MediaLibraryService+SourceScanResult]":
                case "System.IO.MemoryStream":
                case "System.IO.FileStream":
                    return
                    [
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.IDisposableMethods.IID,
                            Vtable = global::ABI.System.IDisposableMethods.AbiToProjectionVftablePtr,
                        },
                    ];
                // Both provider collections get the non-generic IList and IEnumerable vtables,
                // which match IBindableVector below.
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[BrinoRex.Modules.MediaLibrary.Services.IMediaLibraryFileInfoProvider]":
                case "System.Collections.Generic.List`1[BrinoRex.Modules.MediaLibrary.Services.IMediaLibraryFileInfoProvider]":
                    return
                    [
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IListMethods.IID,
                            Vtable = global::ABI.System.Collections.IListMethods.AbiToProjectionVftablePtr,
                        },
                        new ComWrappers.ComInterfaceEntry
                        {
                            IID = global::ABI.System.Collections.IEnumerableMethods.IID,
                            Vtable = global::ABI.System.Collections.IEnumerableMethods.AbiToProjectionVftablePtr,
                        },
                    ];
            }

            // Null means this lookup supplies no entries for the type.
            return null;
        }

        private static string? LookupRuntimeClassName(Type type)
        {
            switch (type.ToString())
            {
                case "System.Threading.Tasks.Task`1[BrinoRex.Modules.MediaLibrary.Services.MediaLibraryService+SourceScanResult]":
                case "System.IO.MemoryStream":
                case "System.IO.FileStream":
                    return "Windows.Foundation.IClosable";
                case "System.Collections.ObjectModel.ReadOnlyCollection`1[BrinoRex.Modules.MediaLibrary.Services.IMediaLibraryFileInfoProvider]":
                case "System.Collections.Generic.List`1[BrinoRex.Modules.MediaLibrary.Services.IMediaLibraryFileInfoProvider]":
                    return "Microsoft.UI.Xaml.Interop.IBindableVector";
            }

            return null;
        }
    }
}
