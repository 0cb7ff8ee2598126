using System;
using System.Linq;
using Gtk;
using Microsoft.Win32;
using Xunit;

namespace Registrar.Tests
{
	public class KeyTests : WindowTest
	{
		[Fact]
		public void
		AddKeyNumbersNewKeysUnderTheSelectedKey ()
		{
			// With no key selected nothing happens.
			win.Call ("OnAddKeyActivated", EventArgs.Empty);
			win.Select (TestKeyName);
			win.Call ("OnAddKeyActivated", EventArgs.Empty);
			win.Call ("OnAddKeyActivated", EventArgs.Empty);
			Assert.Equal (new [] { "new key", "new key 1" }, testkey.GetSubKeyNames ().OrderBy (name => name));
			win.Row (TestKeyName, "New Key 1");
		}

		[Fact]
		public void
		DeleteKeyRemovesItsBranch ()
		{
			testkey.CreateSubKey ("doomed\\below");
			testkey.CreateSubKey ("kept");
			win.Select (TestKeyName, "doomed");
			win.Call ("OnDeleteKeyActivated", EventArgs.Empty);
			Assert.Equal (new [] { "kept" }, testkey.GetSubKeyNames ());
			Assert.False (win.Keys.IterNthChild (out TreeIter gone, win.Row (TestKeyName), 1));
			// Add Value then finds no current key, rather than the deleted one.
			win.Call ("OnAddValueActivated", EventArgs.Empty);
			// A hive is not deleted.
			win.Select ();
			win.Call ("OnDeleteKeyActivated", EventArgs.Empty);
			Assert.NotNull (Registry.CurrentUser.OpenSubKey (TestKeyName));
		}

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
			// An edit that leaves the name as it was, changes only its case, or empties it, loses nothing.
			win.Call ("OnKeyNameCellEdited", TestWindow.Edited (path, "New"));
			win.Call ("OnKeyNameCellEdited", TestWindow.Edited (path, ""));
			Assert.Empty (testkey.GetValueNames ());
			Assert.Equal ("data", testkey.OpenSubKey ("new").GetValue ("v"));
			Assert.NotNull (testkey.OpenSubKey ("new\\sub"));
		}

		[Fact]
		public void
		FindPutsTheCursorOnAKeyBelowTheSelectedOne ()
		{
			testkey.CreateSubKey ("one\\two\\target").SetValue ("v", "found");
			win.Select (TestKeyName);
			Assert.True (win.Find ("TARG"));
			TreeIter selected;
			win.KeysTree.Selection.GetSelected (out selected);
			Assert.Equal ("target", win.Keys.GetValue (selected, 0));
			win.Values.GetIterFirst (out selected);
			Assert.Equal ("found", win.Values.GetValue (selected, 1));
			win.Select (TestKeyName);
			Assert.False (win.Find ("no key holds this"));
		}
	}
}
