/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace DevExpress.Xpf.Editors
{
    public class TimeSpanMaskException : Exception
    {
        public TimeSpanMaskException(string exception) : base(exception) { }
    }
}
