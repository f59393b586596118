/*
 * Extends the WinForms ListView so that its details rows are painted by this class: selection
 * colors, truncated text, per-column alignment, progress bars and status icons in subitems, and
 * group headers. The control keeps its own item and group collections, and sends group membership
 * to the native control through ListViewAPI. Each Group holds the indices of its items, and the
 * collection event handlers keep those index lists in step with adds, removals and clears.
 * OnHandleCreated stores the header handle and resends the groups. OnPaint then draws group
 * headers through DrawGroups and rows through DrawRows, which takes its visible rows from
 * GenerateItemList and measures them with the native rectangle helpers.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;


namespace ListViewPlus{
#region Private Structures
#endregion

#region Public ListView class

#region //Control declaration 
/// <summary>
/// Represents an advanced Windows list view control.
/// </summary>
public class ListViewEx : ListView
{
#region Member Variables
	#region Private Variables
		#region Private Constants
		private const int BUFFER_SIZE=1024;
		/// <summary>
		/// Header-control message that fills a RECT with one column's bounds; GetHeaderItemRect
		/// sends it to hHeader.
		/// </summary>
		private const int HDM_GETITEMRECT=0x1207;
		#endregion
	
		#region Private Form Components
		private System.ComponentModel.Container components = null;
		#endregion
		
		#region Private Use XP Theme Variables
		private bool _useXpSelectionColors=false;
		#endregion
		
		/// <summary>
		/// Built in the constructor with this control as owner; its add, remove and clear events
		/// drive the group bookkeeping below.
		/// </summary>
		private ItemCollection mItems;
		/// <summary>
		/// Handle of the list view's child window with ID 0, the header control; it stays zero
		/// until OnHandleCreated, and OnPaint draws nothing while it is zero.
		/// </summary>
		private IntPtr hHeader;
		/// <summary>
		/// ShowTiles stores the result of each SendMessage here.
		/// </summary>
		private IntPtr m_apiRetVal;
		#region Private Grouping Variables

		#region Private Managed Variables
		/// <summary>
		/// A group's position in this collection is its group index, which is the value stored in
		/// Item.GroupIndex and the ID sent to the native control. Each Group's Items list holds
		/// item indices as ints.
		/// </summary>
		private GroupCollection mGroups=new GroupCollection();
		#endregion

		#region Private Unmanaged Variables
		/// <summary>
		/// Tracks whether native group view is on; the ShowInGroups setter, Regroup, Degroup and
		/// AutoGroupByColumn change it.
		/// </summary>
		private Boolean mShowInGroups=false;
		#endregion

		#endregion

		#region Private AutoGroup Variables
		/// <summary>
		/// When true, mItems_ItemAdded files each new item under the group named by its text in
		/// mAutoGroupCol, so mAutoGroupCol must then be non-null.
		/// </summary>
		private Boolean mAutoGroup=false;
		private ColumnHeader mAutoGroupCol=null;
		/// <summary>
		/// Distinct texts of the auto-group column in first-seen order; the position of a text in
		/// this list is its group index.
		/// </summary>
		private ArrayList mAutoGroupList=new ArrayList();
		#endregion

		#region Private Selection Colors
				
		/// <summary>
		/// The four-argument form takes alpha first, so the XP fills are semi-transparent over the
		/// row; the three-argument colors are opaque.
		/// </summary>
		Color XPSelectionFill=Color.FromArgb(00000078,00198,00214,00239);
		Color XPSelectionBorder=Color.FromArgb(000049,000106,000197);
				
		Color XPSelectionUnfocusedFill=Color.FromArgb(00000078,00234,00240,00249);
		Color XPSelectionUnfocusedBorder=Color.FromArgb(000149,000179,000225);

		Color NormalSelectionFill=Color.FromArgb(000049,000106,000197);
		Color NormalSelectionUnfocusedFill=Color.FromArgb(000236,000233,000216);
		#endregion

		#region Private ItemClearing Variable
		/// <summary>
		/// True between ItemsClearing and ItemsCleared, so that OnPaint skips painting while the
		/// items are being removed.
		/// </summary>
		private Boolean bItemsClearing=false;
		#endregion
		
		private int intCurrentScrollPos=0;
	#endregion
	
	#region Public Variables	
		#region Public Items Declarations

		/// <summary>
		/// The items in the list view
		/// </summary>
		public  new ItemCollection Items{
			// Hides the base Items with the ItemCollection built in the constructor; the group
			// handlers depend on its events.
			get{
				return mItems;
			}
		}
		#endregion
		
		#region Public Auto Groups Declarations
		/// <summary>
		/// Gets the listview control's auto groups.
		/// </summary>
		public String[] Autogroups {
			get{
				// Returns a new array each time, so callers cannot change the internal list. It is
				// empty after Degroup or Regroup, because both clear the list.
				return (String[])(mAutoGroupList.ToArray(typeof(String)));
			}
		}
		#endregion
		
		#region Public Groups Declarations

		/// <summary>
		/// The groups in the list view
		/// </summary>
		public GroupCollection Groups{
			get{
				return mGroups;
			}
		}
		#endregion
		
		#region Group Colors Declarations

		#endregion
		
		#region Public Show In Groups Declarations
		/// <summary>
		/// Gets/Sets whether the listview control shows the items in groups. 
		/// </summary>
		public Boolean ShowInGroups {
			get{
				return mShowInGroups;
			}
			set{
				// Assigning the current value does nothing and makes no native call. Only a result
				// of 1 from SetGroupState counts as success; any other result leaves the flag
				// false, even when true was requested.
				if(mShowInGroups != value){
					int retVal=ListViewAPI.SetGroupState(this,value);
					if(retVal==1 && value==true){
						mShowInGroups=true;
					}
					else if(retVal==1 && value==false){
						mShowInGroups=false;
					}
					else{
						mShowInGroups=false;
					}
				}
			}
		}
		#endregion
		
		#region Public Auto Group Column Declarations
		/// <summary>
		/// Gets the auto column that is being used for grouping the items in the listview control.
		/// </summary>
		public ColumnHeader AutoGroupColumn {
			get{
				return mAutoGroupCol;
			}
			set{
				// A non-null column regroups at once through AutoGroupByColumn, which also sets
				// this field again. Assigning null only stores null and leaves the existing groups
				// as they are.
				mAutoGroupCol=value;
				
				if(mAutoGroupCol!=null){
					AutoGroupByColumn(mAutoGroupCol.Index);
				}
			}
		}
		#endregion
		
		#region Public Use XP Theme Declarations
		/// <summary>
		/// Gets/Sets whether the listview control should use XP styled selection colors.
		/// </summary>
		public Boolean UseXPSelectionColors {
			get{
				return _useXpSelectionColors;
			}
			set{
				// Only DrawRows reads this flag, and nothing is invalidated here, so the new
				// colors show on the next paint.
				_useXpSelectionColors=value;
			}
		}
		#endregion
	#endregion
#endregion

#region Constructors
		
		#region Default Constructor
		public ListViewEx() : base()
		{
			InitializeComponent();
			
			// Both double-buffer styles are set, so the rows painted in OnPaint are drawn
			// off-screen before they appear; ResizeRedraw repaints the whole control on every
			// resize.
			SetStyle(ControlStyles.DoubleBuffer,true);	
            SetStyle(ControlStyles.OptimizedDoubleBuffer,true);
            SetStyle(ControlStyles.ResizeRedraw, true);
			
			// The painting code lays out text by column and subitem rectangles, so details view is
			// forced here.
			this.View=View.Details;
			
			mItems=new ItemCollection(this);
			// Replaces the instance made by the field initializer before the handlers are
			// attached, so the handlers are on this instance.
			mGroups=new GroupCollection();

			mItems.ItemAdded+=new ListViewItemEventHandler(mItems_ItemAdded);
			mItems.ItemRemoved+=new ListViewItemEventHandler(mItems_ItemRemoved);	
			mItems.ItemsClearing+=new EventHandler(mItems_ItemsClearing);
			mItems.ItemsCleared+=new EventHandler(mItems_ItemsCleared);

			mGroups.GroupAdded+=new GroupCollection.GroupEventHandler(mGroups_GroupAdded);
			mGroups.GroupRemoved+=new GroupCollection.GroupEventHandler(mGroups_GroupRemoved);
			
		}
		#endregion
		
#endregion


#region Component Designer generated code
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}						
#endregion


#region Protected Overridden Methods
		#region WndProc Overridden Method
		protected override void WndProc(ref Message m)
		{
			try
			{
				// Any exception from normal message processing is caught and logged, not rethrown,
				// so the message loop keeps running.
				base.WndProc (ref m);
			}
			catch(Exception ex)
			{
				StreamWriter sw;

				// The path is relative to the current working directory; the Logs folder is
				// created there when it is missing.
				if(File.Exists("Logs\\WndProcError.log")){
					sw = File.AppendText("Logs\\WndProcError.log");
				}
				else{
					// Create the Logs dir 
					if(!Directory.Exists("Logs")){
						// Create it
						DirectoryInfo di=new DirectoryInfo(".");
						di.CreateSubdirectory("Logs");
					}
					sw=File.CreateText("Logs\\WndProcError.log");
				}
				// Each entry holds a timestamp with the exception source, then the stack trace,
				// then the message.
				sw.WriteLine("[" + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + "] " + ex.Source);
				sw.WriteLine(ex.StackTrace);
				sw.WriteLine(ex.Message);
				sw.Close();
			}
		}
		#endregion
		#region OnHandleCreated Overridden Method
		/// <summary>
		/// Raises the HandleCreated event.
		/// </summary>
		/// <param name="e">A System.EventArgs that contains the event data.</param>
		protected override void OnHandleCreated(EventArgs e){
			// The base call must come first so that Handle exists before the header child is
			// looked up.
			base.OnHandleCreated (e);
			
			hHeader=ListViewAPI.GetDlgItem(this.Handle,0);
						
			// Resends the managed groups and their memberships to the new native window when
			// ShowInGroups is set; otherwise Regroup returns false and nothing changes.
			Regroup();
			
		}
		#endregion
		private int GetStart(Rectangle r){
			// The scan starts one row before intCurrentScrollPos (at 0 when the position is 0) and
			// returns the first row whose top is at or below r.Y-20. It returns 0 when no row
			// qualifies. Example: a position of 5 starts the scan at row 4.
			for(int i=this.intCurrentScrollPos - (this.intCurrentScrollPos == 0 ? 0 : 1);i<this.Items.Count;i++){
				Item item=this.Items[i];
				if(item.Bounds.Y >= r.Y-20){
					return i;
				}
			}
			return 0;
		}

		public void SetBackgroundImage(String ImagePath, ImagePosition Position)
		{
			// Delegates entirely to ListViewAPI.SetListViewImage.
			ListViewAPI.SetListViewImage(this,ImagePath,Position);
		}


		/// <summary>
		/// Returns the indices of the rows whose top edge lies in [r.Top-20, r.Bottom); the 20 px
		/// slack includes a row that starts just above the clip area. Example: for a clip from 100
		/// to 200, a row at Y 85 is included (85 &gt;= 80), and a row at Y 200 is not.
		/// </summary>
		private ArrayList GenerateItemList(Rectangle r)
		{
			ArrayList visibleItemsCollection=new ArrayList();
			if(this.mShowInGroups){
				int maxY=this.ClientRectangle.Bottom;
				// In group mode the groups are walked in order. A group's list stops at an index
				// of -1 or one past the item count, and also at its first item below the client
				// area; the walk then moves on to the next group.
				for(int i=0;i<mGroups.Count;i++){
					if(mGroups[i].Visible){
						int c=mGroups[i].Items.Count;
						for(int j=0;j<c;j++){
							int index=(int)mGroups[i].Items[j];
							
							if(index >= Items.Count || index == -1){
								break;
							}
							
							Item item=this.Items[index];
							if(item!=null){
								Rectangle b=this.Items[index].Bounds;
									if(b.Y >= r.Top-20 && b.Y <  r.Bottom){
										visibleItemsCollection.Add(index);
									}
									else if(b.Y > maxY){
										break;
									}
							}
						}
					}
				}
			}
			else{
				
				int itemCount=this.Items.Count;
				int maxY=this.ClientRectangle.Bottom;
				// Without groups the walk starts at the native top index, the first visible row,
				// and stops at the first row below the client area.
				int startIndex=ListViewAPI.GetTopIndex(this.Handle);
				
				for(int i= startIndex;i<itemCount;i++){
					Item item=this.Items[i];
					if(item!=null){
						Rectangle r2=item.Bounds;
							if(r2.Y >=  r.Top-20 && r2.Y < r.Bottom){
								visibleItemsCollection.Add(i);
							}
							else if(r2.Y > maxY){
								break;
							}
					}
				}
			}
			return visibleItemsCollection;
		}
		

		/// <summary>
		/// Each visible group with items gets a header 26 px above the bounds of its first item:
		/// the text is drawn 10 px in, and a 396 x 2 gradient line is drawn 15 px lower. Example: a
		/// first item at Y 130 puts the text at Y 104 and the line at Y 119. The first header found
		/// below the clip bottom ends the whole pass, so no later group is drawn in it.
		/// </summary>
		private void DrawGroups(Graphics g,Rectangle r)
		{
			for(int i=0;i<this.mGroups.Count;i++){
				if(mGroups[i].Visible)
				{
					int itemCount=mGroups[i].Items.Count;
					if(itemCount>0){
						int index=(int)mGroups[i].Items[0];
						
						int maxItemCount=mItems.Count;
						if(index!=-1 && (index < maxItemCount) ){
							Item item=mItems[index];
							if(item!=null){
									Rectangle b=mItems[index].Bounds;
									b=new Rectangle(b.X, b.Y-26, b.Width, 20);
									if(b.Y >=r.Top-15 && b.Y <r.Bottom)
									{
										g.DrawString(mGroups[i].GroupText,mGroups[i].GroupFont,new SolidBrush(mGroups[i].ForeColor),b.X+10,b.Y);
										Rectangle r2=new Rectangle(b.X,b.Y+15,396,2);
										LinearGradientBrush ib=new LinearGradientBrush(r2, mGroups[i].LineColorLeft,mGroups[i].LineColorRight,LinearGradientMode.Horizontal);
										g.FillRectangle(ib,r2);
									}
									else if(b.Y > r.Bottom){
										return;
									}
							}
						}
					}
				}
			}
		}

		private void DrawRows(Graphics g,Rectangle r)
		{
			
			ArrayList visibleItemsCollection=this.GenerateItemList(r);
			
			foreach(int itemIndex in visibleItemsCollection)
			{
				if(itemIndex == -1){
					return;
				}
				Item item=this.Items[itemIndex];
				Rectangle b=item.Bounds;
				Color textColor=Color.Black;
				// Reserves room for the 16 px icon, 20 px in group mode and 18 px otherwise; the
				// margin is zero when there is no small image list or the item has no image.
				int margin=ShowInGroups ? 20 : 18;
				if(base.SmallImageList==null || item.ImageIndex==-1)
				{
					margin=0;
				}
				
				if(item.Selected && this.Focused){
					if(base.FullRowSelect){
						if(this._useXpSelectionColors){
							g.FillRectangle(new SolidBrush(XPSelectionFill),b.X+margin, b.Y,b.Width-margin,b.Height);

							Pen p=new Pen(XPSelectionBorder);
							g.DrawRectangle(p,b.X+margin,b.Y,b.Width-margin-1,b.Height-1);
						}
						else{
							g.FillRectangle(new SolidBrush(NormalSelectionFill),b.X+margin,b.Y,b.Width-margin,b.Height);
						}
					}
					else{
						// Without full-row select only the column 0 label is highlighted: the
						// measured text width plus the margin, capped at the width of column 0.
						// Example: a 100 px column, an 18 px margin and 60 px of text give a width
						// of 78 and a 60 px fill; 90 px of text gives a width of 100 and an 82 px
						// fill.
						int maxWidth=base.Columns[0].Width;
						int width=(int)g.MeasureString(item.Text,item.Font).Width;
						if(margin + width > maxWidth){
							width=maxWidth;
						}
						else{
							width+=margin;
						}

						if(maxWidth>0){
							if(this._useXpSelectionColors){
								g.FillRectangle(new SolidBrush(XPSelectionFill),b.X+margin, b.Y,width-margin-1,b.Height-1);

								Pen p=new Pen(XPSelectionBorder);
								g.DrawRectangle(p,b.X+margin,b.Y,width-margin-1,b.Height-1);
							}
							else{
								g.FillRectangle(new SolidBrush(NormalSelectionFill),b.X+margin,b.Y,width-margin,b.Height);
							}
						}

					}

					// White text on the solid selection fill; black on the lighter XP fill.
					textColor=this._useXpSelectionColors ? Color.Black : Color.White;
				}
				else if(item.Selected && !this.Focused){
					if(base.FullRowSelect){
						if(this._useXpSelectionColors){
							g.FillRectangle(new SolidBrush(XPSelectionUnfocusedFill),b.X+margin, b.Y,b.Width-margin,b.Height);

							Pen p=new Pen(XPSelectionUnfocusedBorder);
							g.DrawRectangle(p,b.X+margin,b.Y,b.Width-margin-1,b.Height-1);
						}
						else{
							g.FillRectangle(new SolidBrush(NormalSelectionUnfocusedFill),b.X+margin,b.Y,b.Width-margin,b.Height);
						}
					}
					else{
						int maxWidth=base.Columns[0].Width;
						int width=(int)g.MeasureString(item.Text,item.Font).Width;
						if(margin + width > maxWidth){
							width=maxWidth;
						}
						else{
							width+=margin;
						}

						if(maxWidth>0){
							if(this._useXpSelectionColors){
								g.FillRectangle(new SolidBrush(XPSelectionUnfocusedFill),b.X+margin, b.Y,width-margin-1,b.Height-1);

								Pen p=new Pen(XPSelectionUnfocusedBorder);
								g.DrawRectangle(p,b.X+margin,b.Y,width-margin-1,b.Height-1);
							}
							else{
								g.FillRectangle(new SolidBrush(NormalSelectionUnfocusedFill),b.X+margin,b.Y,width-margin,b.Height);
							}
						}
					}
					textColor=Color.Black;
				}
				else if(!item.Selected && !this.Focused){
					textColor=item.ForeColor;
				}
				else if(!item.Selected && this.Focused){
					textColor=item.ForeColor;
				}
				
			
				for(int i=0;i<item.SubItems.Count;i++)
				{
					// Subitems beyond the number of columns are never drawn.
					if(i >=  base.Columns.Count){
						break;
					}
					Rectangle subItemRect=this.GetSubItemRect(itemIndex,i);
					int cWidth=Columns[i].Width;
					
					if(i==0){
						// In column 0 the icon is drawn at 16 x 16 only when the column is wider
						// than 19 px. The label is drawn only when the column is wider than 21 px,
						// truncated to the column width minus the margin, and moved 2 px down
						// unless its height is 14.
						if(base.SmallImageList!=null)
						{
							if(item.ImageIndex!=-1){
									Rectangle lblRect=this.GetLabelRect(itemIndex,i);
									// The label width is clamped at zero so that a column narrower
									// than the margin cannot produce a negative width.
									lblRect=new Rectangle(lblRect.X, lblRect.Y, (cWidth-margin) < 0 ? 0 : (cWidth-margin), lblRect.Height);
									Rectangle iRect=this.GetIconRect(itemIndex,i);
									Rectangle iRect2=new Rectangle(iRect.X,iRect.Y,lblRect.X - iRect.X, iRect.Height);
									if(cWidth>19 && item.ImageIndex!=-1){
										base.SmallImageList.Draw(g, iRect2.X-1, iRect2.Y,16,16,item.ImageIndex);
									}
									if(cWidth>21){
										g.DrawString(TruncatedString(item.SubItems[i].Text,lblRect.Width, item.Font,g),item.Font,new SolidBrush(textColor),lblRect.X,lblRect.Y + (lblRect.Height == 14 ? 0 : 2));
									}
							}
							else{
								if(cWidth>3){
									g.DrawString(TruncatedString(item.SubItems[i].Text,cWidth,item.Font,g),item.Font,new SolidBrush(textColor),subItemRect.X,subItemRect.Y);
								}
							}
						}
						else{
							if(cWidth>3){
								g.DrawString(TruncatedString(item.SubItems[i].Text,cWidth,item.Font,g),item.Font,new SolidBrush(textColor),subItemRect.X,subItemRect.Y);
							}
						}
					
					}
					else
					{
						int x=subItemRect.X,y=subItemRect.Y;
						int strWidth=(int)g.MeasureString(item.SubItems[i].Text,item.Font).Width;
						// Center puts the text at X + (cWidth - strWidth) / 2, and Right leaves a
						// 2 px gap at the right edge; both are clamped to the left edge when the
						// text is wider than the column. Example: a 100 px column with 40 px of
						// text starts at X+30 centered and at X+58 right-aligned.
						switch(base.Columns[i].TextAlign)
						{
							case HorizontalAlignment.Center:
								x=subItemRect.X + ((cWidth-strWidth)/2);
								if(x<subItemRect.X){
									x=subItemRect.X;
								}
								
								break;
							case HorizontalAlignment.Right:
								x=subItemRect.X + ((cWidth-strWidth-2));
								if(x<subItemRect.X){
									x=subItemRect.X;
								}

								break;
							case HorizontalAlignment.Left:
								break;
						}
						
						// Progress and status subitems are drawn only in full-row-select mode;
						// otherwise every subitem is drawn as plain text.
						if(base.FullRowSelect)
						{
							if(item.SubItems[i] is ProgressSubItem)
							{
								 ProgressSubItem subItem=item.SubItems[i] as ProgressSubItem;

								if(subItem!=null){
									// The border is inset 2 px and the bar 4 px, and a full bar is
									// Width-7. A Percent of -1 means Value / Maximum is used
									// instead. Example: a 107 px cell gives a 100 px full bar;
									// Value 30 of Maximum 120 is 0.25, which gives a 25 px bar and
									// the label "25%".
									g.DrawRectangle(new Pen(subItem.BorderColor),subItemRect.X+2,subItemRect.Y+2,subItemRect.Width-4,subItemRect.Height-5);

									int fullBarWidth=subItemRect.Width - 7;
									float percentage=0f;

									if(subItem.Percent!=-1){
										percentage=subItem.Percent  / 100.0F;
									}
									else{
										percentage=(float)subItem.Value  / (float)subItem.Maximum;
									}
									float barWidth= fullBarWidth* percentage;
									
									int barWidthInt=(int) barWidth;
									g.FillRectangle(new SolidBrush(subItem.FillColor), subItemRect.X+4,subItemRect.Y+4,barWidthInt,subItemRect.Height-8);
									if(subItem.ShowPercentage){
										int percent=(int) (percentage*100.0F);
										string txtPercent=percent.ToString() + "%";
										// The percentage label is centered horizontally in white
										// 7-point Tahoma, 3.5 px below the top of the cell.
										float posX=subItemRect.X + subItemRect.Width/2 - (g.MeasureString(txtPercent,new Font("Tahoma",7)).Width / 2.0F) ;
										float posY= subItemRect.Y + 3.5F;
										g.DrawString(txtPercent,new Font("Tahoma",7),new SolidBrush(Color.White),posX,posY);
									}
								}
			
							}
							else if(item.SubItems[i] is StatusSubItem)
							{
								if(cWidth > 15){

									StatusSubItem subItem=item.SubItems[i] as StatusSubItem;
									if(subItem!=null){
										if(base.SmallImageList!=null && subItem.Images!=null){
											int intPosX=subItemRect.X;
											// Icons are drawn left to right in 18 px slots (16 px
											// image, 2 px offset). Indices past the end of the
											// image list are skipped, and drawing stops when the
											// next slot would pass the column edge. Example: a 60
											// px column fits slots at 0, 18 and 36; the fourth
											// slot would end at 72 > 60.
											foreach(int imageIndex in subItem.Images){
												if(imageIndex < base.SmallImageList.Images.Count){
													if(intPosX+18 >  (subItemRect.X+cWidth) ){
														break;
													}
													base.SmallImageList.Draw(g, intPosX + 2, subItemRect.Y,16,16,imageIndex);
													intPosX+=18;
												}
											}
										}
									}
								}
							}
							else{
								// normal item
								if(cWidth>3){
									// The text uses the item's chosen color only when
									// UseItemStyleForSubItems is set; otherwise it is black.
									g.DrawString(TruncatedString(item.SubItems[i].Text,cWidth,item.Font,g),item.Font,new SolidBrush(item.UseItemStyleForSubItems ? textColor : Color.Black),x,y+(subItemRect.Height == 14 ? 0 : 2));
								}
							}
						}
						else{
							// full row select = false
							textColor=Color.Black;
							// Because textColor was just set to black, subitems in this mode are
							// always black, whatever the selection state.
							if(cWidth>3){
								g.DrawString(TruncatedString(item.SubItems[i].Text,cWidth,item.Font,g),item.Font,new SolidBrush(item.UseItemStyleForSubItems ? textColor : Color.Black),x,y+(subItemRect.Height == 14 ? 0 : 2));
							}
						}
					}
				}
			}
		}

		public void UpdateProgressSubItem(int item,int subitem)
		{
			// Repaints only that cell, so the caller must change the subitem's value first and
			// then call this to show it.
			this.Invalidate(this.GetSubItemRect(item,subitem));
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			// Painting is skipped while the item collection is being cleared, so rows are not
			// drawn from items that are being removed. Without the native header (no user32, as
			// under Mono) nothing can be measured: the base control draws the rows as text.
			if(this.bItemsClearing || hHeader==IntPtr.Zero){
				return;
			}
			Graphics g=e.Graphics;
			Rectangle r=e.ClipRectangle;

			// In group mode the headers are drawn first and the rows after them; both passes use
			// the same clip rectangle.
			if(!this.mShowInGroups){
				this.DrawRows(g,r);
			}
			else{
				this.DrawGroups(g,r);
				this.DrawRows(g,r);
			}
		}
		
		protected override void OnItemActivate (EventArgs e)
		{
			base.OnItemActivate (e);
		}
		
		protected override void OnMouseDown (MouseEventArgs e)
		{
			base.OnMouseDown (e);
		}
		
		protected override void OnSelectedIndexChanged (EventArgs e)
		{
			base.OnSelectedIndexChanged (e);
// After any selection change, the bounds of item 0 are invalidated; on an empty list this is
// skipped, because there is no item 0.
if(this.Items.Count>0){
			this.Invalidate(this.Items[0].Bounds);
}
		}
		
		
		protected override void OnMouseUp (MouseEventArgs e)
		{
			base.OnMouseUp (e);
		}
		#region GetHoverItemIndex Method
		public int GetHoverItemIndex()
		{

			// Returns whatever ListViewAPI.GetHotItem reports for this handle.
			return ListViewAPI.GetHotItem(this.Handle);
		}
		#endregion
		
		protected override void OnMouseHover (EventArgs e)
		{
			base.OnMouseHover (e);
		}
		
		protected override void OnMouseMove (MouseEventArgs e)
		{
			base.OnMouseMove (e);
		}
#endregion

#region Internal Methods
		/// <summary>
		/// Returns s unchanged when its width is below width+6, or when it has three characters or
		/// fewer. Otherwise its last three characters become "...", and the character before the
		/// ellipsis is removed until the width is at most width+4 or only one character is left
		/// before the ellipsis. Example: "Download" becomes "Downl...", then "Down...", and so on.
		/// </summary>
		protected string TruncatedString(string s, int width,Font font,Graphics g)
		{
			int w = (int)g.MeasureString(s, font).Width;
			int len = s.Length;
			if(w < width + 6){
				return s;
			}

			if(len>3){
				s = s.Substring(0, len - 3) + "...";
				w = (int)g.MeasureString(s, font).Width;
				while( w>width + 2 + 2 ) {
					if(s.Length ==4){
						break;
					}

					s = s.Remove(s.Length -4,1);
					w = (int) g.MeasureString( s, font ).Width;
				}
			}
			return s;
		}


		#region GetHeaderItemRect
		private Rectangle GetHeaderItemRect(int index)
		{
			ListViewStructs.RECT r=new ListViewStructs.RECT();
			// Needs hHeader, so this only gives a result after OnHandleCreated; the native RECT's
			// right and bottom are turned into width and height.
			ListViewAPI.SendMessage(hHeader,HDM_GETITEMRECT,index,ref r);

			return new Rectangle(r.Left,r.Top,r.Right-r.Left,r.Bottom-r.Top);

		}
		#endregion
		#region GetSubItemRect
		private Rectangle GetSubItemRect(int row, int col)
		{
			ListViewStructs.RECT r=new ListViewStructs.RECT();
			// LVM_GETSUBITEMRECT reads the subitem index from Top and the part to measure from
			// Left: 0 for the whole bounds, 1 for the icon, 2 for the label.
			r.Top=col;
			r.Left=0;
			ListViewAPI.SendMessage(this.Handle,ListViewEnums.LVM_GETSUBITEMRECT,row,ref r);
			

			// For subitem 0 the whole-bounds rectangle covers the entire row, so its width is
			// replaced by the width of header column 0.
			if(col==0){
				Rectangle headerItem=this.GetHeaderItemRect(col);
				return new Rectangle(r.Left,r.Top,headerItem.Width,r.Bottom-r.Top);
			}
			else{

				return new Rectangle(r.Left,r.Top,r.Right-r.Left,r.Bottom-r.Top);
			}
		}
		#endregion
		#region GetLabelRect
		private Rectangle GetLabelRect(int row, int col)
		{
			ListViewStructs.RECT r=new ListViewStructs.RECT();
			r.Top=col;
			// A Left of 2 asks for the label part of the cell.
			r.Left=2;
			ListViewAPI.SendMessage(this.Handle,ListViewEnums.LVM_GETSUBITEMRECT,row,ref r);
			
			if(col==0){
				Rectangle headerItem=this.GetHeaderItemRect(col);
				return new Rectangle(r.Left,r.Top,headerItem.Width,r.Bottom-r.Top);
			}
			else{
				return new Rectangle(r.Left,r.Top,r.Right-r.Left,r.Bottom-r.Top);
			}
		}
		#endregion

		#region GetIconRect
		private Rectangle GetIconRect(int row, int col)
		{
			ListViewStructs.RECT r=new ListViewStructs.RECT();
			r.Top=col;
			// A Left of 1 asks for the icon part of the cell.
			r.Left=1;
			r.Right=1;
			ListViewAPI.SendMessage(this.Handle,ListViewEnums.LVM_GETSUBITEMRECT,row,ref r);
			
			if(col==0){
				Rectangle headerItem=this.GetHeaderItemRect(col);
				return new Rectangle(r.Left,r.Top,headerItem.Width,r.Bottom-r.Top);
			}
			else{
				return new Rectangle(r.Left,r.Top,r.Right-r.Left,r.Bottom-r.Top);
			}
		
		}
		#endregion


		#region DrawText
		/// <summary>
		/// Draws with GDI instead of GDI+: the text stays on one line, is centered vertically, ends
		/// in an ellipsis when too long, and shows ampersands literally.
		/// </summary>
		public static void DrawText(Graphics graphics, string text, Font font, Rectangle rect)
		{
			//obtain a windows device object from our graphics object
			IntPtr hdc = graphics.GetHdc(); 
			//obtain a windows font object from our font object
			IntPtr newfont = font.ToHfont();
			//replace the device's font with our font
			IntPtr oldfont = ListViewAPI.SelectObject(hdc, newfont);
			//make the text background transparent
			ListViewAPI.SetBkMode(hdc, ListViewEnums.BackgroundMode.TRANSPARENT);
			//create a native width rectangle structure for our text
			ListViewStructs.RECT r = new ListViewStructs.RECT();
			r.Left = rect.Left;
			r.Top = rect.Top;
			r.Right = r.Left + rect.Width;
			r.Bottom = r.Top + rect.Height;
			//finally, we can draw our text
			ListViewAPI.DrawText(hdc, text, text.Length, ref r,
				( ListViewEnums.DrawTextFormatFlags.DT_END_ELLIPSIS | ListViewEnums.DrawTextFormatFlags.DT_LEFT
				| ListViewEnums.DrawTextFormatFlags.DT_VCENTER | ListViewEnums.DrawTextFormatFlags.DT_SINGLELINE
				| ListViewEnums.DrawTextFormatFlags.DT_NOPREFIX));
			//cleanup resources and return ownership to the device
			ListViewAPI.SelectObject(hdc, oldfont);
			// The old font is selected back before the new one is deleted, and ReleaseHdc must
			// follow GetHdc before the Graphics object is used again.
			ListViewAPI.DeleteObject(newfont);
			graphics.ReleaseHdc(hdc);
			
		}
		#endregion

		private int GetStartPosition()
		{
			// Returns the first item whose top is below Y 0, or 0 when there is none.
			for(int i=0;i<this.Items.Count;i++){
				Item item=this.Items[i];
				if(item.Bounds.Y > 0){
					return i;
				}

			}
			return 0;
		}


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
#endregion


#region Public Methods
		#region ShowTiles Method
		public void ShowTiles(int[] columns)
		{
			// Four bytes per int; the buffer must stay allocated until the last LVM_SETTILEINFO
			// has been sent, which is why it is freed only after the loop.
			IntPtr intArrayPtr=Marshal.AllocHGlobal(columns.Length*4);
			Marshal.Copy(columns,0,intArrayPtr,columns.Length);
			this.m_apiRetVal=ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_SETVIEW,(int)ListViewAPI.ListViewEnums.LV_VIEW_TILE,0);
			ListViewStructs.LVTILEVIEWINFO tInfo=new ListViewStructs.LVTILEVIEWINFO();
			tInfo.cbSize=Marshal.SizeOf(typeof(ListViewStructs.LVTILEVIEWINFO));
			tInfo.dwMask=(int)(ListViewAPI.ListViewEnums.LVTVIM_TILESIZE | ListViewAPI.ListViewEnums.LVTVIM_COLUMNS);
			tInfo.dwFlags=0;
			// The tile view shows as many extra lines as there are requested columns.
			tInfo.cLines=columns.Length;
			this.m_apiRetVal=ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_SETTILEVIEWINFO,0,ref tInfo);
				foreach(Item item in mItems)
				{
					// Subitems from index 1 up to one before the last are grayed.
					for(int i=1;i<item.SubItems.Count-1;i++){
						
						item.SubItems[i].ForeColor=SystemColors.GrayText;
					}
					// construct a tile "rule" (one or more of 'em are needed). 
					// Rules identify the item, number of columns beyond the text, and the items meet the criteria. 
					
					// For each Item, add a rule so we can control the column content (how many appear.
					ListViewStructs.LVTILEINFO tileRule=new ListViewStructs.LVTILEINFO();
					tileRule.cbSize=Marshal.SizeOf(typeof(ListViewStructs.LVTILEINFO));
					tileRule.iItem=item.Index;
					tileRule.cColumns=columns.Length;
					// Every item's tile rule points at the same shared buffer of column indices.
					tileRule.puColumns=intArrayPtr.ToInt32();
					this.m_apiRetVal=ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_SETTILEINFO,0,tileRule);
				}
			
			Marshal.FreeHGlobal(intArrayPtr);
			this.Refresh();
		}
		#endregion

		#region Degroup Method
		/// <summary>
		/// UnGroups the items in the listview control.
		/// </summary>
		/// <returns>true if successful otherwise false</returns>
		public Boolean Degroup()
		{
			// Acts only while grouped: it clears the native and managed groups, turns group view
			// off (wParam 0) and resets the auto-group state. When not grouped it returns false
			// and changes nothing.
			if(ShowInGroups)
			{
				ListViewAPI.ClearListViewGroup(this);
				mGroups.Clear();

				ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_ENABLEGROUPVIEW,0,0);
				
				mShowInGroups=false;
				mAutoGroup=false;
				mAutoGroupCol=null;
				this.mAutoGroupList.Clear();
				
				this.Refresh();
				return true;
			}
			else
			{
				return false;
			}
		}
		#endregion
		#region Regroup Method
		/// <summary>
		/// Re-groups the items in the listview control.
		/// </summary>
		/// <returns>true if successful otherwise false</returns>
		public Boolean Regroup()
		{
			// Rebuilds the native groups from the managed state: each group is added with its
			// GroupIndex, then each item is placed by its own GroupIndex. Auto-grouping is
			// switched off, so later items are no longer filed by column text. Any exception
			// returns false.
			if(ShowInGroups)
			{
				try
				{
					ListViewAPI.ClearListViewGroup(this);
					foreach(Group lvg in Groups)
					{
						ListViewAPI.AddListViewGroup(this,lvg.GroupText,lvg.GroupIndex);
					}

					foreach(Item lvi in Items)
					{
						ListViewAPI.AddItemToGroup(this,lvi.Index,lvi.GroupIndex);
					}
				
				
					ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_ENABLEGROUPVIEW,1,0);
					mShowInGroups=true;
					mAutoGroup=false;
					mAutoGroupCol=null;
					mAutoGroupList.Clear();
					return true;
				}
				catch
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		#endregion
		
		#region AutoGroupByColumn Method
		/// <summary>
		/// Groups the items in the listview control on the basis of provided column.
		/// </summary>
		/// <param name="columnID">Index of the Column that is to be used for grouping the items</param>
		/// <returns>true=successful; false=failure</returns>
		public Boolean AutoGroupByColumn(int columnID)
		{
			// An index outside the columns returns false before anything is cleared.
			if(columnID >= this.Columns.Count || columnID < 0)
			{
				return false;
			}
			
			int groupID;
			
			try
			{
				mAutoGroupList.Clear();
				mGroups.Clear();

				foreach(Item lvi in Items)
				{
					// Example: column texts "A", "B", "A" give the list [A, B]; items 0 and 2 go
					// to group 0, and item 1 to group 1.
					if(!mAutoGroupList.Contains(lvi.SubItems[columnID].Text))
					{
						mAutoGroupList.Add(lvi.SubItems[columnID].Text);
					}
				}

				ListViewAPI.ClearListViewGroup(this);
				foreach(string str in mAutoGroupList)
				{
					// Adding to mGroups raises GroupAdded, which sends the group to the native
					// control only if ShowInGroups is already true.
					mGroups.Add(new Group(str,mAutoGroupList.IndexOf(str)));
				}
				foreach(Item lvi in Items)
				{
					lvi.GroupIndex=mAutoGroupList.IndexOf(lvi.SubItems[columnID].Text);
					this.mGroups[lvi.GroupIndex].Items.Add(lvi.Index);
					groupID=ListViewAPI.AddItemToGroup(this,lvi.Index,mAutoGroupList.IndexOf(lvi.SubItems[columnID].Text));
					if(groupID==-1)
					{
						// A failed native add returns false at once; the items handled before it
						// keep their new groups.
						return false;
					}
				}
				
				
				
				foreach(Group lvg in Groups)
				{
					lvg.Visible=true;
				}

				// Check For the Current State ...

				int GroupState=ListViewAPI.SendMessage(this.Handle,(int)ListViewAPI.ListViewEnums.LVM_ENABLEGROUPVIEW,true,0).ToInt32();
				// LVM_ENABLEGROUPVIEW returns 1 when it changed the state and 0 when group view
				// was already on; the branches combine that with the previous flag. Any other
				// combination leaves all three fields unchanged.
				if(mShowInGroups && GroupState == 0){
					mShowInGroups=true;
					mAutoGroup=true;
					mAutoGroupCol=Columns[columnID];
				}
				else if(!mShowInGroups && GroupState ==1){
					mShowInGroups=true;
					mAutoGroup=true;
					mAutoGroupCol=Columns[columnID];
				}
				else if(!mShowInGroups && GroupState ==0){
					mShowInGroups=false;
					mAutoGroup=false;
					mAutoGroupCol=null;
				}

				this.Refresh();
				return true;
			}
			catch
			{
				return false;
			}
		}
		#endregion
#endregion
#region Event Handlers
		#region Item Created Event Handler
		private void mItems_ItemAdded (object sender, ListViewItemEventArgs e)
		{
			if(mAutoGroup)
			{
				// A text not seen before adds a new group at the next index. Example: with [A, B]
				// known, an item with "C" creates group 2.
				string itemText=e.item.SubItems[mAutoGroupCol.Index].Text;
				
				if(!mAutoGroupList.Contains(itemText))
				{
					mAutoGroupList.Add(itemText);
					int groupIndex=mAutoGroupList.IndexOf(itemText);
					
					mGroups.Add(new Group(itemText,groupIndex));
					e.item.GroupIndex=groupIndex;
				}

				int index=mAutoGroupList.IndexOf(itemText);

				// The item joins its group's index list, the group becomes visible, and the item
				// is then added to the native group.
				if(index < mGroups.Count && index!=-1)
				{
					e.item.GroupIndex=index;
					mGroups[index].Items.Add(e.item.Index);
					mGroups[index].Visible=true;
					int retVal=ListViewAPI.AddItemToGroup(this,e.item.Index,index);
					if(retVal==-1){
						return;
					}
				}
			}
			else if(this.ShowInGroups)
			{
				// In manual group mode only an item that already has a GroupIndex is recorded;
				// that index must be a valid position in mGroups.
				if(e.item.GroupIndex!=-1 && mGroups.Count!=0)
				{
					mGroups[e.item.GroupIndex].Visible=true;
					mGroups[e.item.GroupIndex].Items.Add(e.item.Index);
					ListViewAPI.AddItemToGroup(this,e.item.Index,e.item.GroupIndex);
					this.mShowInGroups=true;
					return;
				}
			}

		}
		#endregion
		#region Item Removed Event Handler
		/// <summary>
		/// Removing an item shifts the indices of every item after it, so all group memberships are
		/// rebuilt from scratch. An item with GroupIndex -1 belongs to no group and is skipped.
		/// </summary>
		private void mItems_ItemRemoved (object sender, ListViewItemEventArgs e)
		{
			foreach(Group g in this.mGroups){
				g.Items.Clear();
			}

			foreach(Item i in this.mItems){
				int gIndex=i.GroupIndex;
				int index=i.Index;
				if(gIndex!=-1){
					// The GroupIndex must be a valid position in mGroups, or the indexer is out of
					// range.
					mGroups[gIndex].Items.Add(index);
				}
			}
		}
		#endregion

		#region Group Created Event Handler
		private void mGroups_GroupAdded (object sender, GroupCollection.GroupEventArgs e)
		{
			// Only while grouped is the group sent to the native control, with its position in the
			// collection as its ID; a result of -1 turns group display off through the
			// ShowInGroups setter.
			if(ShowInGroups)
			{
				string txt=mGroups[e.Index].GroupText;
				int retVal=ListViewAPI.AddListViewGroup(this,txt,e.Index);
				if(retVal==-1)
				{
					this.ShowInGroups=false;
				}
			}
		}
		#endregion

		#region Group Removed Event Handler
		private void mGroups_GroupRemoved (object sender, GroupCollection.GroupEventArgs e)
		{
		}
		#endregion
		#region mItems_ItemsClearing Event Handler
		private void mItems_ItemsClearing (object sender, EventArgs e)
		{
			// Set before the items are removed, so that paints during the clear are skipped.
			bItemsClearing=true;
		}
		#endregion
		#region mItems_ItemsCleared Event Handler
		private void mItems_ItemsCleared (object sender, EventArgs e){
			// Empties the index lists but keeps the groups themselves; painting resumes once the
			// flag is reset.
			foreach(Group g in this.mGroups){
				g.Items.Clear();
			}
			bItemsClearing=false;
		}
		#endregion
#endregion

	}
#endregion
#endregion
}
