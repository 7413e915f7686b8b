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
				int textWidth = graphics.MeasureString("Documents", SystemInformation.MenuFont).ToSize().Width;
				Assert.Equal(4 * 2 + 16 + textWidth, measure.ItemWidth);

				menu.Draw(new DrawItemEventArgs(graphics, SystemInformation.MenuFont, new Rectangle(10, 0, 190, 22), 0, DrawItemState.None));
				// A 16-high bitmap in bounds 22 high lands at y = 3 + 1, x = 10 + gap.
				Color icon = Color.FromArgb(0x40, 0x80, 0xc0);
				Assert.Equal(icon, canvas.GetPixel(14, 4));
				Assert.NotEqual(icon, canvas.GetPixel(13, 4));
				Assert.NotEqual(icon, canvas.GetPixel(14, 3));

				menu.EnableBitmap = false;
				Assert.False(menu.MenuItems[0].OwnerDraw || menu.MenuItems[1].OwnerDraw);
			}
		}

		[Fact]
		public void ReplaceTakesTheItemsPlaceAndRestorePutsItBack()
		{
			MenuItem original = new MenuItem("Send To");
			MenuItem file = new MenuItem("File", new MenuItem[] { new MenuItem(), original, new MenuItem() });
			using (SendToMenuItem menu = new SendToMenuItem())
			{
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
