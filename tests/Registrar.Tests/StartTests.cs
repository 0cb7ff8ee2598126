/*
 * Checks that the key tree's top level lists the seven hives in this order, under display names.
 */
using System.Collections.Generic;
using Gtk;
using Xunit;

namespace Registrar.Tests
{
	public class StartTests : WindowTest
	{
		[Fact]
		public void
		KeysTreeShowsTheSevenHives ()
		{
			List<string> hives = new List<string> ();
			TreeIter iter;
			win.Keys.GetIterFirst (out iter);
			do
				hives.Add ((string) win.Keys.GetValue (iter, 0));
			while (win.Keys.IterNext (ref iter));
			Assert.Equal (new [] { "Classes Root", "Current User", "Local Machine", "Users",
					"Current Configuration", "Dynamic Data", "Performance Data" }, hives);
		}
	}
}
