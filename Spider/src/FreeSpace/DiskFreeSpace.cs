namespace FreeSpace
{
	/// <summary>
	/// <para>This object returns information about the free space
	/// and total space on a disk device.</para>
	/// <para>This free object is to be instantiated and passed the name of a drive root for
	/// example, <b>"C:\\"</b>.  If an empty string is passed, the <b>Success</b> property will be <b>False</b>
	/// and all values returned will be zero.</para>
	/// <para>Be sure that the string you pass ends in a backslash
	/// or else the call fails and you'll get all zero's again.</para>
	/// <para>To use, create one of these things and poke the public properties as discussed.
	/// Don't forget to check the Success property before you try to use the values.</para>
	/// </summary>
	public class DiskFreeSpace
	{
		// local values
		private long lTotalBytes = 0;
		private long lFreeBytes = 0;
		private float fTotalKB = 0;
		private float fFreeKB = 0;
		private float fTotalMB = 0;
		private float fFreeMB = 0;
		private float fTotalGB = 0;
		private float fFreeGB = 0;
		/// <summary>
		/// Stays false unless the API call runs and reports success. Callers must check it before
		/// trusting any size value.
		/// </summary>
		private bool bSuccess = false;

		/// <summary>Returns the total bytes on the disk.</summary>
		public long TotalBytes
		{
			get
			{
				return lTotalBytes;
			}
		}

		/// <summary>Returns the number of free bytes on the disk.</summary>
		public long FreeBytes
		{
			get
			{
				return lFreeBytes;
			}
		}

		/// <summary>Gets the total number of kilobytes.</summary>
		public float TotalKB
		{
			get
			{
				return fTotalKB;
			}
		}

		/// <summary>Gets the total number of free kilobytes.</summary>
		public float FreeKB
		{
			get
			{
				return fFreeKB;
			}
		}

		/// <summary>Gets the total amount of megabytes.</summary>
		public float TotalMB
		{
			get
			{
				return fTotalMB;
			}
		}

		/// <summary>Gets the total amount of free megabytes.</summary>
		public float FreeMB
		{
			get
			{
				return fFreeMB;
			}
		}

		/// <summary>Gets the total number of gigabytes.</summary>
		public float TotalGB
		{
			get
			{
				return fTotalGB;
			}
		}

		/// <summary>Gets the total number of free gigabytes.</summary>
		public float FreeGB
		{
			get
			{
				return fFreeGB;
			}
		}

		/// <summary>Returns information about the success of the class. Returns
		/// <b>True</b> if the API calls were successful.</summary>
		public bool Success
		{
			get
			{
				return bSuccess;
			}
		}

		/// <summary>
		/// This class encapsulates the windows API DLLIMPORTs for disk free space.
		/// </summary>
		private class WindowsAPI
		{
			/// <summary>
			/// <para>Returns the amount of free space on a device (drive).  Specify the
			/// name of the drive you would like to know about WITH a terminating BackSlash.  For
			/// example, <b>"C:\"</b>.</para>
			/// </summary>
			/// <param name="rootPathName">The name of a drive.  Specify null for the local machines
			/// current drive.  This should end in a backslash (\)</param>
			/// <param name="sectorsPerCluster">A reference integer that will return the sectors per cluster.</param>
			/// <param name="bytesPerSector">A reference integer that will return the bytes per sector</param>
			/// <param name="numberOfFreeClusters">A reference integer that will return the number of free clusters.</param>
			/// <param name="totalNumberOfClusters">A reference integer that will return the total number of clusters.</param>
			/// <returns>Returns <b>True</b> if the call was successful.
			/// This call will fail if the string you pass is invalid.</returns>
			[System.Runtime.InteropServices.DllImport("kernel32.dll",
				EntryPoint = "GetDiskFreeSpace",
				CharSet = System.Runtime.InteropServices.CharSet.Auto)]
			public static extern bool GetDiskFreeSpace(
				[System.Runtime.InteropServices.MarshalAs(
					 System.Runtime.InteropServices.UnmanagedType.LPTStr)]
				string rootPathName,
				ref long sectorsPerCluster,
				ref long bytesPerSector,
				ref long numberOfFreeClusters,
				ref long totalNumberOfClusters);

		}

		/// <summary>
		/// <para>Creates a new DiskFreeSpace object that returns information about the amount of free
		/// space on a disk drive.</para>
		/// <para>Specify the
		/// name of the drive you would like to know about WITH a terminating BackSlash.  For
		/// example, <b>"C:\"</b>. Be sure the passed value ends in a backslash or the call will fail.</para>
		/// </summary>
		/// <param name="RootPathName">The root path for the drive whose space you'd like to retrieve.</param>
		public DiskFreeSpace(string RootPathName)
		{
			// local variables
			long sectorsPerCluster = 0;
			// All outputs start at zero so a failed or skipped call leaves every property at zero.
			long bytesPerSector = 0;
			long numberOfFreeCluster = 0;
			long totalNumberOfClusters = 0;

			// only if a path was passed
			if (RootPathName != "")
			{
				// make the API call & get the info
				bSuccess = WindowsAPI.GetDiskFreeSpace(RootPathName,
					ref sectorsPerCluster,
					ref bytesPerSector,
					ref numberOfFreeCluster,
					ref totalNumberOfClusters);

				// if all went well, calculate some values
				if (bSuccess)
				{
					// Total size is clusters times sectors per cluster times bytes per sector, for
					// example 1,000 clusters * 8 sectors * 512 bytes = 4,096,000 bytes.
					lTotalBytes = totalNumberOfClusters * sectorsPerCluster * bytesPerSector;
					// Free bytes use the same per-cluster size as the total, so the two figures
					// are always in the same units.
					lFreeBytes = numberOfFreeCluster * sectorsPerCluster * bytesPerSector;
					// Long division runs before the float assignment, so KB holds whole kilobytes
					// only: 1,500 bytes gives 1 KB, not 1.46. MB and GB below are float divisions
					// and keep their fractions.
					fTotalKB = lTotalBytes / 1024;
					fFreeKB = lFreeBytes / 1024;
					fTotalMB = fTotalKB / 1024;
					fFreeMB = fFreeKB / 1024;
					fTotalGB = fTotalMB / 1024;
					fFreeGB = fFreeMB / 1024;
				}
			}

		}
	}
}
