/*
 * Round-trips a filled test branch through both serializers and checks the lines the text format
 * writes. FillTestKey stores escaped names and data, the default value, a multi-string with an
 * empty entry, negative numbers, an expandable string and a subkey with empty values. Dump turns a
 * branch into a sorted string, so two branches compare as plain text.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Registrar.Tests
{
	public class SerializerTests : WindowTest
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so every test gets its own temporary file,
		/// which GetTempFileName already creates empty.
		/// </summary>
		string file = Path.GetTempFileName ();

		void
		FillTestKey ()
		{
			testkey.SetValue ("a \"quoted\" \\ name", "a \"quoted\" \\ path");
			// The empty name is the key's default value, written as @ in text.
			testkey.SetValue ("", "default");
			testkey.SetValue ("multi", new [] { "one", "", "three" });
			testkey.SetValue ("qword", -3L, RegistryValueKind.QWord);
			testkey.SetValue ("expand", "%HOME%/x", RegistryValueKind.ExpandString);
			testkey.SetValue ("number", -2);
			testkey.SetValue ("bytes", new byte [] { 0x0a, 0xff, 0 });
			testkey.CreateSubKey ("sub").SetValue ("empty", new byte [0]);
			testkey.OpenSubKey ("sub", true).SetValue ("blank", "");
		}

		/// <summary>A key's values, with their types, and its subkeys, in a fixed order.</summary>
		static string
		Dump (RegistryKey key)
		{
			string res = "";
			foreach (string name in key.GetValueNames ().OrderBy (name => name)) {
				// DoNotExpandEnvironmentNames keeps %HOME% as stored, so the comparison does not
				// depend on this machine's environment.
				object data = key.GetValue (name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				res += name + "=" + key.GetValueKind (name) + ":" + (data is byte[] ? BitConverter.ToString ((byte[]) data) :
					data is string[] ? String.Join ("|", (string[]) data) : data) + "\n";
			}
			// Subkeys nest between [name] and [/] markers, so a value landing at another level
			// changes the string.
			foreach (string name in key.GetSubKeyNames ().OrderBy (name => name))
				res += "[" + name + "]\n" + Dump (key.OpenSubKey (name)) + "[/]\n";
			return res;
		}

		[Theory]
		[InlineData (typeof (TextSerializer))]
		[InlineData (typeof (XmlSerializer))]
		public void
		ExportedBranchImportsBackEqual (Type format)
		{
			FillTestKey ();
			string before = Dump (testkey);
			IRegistrySerializer serializer = (IRegistrySerializer) Activator.CreateInstance (format);
			serializer.Export (testkey, file);
			// With the branch deleted, the imported data can only come from the file; Import gets
			// no key, so the path comes from it too.
			Registry.CurrentUser.DeleteSubKeyTree (TestKeyName);
			serializer.Import (file);
			Assert.Equal (before, Dump (Registry.CurrentUser.OpenSubKey (TestKeyName)));
			File.Delete (file);
		}

		[Fact]
		public void
		TextExportWritesRegedit4Lines ()
		{
			FillTestKey ();
			new TextSerializer ().Export (testkey, file);
			string[] lines = File.ReadAllLines (file);
			File.Delete (file);
			Assert.Equal ("REGEDIT4", lines [0]);
			Assert.Equal ("[HKEY_CURRENT_USER\\" + TestKeyName + "]", lines [2]);
			Assert.Contains ("\"a \\\"quoted\\\" \\\\ name\"=\"a \\\"quoted\\\" \\\\ path\"", lines);
			Assert.Contains ("@=\"default\"", lines);
			// -2 as 32-bit two's complement is fffffffe; the qword -3 becomes eight little-endian
			// bytes starting fd.
			Assert.Contains ("\"number\"=dword:fffffffe", lines);
			Assert.Contains ("\"bytes\"=hex:0a,ff,00", lines);
			Assert.Contains ("\"multi\"=hex(7):6f,6e,65,00,00,74,68,72,65,65,00,00", lines);
			Assert.Contains ("\"qword\"=hex(b):fd,ff,ff,ff,ff,ff,ff,ff", lines);
			Assert.Contains ("[HKEY_CURRENT_USER\\" + TestKeyName + "\\sub]", lines);
			Assert.Contains ("\"empty\"=hex:", lines);
		}
	}
}
