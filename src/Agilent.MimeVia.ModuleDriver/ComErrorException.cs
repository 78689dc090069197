/*
 * A COM-visible COMException that carries a caller-chosen HRESULT with its message, and can wrap
 * an inner exception; HResultCode returns that same code.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Agilent.MimeVia.ModuleDriver
{
    [ComVisible(true)]
    [Obfuscation(Exclude = true)]
    public class ComErrorException : COMException
    {
        public ComErrorException(int hresult, string descr) : base(descr, hresult)
        {
            HResult = hresult;
        }

        public ComErrorException(int hresult, string descr, Exception inner) : base(descr, inner)
        {
            HResult = hresult;
        }

        public int HResultCode
        {
            get { return HResult; }
        }
    }
}
