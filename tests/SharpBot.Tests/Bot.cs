/*
 * Plays the IRC server for end-to-end tests. Bot copies the session and test assemblies into the
 * plugin folders, points the config at a loopback listener on a free port, and starts the Engine.
 * It then keeps the accepted connection's reader and writer so each test can script server lines
 * and check replies. EchoPlugin, carried in the copied test assembly, echoes each PRIVMSG and
 * throws on the text fail.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SharpBot;
using SharpBotFramework;
using Xunit;

// The tests share Settings/Config.xml and the plugin folders beside the test assembly
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharpBot.Tests
{
	// Plays the IRC server for one bot started through Engine.Start
	public class Bot
	{
		public readonly StreamReader Reader;
		public readonly StreamWriter Writer;
		public readonly Engine Engine = new Engine();

		public Bot(string Channels)
		{
			string Home = LocalApp.LocalExecutionPath;
			Directory.CreateDirectory(Path.Combine(Home, "system"));
			Directory.CreateDirectory(Path.Combine(Home, "plugins"));
			File.Copy(Path.Combine(Home, "SharpBotSession.dll"), Path.Combine(Home, "system", "SharpBotSession.dll"), true);
			File.Copy(Path.Combine(Home, "SharpBot.Tests.dll"), Path.Combine(Home, "plugins", "SharpBot.Tests.dll"), true);

			// Port 0 lets the system pick a free port, which is read back from LocalEndpoint and
			// written into the config so the bot connects here.
			TcpListener Server = new TcpListener(IPAddress.Loopback, 0);
			Server.Start();
			WriteConfig("<key name=\"Nick\">jive</key><key name=\"AlternateNick\">jive_</key><key name=\"RealName\">Jive Bot</key>"
				+ "<key name=\"Server\">127.0.0.1</key><key name=\"Port\">" + ((IPEndPoint)Server.LocalEndpoint).Port + "</key>"
				+ "<key name=\"Channels\">" + Channels + "</key>");
			SettingsManager.Refresh();

			Engine.Start();
			// This blocks until the bot connects; stopping the listener afterwards leaves the
			// accepted connection open and takes no further clients.
			TcpClient Client = Server.AcceptTcpClient();
			Server.Stop();
			// With a 20 second timeout, a missing reply makes ReadLine throw instead of hanging
			// the test.
			Client.ReceiveTimeout = 20000;
			Reader = new StreamReader(Client.GetStream());
			Writer = new StreamWriter(Client.GetStream());
		}

		public static void WriteConfig(string Keys)
		{
			Directory.CreateDirectory(Path.Combine(LocalApp.LocalExecutionPath, "Settings"));
			File.WriteAllText(Path.Combine(LocalApp.LocalExecutionPath, "Settings", "Config.xml"), "<SharpDrop><Settings>" + Keys + "</Settings></SharpDrop>");
		}

		public void Send(string Line)
		{
			Writer.WriteLine(Line);
			Writer.Flush();
		}

		// Reads what the bot sends until the expected line comes
		public void Expect(string Line)
		{
			string Got;
			// Earlier lines are skipped; a null means the bot closed the connection, which fails
			// the test instead of looping forever.
			while((Got = Reader.ReadLine()) != Line)
				Assert.NotNull(Got);
		}
	}

	// Loaded from plugins/: echoes messages to where they came from and fails on "fail"
	public class EchoPlugin : ISharpBotPlugin, IMessageHandler, IMessageWriter
	{
		public string Name
		{
			get
			{
				return "Echo";
			}
		}

		public event WriteRequest Write;

		public void OnMessageReceived_Handler(IRCCommand Message, SharpBotContext Context)
		{
			if(Message.Command != CommandProvider.Message)
				return;
			// Params[1] is the trailing parameter with its colon kept, so this matches only a
			// message whose whole text is fail.
			if(Message.Params[1] == ":fail")
				throw new Exception("no echo today");

			IRCCommand Reply = new IRCCommand();
			Reply.Command = CommandProvider.Message;
			// Target and text are copied unchanged, colon included, so ToString sends the text as
			// a trailing parameter.
			Reply.Params = new string[] {Message.Params[0], Message.Params[1]};
			Write(Reply);
		}
	}
}
