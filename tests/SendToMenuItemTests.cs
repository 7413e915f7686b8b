using System;
using System.Windows.Forms;
using mimeVio;
using Xunit;

namespace SendToMenu.Tests
{
	public class SendToMenuItemTests
	{
		[Fact]
		public void ReplaceTakesTheItemsPlaceAndRestorePutsItBack()
		{
			MenuItem original = new MenuItem("Send To");
			MenuItem file = new MenuItem("File", new MenuItem[] { new MenuItem("Open"), original, new MenuItem("Exit") });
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
