/*
 * Calls a native Initialize entry point from one of two DLLs, choosing the 32-bit or 64-bit
 * library by the pointer size of the running process.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace App.Native
{
    internal static class NativeInitializer
    {
        [DllImport("DeCryptDll.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern void Initialize();
        /// <summary>
        /// Binds the same exported name Initialize, renamed in C# through EntryPoint so both
        /// imports can sit in one class.
        /// </summary>
        [DllImport("DeCryptDll64.dll", EntryPoint = "Initialize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        private static extern void Initialize64();

        /// <summary>
        /// 通过运行时判断，初始化程序库的初始状态。
        /// </summary>
        internal static void InitializeForPlatform()
        {
            // IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one; for example, 8 skips
            // this branch and calls the 64-bit library.
            if (IntPtr.Size == 4)
            {
                X86_Decryption();
                return;
            }
            X64_Decryption();
        }

        /// <summary>
        /// DllImport resolves its DLL at the first call, so only the library for the branch taken
        /// gets loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void X86_Decryption()
        {
            Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void X64_Decryption()
        {
            Initialize64();
        }
    }
}
