/*
 * Wraps a named mutex. The constructor only stores the name, and Create opens the mutex through
 * WinAPI.CreateMutex, turning an invalid handle into an exception built from the last Win32 error.
 * Release and Handle then work on the stored SafeWaitHandle, so Create must run before either.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace PRIRONOR.Util
{
    public class Mutex
    {
        private SafeWaitHandle handleValue = null;
        private IntPtr mutexAttrValue = IntPtr.Zero;
        private string nameValue = null;

        public Mutex(string Name)
        {
            nameValue = Name;
        }

        public void Create()
        {
            if (nameValue == null || nameValue.Length == 0)
            {
                throw new ArgumentNullException("nameValue");
            }

            handleValue = WinAPI.CreateMutex(mutexAttrValue, true, nameValue);

            if (handleValue.IsInvalid)
            {
                // Converts the last Win32 error into an HRESULT and throws the matching .NET
                // exception, so the error must still be the one left by CreateMutex.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }
        }

        public void Release()
        {
            WinAPI.ReleaseMutex(handleValue);
        }

        public SafeWaitHandle Handle
        {
            get
            {
                if (!handleValue.IsInvalid)
                {
                    return handleValue;
                }
                return null;
            }
        }

        public string Name
        {
            get
            {
                return nameValue;
            }
        }

    }
}
