using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
	/// <summary>
	/// Finds display strings in the DisplayStrings resources of a type's assembly.
	/// </summary>
	public static class ResManager
	{
		private static Dictionary<Assembly, ResourceManager> managers = new Dictionary<Assembly, ResourceManager>();

		public static string GetDisplayString(Type type, string key)
		{
			Assembly assembly = type.Assembly;
			ResourceManager manager;
			lock (managers)
			{
				if (!managers.TryGetValue(assembly, out manager))
				{
					string name = assembly.GetManifestResourceNames().First(n => n.EndsWith(".DisplayStrings.resources"));
					manager = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
					managers.Add(assembly, manager);
				}
			}
			return manager.GetString(key);
		}
	}
}
