using System;
using System.IO;
using System.Text;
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

		// Expand-string, multi-string and qword data is written as hex(2):, hex(7): and hex(b): with
		// its bytes: each string ends with a zero byte, a multi-string's list with one more, and a
		// qword is its eight bytes, lowest first. Other kinds have no such type, and give null.
		public static string HexType(RegistryValueKind kind) {
			return kind == RegistryValueKind.ExpandString ? "hex(2)" : kind == RegistryValueKind.MultiString ? "hex(7)" :
				kind == RegistryValueKind.QWord ? "hex(b)" : null;
		}

		public static byte[] DataToBytes(object data) {
			if (data is long) return BitConverter.GetBytes((long)data);
			if (data is string[]) return Encoding.UTF8.GetBytes(String.Join("\0", (string[])data) + "\0\0");
			return Encoding.UTF8.GetBytes(data + "\0");
		}

		public static void SetHexValue(RegistryKey rk, string name, string type, byte[] bytes) {
			if (type == "hex(b)") {
				rk.SetValue(name, BitConverter.ToInt64(bytes, 0), RegistryValueKind.QWord);
				return;
			}
			// Drops the zero byte that ends the string, or the list.
			string s = Encoding.UTF8.GetString(bytes, 0, bytes.Length-1);
			if (type == "hex(2)") rk.SetValue(name, s, RegistryValueKind.ExpandString);
			else rk.SetValue(name, s.Length == 0 ? new string[0] : s.Substring(0, s.Length-1).Split('\0'));
		}

		public void Import(string target) {
			RegistryKey rk = null;
			foreach (string line in File.ReadAllLines(target)) {
				// The header and the blank lines between keys carry nothing to import.
				if (line.StartsWith("[") && line.EndsWith("]")) {
					rk = RegistryUtils.CreateKey(line.Substring(1, line.Length-2));
				} else if (line.StartsWith("\"") || line.StartsWith("@=")) {
					// A quoted name ends at the first quote that no backslash escapes; @ is the
					// default value, whose name is empty.
					int eq = 1;
					if (line[0] == '"') {
						while (line[eq] != '"') eq += line[eq] == '\\' ? 2 : 1;
						eq++;
					}
					string name = line[0] == '"' ? Unescape(line.Substring(0, eq)) : "";
					string res = line.Substring(eq+1);
					if (res.StartsWith("hex(")) SetHexValue(rk, name, res.Substring(0, 6), HexToBytes(res.Substring(7)));
					else if (res.StartsWith("dword:")) rk.SetValue(name, Convert.ToInt32(res.Substring(6), 16));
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
			try {
				sw.WriteLine(header);
				ExportKey(rk);
			} finally {
				sw.Close();
			}
		}

		String EscapeChar(String s, char c) {
			return s.Replace(c.ToString(), @"\"+c.ToString());
		}

		string Escape(string s) {
			// Backslashes must be escaped before quotes, or the backslashes added for quotes would
			// be doubled.
			s = EscapeChar(s, '\\');
			s = EscapeChar(s, '\"');
			return "\""+s+"\"";
		}

		void ExportKey(RegistryKey rk) {
			sw.WriteLine("[{0}]",rk.Name);
			String[] valueNames = rk.GetValueNames();
			foreach (String name in valueNames) {
				// An expand-string is written as it is stored, not with its variables expanded.
				object value = rk.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				string hextype = HexType(rk.GetValueKind(name));
				string res = "";
				if (hextype != null) res = hextype + ":" + BytesToHex(DataToBytes(value));
				else if (value is String) res=Escape((String)value);
				else if (value is byte[]) res = "hex:" + BytesToHex((byte[])value);
				else if (value is int) res = "dword:" + String.Format("{0:x8}",(int)value);
				sw.WriteLine("{0}={1}",name.Length == 0 ? "@" : Escape(name),res);
			}
			// The blank line ends this key's block before its subkeys are written after it.
			sw.WriteLine();
			String[] subKeyNames = rk.GetSubKeyNames();
			foreach (String name in subKeyNames) {
				using (RegistryKey sub = rk.OpenSubKey(name, false)) ExportKey(sub);
			}
		}
	}
}
