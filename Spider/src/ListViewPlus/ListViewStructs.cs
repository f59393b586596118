/*
 * Managed mirrors of the Win32 list view, tree view and common-control structures, used to pass
 * data to and from the native controls through window messages and notifications. ProgressSubItem
 * and StatusSubItem are list view subitems that only store extra values; nothing here computes or
 * draws them. The structs hold no logic. Their field order and types define the memory layout the
 * native side reads, so fields must not be reordered, added or removed. Each notification struct
 * starts with an NMHDR, or with a struct that itself starts with one, so one notification pointer
 * can be read first as NMHDR and then as the full type.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ListViewPlus
{
    /// <summary>
    /// Container only; the nested structs are referenced as ListViewStructs.X.
    /// </summary>
    public class ListViewStructs
    {
        /// <summary>
        /// pszText is a raw pointer, so the caller allocates the text buffer and sets cchTextMax to
        /// its size in characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        public struct LVITEM
        {
            /// <summary>
            /// mask says which of the following members are valid, as in the native LVITEM; the
            /// control ignores members whose bit is not set.
            /// </summary>
            public int mask;
            public int iItem;
            public int iSubItem;
            public int state;
            public int stateMask;
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            public int lParam;
            public int iIndent;
            /// <summary>
            /// Matches an LVGROUP.iGroupId to place the item in that group.
            /// </summary>
            public int iGroupId;
            public int cColumns; // tile view columns
            public int puColumns; // array of column index
        }

        /// <summary>
        /// cbSize must hold the struct's marshalled size before the struct is sent, and dwMask
        /// picks which of the later members the control reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        public struct LVTILEVIEWINFO
        {
            public int cbSize;
            public int dwMask;
            public int dwFlags;
            public SIZE sizeTile;
            public int cLines;
            public RECT rcLabelMargin;
        }

        /// <summary>
        /// SIZE, RECT and POINT carry no attribute, but C# structs are sequential by default, so
        /// their fields lay out in declared order like the native ones.
        /// </summary>
        public struct SIZE
        {
            public int cx;
            public int cy;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        public struct LVTILEINFO
        {
            public int cbSize;
            public int iItem;
            public int cColumns;
            public int puColumns;
        }

        /// <summary>
        /// ulFlags selects the image source and placement; xOffsetPercent and yOffsetPercent place
        /// the image as percentages of the client area.
        /// </summary>
        public struct LVBKIMAGE
        {
            public int ulFlags;
            public int hbm;
            public string pszImage;
            public int cchImageMax;
            public int xOffsetPercent;
            public int yOffsetPercent;
        }

        /// <summary>
        /// code is the notification code a WM_NOTIFY handler switches on; hwndFrom and idFrom
        /// identify the sending control.
        /// </summary>
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public int idFrom;
            public int code;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        public struct LVGROUP
        {
            public int cbSize;
            public int mask;
            /// <summary>
            /// MarshalAs LPWStr makes the header and footer marshal as wide strings whatever the
            /// CharSet; cchHeader and cchFooter give their lengths in characters.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszHeader;
            public int cchHeader;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszFooter;
            public int cchFooter;
            public int iGroupId;
            public int stateMask;
            public int state;
            public int uAlign;
        }

        public struct NMLVSCROLL
        {
            public NMHDR hdr;
            public int dx;
            public int dy;
        }

        /// <summary>
        /// dwDrawStage tells which custom-draw stage the notification is for, hdc is the device
        /// context to draw into during that notification, and dwItemSpec is the item index.
        /// </summary>
        public struct NMCUSTOMDRAW
        {
            public NMHDR hdr;
            public int dwDrawStage;
            public IntPtr hdc;
            public RECT rc;
            public int dwItemSpec;
            public int uItemState;
            public int lItemlParam;
        }

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Embeds NMCUSTOMDRAW first, so the same notification pointer can be read as either;
        /// clrText and clrTextBk are COLORREF values a handler can change to recolour the subitem
        /// named by iSubItem.
        /// </summary>
        public struct NMLVCUSTOMDRAW
        {
            public NMCUSTOMDRAW nmcd;
            public uint clrText;
            public uint clrTextBk;
            public int iSubItem;
        }

        /// <summary>
        /// uChanged flags which attributes changed; uNewState and uOldState hold the item state
        /// after and before the change.
        /// </summary>
        public struct NM_LISTVIEW
        {
            public NMHDR hdr;
            public int iItem;
            public int iSubItem;
            public int uNewState;
            public int uOldState;
            public int uChanged;
            public POINT ptAction;
            public int lParam;
        }

        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// pt is the input point in client coordinates; the control fills flags, iItem and
        /// iSubItem, and sets iItem to -1 when no item is hit.
        /// </summary>
        public struct LVHITTESTINFO
        {
            public POINT pt;
            public int flags;
            public int iItem;
            public int iSubItem;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Auto)]
        public struct LVCOLUMN
        {
            public int mask;
            public int fmt;
            public int cx;
            /// <summary>
            /// LPTStr follows CharSet.Auto, so the column text marshals in the platform's character
            /// width.
            /// </summary>
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszText;
            public int cchTextMax;
            public int iSubItem;
            public int iImage;
            public int iOrder;
        }

        /// <summary>
        /// Display-info notifications arrive as a header followed by an LVITEM whose mask says
        /// which fields the handler must fill.
        /// </summary>
        public struct LV_DISPINFO
        {
            public NMHDR hdr;
            public LVITEM item;
        }

        /// <summary>
        /// Same leading layout as NM_LISTVIEW, plus uKeyFlags, which reports the modifier keys held
        /// during the activation.
        /// </summary>
        public struct NMITEMACTIVATE
        {
            public NMHDR hdr;
            public int iItem;                 // ListView Item that was clicked
            public int iSubItem;              // Sub item that was clicked
            public int uNewState;
            public int uOldState;
            public int uChanged;              // Item modification's flags
            public POINT ptAction;            // Mouse Click Point Structure
            public int lParam;
            public int uKeyFlags;
        }

        /// <summary>
        /// Tree view counterpart of NMLVCUSTOMDRAW; iLevel is the item's depth in the tree.
        /// </summary>
        public struct NMTVCUSTOMDRAW
        {
            public NMCUSTOMDRAW nmcd;
            public uint clrText;
            public uint clrTextBk;
            public int iLevel;
        }
    }

    /// <summary>
    /// Plain storage for progress-bar values; no setter checks or links the others, so Percent
    /// stays -1 until set, even after Value and Maximum change.
    /// </summary>
    public class ProgressSubItem : ListViewItem.ListViewSubItem
    {
        private int intValue = 0;
        private int intMaximum = 0;
        private int percent = -1;
        private bool showpercentage = false;
        private Color fillColor = Color.Navy;
        private Color borderColor = Color.Navy;

        public int Value
        {
            get { return intValue; }
            set { intValue = value; }
        }

        public int Maximum
        {
            get { return intMaximum; }
            set { intMaximum = value; }
        }

        public bool ShowPercentage
        {
            get { return showpercentage; }
            set { showpercentage = value; }
        }

        public int Percent
        {
            get { return percent; }
            set { percent = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        public Color FillColor
        {
            get { return fillColor; }
            set { fillColor = value; }
        }

        /// <summary>
        /// Passes owner and text to the base subitem; the parameterless constructor leaves both at
        /// their base defaults.
        /// </summary>
        public ProgressSubItem(ListViewItem owner, string text)
            : base(owner, text)
        {
        }

        public ProgressSubItem()
        {
        }
    }

    /// <summary>
    /// Holds image indices and send and queue counters for one subitem; Images is null until
    /// assigned.
    /// </summary>
    public class StatusSubItem : ListViewItem.ListViewSubItem
    {
        private int[] intImages;

        private int intCurrentSends;
        private int intTotalSends;
        private int intCurrentQueues;
        private int intTotalQueues;

        public int[] Images
        {
            get { return intImages; }
            set { intImages = value; }
        }

        public int CurrentSends
        {
            get { return intCurrentSends; }
            set { intCurrentSends = value; }
        }

        public int TotalSends
        {
            get { return intTotalSends; }
            set { intTotalSends = value; }
        }

        public int CurrentQueues
        {
            get { return intCurrentQueues; }
            set { intCurrentQueues = value; }
        }

        public int TotalQueues
        {
            get { return intTotalQueues; }
            set { intTotalQueues = value; }
        }
    }
}
