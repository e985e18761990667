/*
 * What the device tells the practice server about itself on each login (MOBILE.MSL.AUTH).
 */
namespace MSLService
{
	/// <summary>
	/// Holds the device facts as settable properties, with no checks on any of them.
	/// </summary>
	public class MobileDeviceData
	{
		/// <summary>
		/// Copies the eight arguments into the properties in order and checks none of them, so null
		/// strings or negative sizes are kept as passed; height comes before width.
		/// </summary>
		public MobileDeviceData(string osVersion, int heightDp, int widthDp, long totalMem, string model, string deviceId, string platform, string appVersion)
		{
			OsVersion = osVersion;
			HeightDp = heightDp;
			WidthDp = widthDp;
			TotalMem = totalMem;
			Model = model;
			DeviceId = deviceId;
			Platform = platform;
			AppVersion = appVersion;
		}

		public string OsVersion { get; set; }
		public int HeightDp { get; set; }
		public int WidthDp { get; set; }
		public long TotalMem { get; set; }
		public string Model { get; set; }
		public string DeviceId { get; set; }
		public string Platform { get; set; }
		public string AppVersion { get; set; }
	}
}
