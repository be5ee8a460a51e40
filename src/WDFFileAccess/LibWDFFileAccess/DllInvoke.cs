/*
 * Loads a native library from an x64 or x86 folder beside the entry assembly, picked by process
 * bitness, and turns its exported functions into managed delegates by name. Invoke and Close work
 * on the handle that Open stores in hLib, so Open has to run first.
 */
using System;
using System.Runtime.InteropServices;
using MelviRix.Log;
using System.Reflection;
using System.IO;

namespace MelviRix.Data.WDFFile
{
    public class DllInvoke
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr lib, string funcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr lib);

        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        private IntPtr hLib;

        public DllInvoke() { }
        
        public bool Open(string dllPath)
        {
            string root = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Example: in a 64-bit process (IntPtr.Size 8) a name of "A.dll" resolves to <entry
            // folder>\x64\A.dll.
            dllPath = Path.Combine(root, IntPtr.Size == 8 ? "x64" : "x86", dllPath);
            hLib = LoadLibrary(dllPath);
            int iError = GetLastError();
            return (hLib != IntPtr.Zero);
        }

        public void Close()
        {
            FreeLibrary(hLib); 
        }
        
        public Delegate Invoke(string APIName, Type t)
        {
            IntPtr api = GetProcAddress(hLib, APIName);
            return Marshal.GetDelegateForFunctionPointer(api, t);
        }

    }
}
