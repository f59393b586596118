using System;

namespace InternetMonitor.Win32.Enums
{
	/// <summary>
	/// dwFlags of InternetDial (wininet.h).
	/// </summary>
	[Flags]
	public enum INTERNET_DIAL
	{
		INTERNET_AUTODIAL_FORCE_ONLINE = 0x1,
		INTERNET_AUTODIAL_FORCE_UNATTENDED = 0x2,
		INTERNET_DIAL_FORCE_PROMPT = 0x2000,
		INTERNET_DIAL_SHOW_OFFLINE = 0x4000,
		INTERNET_DIAL_UNATTENDED = 0x8000
	}

	/// <summary>
	/// dwFlags of InternetAutodial (wininet.h).
	/// </summary>
	[Flags]
	public enum INTERNET_AUTODIAL
	{
		INTERNET_AUTODIAL_FORCE_ONLINE = 0x1,
		INTERNET_AUTODIAL_FORCE_UNATTENDED = 0x2,
		INTERNET_AUTODIAL_FAILIFSECURITYCHECK = 0x4,
		INTERNET_AUTODIAL_OVERRIDE_NET_PRESENT = 0x8
	}

	/// <summary>
	/// dwFlags of RasConnectionNotification (ras.h).
	/// </summary>
	[Flags]
	public enum RASCN_FLAGS
	{
		RASCN_Connection = 0x1,
		RASCN_Disconnection = 0x2,
		RASCN_BandwidthAdded = 0x4,
		RASCN_BandwidthRemoved = 0x8
	}
}
