/*
 * A COM interface for remote-device tasks: prompting a login for a URI, starting a restart, and
 * reading permissions, presence status with state text, and the last working target host. None of
 * the methods carry PreserveSig, so each int is the method's return value and a failing HRESULT
 * surfaces as an exception.
 */
using System;
using NationalInstruments.Internal.SystemApi;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.MAX.Interop
{
    [ComImport(), Guid("CCFE04CE-9FA1-427A-AC4C-AB5EA6D45804"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ImxRemoteDeviceHelper2
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int PromptLogin(
            [MarshalAs(UnmanagedType.BStr)] string uri,
            SysFramework sysFramework);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int BeginRestart(
            [MarshalAs(UnmanagedType.Bool)] bool showUI,
            [MarshalAs(UnmanagedType.BStr)] string details,
            SysFramework sysFramework
            );

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int GetAuthenticatorPermissions(
            [MarshalAs(UnmanagedType.BStr)] out string permissions
            );

        /// <summary>
        /// The presence status is reported as a plain int, with the state text as a BSTR.
        /// </summary>
        int GetUixmlStatus(
            out int isPresentStatus,
            [MarshalAs(UnmanagedType.BStr)] out string stateString);

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        int GetLastWorkingTargetHost(
            [MarshalAs(UnmanagedType.BStr)] out string lastWorkingTargetHost
            );
    }
}
