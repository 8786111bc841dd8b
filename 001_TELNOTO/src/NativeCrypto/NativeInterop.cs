/*
 * Calls the native library's Initialize entry point, picking the 32-bit or 64-bit DLL by process
 * pointer size. Each import sits behind its own non-inlined wrapper.
 */
using System;
using System.Runtime.InteropServices;

namespace NativeCrypto
{
    static class NativeInterop
    {
        /// <summary>
        /// Both imports bind the same Initialize export with Cdecl; only the DLL name differs.
        /// </summary>
        [DllImport("DeCryptDll.dll", EntryPoint = "Initialize", SetLastError=true, CallingConvention = CallingConvention.Cdecl)]
        static extern void Initialize32();
        [DllImport("DeCryptDll64.dll", EntryPoint = "Initialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        static extern void Initialize64();

        internal static void EnsureInitialized()
        {
            // A pointer size of 4 bytes means a 32-bit process; any other size takes the 64-bit
            // DLL.
            if ( IntPtr.Size == 4 )
            {
                _i32();
            }
            else
            {
                _i64();
            }
        }

        /// <summary>
        /// NoInlining keeps each import call inside its own method, so only the wrapper for the
        /// current bitness is ever compiled and run.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void _i32()
        {
            Initialize32();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void _i64()
        {
            Initialize64();
        }
    }
}
