/*
 * Builds the main window's interface in code from an id and ties it to the window it is given. For
 * "Registrar.MainWindow" it makes a group of named actions and turns them into a menu bar and a
 * toolbar through a UI manager. It lays out a vertical box holding the menu, the toolbar, a pane
 * of two tree views and a status bar, and binds events to the window's handlers by method name.
 * Each named object goes into a table whose entries then fill the window's fields of the same
 * name. Any other id builds nothing and fills no field.
 */
namespace Stetic
{
	using System;
	using Gtk;
	
	internal class Gui
	{
		/// <summary>
		/// Passes the type's full name, so for MainWindow the id is "Registrar.MainWindow".
		/// </summary>
		public static void Build (object obj, Type type)
		{
			Build (obj, type.FullName);
		}
		
		public static void Build (object obj, string id)
		{
			// The keys of this table are the names the field loop at the end matches against the
			// window's fields; for example, "keystree" fills the keystree field.
			System.Collections.Hashtable widgets = new System.Collections.Hashtable ();
			if (id == "Registrar.MainWindow") {
				Gtk.Window MainWindow = (Gtk.Window) obj;
				MainWindow.Title = "Registrar";
				Gtk.UIManager MainWindow_UimanagerUI = new Gtk.UIManager ();
				Gtk.ActionGroup _Default = new Gtk.ActionGroup ("Default");
				// Each action's name is what the ui strings below use in their action attributes;
				// the second argument is the label shown, with an underscore before its mnemonic
				// letter.
				Gtk.Action _Registry = new Gtk.Action ("Registry", "_Registry", null, null);
				_Registry.ShortLabel = "_File";
				widgets["Registry"] = _Registry;
				_Default.Add (_Registry, null);
				Gtk.Action _Keys = new Gtk.Action ("Keys", "_Keys", null, null);
				_Keys.ShortLabel = "_Keys";
				widgets["Keys"] = _Keys;
				_Default.Add (_Keys, null);
				Gtk.Action _Values = new Gtk.Action ("Values", "_Values", null, null);
				_Values.ShortLabel = "_Values";
				widgets["Values"] = _Values;
				_Default.Add (_Values, null);
				Gtk.Action quit1 = new Gtk.Action ("Quit", "_Quit", null, "gtk-quit");
				quit1.ShortLabel = "_Quit";
				widgets["Quit"] = quit1;
				_Default.Add (quit1, null);
				Gtk.Action export = new Gtk.Action ("Export", "_Export...", null, null);
				export.ShortLabel = "_Export...";
				widgets["Export"] = export;
				_Default.Add (export, null);
				Gtk.Action import = new Gtk.Action ("Import", "_Import...", null, null);
				import.ShortLabel = "_Import...";
				widgets["Import"] = import;
				_Default.Add (import, null);
				Gtk.Action add_key = new Gtk.Action ("AddKey", "_Add Key", null, "gtk-add");
				add_key.ShortLabel = "_Add Key";
				widgets["AddKey"] = add_key;
				_Default.Add (add_key, null);
				Gtk.Action add_value = new Gtk.Action ("AddValue", "_Add Value", null, "gtk-add");
				add_value.ShortLabel = "_Add Value";
				widgets["AddValue"] = add_value;
				_Default.Add (add_value, null);
				Gtk.Action delete_value = new Gtk.Action ("DeleteValue", "_Delete Value", null, "gtk-remove");
				delete_value.ShortLabel = "_Delete Value";
				widgets["DeleteValue"] = delete_value;
				_Default.Add (delete_value, null);
				Gtk.Action delete_key = new Gtk.Action ("DeleteKey", "_Delete Key", null, "gtk-remove");
				delete_key.ShortLabel = "_Delete Key";
				widgets["DeleteKey"] = delete_key;
				_Default.Add (delete_key, null);
				Gtk.Action search = new Gtk.Action ("Search", "Search", null, null);
				search.ShortLabel = "Search";
				widgets["Search"] = search;
				_Default.Add (search, null);
				Gtk.Action find = new Gtk.Action ("Find", "_Find...", null, null);
				find.ShortLabel = "_Find...";
				widgets["Find"] = find;
				_Default.Add (find, null);
				// The group must be inserted before the ui strings are added, because the manager
				// resolves their action names from its groups; adding the accel group lets the
				// window take the actions' shortcuts.
				MainWindow_UimanagerUI.InsertActionGroup (_Default, 0);
				MainWindow.AddAccelGroup (MainWindow_UimanagerUI.AccelGroup);
				MainWindow.Icon = Gtk.IconTheme.Default.LoadIcon ("gtk-edit", 16, (Gtk.IconLookupFlags)0);
				MainWindow.WindowPosition = Gtk.WindowPosition.CenterOnParent;
				MainWindow.Events = ((Gdk.EventMask)(0));
				MainWindow.Name = "Registrar.MainWindow";
				Gtk.VBox vbox2 = new Gtk.VBox ();
				vbox2.Events = ((Gdk.EventMask)(0));
				vbox2.Name = "vbox2";
				// In the menu bar, Registry holds Export and Import, then Quit after a separator,
				// while Keys, Values and Search hold the add, delete and find actions. The path
				// "/menubar1" comes from the name in this string.
				MainWindow_UimanagerUI.AddUiFromString ("<ui><menubar name='menubar1'><menu action='Registry'><menuitem action='Export'/><menuitem action='Import'/><separator/><menuitem action='Quit'/></menu><menu action='Keys'><menuitem action='AddKey'/><menuitem action='DeleteKey'/></menu><menu action='Values'><menuitem action='AddValue'/><menuitem action='DeleteValue'/></menu><menu action='Search'><menuitem action='Find'/></menu></menubar></ui>");
				Gtk.MenuBar w1 = ((Gtk.MenuBar)(MainWindow_UimanagerUI.GetWidget ("/menubar1")));
				w1.Events = ((Gdk.EventMask)(0));
				w1.Name = "menubar1";
				widgets["menubar1"] = w1;
				vbox2.Add (w1);
				// Packing is set through the child's properties after adding. The menu bar,
				// toolbar and status bar keep their own height, so the pane, which keeps the
				// default expand, takes any spare height.
				Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(vbox2[w1]));
				w2.Position = 0;
				w2.Expand = false;
				w2.Fill = false;
				// The toolbar reuses the same actions, so a tool button and its menu item run one
				// handler.
				MainWindow_UimanagerUI.AddUiFromString ("<ui><toolbar name='toolbar1'><toolitem action='AddKey'/><toolitem action='DeleteKey'/><separator/><toolitem action='AddValue'/><toolitem action='DeleteValue'/><separator/><toolitem action='Find'/><separator/><toolitem action='Quit'/></toolbar></ui>");
				Gtk.Toolbar w3 = ((Gtk.Toolbar)(MainWindow_UimanagerUI.GetWidget ("/toolbar1")));
				w3.ShowArrow = false;
				w3.ToolbarStyle = Gtk.ToolbarStyle.Icons;
				w3.IconSize = Gtk.IconSize.LargeToolbar;
				w3.Events = ((Gdk.EventMask)(0));
				w3.Name = "toolbar1";
				widgets["toolbar1"] = w3;
				vbox2.Add (w3);
				Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(vbox2[w3]));
				w5.Position = 1;
				w5.Expand = false;
				w5.Fill = false;
				Gtk.HPaned hpaned1 = new Gtk.HPaned ();
				hpaned1.Position = 188;
				hpaned1.CanFocus = true;
				hpaned1.Events = ((Gdk.EventMask)(0));
				hpaned1.Name = "hpaned1";
				Gtk.TreeView w6 = new Gtk.TreeView ();
				w6.CanFocus = true;
				w6.Events = ((Gdk.EventMask)(0));
				w6.Name = "keystree";
				w6.WidthRequest = 200;
				widgets["keystree"] = w6;
				hpaned1.Add (w6);
				Gtk.Paned.PanedChild w7 = ((Gtk.Paned.PanedChild)(hpaned1[w6]));
				// With resize off, the keys pane keeps its width when the window is resized, and
				// spare width goes to the values pane.
				w7.Resize = false;
				Gtk.TreeView w8 = new Gtk.TreeView ();
				w8.CanFocus = true;
				w8.Events = ((Gdk.EventMask)(0));
				w8.Name = "valuestree";
				widgets["valuestree"] = w8;
				hpaned1.Add (w8);
				widgets["hpaned1"] = hpaned1;
				vbox2.Add (hpaned1);
				Gtk.Box.BoxChild w9 = ((Gtk.Box.BoxChild)(vbox2[hpaned1]));
				w9.Position = 2;
				Gtk.Statusbar w10 = new Gtk.Statusbar ();
				w10.Events = ((Gdk.EventMask)(0));
				w10.Name = "statusbar1";
				widgets["statusbar1"] = w10;
				vbox2.Add (w10);
				Gtk.Box.BoxChild w11 = ((Gtk.Box.BoxChild)(vbox2[w10]));
				w11.Position = 3;
				w11.Expand = false;
				w11.Fill = false;
				widgets["vbox2"] = vbox2;
				MainWindow.Add (vbox2);
				MainWindow.DefaultWidth = 534;
				MainWindow.DefaultHeight = 300;
				widgets["Registrar.MainWindow"] = MainWindow;
				// Each widget is shown on its own, since showing a container does not show its
				// children.
				w1.Show ();
				w3.Show ();
				w6.Show ();
				w8.Show ();
				hpaned1.Show ();
				w10.Show ();
				vbox2.Show ();
				MainWindow.Show ();
				// Handlers are looked up by name on the window at run time, so renaming one of the
				// window's handler methods makes this throw when the window is built.
				MainWindow.DeleteEvent += (Gtk.DeleteEventHandler) System.Delegate.CreateDelegate (typeof (Gtk.DeleteEventHandler), MainWindow, "OnDeleteEvent");
				quit1.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnQuitActivated");
				export.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnExportActivated");
				import.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnImportActivated");
				add_key.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnAddKeyActivated");
				add_value.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnAddValueActivated");
				delete_value.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnDeleteValueActivated");
				delete_key.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnDeleteKeyActivated");
				find.Activated += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnFindActivated");
				w6.RowExpanded += (Gtk.RowExpandedHandler) System.Delegate.CreateDelegate (typeof (Gtk.RowExpandedHandler), MainWindow, "OnKeystreeRowExpanded");
				w6.CursorChanged += (System.EventHandler) System.Delegate.CreateDelegate (typeof (System.EventHandler), MainWindow, "OnKeystreeCursorChanged");
			}
			// The object's instance fields, public or not, are matched by name against the table.
			// A name with no entry gives null, and a field whose type does not fit the entry is
			// skipped, so only matching fields are set.
			System.Reflection.FieldInfo[] f = obj.GetType ().GetFields (System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			foreach (System.Reflection.FieldInfo field in f) {
				object val = widgets[field.Name];
				if (val != null && field.FieldType.IsInstanceOfType (val))
					field.SetValue (obj, val);
			}
		}
	}
}
