/*
 * Wraps one connected device behind a TdCommandExecuter, turning typed properties into command
 * exchanges. Construction first forces BCC mode, then reads model, unit ID, version, OEM code and
 * USB serial; a failure in any step except the version read throws out of the constructor.
 * Settable identifiers are validated, written, then read back. Version-gated flags look up the OEM
 * code in TdVersionDefinition, and firmware and CPLD version strings become known only after
 * switching into vendor mode.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using PELBEVAN.IO.Ports;
using PELBEVAN.IO.Ports.UsbExpress;

namespace PELBEVAN.TD
{
	public class TdDevice : ITdDevice
	{
		/// <summary>
		/// Initialised from the constant below; const values are fixed at compile time, so
		/// declaring the constant after this field is harmless.
		/// </summary>
		public static readonly Guid DeviceInterfaceGuid = new Guid( DeviceInterfaceGuidString );
		private const string DeviceInterfaceGuidString = "{3C5E1462-5695-4e18-876B-F3F3D08AAF18}";


		public TdDevice( ISerialPort comPort )
		{
			this.CommandExecuter = new TdCommandExecuter( comPort );

			// Usb stays null for ports that are not a UsbExpressCommunicator.
			var usbExpress = this.CommandExecuter.ComDevice as UsbExpressCommunicator;
			if ( usbExpress != null )
			{
				this.Usb = usbExpress.RawDevice;
			}

			this.ForciblyBccMode();

			this.GetBasicInfos();
		}


		public override string ToString()
		{
			return this.DisplayName;
		}

		/// <summary>
		/// Two devices are equal when they have the same runtime type and the same USB serial
		/// number, whatever their model or unit ID.
		/// </summary>
		public override bool Equals( object obj )
		{
			if ( obj == null || obj.GetType() != this.GetType() )
			{
				return false;
			}

			var other = obj as TdDevice;

			return this.UsbSerial == other.UsbSerial;
		}


		/// <summary>
		/// Consistent with Equals, since equal serials parse to the same number. Serials that are
		/// not a valid Int32, such as ones containing letters, all hash to 0.
		/// </summary>
		public override int GetHashCode()
		{
			int returnValue;
			if ( !Int32.TryParse( this.UsbSerial, out returnValue ) )
			{
				return 0;
			}

			return returnValue;
		}


		public UsbExpressDevice Usb { get; private set; }
		public string UsbSerial { get; private set; }


		private void ForciblyBccMode()
		{
			this.CommandExecuter.Execute( CommandId.ForceChangeBcc, "1" );
		}

		private void GetBasicInfos()
		{
			this.GetModel();
			this.GetUnitId();
			this.GetVersion();
			this.GetOemCode();
			this.UsbSerial = this.Usb.SerialNumber;
		}

		public int ReadTimeout
		{
			get { return this.CommandExecuter.ComDevice.ReadTimeout; }
			set { this.CommandExecuter.ComDevice.ReadTimeout = value; }
		}

		public TdCommandExecuter CommandExecuter { get; private set; }

		public string Model { get; private set; }

		public Version Version { get; private set; }

		public OemCode OemCode { get; private set; }

		public string ProductSerial
		{
			get { return this.productSerial; }
			set
			{
				// Validation runs before any command, so an invalid value throws ArgumentException
				// without touching the device.
				if ( !ValidateProcuctSerial( value ) )
				{
					throw new ArgumentException();
				}

				this.SetProductSerial( value );
				// Re-reads from the device so the cached field holds what the device actually
				// stored rather than the value passed in.
				this.GetProductSerial();
			}
		}

		[Obsolete]
		private string productSerial;
		private const int ProductSerialLength = 7;

		static private readonly string ProductSerialLetter = "XYZ";

		/// <summary>
		/// Accepts exactly seven characters, all numeric except the third, which may also be one of
		/// the letters in ProductSerialLetter. For example, "12X4567" passes, while "12A4567" and
		/// "123456" fail. Char.IsNumber also accepts non-ASCII numeric characters.
		/// </summary>
		[Obsolete]
		static public bool ValidateProcuctSerial( String productSerial )
		{
			if ( String.IsNullOrWhiteSpace( productSerial ) )
			{
				return false;
			}
			else if ( productSerial.Length != ProductSerialLength )
			{
				return false;
			}
			else
			{
				for ( var i = 0; i < productSerial.Length; i++ )
				{
					var c = productSerial[ i ];
					if ( i == 2 )
					{
						if ( !( Char.IsNumber( c ) || ProductSerialLetter.Contains( c ) ) )
						{
							return false;	
						}
					}
					else
					{
						if ( !Char.IsNumber( c ) )
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		public string UnitId
		{
			get { return this.unitId; }
			set
			{
				if ( !ValidateUnitId( value ) )
				{
					throw new ArgumentException();
				}

				this.SetUnitId( value );
				// Read back after writing, as with ProductSerial.
				this.GetUnitId();
			}
		}

		private string unitId;
		private const int UnitIdLength = 8;

		/// <summary>
		/// Accepts exactly eight numeric characters, e.g. "00012345"; leading zeros survive because
		/// the value stays a string.
		/// </summary>
		static public bool ValidateUnitId( String unitId )
		{
			if ( String.IsNullOrWhiteSpace( unitId ) )
			{
				return false;
			}
			else if ( unitId.Length != UnitIdLength )
			{
				return false;
			}
			else
			{
				for ( var i = 0; i < unitId.Length; i++ )
				{
					var c = unitId[ i ];
					if ( !Char.IsNumber( c ) )
					{
						return false;
					}
				}
			}

			return true;
		}

		public string FirmwareVersionString { get; private set; }

		public string CpldVersionString { get; private set; }

		public TdVersion VersionOfFirmware
		{
			get { return TdVersion.ParseByDetailVersion( this.FirmwareVersionString ); }
		}

		public TdVersion VersionOfCpld
		{
			get { return TdVersion.Parse( this.CpldVersionString ); }
		}

		public string DisplayName
		{
			get
			{
				// For example, model "M1" with unit ID "00012345" gives "M1 (00012345)".
				return string.Format( "{0} ({1})", this.Model, this.UnitId );
			}
		}

		public string ShortName
		{
			get
			{
				VersionInfo versionInfo;
				// Always uses the normal table, even when ManufacturingMode selects the
				// manufacturing table for VersionInfo; unknown codes fall back to "device".
				if ( !TdVersionDefinition.Table.TryGetValue( this.OemCode, out versionInfo ) )
				{
					return "device";
				}

				return versionInfo.ShortName;
			}
		}


		private const int DelayAfterGetAllMemo = 1000;

		private bool vendorMode;


		static public IEnumerable<TdDevice> Devices
		{
			get
			{
				return TdDeviceEnumerator.Enumerate();
			}
		}



		private void GetModel()
		{
			this.Model = this.CommandExecuter.Execute( CommandId.Model ).DataString;
		}

		private void GetVersion()
		{
			try
			{
				// The reply is split on dots. A three-digit part after the first dot is read as
				// two minor digits plus one revision digit, so "7.012" becomes "7.01.2", which
				// Version.Parse turns into 7.1.2, while "7.5" stays 7.5.
				var version = this.CommandExecuter.Execute( CommandId.Version ).DataString.Split( '.' );
				var major = version[ 0 ];
				string minor, revision, versionString;

				if ( version[ 1 ].Length == 3 )
				{
					minor = version[ 1 ].Substring( 0, 2 );
					revision = version[ 1 ].Substring( 2, 1 );
					versionString = string.Format( "{0}.{1}.{2}", major, minor, revision );
				}
				else
				{
					minor = version[ 1 ];
					versionString = string.Format( "{0}.{1}", major, minor );
				}

				this.Version = Version.Parse( versionString );
			}
			catch ( Exception e )
			{
				// A malformed reply, such as one with no dot or with non-numeric parts, leaves
				// Version at 0.0 instead of failing construction.
				Trace.WriteLine( e.Message );
				this.Version = new Version();
			}
		}

		private void GetOemCode()
		{
			var code = this.CommandExecuter.Execute( CommandId.OemCode ).DataString;
			// Parsed as a decimal number; a non-numeric or out-of-range reply throws, which aborts
			// the constructor.
			this.OemCode = (OemCode)UInt16.Parse( code );
		}

		[Obsolete]
		private void GetProductSerial()
		{
			this.productSerial = this.CommandExecuter.Execute( CommandId.ProductSerial ).DataString;
		}

		[Obsolete]
		private void SetProductSerial( String productSerial )
		{
			this.CommandExecuter.Execute( CommandId.ProductSerial, productSerial );
		}

		private void GetUnitId()
		{
			this.unitId = this.CommandExecuter.Execute( CommandId.UnitId ).DataString;
		}

		private void SetUnitId( String unitId )
		{
			this.CommandExecuter.Execute( CommandId.UnitId, unitId );
		}

		public bool VendorMode
		{
			get
			{
				return this.vendorMode;
			}

			set
			{
				// Leaving vendor mode is not supported; only true is accepted.
				if ( !value )
				{
					throw new NotSupportedException();
				}

				this.EnterToVendorMode();

				// Set only after the mode command and both version reads succeed, so a failure
				// leaves the flag unchanged.
				this.vendorMode = value;
			}
		}

		static private readonly TimeSpan DownloadLoopDelay = TimeSpan.FromMilliseconds( 1000d );

		private void EnterToVendorMode()
		{
			this.CommandExecuter.Execute( CommandId.VendorMode, "1" );

			// These reads are the only place FirmwareVersionString and CpldVersionString are
			// filled, so VersionOfFirmware and VersionOfCpld have no string to parse until vendor
			// mode has been entered.
			this.FirmwareVersionString = this.CommandExecuter.Execute( CommandId.VendFirmVer ).DataString;
			this.CpldVersionString = this.CommandExecuter.Execute( CommandId.VendPldVer ).DataString;
		}

		private void ThrowIfNotInVendorMode()
		{
			if ( !this.VendorMode )
			{
				throw new InvalidOperationException();
			}
		}

		public IReadOnlyList<YModemData> GetAllMemoDatas( IProgress<XModemProgressInfo> iProgress )
		{
			// The command starts a file transfer that RecieveFileToStream collects. The caller's
			// thread stays blocked for the whole transfer plus the one-second pause after it.
			this.CommandExecuter.Execute( CommandId.GetAllMemo );
			var responses = this.CommandExecuter.RecieveFileToStream( CancellationToken.None, iProgress );
			Thread.Sleep( DelayAfterGetAllMemo );
			return responses;
		}

		public void DownloadLoopTest( IProgress<double> iProgress )
		{
			// Scales the transfer percentage to a 0 to 1 fraction, so 40 becomes 0.4. Progress<T>
			// posts each report to the synchronization context captured here.
			var xmodemProgress = new Progress<XModemProgressInfo>( x =>
			{
				Trace.WriteLine( string.Format( "Progress:{0}%", x.Parcent ) );
				iProgress.Report( x.Parcent / 100d );
			} );

			// The loop has no exit; it repeats request, receive and a one-second pause until a
			// call throws.
			while ( true )
			{
				this.CommandExecuter.Execute( CommandId.TestYmodemDownload );
				this.CommandExecuter.RecieveFileToStream( CancellationToken.None, xmodemProgress );
				Thread.Sleep( DownloadLoopDelay );
			}
		}

		static private readonly string RtcDayTimeFormat = "yyMMddHHmmss";
		static private readonly string DebugRtcDayTimeFormat = "yyyy/MM/dd HH:mm:ss.fff";

		private void SetRtcDayTime( DateTime dateTime )
		{
			// Rebuilds the time without milliseconds, then rounds half up to the nearest second.
			// For example, 23:59:59.700 becomes 00:00:00 of the next day through DateTime
			// addition. The rebuilt value has DateTimeKind.Unspecified.
			var roundedTime = new DateTime( dateTime.Year, dateTime.Month, dateTime.Day,
				dateTime.Hour, dateTime.Minute, dateTime.Second );

			if ( 500 <= dateTime.Millisecond )
			{
				roundedTime += TimeSpan.FromSeconds( 1d );
			}

			// yyMMddHHmmss gives twelve digits with a two-digit year, the same format
			// GetRtcDayTime parses back.
			var roundedTimeString = roundedTime.ToString( RtcDayTimeFormat );

			this.CommandExecuter.Execute( CommandId.RtcDayTime, roundedTimeString );
		}

		private DateTime GetRtcDayTime()
		{
			return DateTime.ParseExact( this.CommandExecuter.Execute( CommandId.RtcDayTime ).DataString, RtcDayTimeFormat, null );
		}

		public DateTime RtcDayTime
		{
			get { return this.GetRtcDayTime(); }
			set { this.SetRtcDayTime( value ); }
		}

		/// <summary>
		/// Static, so switching it changes the VersionInfo lookup for every TdDevice instance at
		/// once.
		/// </summary>
		static public bool ManufacturingMode { get; set; }

		public VersionInfo VersionInfo
		{
			get
			{
				VersionInfo versionInfo;

				// Recomputed on each access; the availability properties below call it twice, once
				// through IsUnknown.
				bool result = ManufacturingMode ?
					TdVersionDefinition.TableForManufacturing.TryGetValue( this.OemCode, out versionInfo ) :
					TdVersionDefinition.Table.TryGetValue( this.OemCode, out versionInfo );

				if ( !result )
				{
					Trace.WriteLine( string.Format( "Unknown oem code : {0}", this.OemCode ) );
					return null;
				}

				return versionInfo;
			}
		}

		public bool IsUnknown
		{
			get { return this.VersionInfo == null; }
		}

		public bool IsAvailable
		{
			get
			{
				if ( this.IsUnknown )
				{
					return false;
				}
				// Compares the configured minimum with the Version read at construction, wrapped
				// as a TdVersion. IsCpldUpdateAvailable and IsManufacturerAvailable follow the
				// same pattern with their own thresholds.
				return this.VersionInfo.MinimumVersion <= new TdVersion( this.Version );
			}
		}

		public bool IsCpldUpdateAvailable
		{
			get
			{
				if ( this.IsUnknown )
				{
					return false;
				}
				return this.VersionInfo.MinimumVersionForCpldUpdate <= new TdVersion( this.Version );
			}
		}

		public bool IsManufacturerAvailable
		{
			get
			{
				if ( this.IsUnknown )
				{
					return false;
				}
				return this.VersionInfo.MinimumVersionForManufacturer <= new TdVersion( this.Version );
			}
		}


		public bool OemChange
		{
			get { return this.oemChange; }
			set
			{
				// Only a local flag changes and no command is sent, but the device must already be
				// in vendor mode.
				this.ThrowIfNotInVendorMode();

				this.oemChange = value;
			}
		}

		private bool oemChange;

		public bool KeyLock
		{
			// Each get and set is a separate command round trip; no value is cached.
			get { return this.CommandExecuter.GetBoolValue( CommandId.KeyLock ); }
			set { this.CommandExecuter.SetBoolValue( CommandId.KeyLock, value ); }
		}

		public bool BodyLock
		{
			get { return this.CommandExecuter.GetBoolValue( CommandId.BodyLock ); }
			set { this.CommandExecuter.SetBoolValue( CommandId.BodyLock, value ); }
		}
	}
}
