/*
 * Asks the Windows shell, through SHGetFileInfo, for a path's type name, display name and icon.
 * Each public method picks a set of flags, passes the unmanaged size of SHFILEINFO, and reads the
 * strings and icon handle back out of the struct. The file methods always tell the shell to assume
 * a normal file, while GetFolderIcon assumes a directory. Any icon handle is cloned into a managed
 * Icon and then destroyed, so the caller owns only the returned copy.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Spider
{	
	public class APIFunctions
		{
		// constants
		private static uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
		private static uint FILE_ATTRIBUTE_NORMAL = 0x80;

		// enums
		public enum ShellGetFileInformationFlags
			{
			AddOverlays = 0x000000020,
			SmallIcon = 0x000000001,
			OpenIcon = 0x000000002,
			/// <summary>
			/// LargeIcon is zero, so OR-ing it changes nothing. A large icon comes back whenever
			/// SmallIcon is absent.
			/// </summary>
			LargeIcon = 0x000000000,
			Icon = 0x000000100,
			DisplayName = 0x000000200,
			Typename = 0x000000400,
			SysIconIndex = 0x000004000,
			LinkOverlay = 0x000008000,
			UseFileAttributes = 0x000000010
			}

		// structs
		public struct SHFILEINFO
			{
			public IntPtr hIcon;			
			public int iIcon;			
			public uint dwAttributes;			
			/// <summary>
			/// The string sizes must stay 260 and 80 so the struct layout matches the shell's
			/// SHFILEINFO, and the size passed to the call stays right.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]public string szDisplayName;			
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]public string szTypeName;

			/// <summary>
			/// A struct cannot declare its own parameterless constructor, so the unused bool only
			/// selects this one. It sets the strings to "" instead of null.
			/// </summary>
			public SHFILEINFO(bool b)			
				{				
				this.hIcon = IntPtr.Zero; this.iIcon = 0; this.dwAttributes = 0;				
				this.szDisplayName = ""; this.szTypeName = "";			
				}
			}
		
		[DllImport("Shell32.dll", EntryPoint="SHGetFileInfo")]
		public static extern int SHGetFileInfo(
			string pszPath,
			uint dwFileAttributes, 
			out SHFILEINFO psfi,
			uint cbfileInfo, 
			ShellGetFileInformationFlags uFlags);

		[DllImport("user32.dll", EntryPoint="DestroyIcon")]
		public static extern bool DestroyIcon(IntPtr hIcon);

		/// <summary>
		/// bSIcon chooses the small icon over the large one. Apart from that, the flags match
		/// GetFileIcon, and iIcon stays null when the shell gives no handle.
		/// </summary>
		public static void GetFileInformation(string strPath, bool bSIcon, out string strTypeName, out string strDisplayName, out Icon iIcon)
			{			
			SHFILEINFO info = new SHFILEINFO();
			ShellGetFileInformationFlags flags;
			if(bSIcon)
				flags = (ShellGetFileInformationFlags.Icon|ShellGetFileInformationFlags.SmallIcon|ShellGetFileInformationFlags.DisplayName|ShellGetFileInformationFlags.Typename|ShellGetFileInformationFlags.UseFileAttributes|ShellGetFileInformationFlags.AddOverlays);
			else
				flags = (ShellGetFileInformationFlags.Icon|ShellGetFileInformationFlags.LargeIcon|ShellGetFileInformationFlags.DisplayName|ShellGetFileInformationFlags.Typename|ShellGetFileInformationFlags.UseFileAttributes|ShellGetFileInformationFlags.AddOverlays);

			// The unmanaged size counts the fixed 260 and 80 character buffers, and the shell uses
			// it to know how much it may write.
			int cbFileInfo = Marshal.SizeOf(typeof(SHFILEINFO));
			// UseFileAttributes makes the shell answer from the attribute and extension alone, so
			// the path does not need to exist.
			SHGetFileInfo(strPath, FILE_ATTRIBUTE_NORMAL, out info, (uint)cbFileInfo, flags);

			strTypeName = info.szTypeName;
			strDisplayName = info.szDisplayName;
			// The icon is copied and the shell's handle destroyed. If the call fails, hIcon is
			// zero and there is no icon.
			iIcon = null;
			if(info.hIcon != IntPtr.Zero)
			{
				using(Icon shellIcon = System.Drawing.Icon.FromHandle(info.hIcon))
					iIcon = (Icon)shellIcon.Clone();
				// The clone has to be made before this call. The Icon from FromHandle does not own
				// the handle, so disposing it does not free the handle.
				DestroyIcon(info.hIcon);
			}
			}

		/// <summary>
		/// Without the Icon flag the shell creates no icon handle, so there is nothing to destroy.
		/// </summary>
		public static void GetFileInformation(string strPath, out string strTypeName, out string strDisplayName)
			{
			SHFILEINFO info = new SHFILEINFO();
			ShellGetFileInformationFlags flags;
			flags = (ShellGetFileInformationFlags.DisplayName|ShellGetFileInformationFlags.Typename|ShellGetFileInformationFlags.AddOverlays|ShellGetFileInformationFlags.UseFileAttributes);			
			int cbFileInfo = Marshal.SizeOf(typeof(SHFILEINFO));
			SHGetFileInfo(strPath, FILE_ATTRIBUTE_NORMAL, out info, (uint)cbFileInfo, flags);

			strTypeName = info.szTypeName;
			strDisplayName = info.szDisplayName;
			}

		public static Icon GetFileIcon(string strPath, bool bSIcon)
			{
			SHFILEINFO info = new SHFILEINFO();
			ShellGetFileInformationFlags flags;
			if(bSIcon)
				flags = (ShellGetFileInformationFlags.Icon|ShellGetFileInformationFlags.SmallIcon|ShellGetFileInformationFlags.DisplayName|ShellGetFileInformationFlags.Typename|ShellGetFileInformationFlags.UseFileAttributes|ShellGetFileInformationFlags.AddOverlays);
			else
				flags = (ShellGetFileInformationFlags.Icon|ShellGetFileInformationFlags.LargeIcon|ShellGetFileInformationFlags.DisplayName|ShellGetFileInformationFlags.Typename|ShellGetFileInformationFlags.UseFileAttributes|ShellGetFileInformationFlags.AddOverlays);

			int cbFileInfo = Marshal.SizeOf(typeof(SHFILEINFO));
			SHGetFileInfo(strPath, FILE_ATTRIBUTE_NORMAL, out info, (uint)cbFileInfo, flags);
			Icon iIcon;
			// The icon is copied and the shell's handle destroyed.
			using(Icon shellIcon = System.Drawing.Icon.FromHandle(info.hIcon))
				iIcon = (Icon)shellIcon.Clone();
			DestroyIcon(info.hIcon);
			return iIcon;
			}

		public static Icon GetFolderIcon(string strPath, bool bSmall, bool bOpen)
			{			
			SHFILEINFO info = new SHFILEINFO(true);

			// For example, bSmall true, bOpen false and an existing directory give Icon|SmallIcon,
			// which is 0x101. A real directory is queried as itself and can return its own icon. A
			// path that does not exist falls back to the generic folder icon for the directory
			// attribute.
			ShellGetFileInformationFlags flags = 
				ShellGetFileInformationFlags.Icon |
				(bSmall ? ShellGetFileInformationFlags.SmallIcon : 0) |
				(bOpen  ? ShellGetFileInformationFlags.OpenIcon  : 0) |
				(Directory.Exists(strPath) ? 0 : ShellGetFileInformationFlags.UseFileAttributes);

			// This gives the same unmanaged size as Marshal.SizeOf(typeof(SHFILEINFO)) in the
			// other methods.
			int cbFileInfo = Marshal.SizeOf(info);
			SHGetFileInfo(strPath, FILE_ATTRIBUTE_DIRECTORY, out info, (uint)cbFileInfo, flags);
			Icon iIcon;
			// The icon is copied and the shell's handle destroyed.
			using(Icon shellIcon = System.Drawing.Icon.FromHandle(info.hIcon))
				iIcon = (Icon)shellIcon.Clone();
			DestroyIcon(info.hIcon);
			return iIcon;		
			}		
		}
}
