using System;
using System.IO;
using Microsoft.Win32;

namespace Registrar {
	public class TextSerializer: IRegistrySerializer {
		const string header = "REGEDIT4\n";

		StreamWriter sw;

		public static string BytesToHex(byte[] bytes) {
			string res = "";
			foreach (byte b in bytes) {
				// Hex digits are not zero-padded, so 0x0A becomes "a" rather than "0a".
				res += b.ToString("x") + ",";
			}
			// An empty array yields an empty string instead of a failing Substring call.
			if (res.Length == 0) return res;
			return res.Substring(0,res.Length-1);
		}

		public void Import(string target) {
		}

		public void Export(RegistryKey rk, String target) {
			FileStream fs = File.Open(target, FileMode.Create);
			sw = new StreamWriter(fs);
			sw.WriteLine(header);
			ExportKey(rk);
			sw.Close();
		}

		String EscapeChar(String s, char c) {
			return s.Replace(c.ToString(), @"\"+c.ToString());
		}

		string Escape(string s) {
			string s1 = s;
			// Backslashes must be escaped before quotes, or the backslashes added for quotes would
			// be doubled.
			s1 = EscapeChar(s1, '\\');
			s1 = EscapeChar(s1, '\"');
			return "\""+s1+"\"";
		}

		void ExportKey(RegistryKey rk) {
			sw.WriteLine("[{0}]",rk.Name);
			String[] valueNames = rk.GetValueNames();
			foreach (String name in valueNames) {
				object value = rk.GetValue(name);
				string res = "";
				if (value is String) res=Escape((String)value);
				else if (value is byte[]) res = "hex:" + BytesToHex((byte[])value);
				else if (value is int) res = "dword:" + String.Format("{0:x8}",(int)value);
				sw.WriteLine("\"{0}\"={1}",name,res);
			}
			// The blank line ends this key's block before its subkeys are written after it.
			sw.WriteLine();
			String[] subKeyNames = rk.GetSubKeyNames();
			foreach (String name in subKeyNames) {
				ExportKey(rk.OpenSubKey(name, false));
			}
		}
	}
}
