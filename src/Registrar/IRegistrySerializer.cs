/*
 * Contract for writing a registry key's tree to a file and reading it back.
 */
using System;
using Microsoft.Win32;

namespace Registrar {
	public interface IRegistrySerializer {
		void Export(RegistryKey rk, String target);
		void Import(String target);
	}
}
