using System;
using Microsoft.Win32;
using Xunit;

namespace Registrar.Tests
{
	public class KeyTests : WindowTest
	{
		[Fact]
		public void
		RenamingAKeyMovesItsValuesAndSubkeys ()
		{
			testkey.CreateSubKey ("old").SetValue ("v", "data");
			testkey.CreateSubKey ("old\\sub");
			string path = win.Keys.GetPath (win.Row (TestKeyName, "old")).ToString ();
			win.Call ("OnKeyNameCellEdited", TestWindow.Edited (path, "new"));
			Assert.Null (testkey.OpenSubKey ("old"));
			RegistryKey moved = testkey.OpenSubKey ("new");
			Assert.Equal ("data", moved.GetValue ("v"));
			Assert.NotNull (moved.OpenSubKey ("sub"));
			// The tree below the renamed row holds the moved keys: expanding it reads them.
			win.Row (TestKeyName, "new", "sub");
			// An edit that leaves the name as it was, or changes only its case, loses nothing.
			win.Call ("OnKeyNameCellEdited", TestWindow.Edited (path, "New"));
			Assert.Equal ("data", testkey.OpenSubKey ("new").GetValue ("v"));
			Assert.NotNull (testkey.OpenSubKey ("new\\sub"));
		}
	}
}
