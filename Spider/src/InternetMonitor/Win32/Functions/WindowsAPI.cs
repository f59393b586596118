/*
 * Declares platform-invoke bindings for WinINet dialing and connection state, RAS connection
 * enumeration, notification and statistics, and kernel32 event and wait calls, as static externs
 * with no managed logic. Handles and window handles travel as plain int values, so callers pass
 * and store them as int. A connection id from InternetDial feeds InternetHangUp. A CreateEvent
 * handle can be registered with RasConnectionNotification and then waited on with
 * WaitForSingleObject or WaitForMultipleObjects.
 */
using System;
using System.Windows.Forms;



using System.Runtime.InteropServices; //declaration of Win32 API calls

//required for INTERNET_CONNECTED_INFO
using InternetMonitor.Win32.Structs;
//required for INTERNET_DIAL
using InternetMonitor.Win32.Enums;

namespace InternetMonitor.Win32.Functions
{
	public class WindowsAPI
	{

		/// <summary>
		/// Timeout for the wait functions meaning wait with no limit; it is every bit set in a
		/// 32-bit unsigned value.
		/// </summary>
		public const UInt32 INFINITE = 0xFFFFFFFF; 
			
		/// <summary>
		/// With CharSet.Auto and ExactSpelling false, the runtime chooses the ANSI or Unicode
		/// export by name and marshals strings to match.
		/// </summary>
		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int InternetDial(int hwndParent,
			string lpszConnectoid,
			INTERNET_DIAL dwFlags,
			out int lpdwConnection,
			int dwReserved);

		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool InternetGetConnectedStateEx(out int lpdwFlags,
			string lpszConnectionName,
			int dwNameLen,
			int dwReserved);

		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int InternetHangUp(int dwConnection,
			int dwReserved);


		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool InternetAutodial(INTERNET_AUTODIAL dwFlags,
			int hwndParent);

		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool InternetAutodialHangup(int dwReserved);


		/// <summary>
		/// Bound explicitly to the ANSI export instead of letting the runtime choose between the
		/// two.
		/// </summary>
		[DllImport("Wininet.dll", EntryPoint = "InternetSetOptionA", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int InternetSetOption(int hInternet,
			int dwOption,
			INTERNET_CONNECTED_INFO lpBuffer,
			int dwBufferLength);

		[DllImport("Wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool InternetGoOnline(
			string lpszURL,
			int hwndParent,
			int dwReserved);


		[DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int CreateEvent(int lpEventAttributes,
			bool bManualReset,
			bool bInitialState,
			string lpName);

		[DllImport("Rasapi32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int RasConnectionNotification(
			int hrasconn,
			int hEvent,
			RASCN_FLAGS dwFlags); 

		[DllImport("Rasapi32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int RasGetConnectionStatistics(
			int hRasConn,
			[In, Out]RasStats lpStatistics);


		/// <summary>
		/// lpcb carries the buffer size in bytes on input and the needed size on output, and
		/// lpcEntries returns how many entries were written, so callers size the array before the
		/// call.
		/// </summary>
		[DllImport("Rasapi32.dll", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int RasEnumEntries(string reserved,
			string lpszPhonebook,
			[In, Out]RasEntryName[] lprasentryname,
			ref int lpcb,
			out int lpcEntries);

		/// <summary>
		/// Fixed to the ANSI export and declared with SetLastError, so Marshal.GetLastWin32Error
		/// can be read after a failed call.
		/// </summary>
		[DllImport("Rasapi32.dll", EntryPoint = "RasEnumConnectionsA", SetLastError=true)]
		public static extern int RasEnumConnections(
			[In, Out] RASCONN[] lprasconn,
			ref int lpcb,
			ref int lpcConnections
			);

		[DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int WaitForMultipleObjects(int nCount,
			int[] lpHandles,
			bool bWaitAll,
			uint dwMilliseconds);
		
		[DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern int WaitForSingleObject(int lpHandle,
			uint dwMilliseconds);

		[DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool ResetEvent(IntPtr hEvent);

		[DllImport("kernel32", CharSet = CharSet.Auto, ExactSpelling = false)]
		public static extern bool CloseHandle(int hObject);

	}

}
