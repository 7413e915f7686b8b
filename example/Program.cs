using System;
using System.Windows.Forms;
using mimeVio;

namespace Example
{
	/// <summary>
	/// A form whose File > Send To menu sends the file named on the command line.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Form form = new Form();
			MenuItem sendTo = new MenuItem("Send To");
			form.Menu = new MainMenu(new MenuItem[] { new MenuItem("&File", new MenuItem[] { new MenuItem("Open"), sendTo }) });
			SendToMenuItem menu = new SendToMenuItem();
			menu.Replace(sendTo, delegate(object sender, EventArgs e)
			{
				((SendToClickEventArgs)e).FileName = args.Length > 0 ? args[0] : null;
			});
			Application.Run(form);
		}
	}
}
