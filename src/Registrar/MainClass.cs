using Gtk;
using Microsoft.Win32;
using Gdk;

namespace Registrar
{
	class MainClass
	{
		public static void
		Main (string[] args)
		{
			// Gtk must be initialised before any widget is created.
			Application.Init ();
			// The window's icons are blank placeholders shipped in icons/ beside the program.
			IconTheme.Default.AppendSearchPath (System.IO.Path.Combine (System.AppDomain.CurrentDomain.BaseDirectory, "icons"));
			var win = new MainWindow ();
			win.Show ();
			Application.Run ();
		}
	}
}
