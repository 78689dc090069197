/*
 * Wraps a native object from the support library that is built from a hardware key and a random
 * seed, and exposes its init value and a per-value transform. The constructor first makes sure the
 * library is loaded into the process, then creates the seeded instance and keeps its handle in
 * mInstance. InitAppKey and Encrypt forward to that handle, so they belong between construction
 * and Dispose, which destroys the handle and zeroes it.
 */
using System;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Boards
{
    class Encryption
    {
        /// <summary>
        /// Handle of the native instance. Zero means it was never created or has already been
        /// destroyed, which is what Dispose checks.
        /// </summary>
        private IntPtr mInstance = IntPtr.Zero;

        private const string DLL_NAME = "SupportLib.dll";
        
        // application DLLs are located at "C:\Program Files (x86)\Agilent\APeX Module Software\"
        private const string DLL_PATH = @"C:\Program Files (x86)\Agilent\APeX Module Software\SupportLib.dll";

        #region PInvokes

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int LoadLibrary(string LibFileName);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int FreeLibrary(int hLibModule);

        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetModuleHandle(string moduleName);

        [System.Runtime.InteropServices.DllImport(DLL_NAME, ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern unsafe static IntPtr CreateInstance(ulong mHwKey);
        [System.Runtime.InteropServices.DllImport(DLL_NAME, ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern unsafe static IntPtr CreateInstanceSeeded(
                                                ulong mHwKey, ulong seed);
        [System.Runtime.InteropServices.DllImport(DLL_NAME, ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern unsafe static void DestroyInstance(IntPtr obj);

        [System.Runtime.InteropServices.DllImport(DLL_NAME, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern unsafe static UInt64 InitValue(IntPtr obj);

        [System.Runtime.InteropServices.DllImport(DLL_NAME, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private extern unsafe static int Apply(IntPtr obj, int value);

        #endregion

        // Instance lifecycle
        internal Encryption(UInt64 mHwKey)
        {
            // Eight bytes from the cryptographic generator become the 64-bit seed, so each
            // instance gets its own seed.
            byte[] seedBytes = new byte[8];
            using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                rng.GetBytes(seedBytes);
            }

            UInt64 seed = BitConverter.ToUInt64(seedBytes, 0);

            int hLib = 0;

            // Try the DLL name first
            string dllName = DLL_NAME;
            // GetModuleHandle is non-zero if the library is already in the process, and then no
            // load is done. Otherwise the bare name is loaded through the normal DLL search order.
            hLib = GetModuleHandle(dllName);
            if (hLib == 0)
                hLib = LoadLibrary(dllName);

            // Retry with alternative path
            if (hLib == 0) hLib = LoadLibrary(DLL_PATH);
            // The last two attempts use fixed install folders. The aim is to have the module in
            // the process before the DllImport calls bound to DLL_NAME run.
            if (hLib == 0) hLib = LoadLibrary(@"C:\Program Files\Agilent\APeX Module Software\" + DLL_NAME);


            // This is the first call into the imported library, so it comes after the loading
            // attempts.
            mInstance = CreateInstanceSeeded(mHwKey, seed);
        }

        // Access to native instance
        internal UInt64 InitAppKey()
        {
            return InitValue(mInstance);
        }
        internal int Encrypt(int data)
        {
            return Apply(mInstance, data);
        }

        public void Dispose()
        {
            unsafe
            {
                // The early return on a zero handle makes repeated Dispose calls do nothing.
                // Zeroing the handle after DestroyInstance stops a second destroy of the same
                // handle.
                if (mInstance == (IntPtr)0)
                    return;

                // Dispose wrapper.
                DestroyInstance(mInstance);
                mInstance = (IntPtr)0;
            }
        }

    }
}
