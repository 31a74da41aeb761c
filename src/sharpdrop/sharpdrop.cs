/*
 * An IRC bot whose settings and nick permission lists live in an XML file: Config loads the file
 * when it is built, writing a default one if it is missing. LoadConfig copies server, port,
 * channels, names and prefix into fields. Permission checks and additions go back to the XML each
 * time, and writes are saved at once. Main loads config and plugins, connects, logs in and joins
 * the channels. It then blocks in Listen while a second thread forwards console lines to the
 * server.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using System.Xml;
using MSINC.Plugins;
using Meebey.SmartIrc4net;

namespace sharpdrop {
	public enum UserPermission {
		Nothing = 0,
		Trusted = 1,
		Admin = 2,
		Owner = 3
	}

	public class Config {
		/// <summary>
		/// node is scratch state shared by the four XPath helpers; each lookup overwrites it, so
		/// its value is only meaningful right after one of them.
		/// </summary>
		private XmlDocument doc;
		private XmlNode node;
		private string file;

		private string server;
		private int port;
		private string[] homeChannels;
		private string nickname;
		private string realName;
		private string prefix;
	
		/// <summary>
		/// Only FileNotFoundException is handled here; any other load or parse error escapes the
		/// constructor.
		/// </summary>
		public Config(string file) {
			this.file = file;
			doc = new XmlDocument();
			try {
				doc.Load(this.file);
			} catch (FileNotFoundException e) {
				Console.WriteLine("An exception occurred: " +
										e.Message);
				Console.WriteLine("Creating default sharpdrop.xml");
				FileStream fs = System.IO.File.Create(Environment.CurrentDirectory +
											"\\sharpdrop.xml");
				StreamWriter sw = new StreamWriter(fs);
				StringBuilder sb = new StringBuilder();
				StringWriter stw = new StringWriter(sb);
				stw.WriteLine("<SharpDrop>");
				stw.WriteLine("<Server address=\"irc.efnet.net\" port=\"6667\"/>");
				stw.WriteLine("<HomeChannels>#ircbottest</HomeChannels>");
				stw.WriteLine("<Nickname>sharpdropbot</Nickname>");
				stw.WriteLine("<RealName>SharpDrop Bot</RealName>");
				stw.WriteLine("<Owner>User</Owner>");
				stw.WriteLine("<Admins>testman</Admins>");
				stw.WriteLine("<Trusted></Trusted>");
				stw.WriteLine("<!-- A single character prefix (must not be more than a single character) -->");
				stw.WriteLine("<Prefix>.</Prefix>");
				stw.WriteLine("</SharpDrop>");

				sw.Write(sb.ToString());
				sw.Close();
				fs.Close();

				doc.Load(this.file);
			}
		}
	
		/// <summary>
		/// Leaves file unset and the document empty; File must be assigned before LoadConfig or any
		/// lookup can find nodes.
		/// </summary>
		public Config() {
			doc = new XmlDocument();
		}

		public string File {
			get {
				return file;
			}

			// Loads the new file immediately, but the cached fields keep their old values until
			// LoadConfig runs again.
			set {
				file = value;
				doc.Load(value);
			}
		}
		
		public string Server {
			get {
				return server;
			}
		}

		public string[] HomeChannels {
			get {
				return homeChannels;
			}
		}

		public string Nickname {
			get {
				return nickname;
			}
		}

		public string RealName {
			get {
				return realName;
			}
		}
		
		public int Port {
			get {
				return port;
			}
		}

		public string Prefix {
			get {
				return prefix;
			}
		}

		// Gets string values from a supplied xpath
		private string GetValue(string xpath) {
			node = doc.SelectSingleNode(xpath);
			// Strips only spaces, CR and LF from both ends, so the pretty-printed "\r\n
			// alice\r\n" gives "alice" while tabs would stay.
			return node.InnerText.Trim(new Char[] {' ', '\r', '\n' });	
		}
		
		// Gets attribute values from supplied xpath.
		private string GetAttribute(string xpath, string name) {
			node = doc.SelectSingleNode(xpath);
			// SelectSingleNode gives null for an unmatched path and Attributes[name] gives null
			// for a missing attribute, so either case throws NullReferenceException here.
			return node.Attributes[name].InnerText;
		}

		// Sets string values from supplied xpath.
		private void SetValue(string xpath, string value) {
			node = doc.SelectSingleNode(xpath);
			node.InnerText = value;
			// Every set saves the whole document to file right away, so one SetValue is one disk
			// write.
			doc.Save(file);	
		}
		
		// Sets attribute values from supplied xpath.
		private void SetAttribute(string xpath, string name, string value) {
			node = doc.SelectSingleNode(xpath);
			node.Attributes[name].InnerText = value;
			doc.Save(file);
		}

		internal void LoadConfig() {
			server = GetAttribute("/SharpDrop/Server", "address");
			// Convert.ToInt32 throws FormatException if the port attribute is not a number.
			port = Convert.ToInt32(GetAttribute("/SharpDrop/Server", "port"));
			// Entries are split on commas but not trimmed, so "#a, #b" yields "#a" and " #b" with
			// a leading space.
			homeChannels = GetValue("/SharpDrop/HomeChannels").Split(',');
			nickname = GetValue("/SharpDrop/Nickname");
			realName = GetValue("/SharpDrop/RealName");
			prefix = GetValue("/SharpDrop/Prefix");
		}
		
		public void SaveConfig() {
			doc.Save(file);
		}

		// Checks whether a comma separated list holds the given nick as a whole entry.
		private static bool ListContains(string list, string nick) {
			// Entries are trimmed before an exact, case-sensitive compare: "alice, bob" contains
			// "bob", but neither "Bob" nor "bo".
			foreach (string entry in list.Split(',')) {
				if (entry.Trim() == nick) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Reads the XML on every call, so nicks just added are seen at once. Checks run from Owner
		/// down, so a nick listed at several levels gets the highest. Owner is one whole value, not
		/// a list.
		/// </summary>
		public UserPermission GetUserPermission(string nick) {
			string admins = GetValue("/SharpDrop/Admins");
			string trusted = GetValue("/SharpDrop/Trusted");
			string owner = GetValue("/SharpDrop/Owner");
			if (owner == nick) {
				return UserPermission.Owner;
			} else if (ListContains(admins, nick)) {
				return UserPermission.Admin;
			} else if (ListContains(trusted, nick)) {
				return UserPermission.Trusted;
			} else {
				return UserPermission.Nothing;
			}
		}
		
		public void AddAdmin(string name) {
			// Owners and existing admins are left alone. A trusted nick is still added and stays
			// in Trusted too, but ranks as Admin because Admin is checked first.
			if (GetUserPermission(name) == UserPermission.Admin ||
				GetUserPermission(name) == UserPermission.Owner) {
				return;
			}
			string admins = GetValue("/SharpDrop/Admins");
			// Avoids a leading comma: "" becomes "bob", "alice" becomes "alice,bob".
			if (admins == "") {
				admins = admins + name;
			} else {
				admins = admins + "," + name;
			}
			SetValue("/SharpDrop/Admins", admins);
		}
		
		public void AddTrusted(string nick) {
			// Any nick that already holds a level, including higher ones, is left unchanged.
			if (GetUserPermission(nick) == UserPermission.Admin ||
				GetUserPermission(nick) == UserPermission.Owner ||
				GetUserPermission(nick) == UserPermission.Trusted) {
				return;
			}
			string trusted = GetValue("/SharpDrop/Trusted");
			if (trusted == "") {
				trusted = trusted + nick;
			} else {
				trusted = trusted + "," + nick;
			}
			SetValue("/SharpDrop/Trusted", trusted);
		}
		
		public void SetPrefix(string prefix) {
			// The file is written first, then the cached field is updated so Prefix reflects the
			// change without a LoadConfig.
			SetValue("/SharpDrop/Prefix", prefix);
			this.prefix = prefix;
		}
	}
	
	public class SharpDrop {
		/// <summary>
		/// Shared by Main and the console thread, which both write to it.
		/// </summary>
		public static IrcClient irc = new IrcClient();

		/// <summary>
		/// Built in the static initializer, so the file is loaded or created before Main starts.
		/// </summary>
		public static Config config = new Config("sharpdrop.xml");
	
		private static void Main(string[] args) {
			config.LoadConfig();

			// Every loaded plugin gets Setup before the connection is made.
			PluginManager.LoadFromFolder(Environment.CurrentDirectory + "\\Plugins\\", "*.dll", typeof(IPluginInterface), false, false, true);
			
			foreach (IPluginInterface plugin in PluginManager.LoadedPlugins) {
				Console.WriteLine("Loaded Plugin: " + plugin.Name);
				plugin.Setup();
			}
					
			Thread.CurrentThread.Name = "Main";
			// The library waits 200 ms between queued sends; active syncing makes it track channel
			// state.
			irc.SendDelay = 200;
			irc.ActiveChannelSyncing = true;

			// here we logon and register our nickname and so on 
			try {
				irc.Connect(config.Server, config.Port);
			} catch (ConnectionException e) {
				Console.WriteLine("Couldn't Connect: " + e.Message);
				// Exit ends the process, so a failed connect never reaches Login.
				Exit();
			}
	
			// after login we must listen for events! 
			try {
				irc.Login(config.Nickname, config.RealName);
				for (int i = 0; i < config.HomeChannels.Length; i++) {
					irc.RfcJoin(config.HomeChannels[i]);
				}

				// Console input is read on its own thread because Listen blocks this one until the
				// connection ends.
				Thread t = new Thread(new ThreadStart(ReadCommands));
				t.Start();

				irc.Listen();
				irc.Disconnect();
			} catch (ConnectionException e) {
				Console.WriteLine("An exception has occured: " + e.Message);
				Exit();
			} catch (Exception e) {
				Console.WriteLine("An error has occured: " + e.Message);
				Exit();
			}
		}

		private static void ReadCommands() {
			while (true) {
				// Lines go to the server raw, unparsed and unchecked.
				irc.WriteLine(Console.ReadLine());
			}
		}

		public static void Exit() {
			// Saves the document, then waits for one console character before exiting with code 0.
			config.SaveConfig();
			Console.Read();
			Console.WriteLine("Exiting...");
			Environment.Exit(0);
		}
	}
	
	/// <summary>
	/// Plugins give a name, a Setup step and handlers whose signatures match SmartIrc4net's client
	/// events.
	/// </summary>
	public interface IPluginInterface {
		string Name {
			get;
		}
		
		void Setup();
		void irc_OnAway(Object sender, AwayEventArgs e);
		void irc_OnBan(object sender, BanEventArgs e);
		void irc_OnChannelAction(object sender, ActionEventArgs e);
		void irc_OnChannelActiveSynced(object sender, IrcEventArgs e);
		void irc_OnChannelMessage(object sender, IrcEventArgs e);
		void irc_OnChannelModeChanged(object sender, IrcEventArgs e);
		void irc_OnChannelNotice(object sender, IrcEventArgs e);
		void irc_OnChannelPassiveSynced(object sender, IrcEventArgs e);
		void irc_OnConnected(object sender, EventArgs e);
		void irc_OnConnecting(object sender, EventArgs e);
		void irc_OnConnectionError(object sender, EventArgs e);
		void irc_OnCtcpReply(object sender, CtcpEventArgs e);
		void irc_OnCtcpRequest(object sender, CtcpEventArgs e);
		void irc_OnDehalfop(object sender, DehalfopEventArgs e);
		void irc_OnDeop(object sender, DeopEventArgs e);
		void irc_OnDevoice(object sender, DevoiceEventArgs e);
		void irc_OnDisconnected(object sender, EventArgs e);
		void irc_OnDisconnecting(object sender, EventArgs e);
		void irc_OnError(object sender, ErrorEventArgs e);
		void irc_OnErrorMessage(object sender, IrcEventArgs e);
		void irc_OnHalfop(object sender, HalfopEventArgs e);
		void irc_OnInvite(object sender, InviteEventArgs e);
		void irc_OnJoin(object sender, JoinEventArgs e);
		void irc_OnKick(object sender, KickEventArgs e);
		void irc_OnModeChange(object sender, IrcEventArgs e);
		void irc_OnMotd(object sender, MotdEventArgs e);
		void irc_OnNames(object sender, NamesEventArgs e);
		void irc_OnNickChange(object sender, NickChangeEventArgs e);
		void irc_OnNowAway(object sender, IrcEventArgs e);
		void irc_OnOp(object sender, OpEventArgs e);
		void irc_OnPart(object sender, PartEventArgs e);
		void irc_OnPing(object sender, PingEventArgs e);
		void irc_OnQueryAction(object sender, ActionEventArgs e);
		void irc_OnQueryMessage(object sender, IrcEventArgs e);
		void irc_OnQueryNotice(object sender, IrcEventArgs e);
		void irc_OnQuit(object sender, QuitEventArgs e);
		void irc_OnRawMessage(object sender, IrcEventArgs e);
		void irc_OnReadLine(object sender, ReadLineEventArgs e);
		void irc_OnRegistered(object sender, EventArgs e);
		void irc_OnTopic(object sender, TopicEventArgs e);
		void irc_OnTopicChange(object sender, TopicChangeEventArgs e);
		void irc_OnUnAway(object sender, IrcEventArgs e);
		void irc_OnUnban(object sender, UnbanEventArgs e);
		void irc_OnUserModeChange(object sender, IrcEventArgs e);
		void irc_OnVoice(object sender, VoiceEventArgs e);
		void irc_OnWho(object sender, WhoEventArgs e);
		void irc_OnWriteLine(object sender, WriteLineEventArgs e);
	}
}
