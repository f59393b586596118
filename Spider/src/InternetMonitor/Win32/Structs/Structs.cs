using System;
using System.Runtime.InteropServices;

namespace InternetMonitor.Win32.Structs
{
	/// <summary>
	/// INTERNET_CONNECTED_INFO of wininet.h. A class, so InternetSetOption gets a pointer to it
	/// (lpBuffer) when passed as it is declared.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class INTERNET_CONNECTED_INFO
	{
		public int dwConnectedState;
		public int dwFlags;
	}

	/// <summary>
	/// RAS_STATS of ras.h; dwSize must hold the size (60) before RasGetConnectionStatistics.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class RasStats
	{
		public int dwSize = Marshal.SizeOf(typeof(RasStats));
		public int dwBytesXmited;
		public int dwBytesRcved;
		public int dwFramesXmited;
		public int dwFramesRcved;
		public int dwCrcErr;
		public int dwTimeoutErr;
		public int dwAlignmentErr;
		public int dwHardwareOverrunErr;
		public int dwFramingErr;
		public int dwBufferOverrunErr;
		public int dwCompressionRatioIn;
		public int dwCompressionRatioOut;
		public int dwBps;
		public int dwConnectDuration;
	}

	/// <summary>
	/// RASENTRYNAME of ras.h (RAS_MaxEntryName + 1 characters); the character set follows
	/// RasEnumEntries' CharSet.Auto.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct RasEntryName
	{
		public int dwSize;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
		public string szEntryName;
	}

	/// <summary>
	/// RASCONN of ras.h in its ANSI layout, as RasEnumConnectionsA fills it: entry name, device
	/// type and device name of RAS_MaxEntryName, RAS_MaxDeviceType and RAS_MaxDeviceName + 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct RASCONN
	{
		public int dwSize;
		public int hrasconn;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
		public string szEntryName;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
		public string szDeviceType;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
		public string szDeviceName;
	}
}
