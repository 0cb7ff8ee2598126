/*
 * Drives the window's value pane through its handlers and checks both the registry and the list
 * store. Shown maps the name column to the data column and is empty when the store has no rows.
 * Most tests select the test key first, which fills the pane.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Xunit;

namespace Registrar.Tests
{
	public class ValueTests : WindowTest
	{
		Dictionary<string, object>
		Shown ()
		{
			Dictionary<string, object> shown = new Dictionary<string, object> ();
			TreeIter iter;
			if (win.Values.GetIterFirst (out iter)) {
				do
					shown [(string) win.Values.GetValue (iter, 0)] = win.Values.GetValue (iter, 1);
				while (win.Values.IterNext (ref iter));
			}
			return shown;
		}

		[Fact]
		public void
		SelectedKeyShowsItsValuesWithTheirData ()
		{
			testkey.SetValue ("text", "abc");
			testkey.SetValue ("number", 42);
			testkey.SetValue ("bytes", new byte [] { 1, 2 });
			win.Select (TestKeyName);
			Dictionary<string, object> shown = Shown ();
			Assert.Equal (3, shown.Count);
			Assert.Equal ("abc", shown ["text"]);
			// The data column holds the value's object, so the number compares as the int 42 and
			// the bytes as an array.
			Assert.Equal (42, shown ["number"]);
			Assert.Equal (new byte [] { 1, 2 }, shown ["bytes"]);
		}

		[Fact]
		public void
		AddValueNumbersNewValuesUnderTheCurrentKeyOnly ()
		{
			// With no key selected, Add Value creates nothing and the pane stays empty.
			win.Call ("OnAddValueActivated", EventArgs.Empty);
			Assert.Empty (Shown ());
			win.Select (TestKeyName);
			win.Call ("OnAddValueActivated", EventArgs.Empty);
			win.Call ("OnAddValueActivated", EventArgs.Empty);
			Assert.Equal ("", testkey.GetValue ("New Value"));
			// The second new value gets the suffix 1 rather than replacing the first.
			Assert.Equal ("", testkey.GetValue ("New Value 1"));
			Assert.Equal ("", Shown () ["New Value 1"]);
		}

		[Fact]
		public void
		CursorWithNoKeySelectedLeavesThePaneEmpty ()
		{
			win.Call ("OnKeystreeCursorChanged", EventArgs.Empty);
			Assert.Empty (Shown ());
		}

		[Fact]
		public void
		EditingDataStoresAndShowsIt ()
		{
			testkey.SetValue ("text", "old");
			win.Select (TestKeyName);
			// Path "0" is the first row, the key's only value.
			win.Call ("OnDataCellEdited", TestWindow.Edited ("0", "new"));
			Assert.Equal ("new", testkey.GetValue ("text"));
			Assert.Equal ("new", Shown () ["text"]);
			// An integer stays an integer.
			testkey.SetValue ("text", 1);
			// Selecting again reloads the pane, so row 0 holds the integer when edited and 43 is
			// stored as an int.
			win.Select (TestKeyName);
			win.Call ("OnDataCellEdited", TestWindow.Edited ("0", "43"));
			Assert.Equal (43, testkey.GetValue ("text"));
		}

		[Fact]
		public void
		RenamingAValueKeepsItsData ()
		{
			testkey.SetValue ("old", 7);
			win.Select (TestKeyName);
			win.Call ("OnValNameCellEdited", TestWindow.Edited ("0", "new"));
			Assert.Null (testkey.GetValue ("old"));
			Assert.Equal (7, testkey.GetValue ("new"));
			// Renaming to the current name must keep the data.
			win.Call ("OnValNameCellEdited", TestWindow.Edited ("0", "new"));
			Assert.Equal (7, testkey.GetValue ("new"));
		}

		[Fact]
		public void
		DeleteValueRemovesTheSelectedValue ()
		{
			testkey.SetValue ("gone", "x");
			testkey.SetValue ("kept", "y");
			win.Select (TestKeyName);
			// With no row selected in the value pane, nothing is deleted.
			win.Call ("OnDeleteValueActivated", EventArgs.Empty);
			Assert.Equal (2, Shown ().Count);
			TreeIter iter;
			win.Values.GetIterFirst (out iter);
			// Row order is not assumed, so the loop walks to the row named gone.
			while (!"gone".Equals (win.Values.GetValue (iter, 0)))
				win.Values.IterNext (ref iter);
			win.ValuesTree.Selection.SelectIter (iter);
			win.Call ("OnDeleteValueActivated", EventArgs.Empty);
			Assert.Equal (new [] { "kept" }, testkey.GetValueNames ());
			Assert.Equal (new [] { "kept" }, Shown ().Keys);
		}
	}
}
