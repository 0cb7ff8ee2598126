using System;
using System.Reflection;
using Gtk;
using Microsoft.Win32;
using Registrar;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Registrar.Tests
{
	/// <summary>
	/// A key of the tests' own under the current user, made anew before the window fills its tree,
	/// and deleted afterwards.
	/// </summary>
	public abstract class WindowTest : IDisposable
	{
		// Mono keeps key names in lower case.
		public const string TestKeyName = "registrartests";

		protected RegistryKey testkey;
		protected TestWindow win;

		protected WindowTest ()
		{
			Registry.CurrentUser.DeleteSubKeyTree (TestKeyName, false);
			testkey = Registry.CurrentUser.CreateSubKey (TestKeyName);
			win = new TestWindow ();
		}

		public void
		Dispose ()
		{
			win.Destroy ();
			Registry.CurrentUser.DeleteSubKeyTree (TestKeyName, false);
		}
	}

	/// <summary>
	/// The main window as Main builds it, with its protected handlers and stores open to the tests.
	/// </summary>
	public class TestWindow : MainWindow
	{
		static TestWindow ()
		{
			Application.Init ();
			IconTheme.Default.AppendSearchPath (System.IO.Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "icons"));
		}

		/// <summary>Runs a handler of the window by its name, as Stetic.Gui binds them.</summary>
		public void
		Call (string handler,
			  EventArgs args)
		{
			typeof (MainWindow).GetMethod (handler, BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke (this, new object [] { this, args });
		}

		/// <summary>What a cell renderer reports when editing the cell at path ends.</summary>
		public static EditedArgs
		Edited (string path,
				string text)
		{
			EditedArgs args = new EditedArgs ();
			args.Args = new object [] { path, text };
			return args;
		}

		public bool
		Find (string text)
		{
			return FindKey (text);
		}

		public TreeStore Keys { get { return keysstore; } }
		public ListStore Values { get { return valuestore; } }
		public TreeView KeysTree { get { return keystree; } }
		public TreeView ValuesTree { get { return valuestree; } }

		/// <summary>The row of a key below Current User, by its path of names; the rows on the
		/// way are filled as expanding them would.</summary>
		public TreeIter
		Row (params string[] names)
		{
			TreeIter iter;
			keysstore.IterNthChild (out iter, 1);
			foreach (string name in names) {
				keystree.ExpandRow (keysstore.GetPath (iter), false);
				TreeIter child;
				keysstore.IterChildren (out child, iter);
				while (!name.Equals (keysstore.GetValue (child, 0)))
					Assert.True (keysstore.IterNext (ref child), name + " not in the tree");
				iter = child;
			}
			return iter;
		}

		public void
		Select (params string[] names)
		{
			keystree.SetCursor (keysstore.GetPath (Row (names)), null, false);
		}
	}
}
