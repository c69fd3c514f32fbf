/*
 * Finds USB ports and turns each into a TdDevice, optionally keeping only ports whose raw device
 * has the expected vendor and product IDs. Ports whose device construction throws are traced and
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PELBEVAN.IO.Ports;
using PELBEVAN.IO.Ports.UsbExpress;

namespace PELBEVAN.TD
{
	public static class TdDeviceEnumerator
	{
		private const int TargetVid = 0x0644;
		private const int TargetPid = 0xE003;


		public static IEnumerable<TdDevice> EnumerateIndiscriminately()
		{
			return Enumerate( UsbExpressCommunicator.EnumDevices() );
		}

		public static IEnumerable<TdDevice> Enumerate()
		{
			return Enumerate( UsbExpressCommunicator.EnumDevices().Where( IsPelbevanTdDevice ) );
		}

		private static IEnumerable<TdDevice> Enumerate( IEnumerable<ISerialPort> ports )
		{
			foreach ( var serialPort in ports )
			{
				TdDevice td;
				// The try wraps only construction because C# forbids yield return inside a try
				// block that has a catch clause.
				try
				{
					td = new TdDevice( serialPort );
				}
				catch ( Exception e )
				{
					Trace.WriteLine( e.Message );
					continue;
				}
				yield return td;
			}
		}

		static internal bool IsPelbevanTdDevice( ISerialPort serialPort )
		{
			var usbExpress = serialPort as UsbExpressCommunicator;
			var device = usbExpress == null ? null : usbExpress.RawDevice;
			// A null device makes both comparisons false, so ports that are not a
			// UsbExpressCommunicator are rejected.
			return device?.Vid == TargetVid && device?.Pid == TargetPid;
		}
	}
}
