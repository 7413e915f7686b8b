/*
 * A Windows Forms menu item whose submenu lists the Send To targets. The constructor builds the
 * native block, which calls AddItem once per target; each call appends both a record to m_pItems
 * and a submenu item, and the owner-draw and click handlers look up the record by that item's
 * index. Clicking raises this item's Click with SendToClickEventArgs and sends the chosen file to
 * the target. Replace puts this item in another item's place, and Restore undoes it.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace mimeVio
{
	public class SendToMenuItem : MenuItem
	{
		protected readonly int m_iHorGap;

		protected bool m_bEnableBitmap;

		protected MenuItem m_pReplacedItem;

		protected EventHandler m_pReplacedClickEventHandler;

		protected unsafe CSendToMenu* m_pWrap;

		/// <summary>
		/// Parallel to MenuItems: entry i describes submenu item i.
		/// </summary>
		protected ArrayList m_pItems;

		public unsafe SendToMenuItem()
		{
			m_iHorGap = 4;
			m_bEnableBitmap = true;
			m_pItems = new ArrayList();
			// The block comes from malloc so that DestroySendToMenu can free it; building it fills
			// the submenu through AddItem.
			m_pWrap = Module.ConstructSendToMenu((CSendToMenu*)Module.@new((uint)sizeof(CSendToMenu)), this);
		}

		protected override unsafe void Dispose(bool disposing)
		{
			if (m_pWrap != null)
			{
				// Flag 1 releases the shell objects and frees the block; clearing the field keeps
				// a second Dispose from doing it again.
				Module.DestroySendToMenu(m_pWrap, 1);
				m_pWrap = null;
			}
			base.Dispose(disposing);
		}

		internal unsafe void AddItem(string strName, Bitmap pBmp, _ITEMIDLIST* pidl)
		{
			CSendToMenuItem item = new CSendToMenuItem();
			item.m_pidl = pidl;
			item.m_pbmpNormal = pBmp;
			m_pItems.Add(item);
			MenuItem menuItem = new MenuItem(strName);
			menuItem.OwnerDraw = m_bEnableBitmap;
			menuItem.DrawItem += new DrawItemEventHandler(CustomDrawItem);
			menuItem.MeasureItem += new MeasureItemEventHandler(CustomMeasureItem);
			menuItem.Click += new EventHandler(CustomClickItem);
			MenuItems.Add(menuItem);
		}

		protected void CustomMeasureItem(object sender, MeasureItemEventArgs e)
		{
			// Text 60x15, a 16x16 icon and a menu height of 19 give height 19 and width 4*2+16+60
			// = 84.
			Size size = e.Graphics.MeasureString(MenuItems[e.Index].Text, SystemInformation.MenuFont).ToSize();
			CSendToMenuItem item = (CSendToMenuItem)m_pItems[e.Index];
			e.ItemHeight = Math.Max(size.Height, item.m_pbmpNormal.Height);
			e.ItemHeight = Math.Max(e.ItemHeight, SystemInformation.MenuHeight);
			e.ItemWidth = m_iHorGap * 2 + item.m_pbmpNormal.Width + size.Width;
		}

		protected void CustomDrawItem(object sender, DrawItemEventArgs e)
		{
			e.DrawBackground();
			if ((e.State & DrawItemState.Focus) != 0)
				e.DrawFocusRectangle();

			Color color;
			if ((e.State & DrawItemState.Disabled) != 0)
				color = SystemColors.GrayText;
			else if ((e.State & DrawItemState.Selected) != 0)
				color = SystemColors.HighlightText;
			else
				color = SystemColors.MenuText;
			SolidBrush brush = new SolidBrush(color);

			CSendToMenuItem item = (CSendToMenuItem)m_pItems[e.Index];
			Rectangle bounds = e.Bounds;
			// The icon is centred vertically, plus one pixel: bounds height 19 and icon height 16
			// give (19-16)/2+1 = 2.
			Point location = new Point(bounds.X + m_iHorGap, bounds.Y + (bounds.Height - item.m_pbmpNormal.Height) / 2 + 1);
			e.Graphics.DrawImageUnscaled(item.m_pbmpNormal, location);

			string text = MenuItems[e.Index].Text;
			Size size = e.Graphics.MeasureString(text, SystemInformation.MenuFont).ToSize();
			// Text starts after a gap, the icon and a second gap, matching the width measured in
			// CustomMeasureItem.
			RectangleF layout = new RectangleF(
				m_iHorGap * 2 + item.m_pbmpNormal.Width + bounds.X,
				bounds.Y + (bounds.Height - size.Height) / 2 + 1,
				bounds.Width,
				bounds.Height);
			e.Graphics.DrawString(text, e.Font, brush, layout);
			brush.Dispose();
		}

		protected unsafe void CustomClickItem(object sender, EventArgs e)
		{
			MenuItem menuItem = sender as MenuItem;
			if (menuItem != null)
			{
				CSendToMenuItem item = (CSendToMenuItem)m_pItems[menuItem.Index];
				SendToClickEventArgs args = new SendToClickEventArgs();
				// Click handlers receive these args and can set FileName; a null name becomes
				// IntPtr.Zero, which SendFile ignores.
				OnClick(args);
				IntPtr fileName = args.FileName == null ? IntPtr.Zero : Marshal.StringToCoTaskMemUni(args.FileName);
				Module.SendFile(m_pWrap, (ushort*)fileName.ToPointer(), item.m_pidl);
				Marshal.FreeCoTaskMem(fileName);
			}
		}

		public bool EnableBitmap
		{
			get
			{
				return m_bEnableBitmap;
			}
			set
			{
				// With this off, submenu items are no longer owner drawn, so they show plain text
				// without icons.
				if (value != m_bEnableBitmap)
				{
					m_bEnableBitmap = value;
					for (int i = 0; i < MenuItems.Count; i++)
					{
						MenuItems[i].OwnerDraw = m_bEnableBitmap;
					}
				}
			}
		}

		public void Replace(MenuItem menuItem, EventHandler eventHandler)
		{
			if (menuItem != null && eventHandler != null)
			{
				// Any earlier replaced item goes back first, so only one is held at a time.
				Restore();
				menuItem.Parent.MenuItems.Add(menuItem.Index, this);
				BarBreak = menuItem.BarBreak;
				Break = menuItem.Break;
				DefaultItem = menuItem.DefaultItem;
				Enabled = menuItem.Enabled;
				Index = menuItem.Index;
				MdiList = menuItem.MdiList;
				MergeOrder = menuItem.MergeOrder;
				MergeType = menuItem.MergeType;
				Shortcut = menuItem.Shortcut;
				ShowShortcut = menuItem.ShowShortcut;
				Text = menuItem.Text;
				Visible = menuItem.Visible;
				m_pReplacedClickEventHandler = eventHandler;
				// The replaced item's handler joins this item's Click, so it receives the
				// SendToClickEventArgs and can supply the file name.
				Click += eventHandler;
				m_pReplacedItem = menuItem;
				menuItem.Parent.MenuItems.Remove(menuItem);
				return;
			}
			throw new ArgumentNullException();
		}

		public void Restore()
		{
			if (m_pReplacedItem != null)
			{
				// The handler is detached and the original item is put back at this item's
				// position before this item is removed.
				Click -= m_pReplacedClickEventHandler;
				m_pReplacedClickEventHandler = null;
				Parent.MenuItems.Add(Index, m_pReplacedItem);
				m_pReplacedItem.Index = Index;
				Parent.MenuItems.Remove(this);
				m_pReplacedItem = null;
			}
		}
	}
}
