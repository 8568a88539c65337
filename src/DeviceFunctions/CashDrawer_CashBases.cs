/*
 * Drives a cash drawer attached to an Epson POS device from that device's recurring task event:
 * each tick that has work either sends the open command or polls the drawer status. A poll sends a
 * query under the device's send-and-receive lock, then waits for HandleMessage to copy the reply
 * and signal the device's reset event. Polling is on from construction and again after each open,
 * and it stops once a reading says Closed.
 */
using System;
using GaldaRex.Gpl;
using GaldaRex.Gpl.Logging;
using GaldaRex.Hardware.Devices;
using GaldaRex.Model;
using static GaldaRex.Model.PosFunctionConfig;

namespace GaldaRex.Hardware.DeviceFunctions
{
	internal class CashDrawer_CashBases : CashDrawer
	{
		private bool _sending;

		private byte[] _lastReceivedMessage;

		public CashDrawer_CashBases(Device parent, PosFunctionConfig.PosFunctionEnum posFunction, int index, bool simulation)
			: base(parent, posFunction, index, simulation)
		{
			((Device_EpsonPos)parent).RunEpsonPosDeviceTasks += CashDrawer_CashBases_RunEpsonPosDeviceTasks;
			// Starting with polling on makes the first tick read the current drawer state.
			_checkDrawerStatus = true;
		}

		private void CashDrawer_CashBases_RunEpsonPosDeviceTasks()
		{
			bool isOpen = base.Device.DataPort.IsOpen;
			try
			{
				if (!_openDrawer && !_checkDrawerStatus)
				{
					return;
				}
				// The port is opened only if it was closed, and the finally block closes it again
				// only in that case, so the port is left as it was found.
				if (!isOpen)
				{
					base.Device.DataPort.Open(true);
				}
				if (!base.Device.DataPort.IsConnected)
				{
					return;
				}
				SelectPeripheralDevice();
				// An open request wins over polling; the status is first re-read on the next tick.
				if (_openDrawer)
				{
					doOpenDrawer();
					_openDrawer = false;
					_checkDrawerStatus = true;
					return;
				}
				doCheckDrawerStatus();
				lock (_LockObject)
				{
					if (base.Status == CashDrawerStatusEnum.Closed)
					{
						_checkDrawerStatus = false;
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (!isOpen)
				{
					base.Device.DataPort.Close();
				}
			}
		}

		private void doOpenDrawer()
		{
			base.Device.Send(new byte[5]
			{
				27,
				112,
				0,
				25,
				100
			});
		}

		private void doCheckDrawerStatus()
		{
			try
			{
				bool received;
				lock (((Device_EpsonPos)_parent)._sendAndReceiveLock)
				{
					// _sending makes HandleMessage ignore replies that arrive outside this window,
					// and holding the lock across send and wait keeps other code that takes the
					// same lock from sending until the wait ends.
					_sending = true;
					DebugLog.LogDebug("----- checking DRAWER status");
					base.Device.Send(new byte[3]
					{
						16,
						4,
						1
					});
					received = ((Device_EpsonPos)_parent)._ResetEvent.WaitOne(1000);
					_sending = false;
				}
				// Undefined is not Closed, so polling continues after a timeout or an exception.
				if (!received)
				{
					DebugLog.LogError("Timeout while trying to retrieve the cash drawer status: function - Device.Send(new byte[] { 0x10, 0x04, 0x01 });");
					base.Status = CashDrawerStatusEnum.Undefined;
				}
				else if (_lastReceivedMessage.Length != 0)
				{
					DebugLog.LogDebug("----- handling DRAWER status");
					if (_lastReceivedMessage[0] == 18)
					{
						lock (_LockObject)
						{
							base.Status = CashDrawerStatusEnum.Open;
						}
					}
					else
					{
						lock (_LockObject)
						{
							base.Status = CashDrawerStatusEnum.Closed;
						}
					}
				}
				else
				{
					DebugLog.LogDebug("----- !!!!NOT!!!!! handling DRAWER status");
				}
			}
			catch (Exception ex)
			{
				DebugLog.LogError("Exception while retrieving cash drawer status: " + ex.Message + ", InnerException: " + ex.InnerException?.Message);
				base.Status = CashDrawerStatusEnum.Undefined;
			}
		}

		public override void HandleMessage(byte[] message)
		{
			if (!_sending)
			{
				return;
			}
			DebugLog.LogInfo("CashDrawer_CashBases.HandleMessage - " + StringHelper.GetHexStringFromBytes(message, " ", ""));
			_lastReceivedMessage = new byte[message.Length];
			message.CopyTo(_lastReceivedMessage, 0);
			((Device_EpsonPos)_parent)._ResetEvent.Set();
		}

		private void SelectPeripheralDevice()
		{
			base.Device.Send(new byte[3]
			{
				27,
				61,
				1
			});
		}
	}
}
