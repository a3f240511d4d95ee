/*
 * Device property value types with explicit codes 0 to 18, matching the Windows DEVPROPTYPE base
 * type values, so the numbers must not change.
 */
using System;
using System.Runtime.InteropServices;

namespace ePnpGui.Utils
{
    internal enum DevPropType : uint
    {
        Empty = 0,
        Null = 1,

        Sbyte = 2,
        Byte = 3,
        Int16 = 4,
        Uint16 = 5,
        Int32 = 6,
        Uint32 = 7,
        Int64 = 8,
        Uint64 = 9,

        Float = 10,
        Double = 11,

        Decimal = 12,

        Guid = 13,
        Currency = 14,
        Date = 15,

        FileTime = 16,

        Boolean = 17,

        String = 18
    }
}
