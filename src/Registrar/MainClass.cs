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
			var win = new MainWindow ();
			win.Show ();
			Application.Run ();
		}
	}
}
