/*
 * Loads MSVCR80.dll inside an activation context built from the manifest embedded in the WPF
 * PresentationHostDLL, so the loader binds the runtime library through that manifest. The steps
 * run in a fixed order: create the context, activate it, make one atoi call, then deactivate and
 * release it.
 */
using System;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    public class LoadCRuntimeDLL
    {
        [StructLayout(LayoutKind.Sequential)]  
        struct ACTCTX {
        public Int32  cbSize;  
        public UInt32 dwFlags; 
        public string lpSource; 
        public UInt16 wProcessorArchitecture; 
        public UInt16 wLangId; 
        public string lpAssemblyDirectory; 
        public IntPtr lpResourceName; 
        public string lpApplicationName; 
        public IntPtr hModule; 
       };

        private class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr CreateActCtx(ref ACTCTX actCtx);
            [DllImport("kernel32.dll")]
            public static extern bool ActivateActCtx(IntPtr actCtxHandle, out IntPtr cookie);
            [DllImport("kernel32.dll")]
            public static extern bool DeactivateActCtx(int flags, IntPtr cookie);
            [DllImport("kernel32.dll")]
            public static extern void ReleaseActCtx(IntPtr actCtx);


            [DllImport("MSVCR80.dll", SetLastError = false, CharSet = CharSet.Unicode)]
            public static extern int atoi(string str);

        }


        public static void LoadDLL()
        {
            ACTCTX actCtx = new ACTCTX();
            actCtx.cbSize = Marshal.SizeOf(actCtx);
            actCtx.dwFlags = 0x00000008;

            // IntPtr.Size is 8 in a 64-bit process, which must take the Framework64 copy of the
            // DLL to match its bitness.
            if (IntPtr.Size == 8)
            {
                actCtx.lpSource = System.Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework64\v3.0\WPF\PresentationHostDLL.dll";
            }
            else
            {
                actCtx.lpSource = System.Environment.GetEnvironmentVariable("WINDIR") + @"\Microsoft.NET\Framework\v3.0\WPF\PresentationHostDLL.dll";
            }
            actCtx.lpResourceName = new IntPtr(2);

            IntPtr handle = NativeMethods.CreateActCtx(ref actCtx);
            // CreateActCtx returns -1 on failure. In that case nothing is activated and
            // MSVCR80.dll is not loaded here.
            if (handle.ToInt64() != -1)
            {
                IntPtr cookie;
                NativeMethods.ActivateActCtx(handle, out cookie);
                try
                {
                    // The call only makes the loader resolve MSVCR80.dll while the context is
                    // active, and its result is ignored.
                    NativeMethods.atoi("0");
                }
                finally
                {
                    NativeMethods.DeactivateActCtx(0, cookie);
                    NativeMethods.ReleaseActCtx(handle);
                }
            }        
        }
    }
}
