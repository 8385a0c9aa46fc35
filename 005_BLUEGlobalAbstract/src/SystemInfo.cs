/*
 * Internal struct whose fields follow the order and types of the Win32 SYSTEM_INFO structure
 * filled by GetSystemInfo.
 */
using System;

namespace BLUE.Global.Abstract
{
    struct SystemInfo
    {
        /// <summary>
        /// Fields are read by position under sequential layout, so reordering or retyping them
        /// breaks marshalling.
        /// </summary>
        public ushort wProcessorArchitecture;
        public ushort wReserved;
        public uint dwPageSize;
        public IntPtr lpMinimumApplicationAddress;
        public IntPtr lpMaximumApplicationAddress;
        public UIntPtr dwActiveProcessorMask;
        public uint dwNumberOfProcessors;
        public uint dwProcessorType;
        public uint dwAllocationGranularity;
        public ushort wProcessorLevel;
        public ushort wProcessorRevision;
    }

    
   

}
