using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.MAX.Interop
{
    /// <summary>
    /// These methods are used to copy a System API native propertybag to a System API manged propertybag
    /// </summary>
    public static class PropertyBagMarshalHelpers
    {
        /// <summary>
        /// This method is used to copy from a native system API property bag to a managed system API propertybag
        /// </summary>
        /// <param name="destination">Managed System API PropertyBag</param>
        /// <param name="nativeBag">Native propertybag handle</param>
        /// <param name="force">Passed on to the copy to force it.</param>
        public static void CopyFromNativeBag(this SystemApi.PropertyBag destination, IntPtr nativeBag, bool force)
        {
            object managedBag = null;
            try
            {
                // GetUniqueObjectForIUnknown creates a fresh runtime callable wrapper rather than
                // reusing a cached one, so releasing it in finally does not disturb wrappers held
                // elsewhere for the same native object.
                managedBag = Marshal.GetUniqueObjectForIUnknown(nativeBag);
                destination.CopyFrom(managedBag, force);
            }
            finally
            {
                // Null when the pointer could not be wrapped; then there is nothing to release and
                // the original exception propagates.
                if (managedBag != null)
                {
                    Marshal.ReleaseComObject(managedBag);
                }
            }
        }

        /// <summary>
        /// This method is used to copy from a managed system API propertybag to a native system propertybag
        /// </summary>
        public static void CopyToNativeBag(this SystemApi.PropertyBag source, IntPtr nativeBag)
        {
            object managedBag = null;
            try
            {
                managedBag = Marshal.GetUniqueObjectForIUnknown(nativeBag);
                // The copy to native is never forced, unlike CopyFromNativeBag, which lets the
                // caller choose.
                source.CopyTo(managedBag, false);
            }
            finally
            {
                if (managedBag != null)
                {
                    Marshal.ReleaseComObject(managedBag);
                }
            }
        }
    }
}
