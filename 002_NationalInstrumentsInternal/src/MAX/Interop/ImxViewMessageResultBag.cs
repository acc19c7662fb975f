/*
 * A COM interface for deferred result reporting. DeferResultReporting returns a UIntPtr cookie,
 * and AddResult later takes that cookie along with a view ID pointer, an integer result and a
 * message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.MAX.Interop
{
    [ComImport(), Guid("A334DDA2-CC74-46c8-8CDC-904CA2B0F578"),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ImxViewMessageResultBag
    {
        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        System.UIntPtr DeferResultReporting();

        [MethodImplAttribute(MethodImplOptions.InternalCall)]
        void AddResult(
            System.UIntPtr cookie,
            System.IntPtr viewID,
            int result,
            [MarshalAs(UnmanagedType.BStr)] string detailedMessage);
    }
}
