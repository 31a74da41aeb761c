/*
 * Reads key/value settings from an XML file under the executable's path and serves them through a
 * lazily created shared instance. ObtainInstance reuses that instance only while it holds at least
 * one setting; otherwise it builds a new one, which reads the file in its constructor. Refresh
 * rebuilds an already populated instance so edits to the file are picked up.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using SharpBotFramework;

namespace SharpBot
{
	public class SettingsManager
	{
		private static SettingsManager instance = null; 
		private static readonly Object padlock = new Object();

		public static void Refresh()
		{
			if(instance != null)
            {
				// Does nothing until a populated instance exists; ObtainInstance performs the
				// first load.
				if(instance.settings.Items != null && instance.settings.Items.Length > 0)
					lock (padlock)
					{
						instance = new SettingsManager();
					}
			}
		}

		public static SettingsManager ObtainInstance
        {
            get
            {
				// This check runs outside the lock, and an empty list forces a reload on every
				// access.
				if(instance != null)
				{
					if(instance.settings.Items != null && instance.settings.Items.Length > 0)
						return instance;
				}

				lock(padlock) 
				{
					instance = new SettingsManager();
					return instance;
				}
            }
        }

		/// <summary>
		/// The list is its own enumerator with one shared cursor, so FindByName locks and resets it
		/// before walking.
		/// </summary>
		public class SettingsList : IEnumerable, IEnumerator
		{
			private int Enumeration = -1;

			public bool MoveNext()
			{
				Enumeration++;
				if(Enumeration >= (InternalList.Length))
					return false;
				else
					return true;
			}

			public void Reset()
			{
				Enumeration = -1;
			}

			public object Current
			{
				get
				{
					return InternalList[Enumeration];
				}
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return this;
			}

			public void Dispose()
			{
				InternalList = null;
			}

			private Setting[] InternalList;
			
			public bool ListReady
			{
				get
				{
					if(InternalList != null)
						return true;
					else
						return false;
				}
			}

			public Setting[] Items
			{
				get
				{
					return InternalList;
				}
			}

			public Setting FindByName(string SettingName)
			{
				lock(this)
				{
					Reset();

					foreach(Setting s in this)
					{
						// Case-insensitive, e.g. "nick" matches key "Nick".
						if(s.Key.ToLower() == SettingName.ToLower())
							return s;
					}
				
					throw new Exception("Setting " + SettingName + " does not exist in collection");
				}
			}

			public void Add(Setting NewSetting)
			{
				if(ListReady)
				{
					Setting[] TempSettings = new Setting[InternalList.Length + 1];
					// New settings go first, so with duplicate keys the one added last wins:
					// Nick=a then Nick=b in the file gives [b, a], and FindByName returns b.
					TempSettings[0] = NewSetting;
					

					for(int i = 0;i < InternalList.Length;i++)
					{
						TempSettings[i + 1] = InternalList[i];
					}

					InternalList = TempSettings;
				}
				else
				{
					// Creates an empty array, then recurses once, now with ListReady true.
					InitList();
					Add(NewSetting);
				}
			}

			private void InitList()
			{
				if(InternalList == null)
				{
					InternalList = new Setting[] {};
				}
			}
		}

		public struct Setting
		{
			public string Key;
			public string Value;
		}

		public const string SETTINGSFILEPATH = "\\Settings\\";
		public const string SETTINGSFILENAME = "Config.xml";
		public const string SETTINGSNOTFOUNDERRMSG = "Settings file could not be located";
		
		private SettingsList settings;

		public void Dispose()
		{
			Settings.Dispose();
		}

		public bool SettingsFileExists
		{
			get
			{
				return System.IO.File.Exists(this.FilePath);
			}
		}

		public SettingsManager()
		{
			settings = new SettingsList();
			LoadSettingsFile();
		}

		public string FilePath
		{
			get
			{
				return LocalApp.LocalExecutionPath + SETTINGSFILEPATH + SETTINGSFILENAME;
			}
		}

		public void LoadSettingsFile()
		{
			if(SettingsFileExists)
			{		
				XPathDocument doc = new XPathDocument(this.FilePath);
				XPathNavigator nav = doc.CreateNavigator();

				XmlNamespaceManager nsmgr = new XmlNamespaceManager(nav.NameTable);
				// Each key element's text becomes Value and its name attribute becomes Key;
				// GetAttribute returns an empty string when the attribute is missing.
				XPathExpression expr = nav.Compile("/SharpDrop/Settings/key");
				expr.SetContext(nsmgr);
				XPathNodeIterator iterator = nav.Select(expr);

				// Setting is a struct, so each Add stores a copy and reusing this one variable is
				// fine.
				SettingsManager.Setting Setting = new Setting();
			
				while(iterator.MoveNext())
				{
					Setting.Value = iterator.Current.Value;
					Setting.Key = iterator.Current.GetAttribute("name", "");
					Settings.Add(Setting);
				}

				iterator = null;
				expr = null;
				nsmgr = null;
				nav = null;
				doc = null;

			}
			else
				throw new Exception(SettingsManager.SETTINGSNOTFOUNDERRMSG + ", Looked in: " + this.FilePath);
		}
		
		public SettingsList Settings
		{
			get
			{
				return settings;
			}
		}
	}
}
