/*
 * Implements Caliburn.Micro's ILog by writing each message to System.Diagnostics.Trace, prefixed
 * with the name of the type given at construction and the level, as in "InvoiceHeader-WARN:text".
 * Error records only the exception's message.
 */
using Caliburn.Micro;
using System;
using System.Diagnostics;

namespace Pos_dk
{
    class TraceLogger : ILog
    {
        Type t;
        public TraceLogger(Type t)
        {
            this.t = t;
        }

        public void Info(string format, params object[] args)
        {
            Trace.WriteLine($"{t.Name}-INFO:{string.Format(format, args)}");
        }

        public void Warn(string format, params object[] args)
        {
            Trace.WriteLine($"{t.Name}-WARN:{string.Format(format, args)}");
        }

        public void Error(Exception exception)
        {
            Trace.WriteLine($"{t.Name}-ERROR:{exception.Message}");
        }
    }
}
