/*
 * Maps OEM codes to display names and minimum version thresholds that gate TdDevice features. Both
 * tables hold the same single entry, so switching ManufacturingMode selects an identical entry.
 */
using System.Collections.Generic;

namespace PELBEVAN.TD
{
	public class VersionInfo
	{
		public string Name { get; set; }
		public string ShortName { get; set; }
		public OemCode OemCode { get; set; }
		public TdVersion MinimumVersion { get; set; }
		public TdVersion MinimumVersionForCpldUpdate { get; set; }
		public TdVersion MinimumVersionForManufacturer { get; set; }
	}


	internal static class TdVersionDefinition
	{
		static internal readonly VersionInfo ForAvionics = new VersionInfo
		{
			Name = "FG-500 Portable",
			ShortName = "FG-500",
			OemCode = OemCode.Avionics,
			MinimumVersion = new TdVersion( 7, 0 ),
			MinimumVersionForCpldUpdate = new TdVersion( 7, 0 ),
			MinimumVersionForManufacturer = new TdVersion( 0, 70 ),
		};

		/// <summary>
		/// A code missing from a table makes TdDevice.VersionInfo return null and its availability
		/// flags false.
		/// </summary>
		static public readonly Dictionary<OemCode, VersionInfo> Table = new Dictionary<OemCode, VersionInfo>
				{
					{ OemCode.Avionics, ForAvionics },
				};

		static public readonly Dictionary<OemCode, VersionInfo> TableForManufacturing = new Dictionary<OemCode, VersionInfo>
				{
					{ OemCode.Avionics, ForAvionics },
				};
	}
}
