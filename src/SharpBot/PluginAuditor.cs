/*
 * Loads every DLL in a folder under the executable's path and creates an instance of each type
 * that implements the plugin interface, collecting them in LoadedPlugins. All the work happens in
 * the constructor, so the folder is scanned once per auditor.
 */
using System;
using System.Reflection;
using System.Collections;
using System.IO;

namespace SharpBot
{
	public class PluginAuditor
	{
		public ArrayList	LoadedPlugins;
		private string	pluginfolder;

		// What folder to look in? (Relative to executeble path -- Shouldn't have to customize) .\plugins\
		public string PluginFolder
		{
			get
			{
				// The given directory is appended as is, e.g. "\\plugins".
				return SharpBotFramework.LocalApp.LocalExecutionPath + pluginfolder;
			}
		}

		// the interface our plugins should implement
		public string PluginType
		{
			get
			{
				return "SharpBotFramework.ISharpBotPlugin";
			}
		}

		public int PluginCount
		{
			get
			{
				if(LoadedPlugins == null)
					return 0;

				return LoadedPlugins.Count;
			}
		}
		
		public PluginAuditor(string PluginDirectory)
		{			
			LoadedPlugins = new ArrayList();		
			pluginfolder = PluginDirectory;

			// step through the plugin library
			string[] dllList = Directory.GetFiles(PluginFolder, "*.dll");
			foreach (string s in dllList) 
			{	
				Assembly curLibrary = Assembly.LoadFile(s);
				Type[] curLibraryClasses = curLibrary.GetTypes();
				
				for (int i = 0; i < curLibraryClasses.Length; i++) 
				{
					Type[] classInterfaces = curLibraryClasses[i].GetInterfaces();
	
					foreach (Type t in classInterfaces)
					{
						// Matched by full interface name rather than Type identity; Activator
						// needs a public parameterless constructor or throws.
						if(t.ToString() == PluginType)
							LoadedPlugins.Add(Activator.CreateInstance(curLibraryClasses[i]));
					}
				}		
			} 
		}
	}
}
