/*
 * Caliburn.Micro bootstrapper that sends framework logging to TraceLogger; Configure and OnExit
 * only call the base class.
 */
using Caliburn.Micro;
using System;
using System.Windows;

namespace Pos_dk
{
    class BootAAA : Bootstrapper
    {
        static BootAAA()
        {
            // The static constructor sets the logger factory before any instance is built.
            LogManager.GetLog = type => new TraceLogger(type);
        }

        public BootAAA()
        {
        }

        protected override void Configure()
        {
            base.Configure();
        }

        protected override void OnExit(object sender, EventArgs e)
        {
            base.OnExit(sender, e);
        }
    }
}
