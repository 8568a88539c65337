/*
 * Drives a 20-by-2 line display on an Epson POS device. _Show and _Clear only store the text under
 * a lock and mark a refresh. The device's RunEpsonPosDeviceTasks event then opens the data port if
 * needed, selects the display and runs the one-time init sequence. It sends the stored lines as
 * one padded byte block. Text shown between two runs replaces the earlier text, so only the latest
 * reaches the display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
    /// <summary>
    /// Line Display for Epson DM-D110
    /// </summary>
    public class LineDisplay_Epson : LineDisplay
    {
        /// <summary>
        /// Set by _Show and _Clear; the task handler clears it just before it reads the text.
        /// </summary>
        bool _displayRefreshNeeded;
        /// <summary>
        /// The full init sequence in InitDisplay is sent once per instance; later refreshes send
        /// only its first byte.
        /// </summary>
        bool _initialized = false;
        // needed for thread synchronization
        private object _lock = new object();

        private List<string> _displayTextList = new List<string>();

        /// <summary>
        /// Casting Device to Device_EpsonPos throws InvalidCastException for any other device type,
        /// so this function can only be built on that device.
        /// </summary>
        public LineDisplay_Epson(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
            : base(parent, posFunction, index, simulation)
        {
            ((Device_EpsonPos)Device).RunEpsonPosDeviceTasks += LineDisplay_Epson_RunEpsonPosDeviceTasks;
        }

        /// <summary>
        /// Runs on each device task event. The port is opened even when nothing needs sending. No
        /// bytes are sent unless the port reports connected, which leaves the refresh flag set so
        /// the next run tries again.
        /// </summary>
        private void LineDisplay_Epson_RunEpsonPosDeviceTasks()
        {
            if (!this.Device.DataPort.IsOpen)
                this.Device.DataPort.Open(true);

            if (_displayRefreshNeeded)
            {
                if (!this.Device.DataPort.IsOpen)
                    this.Device.DataPort.Open(true);

                if (this.Device.DataPort.IsConnected)
                {
                    SelectPeripheralDevice();
                    InitDisplay();

                    byte[] newDisplayValue = null;
                    lock (_lock)
                    {
                        _displayRefreshNeeded = false; // before the text is read: a text shown meanwhile sets it again and is sent on the next run

                        if (_displayTextList.Count() == 0)
                        {
                            newDisplayValue = new byte[] { 0x0C }; //clear display
                        }
                        else
                        {
                            // A single line is made into two. Text longer than DisplayWidth is
                            // word-wrapped and the stored list is replaced by the first two
                            // wrapped lines; shorter text gets a blank second line.
                            if (_displayTextList.Count() == 1)
                            {
                                if (_displayTextList[0].Length > this.DisplayWidth)
                                {
                                    //split first line
                                    var splittedText = StringHelper.WordWrap(_displayTextList[0], this.DisplayWidth);
                                    _displayTextList.Clear();
                                    _displayTextList.Add(splittedText[0]);
                                    _displayTextList.Add(splittedText[1]);
                                }
                                else
                                    _displayTextList.Add(string.Empty.PadRight(20, ' '));
                            }

                            // Each line is padded to 20 characters and all are joined. Example:
                            // ["Total", "12.50"] becomes "Total" plus 15 spaces, then "12.50" plus
                            // 15 spaces, 40 characters in all; lines over 20 characters are not
                            // cut here.
                            newDisplayValue = GetBytes(String.Join("", _displayTextList.Select(l => l.PadRight(20, ' ')).ToList()));
                        }
                    }

                    if (newDisplayValue != null)
                        this.Device.Send(newDisplayValue);
                }
            }
        }

        private void InitDisplay()
        {
            this.Device.Send(new byte[] { 0x0B });

            if (_initialized)
                return;
            _initialized = true;

            // Escape sequence + '@', initialize display
            this.Device.Send(new byte[] { 0x1B, 0x40 });

            //n1 Cursor display: no(0)/symbol (1) / blink (2)
            this.Device.Send(new byte[] { 0x1F, 0x43, 0x00 });
            //n2 Lateral symbol flashing regardless of cursor display:
            //no(0) / 4 keys (1) / 10 keys (2)                                      
            this.Device.Send(new byte[] { 0x1F, 0x45, 0x00 });
            this.Device.Send(new byte[] { 0x1B, 0x74, 0x10 });
        }

        /// <summary>
        /// Null entries are stored as empty strings; the refresh flag is set after the lock is
        /// released.
        /// </summary>
        protected override void _Show(string[] lines)
        {
            lock (_lock)
            {
                _displayTextList.Clear();
                _displayTextList.AddRange(lines.Select(l => l == null ? string.Empty : l));
            }
            _displayRefreshNeeded = true;
        }

        /// <summary>
        /// An empty list makes the next refresh send the 0x0C clear byte.
        /// </summary>
        protected override void _Clear()
        {
            lock (_lock)
            {
                _displayTextList.Clear();
            }
            _displayRefreshNeeded = true;
        }

        /// <summary>
        /// Sent before InitDisplay on every refresh.
        /// </summary>
        private void SelectPeripheralDevice()
        {
            this.Device.Send(new byte[] { 0x1B, 0x3D, 0x02 });
        }

        public override int DisplayWidth { get { return 20; } }

        public override int NumberOfLines { get { return 2; } }
    }
}
