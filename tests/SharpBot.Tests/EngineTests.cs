using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using SharpBotFramework;
using Xunit;

namespace SharpBot.Tests
{
	public class EngineTests
	{
		[Fact]
		public void PluginGetsServerLinesAndWritesToServer()
		{
			Bot Bot = new Bot("#chan");
			Bot.Send(":u!u@h PRIVMSG #chan :hello there");
			Bot.Expect("PRIVMSG jive :hello there");
			Bot.Send(":u!u@h PRIVMSG #chan :fail");
			Bot.Expect("PRIVMSG #chan :Oops, a plugin couldn't hack it, no echo today");
		}

		[Fact]
		public void VoicerTurnsOpIntoVoice()
		{
			Bot Bot = new Bot("#chan");
			Bot.Send(":opuser!opuser@host-a.example JOIN :#chan");
			Assert.Equal("MODE #chan -o opuser", Bot.Reader.ReadLine());
			Assert.Equal("MODE #chan +v opuser", Bot.Reader.ReadLine());
		}

		[Fact]
		public void IdentServerPrintsClientLines()
		{
			TextWriter Console = System.Console.Out;
			StringWriter Output = new StringWriter();
			System.Console.SetOut(Output);
			try
			{
				new Engine.IdentServer();
				TcpClient Client = null;
				for(int i = 0; Client == null; i++)
				{
					try
					{
						Client = new TcpClient("127.0.0.1", 113);
					}
					catch(SocketException)
					{
						if(i == 50)
							throw;
						Thread.Sleep(100);
					}
				}
				StreamWriter Writer = new StreamWriter(Client.GetStream());
				Writer.Write("6193, 23\r\n");
				Writer.Close();
				for(int i = 0; i < 50 && !Output.ToString().Contains("6193, 23"); i++)
					Thread.Sleep(100);
				Assert.Contains("6193, 23", Output.ToString());
			}
			finally
			{
				System.Console.SetOut(Console);
			}
		}
	}
}
