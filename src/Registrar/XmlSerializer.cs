/*
 * Writes a registry key's tree to an XML file and recreates it from one. Export names the root
 * after the key, then ExportKey walks the tree depth first, nesting each subkey as a key element
 * before the key's own value elements, each with a name, a type and text. Import reopens the key
 * at the root's base-path, and ImportKey replays the same nesting, creating subkeys and setting
 * values. Both share the xd document field, and expand-string, multi-string and qword values pass
 * through TextSerializer's hex helpers.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Registrar {
	public class XmlSerializer: IRegistrySerializer {
		const string namespaceURI = "urn:registry-xml";

		XmlDocument xd;

		/// <summary>
		/// Maps a value's runtime type to its type attribute; Export fills it before ExportKey
		/// reads it.
		/// </summary>
		Dictionary<Type, String> typenames = new Dictionary<Type, string>();

		public void Import(string target) {
			xd = new XmlDocument();
			xd.Load(target);
			XmlElement root = xd.DocumentElement;
			ImportKey(RegistryUtils.CreateKey(root.GetAttribute("base-path")), root);
		}

		void ImportKey(RegistryKey rk, XmlElement elem) {
			foreach (XmlNode node in elem.ChildNodes) {
				XmlElement xe = node as XmlElement;
				// Text, comment and whitespace nodes between elements carry nothing to import.
				if (xe == null) continue;
				string name = xe.GetAttribute("name");
				if (xe.LocalName == "key") ImportKey(rk.CreateSubKey(name), xe);
				else if (xe.LocalName == "value" && xe.GetAttribute("type").StartsWith("hex(")) TextSerializer.SetHexValue(rk, name, xe.GetAttribute("type"), TextSerializer.HexToBytes(xe.InnerText));
				else if (xe.LocalName == "value") rk.SetValue(name, ParseValue(xe.GetAttribute("type"), xe.InnerText));
			}
		}

		object ParseValue(string type, string text) {
			// Dword text is hexadecimal, so "0000000a" gives 10 and "ffffffff" gives -1.
			if (type == "dword") return Convert.ToInt32(text, 16);
			else if (type == "hex") return TextSerializer.HexToBytes(text);
			return text;
		}

		public void Export(RegistryKey rk, String target) {
			typenames[typeof(String)] = "string";
			typenames[typeof(int)] = "dword";
			typenames[typeof(byte[])] = "hex";
			xd = new XmlDocument();
			XmlElement root = xd.CreateElement("registry-branch", namespaceURI);
			root.SetAttribute("base-path", rk.Name);
			xd.AppendChild(root);
			ExportKey(rk, root);
			xd.Save(target);
		}

		/// <summary>
		/// An int becomes eight hex digits, so 10 gives "0000000a", which ParseValue reads back.
		/// </summary>
		string FormatValue(object o) {
			if (o is String) return (string)o;
			else if (o is int) return String.Format("{0:x8}",(int)o);
			else if (o is byte[]) return TextSerializer.BytesToHex((byte[])o);
			return "";
		}

		void ExportKey(RegistryKey rk, XmlElement elem) {
			string[] subkeyNames = rk.GetSubKeyNames();
			foreach (string subkeyName in subkeyNames) {
				XmlElement xe = xd.CreateElement("","key", namespaceURI);
				elem.AppendChild(xe);
				xe.SetAttribute("name", subkeyName);
				using (RegistryKey sub = rk.OpenSubKey(subkeyName)) ExportKey(sub, xe);
			}
			string[] valueNames = rk.GetValueNames();
			foreach (string valueName in valueNames) {
				// Expand-string, multi-string and qword values are written with the type and hex text
				// of the text export, an expand-string as it is stored.
				object value = rk.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
				string hextype = TextSerializer.HexType(rk.GetValueKind(valueName));
				XmlElement xe = xd.CreateElement("","value", namespaceURI);
				xe.InnerText = hextype != null ? TextSerializer.BytesToHex(TextSerializer.DataToBytes(value)) : FormatValue(value);
				xe.SetAttribute("name", valueName);
				xe.SetAttribute("type", hextype ?? typenames[value.GetType()]);
				elem.AppendChild(xe);
			}
		}
	}
}
