using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DalnoTro.Utils
{
    public static class SecureStringExtensions
    {
        public static string ToUnsecureString(this SecureString secureString)
        {
            var pointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // The unmanaged copy is zeroed and freed even when the conversion throws.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
