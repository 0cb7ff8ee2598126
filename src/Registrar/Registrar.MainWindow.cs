using System;

using Microsoft.Win32;

using System.Collections.Generic;

namespace Registrar {
	using Gtk;

	using Gdk;

	using System.IO;

	public class MainWindow
		: Gtk.Window {

		/// <summary>
		/// Column indexes into keysstore: 0 is the shown name, 1 the RegistryKey behind it.
		/// </summary>
		const int KeyNameCol = 0;
		const int KeyKeyCol = 1;

		/// <summary>
		/// Column indexes into valuestore: 0 is the value name, 1 the raw data object.
		/// </summary>
		const int ValueNameCol = 0;
		const int ValueDataCol = 1;

		RegistryKey currentkey = null;
		Pixbuf hiveicon = IconTheme.Default.LoadIcon ("stock_book_blue",
													  16, 0);

		Pixbuf foldericon = IconTheme.Default.LoadIcon ("gtk-directory",
														16, 0);

		Pixbuf nulltypeicon = IconTheme.Default.LoadIcon ("stock_placeholder-text",
														  16, 0);

		Dictionary<RegistryKey, string> hivenames = new Dictionary<RegistryKey, string> ();
		Dictionary<Type, Pixbuf> typeicons = new Dictionary<Type, Pixbuf> ();


		protected TreeStore keysstore = new TreeStore (typeof (string),
													   typeof (RegistryKey));
		protected ListStore valuestore = new ListStore (typeof (string),
														typeof (object));

		protected TreeView keystree;
		protected TreeView valuestree;
		protected Action DeleteKey;

		/// <summary>
		/// These indexes select both the entry in serializers and the file filter's UserData, so
		/// they must follow the order InitSerializers adds them in.
		/// </summary>
		const int FormatR4 = 0;
		const int FormatRegX = 1;
		const int NumFormats = 2;

		List<IRegistrySerializer> serializers = new List<IRegistrySerializer> (NumFormats);

		void
		InitSerializers ()
		{
			serializers.Add (new TextSerializer ());
			serializers.Add (new XmlSerializer ());
		}

		void
		InitTypeIcons ()
		{
			typeicons.Add (typeof (string),
						   IconTheme.Default.LoadIcon ("stock_styles-character-styles", 16, 0));
			typeicons.Add (typeof (int),
						   IconTheme.Default.LoadIcon ("stock_page-number", 16, 0));
		}

		void
		RenderValIcon (TreeViewColumn col,
					   CellRenderer cell,
					   TreeModel model,
					   TreeIter iter)
		{
			object data = model.GetValue (iter,
										  ValueDataCol);
			// Data of a type with no icon, or null data, gets the placeholder icon.
			try {
				(cell as CellRendererPixbuf).Pixbuf = typeicons [data.GetType ()];
			} catch (System.Collections.Generic.KeyNotFoundException) {
				(cell as CellRendererPixbuf).Pixbuf = nulltypeicon;
			} catch (NullReferenceException) {
				(cell as CellRendererPixbuf).Pixbuf = nulltypeicon;
			}
		}

		void
		RenderValueData (TreeViewColumn col,
						 CellRenderer cell,
						 TreeModel model,
						 TreeIter iter)
		{
			object data = model.GetValue (iter,
										  ValueDataCol);
			// Binary data is shown as its bytes in hex, as the .reg format writes them.
			try {
				(cell as CellRendererText).Text = data is byte[] ?
					TextSerializer.BytesToHex ((byte[]) data) : data.ToString ();
			} catch (Exception) {
				(cell as CellRendererText).Text = "";
			}
		}

		void
		RenderKeyIcon (TreeViewColumn col,
					   CellRenderer cell,
					   TreeModel model,
					   TreeIter iter)
		{
			// Depth 1 rows are the hives added by PopulateKeys; deeper rows are subkeys.
			if (model.GetPath (iter).Depth > 1) {
				(cell as CellRendererPixbuf).Pixbuf = foldericon;
				(cell as CellRendererPixbuf).PixbufExpanderClosed = foldericon;
				(cell as CellRendererPixbuf).PixbufExpanderOpen = foldericon;
			} else {
				(cell as CellRendererPixbuf).Pixbuf = hiveicon;
				(cell as CellRendererPixbuf).PixbufExpanderClosed = hiveicon;
				(cell as CellRendererPixbuf).PixbufExpanderOpen = hiveicon;
			}
		}

		void
		InitTrees ()
		{
			TreeViewColumn KeyNameColumn = new TreeViewColumn ();
			TreeViewColumn ValueNameColumn = new TreeViewColumn ();
			TreeViewColumn ValueDataColumn = new TreeViewColumn ();
			ValueNameColumn.Title = "Value Name";
			ValueDataColumn.Title = "Value Data";
			CellRendererPixbuf KeyIcon = new CellRendererPixbuf ();
			KeyNameColumn.Title = "Key Name";
			KeyNameColumn.PackStart (KeyIcon, false);
			KeyNameColumn.SetCellDataFunc (KeyIcon, RenderKeyIcon);
			CellRendererText KeyNameCell = new CellRendererText ();

			KeyNameColumn.PackStart (KeyNameCell, false);
			KeyNameColumn.AddAttribute (KeyNameCell, "text",
										KeyNameCol);
			KeyNameCell.Editable = true;
			KeyNameCell.Edited += OnKeyNameCellEdited;
			CellRendererPixbuf ValueIcon = new CellRendererPixbuf ();
			ValueNameColumn.PackStart (ValueIcon, false);
			ValueNameColumn.SetCellDataFunc (ValueIcon, RenderValIcon);
			CellRendererText ValueNameCell = new CellRendererText ();

			ValueNameCell.Editable = true;
			ValueNameCell.Edited += OnValNameCellEdited;
			ValueNameColumn.PackStart (ValueNameCell, false);
			ValueNameColumn.AddAttribute (ValueNameCell, "text", ValueNameCol);

			valuestree.AppendColumn (ValueNameColumn);

			CellRendererText ValueDataCell = new CellRendererText ();

			ValueDataCell.Editable = true;
			ValueDataCell.Edited += OnDataCellEdited;

			ValueDataColumn.PackStart (ValueDataCell, false);
			ValueDataColumn.SetCellDataFunc (ValueDataCell,
											 RenderValueData);

			valuestree.AppendColumn (ValueDataColumn);

			keystree.AppendColumn (KeyNameColumn);
			keystree.Model = keysstore;
			keystree.HeadersVisible = false;
			valuestree.Model = valuestore;
			valuestree.HeadersVisible = true;
		}

		/// <summary>
		/// Puts data into valuestore's data column. Gtk# would make a string or an int a GLib value of
		/// its own type, which the column's type refuses, so the value is made of the column's type.
		/// </summary>
		void
		SetValueData (TreeIter iter,
					  object data)
		{
			GLib.Value val = new GLib.Value (valuestore.GetColumnType (ValueDataCol));
			val.Val = data;
			valuestore.SetValue (iter, ValueDataCol, val);
		}

		void
		PopulateValues (RegistryKey rk)
		{
			// A value name may map to null data; RenderValIcon and RenderValueData cope with that.
			foreach (string val in rk.GetValueNames ()) {
				object data = rk.GetValue (val);
				SetValueData (valuestore.AppendValues (val), data);
			}
		}

		void
		PopulateKeys ()
		{
			// Each hive is filled one level deep at start; deeper levels wait for RowExpanded.
			foreach (KeyValuePair<RegistryKey, string> hivevals in hivenames) {
				TreeIter iter = keysstore.AppendValues (hivevals.Value,
														hivevals.Key);
				PopulateKeys (iter, hivevals.Key);
			}
		}

		void
		PopulateHiveNames ()
		{
			hivenames.Add (Registry.ClassesRoot, "Classes Root");
			hivenames.Add (Registry.CurrentUser, "Current User");
			hivenames.Add (Registry.LocalMachine, "Local Machine");
			hivenames.Add (Registry.Users, "Users");
			hivenames.Add (Registry.CurrentConfig, "Current Configuration");
			hivenames.Add (Registry.DynData, "Dynamic Data");
			hivenames.Add (Registry.PerformanceData, "Performance Data");
		}

		/// <summary>
		/// Adds one level of child rows. With repopulate false, a row that already has children is
		/// left alone, so expanding a node twice does not duplicate rows.
		/// </summary>
		void
		PopulateKeys (TreeIter iter,
					  RegistryKey rk,
					  bool repopulate)
		{
			// Don't populate items that have already been
			// built.  This will be populated later when the
			// RowExpanded event is fired.

			if (keysstore.IterHasChild (iter) && !repopulate)
				return;

			string[] regkeynames = null;
			// Keys that cannot be listed, for lack of rights or an I/O error, are shown with no
			// children rather than stopping the load.
			try {
				regkeynames = rk.GetSubKeyNames ();
			} catch (IOException) {
				return;
			} catch (UnauthorizedAccessException ) {
				return;
			}

			foreach (string keyname in regkeynames) {
				try {
					// CreateSubKey opens the key if it exists; any key that fails to open is
					// skipped.
					keysstore.AppendValues (iter,
											keyname,
											rk.CreateSubKey (keyname));
				} catch (Exception) {
					continue;
				}
			}
		}

		void
		PopulateKeys (TreeIter iter,
					  RegistryKey rk)
		{
			PopulateKeys (iter, rk, true);
		}

		public MainWindow ()
			: base ("")
		{
			Stetic.Gui.Build (this, typeof (Registrar.MainWindow));
			InitTypeIcons ();
			InitSerializers ();
			InitFilters ();
			PopulateHiveNames ();
			InitTrees ();
			PopulateKeys ();
		}

		protected void
		OnDeleteEvent (object sender,
					   DeleteEventArgs a)
		{
			Application.Quit ();
			a.RetVal = true;
		}

		protected void
		OnDataCellEdited (object o,
						  EditedArgs args)
		{
			TreeIter iter;
			string name;
			object data;
			valuestore.GetIter (out iter,
								new TreePath (args.Path));
			name = (string) valuestore.GetValue (iter,
												 ValueNameCol);
			data = args.NewText;
			// The text is stored as the value's own kind, binary data read as the hex it is shown
			// in; text that does not fit the kind leaves the value as it was.
			try {
				if (valuestore.GetValue (iter, ValueDataCol) is byte[])
					data = TextSerializer.HexToBytes (args.NewText);
				currentkey.SetValue (name,
									 data,
									 currentkey.GetValueKind (name));
			} catch (Exception) {
				return;
			}
			SetValueData (iter,
						  currentkey.GetValue (name));
		}

		protected virtual void
		OnKeystreeRowExpanded (object o,
							   RowExpandedArgs args)
		{
			// Fills the children of the expanded row so each of them shows an expander if it has
			// subkeys.
			TreeIter iter;
			if (keysstore.IterChildren (out iter,
										args.Iter)) {
				do {
					PopulateKeys (iter,
								  (RegistryKey) keysstore.GetValue (iter,
																	KeyKeyCol),
								  false);
				} while (keysstore.IterNext (ref iter));
			}
		}

		private void
		RemoveTreeItem (TreeModel m,
						TreePath p,
						TreeIter i)
		{
			TreeIter parent;
			// Top level hives have no parent row, and are not deleted.
			if (!m.IterParent (out parent,
							   i))
				return;
			RegistryKey key = (RegistryKey) m.GetValue (i,
														KeyKeyCol);
			RegistryKey parkey = (RegistryKey) m.GetValue (parent,
														   KeyKeyCol);
			// The leaf name is the part after the last backslash, for example "Software\\Foo"
			// gives "Foo".
			string name = key.Name.Substring (key.Name.LastIndexOf ('\\') + 1);
			parkey.DeleteSubKeyTree (name);
			(m as TreeStore).Remove (ref i);
		}

		protected virtual void
		OnDeleteKeyActivated (object sender,
							  System.EventArgs e)
		{
			keystree.Selection.SelectedForeach (RemoveTreeItem);
			// currentkey and the values pane must not stay on the deleted key.
			OnKeystreeCursorChanged (sender, e);
		}

		protected virtual void
		OnAddKeyActivated (object sender,
						   System.EventArgs e)
		{
			TreeIter parent = GetSingleKeySel ();
			RegistryKey key = GetKeyFromIter (parent);
			// Without a selected key, GetSingleKeySel returns an empty iter, which holds no key.
			if (key == null)
				return;
			// Picks the first free name: "New Key", then "New Key 1", "New Key 2" and so on.
			int num = 1;
			string keyname = "New Key";
			RegistryKey newkey = key.OpenSubKey (keyname);
			if (newkey != null) {
				newkey.Close ();
				keyname += " ";
				for (; (newkey = key.OpenSubKey (keyname + num.ToString ())) != null;
					 num++)
					newkey.Close ();
				keyname += num.ToString ();
			}
			newkey = key.CreateSubKey (keyname);
			keysstore.AppendValues (parent, keyname, newkey);
		}

		private RegistryKey
		GetKeyFromIter (TreeIter i)
		{
			return (RegistryKey) keysstore.GetValue (i,
													 KeyKeyCol);
		}

		private void
		ShowMessage (string s)
		{
			MessageDialog MsgDialog =
			    new MessageDialog (this,
								   DialogFlags.DestroyWithParent,
								   MessageType.Warning,
								   ButtonsType.Ok,
								   s);
			MsgDialog.Modal = false;
			MsgDialog.Run ();
			MsgDialog.Destroy ();
		}

		protected void
		OnKeyNameCellEdited (object o,
							 EditedArgs args)
		{
			TreeIter iter;
			keysstore.GetIter (out iter,
							   new TreePath (args.Path));
			TreeIter parent;
			// A renamed key is moved under its parent: the whole tree is copied to the new name,
			// then the old one is deleted.
			keysstore.IterParent (out parent,
								  iter);
			string oldname = (string) keysstore.GetValue (iter,
														  KeyNameCol);
			string newname = args.NewText;
			// GTK reports an edit also when the name is left as it was. Key names ignore case, so
			// such a name is the same key, which the move would copy onto itself and delete. An
			// empty name stands for the parent itself, which the move would merge the key into.
			if (String.Compare (oldname, newname, true) == 0 || newname.Length == 0)
				return;
			RegistryKey parentkey = GetKeyFromIter (parent);
			try {
				RegistryUtils.MoveKey (parentkey,
									   oldname,
									   newname);
				keysstore.SetValue (iter,
									KeyKeyCol,
									parentkey.CreateSubKey (newname));
			} catch (Exception e) {
				Console.WriteLine (e);
				ShowMessage ("The key could not be renamed: " + e.Message);
				return;
			}

			keysstore.SetValue (iter,
								KeyNameCol,
								newname);
			// The rows below and currentkey still hold the moved keys, which are deleted: the rows
			// are made anew from the new key, collapsed so that expanding fills them again.
			keystree.CollapseRow (keysstore.GetPath (iter));
			TreeIter child;
			while (keysstore.IterChildren (out child, iter))
				keysstore.Remove (ref child);
			PopulateKeys (iter, GetKeyFromIter (iter));
			OnKeystreeCursorChanged (this, EventArgs.Empty);
		}

		protected void
		OnValNameCellEdited (object o,
							 EditedArgs args)
		{
			TreeIter iter;
			valuestore.GetIter (out iter,
								new TreePath (args.Path));
			string newname = args.NewText;
			object data = valuestore.GetValue (iter,
											   ValueDataCol);
			string oldname = (string) valuestore.GetValue (iter,
														   ValueNameCol);
			// An unchanged name is left alone: setting it and deleting the old name would delete it.
			if (newname == oldname)
				return;

			// The value is written under the new name before the old one is deleted, with the data
			// the data column holds.
			currentkey.SetValue (newname,
								 data);
			valuestore.SetValue (iter,
								 ValueNameCol,
								 newname);
			try {
				currentkey.DeleteValue (oldname);
			} catch (ArgumentException) {
				// It's ok to ignore this exception - it only
				// occurs if the old name didn't previously
				// exist.
			}
		}

		protected virtual void
		OnAddValueActivated (object sender,
							 System.EventArgs e)
		{
			if (currentkey == null)
				return;
			string name = "New Value";
			int i = 1;
			// Same numbering as for keys: "New Value", then "New Value 1" and upward.
			if (currentkey.GetValue ("New Value") != null) {
				for (; currentkey.GetValue (name + " " +
											i.ToString ()) != null; i++) ;
				name = name + " " + i.ToString ();
			}
			currentkey.SetValue (name,
								 "");
			SetValueData (valuestore.AppendValues (name),
						  "");
		}

		protected virtual void
		OnDeleteValueActivated (object sender,
								System.EventArgs e)
		{
			TreeIter iter;
			if (currentkey == null || !valuestree.Selection.GetSelected (out iter))
				return;
			currentkey.DeleteValue ((string) valuestore.GetValue (iter,
																 ValueNameCol));
			valuestore.Remove (ref iter);
		}

		protected virtual void
		OnQuitActivated (object sender,
						 System.EventArgs e)
		{
			Application.Quit ();
		}

		private TreeIter
		GetSingleKeySel ()
		{
			TreeIter retval;
			keystree.Selection.GetSelected (out retval);
			return retval;
		}

		protected virtual void
		OnKeystreeCursorChanged (object sender,
								 System.EventArgs e)
		{
			// The values pane always shows the values of the key under the cursor.
			TreeIter currentkeysel = GetSingleKeySel ();
			currentkey = (RegistryKey) keystree.Model.GetValue (currentkeysel,
																KeyKeyCol);
			valuestore.Clear ();
			if (currentkey != null)
				PopulateValues (currentkey);
		}

		/// <summary>
		/// Looks depth first through the row at iter, the rows after it and the rows below them for
		/// the first key whose name holds text, ignoring case, filling each row as expanding does.
		/// The tree is expanded down to the key found and the cursor put on it.
		/// </summary>
		private bool
		FindKey (TreeIter iter,
				 string text)
		{
			do {
				string name = (string) keysstore.GetValue (iter,
														   KeyNameCol);
				if (name.IndexOf (text, StringComparison.OrdinalIgnoreCase) >= 0) {
					TreePath path = keysstore.GetPath (iter);
					if (path.Up () && path.Depth > 0)
						keystree.ExpandToPath (path);
					keystree.SetCursor (keysstore.GetPath (iter), null, false);
					return true;
				}
				PopulateKeys (iter, GetKeyFromIter (iter), false);
				TreeIter child;
				if (keysstore.IterChildren (out child, iter) && FindKey (child, text))
					return true;
			} while (keysstore.IterNext (ref iter));
			return false;
		}

		/// <summary>
		/// Finds a key below the selected key, or in all hives when no key is selected.
		/// </summary>
		protected bool
		FindKey (string text)
		{
			TreeIter iter;
			TreeIter selected;
			if (!keystree.Selection.GetSelected (out selected))
				return keysstore.GetIterFirst (out iter) && FindKey (iter, text);
			PopulateKeys (selected, GetKeyFromIter (selected), false);
			return keysstore.IterChildren (out iter, selected) && FindKey (iter, text);
		}

		protected virtual void
		OnFindActivated (object sender,
						 System.EventArgs e)
		{
			Dialog dialog = new Dialog ("Find Key", this, DialogFlags.Modal,
										Stock.Cancel, ResponseType.Cancel,
										Stock.Ok, ResponseType.Ok);
			Entry entry = new Entry ();
			entry.ActivatesDefault = true;
			dialog.DefaultResponse = ResponseType.Ok;
			dialog.VBox.PackStart (entry, false, false, 0);
			entry.Show ();
			bool ok = dialog.Run () == (int) ResponseType.Ok;
			string text = entry.Text;
			dialog.Destroy ();
			if (ok && !FindKey (text))
				ShowMessage ("No key holds \"" + text + "\".");
		}

		List<FileFilter> filefilters = new List<FileFilter> (NumFormats);

		private void
		AddFiltersToDialog (FileChooserDialog fcd)
		{
			foreach (FileFilter filter in filefilters) {
				fcd.AddFilter (filter);
			}
		}

		private void
		InitFilters ()
		{
			// Exactly two filters, one per format, in the order FormatR4 then FormatRegX.
			while (filefilters.Count < NumFormats) {
				filefilters.Add (new FileFilter ());
			}
			filefilters [FormatR4].AddPattern ("*.reg");
			filefilters [FormatR4].Name = "REGEDIT 4 Formatted File (*.reg)";
			filefilters [FormatR4].UserData = (IntPtr) FormatR4;
			filefilters [FormatRegX].AddPattern ("*.regx");
			filefilters [FormatRegX].Name = "XML Registry Format (*.regx)";
			filefilters [FormatRegX].UserData = (IntPtr) FormatRegX;
		}

		/// <summary>
		/// Asks for a file, with one filter per format. Only OK gives a file: Cancel, Escape or
		/// closing the chooser give null.
		/// </summary>
		private string
		ChooseFile (string title,
					FileChooserAction action,
					out IRegistrySerializer serializer)
		{
			FileChooserDialog fcd =
			    new FileChooserDialog (title,
									   this,
									   action);
			fcd.AddButton (Stock.Cancel, ResponseType.Cancel);
			fcd.AddButton (Stock.Ok, ResponseType.Ok);
			fcd.Modal = true;
			fcd.SelectMultiple = false;
			AddFiltersToDialog (fcd);
			string filename = null;
			serializer = null;
			if (fcd.Run () == (int) ResponseType.Ok) {
				filename = fcd.Filename;
				// The filter the user chose picks the serializer through its UserData index.
				serializer = serializers [(int) fcd.Filter.UserData];
			}
			fcd.Destroy ();
			return filename;
		}

		protected virtual void
		OnExportActivated (object sender,
						   System.EventArgs e)
		{
			IRegistrySerializer serializer;
			// Without a current key there is no branch to export.
			if (currentkey == null)
				return;
			string filename = ChooseFile ("Export Registry Key",
										  FileChooserAction.Save,
										  out serializer);
			if (filename == null)
				return;
			// A file that cannot be written, such as one in a missing folder, is reported.
			try {
				serializer.Export (currentkey, filename);
			} catch (Exception ex) {
				ShowMessage ("The key could not be exported: " + ex.Message);
			}
		}

		protected virtual void
		OnImportActivated (object sender,
						   System.EventArgs e)
		{
			IRegistrySerializer serializer;
			string filename = ChooseFile ("Import Registry File",
										  FileChooserAction.Open,
										  out serializer);
			if (filename == null)
				return;
			// A file that cannot be read, or is not of the chosen format, is reported; what was read
			// before the fault stays imported.
			try {
				serializer.Import (filename);
			} catch (Exception ex) {
				ShowMessage ("The file could not be imported: " + ex.Message);
			}
			// The tree is filled anew from the hives, so that it shows what was imported.
			keysstore.Clear ();
			PopulateKeys ();
		}
	}

	public static class RegistryUtils {
		public static void
		CopyKey (RegistryKey rk,
				 string from,
				 string to)
		{
			// Paths are relative to rk; each subkey is copied by recursing with the joined path,
			// so the destination must not lie inside the source.
			RegistryKey dest = rk.CreateSubKey (to);
			RegistryKey src = rk.CreateSubKey (from);

			foreach (string value in src.GetValueNames ()) {
				object data = src.GetValue (value);
				// Null data is written as an empty string.
				if (data == null)
					data = "";
				dest.SetValue (value,
							   data);
			}

			foreach (string key in src.GetSubKeyNames ()) {
				CopyKey (rk,
						 from + '\\' + key,
						 to + '\\' + key);
			}
			dest.Close ();
			src.Close ();
		}

		/// <summary>
		/// The key of a full name as RegistryKey.Name gives it: the hive's name, then the path
		/// below it. A missing key is made.
		/// </summary>
		public static RegistryKey
		CreateKey (string fullname)
		{
			RegistryKey[] hives = { Registry.ClassesRoot, Registry.CurrentUser,
									Registry.LocalMachine, Registry.Users,
									Registry.CurrentConfig, Registry.DynData,
									Registry.PerformanceData };
			string[] parts = fullname.Split (new char[] { '\\' }, 2);
			foreach (RegistryKey hive in hives) {
				if (String.Compare (hive.Name, parts [0], true) == 0)
					return parts.Length == 1 ? hive : hive.CreateSubKey (parts [1]);
			}
			throw new ArgumentException ("No hive is named " + parts [0]);
		}

		public static void
		MoveKey (RegistryKey rk,
				 string from,
				 string to)
		{
			CopyKey (rk,
					 from,
					 to);
			// The source is only deleted after the whole copy has finished.
			rk.DeleteSubKeyTree (from);
		}
	}
}
