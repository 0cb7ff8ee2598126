/*
 * Action group lookup by type or by name; both overloads return null.
 */
namespace Stetic
{
	using System;
	using Gtk;
	
	internal class ActionGroups
	{
		public static Gtk.ActionGroup GetActionGroup (Type type)
		{
			return GetActionGroup (type.FullName);
		}
		
		public static Gtk.ActionGroup GetActionGroup (string name)
		{
			return null;
		}
	}
}
