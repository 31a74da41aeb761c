/*
 * Connects to an IRC server using values read from settings, sends registration, and hands the
 * socket's input to a Listener thread that raises an event for each received line. All outgoing
 * traffic goes through OnWriteRequest, which serializes writes under a lock and drops them once
 * the connection no longer counts as open. Start must run first, because it creates the socket,
 * the writer and the listener that every write depends on. When the listener sees the stream end,
 * it clears Socket, which ends its own loop and silences further writes.
 */
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using System.IO;
using SharpBotFramework;
using System;
using System.Threading; 

namespace SharpBot
{
	public partial class Engine
	{
		private NetworkStream NetStream;
		private StreamWriter ServerWriter;
		private TcpClient socket;
		private object KeyMaster;//used to lock process while writing
		private PluginAuditor Plugins;
		private PluginAuditor SystemPlugins;

		public Engine()
		{
			KeyMaster = new object();
		}

		/// <summary>
		/// Every setting getter below asks the shared SettingsManager on each call, and FindByName
		/// throws when the key is absent, so a missing key surfaces at first use rather than at
		/// startup.
		/// </summary>
		public static SettingsManager.SettingsList Options
		{
			get
			{
				return SettingsManager.ObtainInstance.Settings;
			}
		}

		public static string Nick
		{
			get
			{
				return Options.FindByName("Nick").Value;
			}
		}
		
		public static string AlternateNick
		{
			get
			{
				return Options.FindByName("AlternateNick").Value;
			}
		}
		
		public static string RealName
		{
			get
			{
				return Options.FindByName("RealName").Value;
			}
		}
		
		public static string Server
		{
			get
			{
				return Options.FindByName("Server").Value;
			}
		}
		
		public static string[] Channels
		{
			get
			{
				// The setting holds one channel per line, e.g. "  #a\r\n  #b " trims to "#a\r\n
				// #b", splits to "#a\r" and "  #b", and the per-item trim gives "#a" and "#b".
				string[] ChannelList = Options.FindByName("Channels").Value.Trim().Split('\n');
				//Trim level 2
				for(int i = 0;i < ChannelList.Length;i++)
				{ChannelList[i] = ChannelList[i].Trim();}
				return ChannelList;
			}
		}
		
		public static int Port
		{
			get
			{
				// Convert.ToInt32 throws FormatException when the stored text is not a number.
				return Convert.ToInt32(Options.FindByName("Port").Value);
			}
		}

			
		

		public bool Connected
		{
			get
			{
				// Counts as connected once the writer exists, until the listener finds that the
				// server has closed the connection.
				return ServerWriter != null && Socket != null;
			}
		}

		public TcpClient Socket
		{
			get
			{
				return socket;
			}
			set
			{
				socket = value;
			}
		}

		/// <summary>
		/// Called from the listener thread and from handlers, so the lock keeps whole lines from
		/// interleaving; Flush sends each line at once instead of leaving it buffered.
		/// </summary>
		public void OnWriteRequest(IRCCommand Message)
		{
			if(!Connected)
				return;

			lock(KeyMaster)
			{
				Console.WriteLine(Message.ToString());			
				ServerWriter.WriteLine(Message.ToString());
				ServerWriter.Flush();
			}
		}

		public void Start()
		{
			try
			{
				Console.WriteLine("Connecting to " + Server + " @ " + Port);

				Socket = new TcpClient(Server, Port);
				NetStream = Socket.GetStream();
				ServerWriter = new StreamWriter(NetStream);
				
				// The listener thread starts in its constructor, so it is already reading when the
				// server answers the NICK and USER lines sent below.
				Listener Main = new Listener(new StreamReader(NetStream), this);
				SystemPlugins = LoadPlugins("\\system", ref Main);
				Plugins = LoadPlugins("\\plugins", ref Main);
				Join(new Voicer(), Main);
				OnWriteRequest(new IRCCommand(CommandProvider.Nick + " " + Nick));
				OnWriteRequest(new IRCCommand(CommandProvider.User + " " + Nick + " 0 * :" + RealName));
			}
			catch(Exception e)
			{
				// Failures such as a refused connection or a missing setting are printed and
				// swallowed, and Start returns without a working connection.
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Answers JOIN messages from two fixed prefixes by removing operator status and then
		/// giving voice, with pauses before each mode change.
		/// </summary>
		private class Voicer : ISharpBotPlugin, IMessageHandler, IMessageWriter
		{

			#region ISharpBotPlugin Members
			public string Name
			{
				get
				{
					return "Voicer - A simple voicer (test)";
				}
			}
			#endregion


			public event SharpBotFramework.WriteRequest Write;

			#region IMessageHandler Members
			

			public void OnMessageReceived_Handler(SharpBotFramework.IRCCommand Message, SharpBotFramework.SharpBotContext Context)
			{
				if(Message.Command == CommandProvider.Join)
				{
					string User = Message.Prefix.Replace(":", null);
					if(User == "opuser!opuser@host-a.example" || User == "voiceuser!~voice@host-b.example")
					{
						// The channel is the last parameter with colons stripped, e.g. ":#chan"
						// becomes "#chan".
						string Channel = Message.Params[Message.Params.Length - 1];
						Channel = Channel.Replace(":", null);

						// Cuts from the first "!" to the end, e.g. "nick!user@host" becomes
						// "nick".
						User = User.Remove(User.IndexOf("!"), User.Length - User.IndexOf("!"));
						// These sleeps block whichever thread raised the message for five seconds
						// in total.
						Thread.Sleep(3000);
						
						IRCCommand	 Method = new IRCCommand();
						Method.Command = CommandProvider.Mode;
						Method.Params = new string[] {Channel, "-o", User};
						Write(Method);
						Thread.Sleep(2000);
						Method = new IRCCommand();
						Method.Command = CommandProvider.Mode;
						Method.Params = new string[] {Channel, "+v", User};
						Write(Method);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Starts its accept loop on a new thread as soon as it is constructed, listening on the
		/// loopback ident port 113.
		/// </summary>
		public class IdentServer
		{
			public bool Active;
			
			public IdentServer()
			{
				Thread Operator = new Thread(new ThreadStart(Start));
				Operator.Start();
			}

			public void Start()
			{
				Active = true;

				TcpListener ListeningPost = new TcpListener(IPAddress.Loopback, 113);
				
				ListeningPost.Start();
				while(Active)
				{
					// Clients are handled one at a time: the next accept waits until the current
					// client closes its side and ReadLine returns null.
					TcpClient Client = ListeningPost.AcceptTcpClient();

					NetworkStream ClientStream = Client.GetStream();
					StreamWriter sw = new StreamWriter(ClientStream);
					StreamReader sr = new StreamReader(ClientStream);

					string incomingRequest = null;
					while ((incomingRequest= sr.ReadLine()) != null)
					{
						Console.WriteLine(incomingRequest);
					}
					Client.Close();
				}
			}
		}
	}

	/// <summary>
	/// Reads lines on its own thread from construction onward, turns each into an IRCCommand and
	/// raises OnMessageReceived with a fresh context.
	/// </summary>
	public class Listener
	{
		private Engine CurrentEngine;
		private StreamReader InternalReader;
		private bool Active;
		private Thread Worker;
		public event MessageReceived OnMessageReceived;

		public void Deactivate()
		{
			Active = false;

			// Clearing Active alone cannot stop a thread blocked in ReadLine, since the flag is
			// checked only between reads, so the worker is aborted as well.
			if(Worker.IsAlive)
				Worker.Abort();
		}

		public StreamReader Reader
		{
			get
			{
				lock(this)
				{
					return InternalReader;
				}
			}
		}
		
		public Listener(StreamReader Reader, Engine CurrentExecEngine)
		{
			CurrentEngine = CurrentExecEngine;
			InternalReader = Reader;
			Active = true;
			Worker = new Thread(new ThreadStart(Start));
			Worker.Start();
		}

		public void Dispose()
		{
			Deactivate();
			if(InternalReader != null)
				InternalReader.Close();
		}

		public void Start()
		{
			SharpBotContext CurrentContext;
			
			string Line;

			while(Active)
			{
				// Once the stream has ended and Socket was cleared, this check ends the thread.
				if(!CurrentEngine.Connected)
					return;
				
				
				while((Line = InternalReader.ReadLine()) != null)
				{
					// Built per line so handlers see the current settings.
					CurrentContext = new SharpBotContext(Engine.Nick, Engine.AlternateNick, Engine.RealName, Engine.Port, Engine.Server, Engine.Channels, CurrentEngine.Socket != null, false);
					IRCCommand Deconstructed = new IRCCommand(Line);

					try
					{
						this.OnMessageReceived(Deconstructed, CurrentContext);
					}
					catch(Exception Ex)
					{
						// A handler's exception is caught here so one failing plugin does not stop
						// the read loop; its message is sent to the first parameter of the line
						// being handled.
						IRCCommand Msg = new IRCCommand();
						Msg.Command = CommandProvider.Message;
						Msg.Params = new string[] {Deconstructed.Params[0], ":Oops, a plugin couldn't hack it, " + Ex.Message};
						CurrentEngine.OnWriteRequest(Msg);
					}

				}
				// The server has closed the connection
				CurrentEngine.Socket = null;
			}
		}
	}
}
