using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.Internal.MAX.Interop
{
    /// <summary>
    /// ViewOperationResult Structure
    /// Holds the return information from a view operation.
    /// </summary>
    public struct ViewOperationResult
    {
        /// <summary>
        /// The ItemOperation that was attempted
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public ItemOperation Command;
        /// <summary>
        /// Hresult from operation.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public Int32 ErrorCode;
        /// <summary>
        /// XML of what happened (if meaningful)
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string DetailedResult;
    }
}
