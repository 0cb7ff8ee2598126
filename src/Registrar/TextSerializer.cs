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
				// Each byte is written as two hex digits, so 0x0A becomes "0a".
				res += b.ToString("x2") + ",";
			}
			// An empty array yields an empty string instead of a failing Substring call.
			if (res.Length == 0) return res;
			return res.Substring(0,res.Length-1);
		}

		public static byte[] HexToBytes(string hex) {
			if (hex.Length == 0) return new byte[0];
			string[] parts = hex.Split(',');
			byte[] bytes = new byte[parts.Length];
			for (int i = 0; i < parts.Length; i++) bytes[i] = Convert.ToByte(parts[i], 16);
			return bytes;
		}

		public void Import(string target) {
			RegistryKey rk = null;
			foreach (string line in File.ReadAllLines(target)) {
				// The header and the blank lines between keys carry nothing to import.
				if (line.StartsWith("[") && line.EndsWith("]")) {
					rk = RegistryUtils.CreateKey(line.Substring(1, line.Length-2));
				} else if (line.StartsWith("\"")) {
					int eq = line.IndexOf("\"=");
					string name = line.Substring(1, eq-1);
					string res = line.Substring(eq+2);
					if (res.StartsWith("dword:")) rk.SetValue(name, Convert.ToInt32(res.Substring(6), 16));
					else if (res.StartsWith("hex:")) rk.SetValue(name, HexToBytes(res.Substring(4)));
					else rk.SetValue(name, Unescape(res));
				}
			}
		}

		// Drops the quotes around s and the backslash before each escaped character.
		string Unescape(string s) {
			string res = "";
			for (int i = 1; i < s.Length-1; i++) {
				if (s[i] == '\\') i++;
				res += s[i];
			}
			return res;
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
