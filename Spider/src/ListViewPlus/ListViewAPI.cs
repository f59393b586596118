using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ListViewPlus
{
	/// <summary>
	/// Where SetBackgroundImage places the picture in the list view.
	/// </summary>
	public enum ImagePosition
	{
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight,
		Center,
		Tiled
	}

	/// <summary>
	/// Win32 values the list view draws and measures with.
	/// </summary>
	public class ListViewEnums
	{
		public const int LVM_GETSUBITEMRECT = 0x1038;

		public enum BackgroundMode
		{
			TRANSPARENT = 1
		}

		[Flags]
		public enum DrawTextFormatFlags
		{
			DT_LEFT = 0x0,
			DT_VCENTER = 0x4,
			DT_SINGLELINE = 0x20,
			DT_NOPREFIX = 0x800,
			DT_END_ELLIPSIS = 0x8000
		}
	}

	/// <summary>
	/// The user32/gdi32 calls behind ListViewEx. Under Mono, Spider.exe.config maps these DLLs to
	/// the native stand-in stubs/win32, which answers as each call does on failure; the exact W names
	/// are kept because Mono's own user32 has a SendMessageA only, and that one prints.
	/// </summary>
	public class ListViewAPI
	{
		private ListViewAPI()
		{
		}

		#region Enums
		public enum ListViewEnums
		{
			LVM_SETITEMW = 0x104C,
			LVM_GETTOPINDEX = 0x1027,
			LVM_GETHOTITEM = 0x103D,
			LVM_SETBKIMAGEA = 0x1044,
			LVM_SETVIEW = 0x108E,
			LVM_INSERTGROUP = 0x1091,
			LVM_ENABLEGROUPVIEW = 0x109D,
			LVM_REMOVEALLGROUPS = 0x10A0,
			LVM_SETTILEVIEWINFO = 0x10A2,
			LVM_SETTILEINFO = 0x10A4,

			LV_VIEW_TILE = 4,

			LVTVIM_TILESIZE = 0x1,
			LVTVIM_COLUMNS = 0x2,

			LVIF_GROUPID = 0x100,
			LVGF_HEADER = 0x1,
			LVGF_GROUPID = 0x10,
			LVBKIF_SOURCE_URL = 0x2,
			LVBKIF_STYLE_TILE = 0x10
		}
		#endregion

		#region SendMessage
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, bool wParam, int lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.RECT lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.LVTILEVIEWINFO lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.LVTILEINFO lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.LVGROUP lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageW", ExactSpelling=true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.LVITEM lParam);
		[DllImport("user32.dll", EntryPoint="SendMessageA", ExactSpelling=true)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref ListViewStructs.LVBKIMAGE lParam);

		/// <summary>
		/// The tile info goes to the control by pointer, as every list-view message takes it.
		/// </summary>
		public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ListViewStructs.LVTILEINFO lParam)
		{
			return SendMessage(hWnd, msg, wParam, ref lParam);
		}
		#endregion

		#region List view calls
		/// <summary>
		/// Returns 1 when group view was switched, 0 when it already was so, -1 on failure.
		/// </summary>
		public static int SetGroupState(ListViewEx lst, bool state)
		{
			return SendMessage(lst.Handle, (int)ListViewEnums.LVM_ENABLEGROUPVIEW, state, 0).ToInt32();
		}

		public static int GetTopIndex(IntPtr hWnd)
		{
			return SendMessage(hWnd, (int)ListViewEnums.LVM_GETTOPINDEX, 0, 0).ToInt32();
		}

		public static int GetHotItem(IntPtr hWnd)
		{
			return SendMessage(hWnd, (int)ListViewEnums.LVM_GETHOTITEM, 0, 0).ToInt32();
		}

		public static int ClearListViewGroup(ListViewEx lst)
		{
			return SendMessage(lst.Handle, (int)ListViewEnums.LVM_REMOVEALLGROUPS, 0, 0).ToInt32();
		}

		/// <summary>
		/// Appends a group with the header text and the id. Returns its position or -1.
		/// </summary>
		public static int AddListViewGroup(ListViewEx lst, string text, int index)
		{
			ListViewStructs.LVGROUP group = new ListViewStructs.LVGROUP();
			group.cbSize = Marshal.SizeOf(typeof(ListViewStructs.LVGROUP));
			group.mask = (int)(ListViewEnums.LVGF_HEADER | ListViewEnums.LVGF_GROUPID);
			group.pszHeader = text;
			group.cchHeader = text.Length;
			group.iGroupId = index;
			return SendMessage(lst.Handle, (int)ListViewEnums.LVM_INSERTGROUP, -1, ref group).ToInt32();
		}

		/// <summary>
		/// Puts the item into the group with that id. Returns the group id, or -1 on failure.
		/// </summary>
		public static int AddItemToGroup(ListViewEx lst, int index, int groupID)
		{
			ListViewStructs.LVITEM item = new ListViewStructs.LVITEM();
			item.mask = (int)ListViewEnums.LVIF_GROUPID;
			item.iItem = index;
			item.iGroupId = groupID;
			if(SendMessage(lst.Handle, (int)ListViewEnums.LVM_SETITEMW, 0, ref item).ToInt32() <= 0)
			{
				return -1;
			}
			return groupID;
		}

		/// <summary>
		/// Shows the picture file behind the items, tiled or at a corner or the centre.
		/// </summary>
		public static int SetListViewImage(ListViewEx lst, string ImagePath, ImagePosition Position)
		{
			ListViewStructs.LVBKIMAGE image = new ListViewStructs.LVBKIMAGE();
			image.ulFlags = (int)ListViewEnums.LVBKIF_SOURCE_URL;
			image.pszImage = ImagePath;
			image.cchImageMax = ImagePath.Length + 1;
			switch(Position)
			{
				case ImagePosition.Tiled:
					image.ulFlags |= (int)ListViewEnums.LVBKIF_STYLE_TILE;
					break;
				case ImagePosition.TopRight:
					image.xOffsetPercent = 100;
					break;
				case ImagePosition.BottomLeft:
					image.yOffsetPercent = 100;
					break;
				case ImagePosition.BottomRight:
					image.xOffsetPercent = 100;
					image.yOffsetPercent = 100;
					break;
				case ImagePosition.Center:
					image.xOffsetPercent = 50;
					image.yOffsetPercent = 50;
					break;
			}
			return SendMessage(lst.Handle, (int)ListViewEnums.LVM_SETBKIMAGEA, 0, ref image).ToInt32();
		}

		[DllImport("user32.dll", EntryPoint="GetDlgItem")]
		public static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);
		#endregion

		#region Drawing calls
		[DllImport("gdi32.dll", EntryPoint="SelectObject")]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);
		[DllImport("gdi32.dll", EntryPoint="SetBkMode")]
		public static extern int SetBkMode(IntPtr hdc, ListViewPlus.ListViewEnums.BackgroundMode iBkMode);
		[DllImport("user32.dll", EntryPoint="DrawText", CharSet=CharSet.Auto)]
		public static extern int DrawText(IntPtr hdc, string lpString, int nCount, ref ListViewStructs.RECT lpRect, ListViewPlus.ListViewEnums.DrawTextFormatFlags uFormat);
		[DllImport("gdi32.dll", EntryPoint="DeleteObject")]
		public static extern int DeleteObject(IntPtr hObject);
		#endregion
	}
}
