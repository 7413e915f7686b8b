/*
 * Tests SendToMenuItem against a throwaway folder named by the SENDTO environment variable. They
 * check the listed items, owner-drawn measuring and drawing, clicks that copy a file, and swapping
 * the menu into a parent menu. Every test that needs targets calls MakeSendToFolder before
 * building a menu, because the variable is process-wide state the menu is expected to reflect when
 * constructed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using mimeVio;
using Xunit;

namespace SendToMenu.Tests
{
	public class SendToMenuItemTests
	{
		/// <summary>
		/// Subclass that exposes the inherited CustomMeasureItem and CustomDrawItem, so the tests
		/// can call them directly without showing a window.
		/// </summary>
		private class DrawnMenuItem : SendToMenuItem
		{
			public void Measure(MeasureItemEventArgs e)
			{
				CustomMeasureItem(this, e);
			}

			public void Draw(DrawItemEventArgs e)
			{
				CustomDrawItem(this, e);
			}
		}

		/// <summary>
		/// Creates a random temp folder holding one subfolder and one file, then points SENDTO at
		/// it; the folder is left on disk afterward.
		/// </summary>
		private static string MakeSendToFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(Path.Combine(folder, "Documents"));
			File.WriteAllText(Path.Combine(folder, "Notes.sh"), "echo");
			Environment.SetEnvironmentVariable("SENDTO", folder);
			return folder;
		}

		[Fact]
		public void ListsTheSendToFolderInNameOrderAndNothingWithoutIt()
		{
			MakeSendToFolder();
			using (SendToMenuItem menu = new SendToMenuItem())
			{
				// The file is expected to appear as "Notes" without its extension, after
				// "Documents" in name order.
				Assert.Equal(new[] { "Documents", "Notes" }, menu.MenuItems.Cast<MenuItem>().Select(item => item.Text));
			}
			Environment.SetEnvironmentVariable("SENDTO", null);
			using (SendToMenuItem menu = new SendToMenuItem())
				Assert.Empty(menu.MenuItems);
		}

		[Fact]
		public void ItemsAreOwnerDrawnWithTheBitmapAtTheGap()
		{
			MakeSendToFolder();
			using (DrawnMenuItem menu = new DrawnMenuItem())
			using (Bitmap canvas = new Bitmap(200, 22))
			using (Graphics graphics = Graphics.FromImage(canvas))
			{
				Assert.True(menu.MenuItems[0].OwnerDraw);
				MeasureItemEventArgs measure = new MeasureItemEventArgs(graphics, 0);
				menu.Measure(measure);
				// The expected width is two 4-pixel gaps plus the 16-pixel bitmap plus the text
				// width of "Documents" in the menu font.
				Assert.Equal(4 * 2 + 16 + graphics.MeasureString("Documents", SystemInformation.MenuFont).ToSize().Width, measure.ItemWidth);

				menu.Draw(new DrawItemEventArgs(graphics, SystemInformation.MenuFont, new Rectangle(10, 0, 190, 22), 0, DrawItemState.None));
				// In bounds 22 high at x 10, the 16-pixel bitmap starts at (10 + 4, 3 + 1).
				Color icon = Color.FromArgb(0x40, 0x80, 0xc0);
				Assert.Equal(icon, canvas.GetPixel(14, 4));
				// The pixels one to the left and one above must differ, which pins the icon's
				// exact corner.
				Assert.NotEqual(icon, canvas.GetPixel(13, 4));
				Assert.NotEqual(icon, canvas.GetPixel(14, 3));

				menu.EnableBitmap = false;
				Assert.False(menu.MenuItems[0].OwnerDraw || menu.MenuItems[1].OwnerDraw);
			}
		}

		[Fact]
		public void ClickingAFolderTargetCopiesTheFileIntoItUnlessFileNameIsNull()
		{
			string folder = MakeSendToFolder(), copy = Path.Combine(folder, "Documents", "Notes.sh");
			SendToMenuItem menu = new SendToMenuItem();
			// No Click handler is attached yet, so FileName stays null and nothing is copied; the
			// later handler supplies the source path, and the copy is expected in Documents under
			// the same name.
			menu.MenuItems[0].PerformClick();
			Assert.False(File.Exists(copy));
			menu.Click += (sender, e) => ((SendToClickEventArgs)e).FileName = Path.Combine(folder, "Notes.sh");
			menu.MenuItems[0].PerformClick();
			menu.Dispose();
			Assert.Equal("echo", File.ReadAllText(copy));
		}

		[Fact]
		public void ReplaceTakesTheItemsPlaceAndRestorePutsItBack()
		{
			MenuItem original = new MenuItem("Send To");
			MenuItem file = new MenuItem("File", new MenuItem[] { new MenuItem(), original, new MenuItem() });
			using (SendToMenuItem menu = new SendToMenuItem())
			{
				// The menu should take the original's index 1 and its text while the sibling count
				// stays at 3, and Restore should swap the original back.
				menu.Replace(original, delegate { });
				Assert.Same(menu, file.MenuItems[1]);
				Assert.Equal("Send To", menu.Text);
				Assert.Equal(3, file.MenuItems.Count);
				menu.Restore();
				Assert.Same(original, file.MenuItems[1]);
				Assert.Equal(3, file.MenuItems.Count);
				Assert.Throws<ArgumentNullException>(() => menu.Replace(null, delegate { }));
			}
		}
	}
}
