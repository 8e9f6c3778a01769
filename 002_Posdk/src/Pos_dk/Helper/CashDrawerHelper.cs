/*
 * Watches a cash drawer wired to a serial port's CTS line and records an event each time the
 * drawer's settled state changes. CashDrawerStatusTimedEvent, a timer handler, opens the
 * configured COM port once and sets up two timers. PinChanged stores each CTS change and restarts
 * a 50 ms one-shot debounce timer, whose handler compares the settled state with the last one and
 * calls AddEvent. The CTS fields are shared between serial and timer threads and are read and
 * written under syncLock. A one-second timer reads the port and stops itself once a read throws.
 */
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.View;
using System;
using System.IO.Ports;
using System.Timers;

namespace Pos_dk.Helper
{
    public static class CashDrawerHelper
    {
        static SerialPort mySerialPort;
        /// <summary>
        /// This 10-second timer is stopped once the port opens or the settings rule it out.
        /// CashDrawerStatusTimedEvent never starts it itself.
        /// </summary>
        private static System.Timers.Timer timer = new System.Timers.Timer(10000);
        private static Timer debounceTimer;
        private static bool lastStableCtsState = false;
        private static bool lastReportedCtsState = false; // Track the last reported stable state
        private static readonly object syncLock = new object();
        private static bool currentCtsState = false;
        static AddData _addData;

        private static System.Timers.Timer portCheckTimer;

        private static bool isCashDrawerStatusStarted = false;
        public static void CashDrawerStatusTimedEvent(Object sender, ElapsedEventArgs e)
        {
            // Returns without stopping the timer, so a later tick tries again once company info is
            // loaded.
            if (GlobalInfo.CompanyInfo == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.CashDrawerComPort))
            {
                timer.Stop();
                return;
            }
            // Only names starting with "COM", such as "COM3", are opened. Once monitoring has
            // started, further ticks just stop the timer.
            if (!GlobalInfo.CompanyInfo.CashDrawerComPort.StartsWith("COM") || isCashDrawerStatusStarted)
            {
                timer.Stop();
                return;
            }
            mySerialPort = new SerialPort(GlobalInfo.CompanyInfo.CashDrawerComPort)
            {
                BaudRate = 9600,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None,
                RtsEnable = true,
                DtrEnable = true
            };

            // Subscribe to the PinChanged event
            mySerialPort.PinChanged += new SerialPinChangedEventHandler(PinChanged);
            try
            {
                mySerialPort.Open();
                isCashDrawerStatusStarted = true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CashDrawerStatusTimedEvent", "Error", ex.Message);
                System.Windows.Application.Current.Dispatcher.Invoke(() => new MessageBoxCustom($"Error: {ex.Message}", MessageType.Error, MessageButtons.Ok).ShowDialog());
                return;
            }

            // Initialize lastStableCtsState with the initial CTS state
            lastStableCtsState = mySerialPort.CtsHolding;
            // Both states start at the port's opening value, so an event is recorded only after a
            // real change.
            lastReportedCtsState = lastStableCtsState; // Report from the first change onward

            Console.WriteLine("Initial CTS state is: " + lastStableCtsState);

            // Initialize the debounce timer
            debounceTimer = new Timer(50); // 50 ms debounce window
            // One-shot timer: PinChanged restarts it on every change, so it fires 50 ms after the
            // last CTS change.
            debounceTimer.AutoReset = false;
            debounceTimer.Elapsed += OnDebounceTimerElapsed;

            // Initialize and start a timer to periodically check port status
            portCheckTimer = new Timer(1000); // Check every second
            portCheckTimer.Elapsed += OnPortCheckTimerElapsed;
            portCheckTimer.AutoReset = true;
            portCheckTimer.Start();
            timer.Stop();
        }

        private static void OnPortCheckTimerElapsed(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Attempt to access a property of the port
                bool isOpen = mySerialPort.CtsHolding; // just reading the property to check access
            }
            catch (Exception ex)
            {
                Console.WriteLine("COM port error: " + ex.Message);
                portCheckTimer.Stop();
            }
        }

        private static void PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                lock (syncLock)
                {
                    currentCtsState = mySerialPort.CtsHolding;
                    debounceTimer.Stop(); // Reset the debounce timer on every change
                    debounceTimer.Start(); // Start the debounce timer
                }
            }
        }

        private static void OnDebounceTimerElapsed(Object source, ElapsedEventArgs e)
        {
            lock (syncLock)
            {
                // Example: CTS is true, goes false, then back to true within 50 ms. The timer
                // fires once with current true equal to stable true, so no event is written.
                if (currentCtsState != lastStableCtsState)
                {
                    lastStableCtsState = currentCtsState; // Update the stable state
                    if (lastStableCtsState != lastReportedCtsState) // Report only if different from last reported
                    {
                        lastReportedCtsState = lastStableCtsState; // Update the last reported state
                        Console.WriteLine("CTS state changed, current stable state is: " + lastReportedCtsState);
                        AddEvent(lastReportedCtsState);
                    }
                }
            }
        }

        /// <summary>
        /// Declared async void, so the caller cannot observe exceptions; they are caught and logged
        /// here instead.
        /// </summary>
        private async static void AddEvent(bool status)
        {
            try
            {
                if (_addData == null)
                {
                    _addData = new AddData();
                }
                // CTS held maps to event type 3 and released maps to 4.
                int eventTypeId = status ? 3 : 4;
                EventModel eventModel = new EventModel();
                eventModel.EventTypeID = eventTypeId;
                await _addData.EventAsync(eventModel);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddEvent", "Error", ex.Message);
            }
        }

    }
}
