/*
 * COM interop declarations for per-item calls into the native host. They cover property bags
 * returned as raw pointers, state text, the current operation, view dirty and valid flags,
 * renaming, firmware work and calibration. Two enums give the numeric values that cross the
 * boundary as 4-byte integers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.Internal.MAX.Data;
using System.Security.Permissions;

namespace NationalInstruments.Internal.MAX.Interop
{
    /// <summary>
    /// For an IUnknown-based ComImport interface, declaration order sets the vtable slots, so
    /// reordering or inserting methods would call the wrong native entry.
    /// </summary>
    [ComImport, Guid("B7110AB4-AA45-48D0-AA97-3686BFD3FDB3"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUixmlItem
    {
        /// <summary>
        /// Returns a native pointer as IntPtr; the managed side must marshal what it points to
        /// itself.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        IntPtr GetItemPropertyBag();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetIPAddresses();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetStateString();

        /// <summary>
        /// Marshaled as a 4-byte integer, so the ItemOperation values must match the native
        /// numbering.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        ItemOperation GetCurrentOperation();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        String SerializeItemDefinition();

        /// <summary>
        /// The Guid names the view whose dirty flag is being reported; SetViewIsValid takes the
        /// same kind of view ID.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetViewIsDirty(
            [MarshalAs(UnmanagedType.Bool)] bool isDirty,
            Guid viewID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetViewIsValid(
            [MarshalAs(UnmanagedType.Bool)] bool isValid,
            Guid viewID);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        IntPtr GetBagForSave();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void SetNameForRename(
            [MarshalAs(UnmanagedType.BStr)] string newName);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetPermissions();
        
        /// <summary>
        /// The version and image variants both take an alwaysOverwrite flag.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void BeginUpdateFirmwareVersion(
            [MarshalAs(UnmanagedType.BStr)] string versionString,
            [MarshalAs(UnmanagedType.Bool)] bool alwaysOverwrite);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void BeginUpdateFirmwareImage(
            [MarshalAs(UnmanagedType.BStr)] string fullFilePath,
            [MarshalAs(UnmanagedType.Bool)] bool alwaysOverwrite);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void BeginEraseFirmware();

        /// <summary>
        /// Returns the status directly and passes the completion percentage and detail text through
        /// out parameters.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        FirmwareStatus CheckFirmwareStatus(
            [MarshalAs(UnmanagedType.I4)] out int percentComplete, 
            [MarshalAs(UnmanagedType.BStr)] out string detailedResult);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void ChangeCalibrationPassword();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        bool GetIsItemConfigurable();
    }

    [ComImport, Guid("A18FC2A4-1BC7-4717-8F26-DED37C9E456E"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ImxWpfItem
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.I4)]
        SystemWebServerStatus GetSystemWebServerStatus();

        /// <summary>
        /// SizeParamIndex 1 points at numTags, so the marshaler copies exactly numTags entries of
        /// tags. numTags must not exceed the array's length.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        IntPtr PopulateOrRefreshProperties(
            [MarshalAs(UnmanagedType.BStr)] string uri,
            int numTags,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] Int32[] tags);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        bool IsRefreshInProgress();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void UpdateContextHelp([MarshalAs(UnmanagedType.BStr)] string relativeHelpPath);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void TriggerSave();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        bool IsDirtyRebootPending();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void TriggerRefresh();
    }

    /// <summary>
    /// Values are implicit, from None at 0 through Rename at 8. Inserting a member shifts every
    /// later value that crosses the 4-byte boundary.
    /// </summary>
    public enum ItemOperation
    {
        None,
        Refresh,
        Save,
        Reset,
        SelfTest,
        SelfCal,
        FirmwareUpdate,
        FirmwareErase,
        Rename
    }

    /// <summary>
    /// Values are explicit, with Unknown set to -1, so they stay fixed even if members are
    /// reordered.
    /// </summary>
    public enum SystemWebServerStatus
    {
        Unknown = -1,
        Absent = 0,
        Running = 1,
        Simulated = 2,
    }

}
