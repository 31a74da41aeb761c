/*
 * Runs the Engine against the scripted loopback server from Bot and checks what it sends. The
 * tests cover plugin echoes and the reply when a plugin throws, op changed to voice on join, and
 * sign-on and session upkeep through SessionKeeper. A last test checks that the ident listener
 * prints what a client sends.
 */
using System.IO;
using System.Net.Sockets;
using System.Threading;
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
			Bot.Expect("PRIVMSG #chan :hello there");
			Bot.Send(":u!u@h PRIVMSG #chan :fail");
			// The echo plugin threw, so the expected line is a fixed apology to the same channel
			// ending with the exception's message.
			Bot.Expect("PRIVMSG #chan :Oops, a plugin couldn't hack it, no echo today");
		}

		[Fact]
		public void VoicerTurnsOpIntoVoice()
		{
			Bot Bot = new Bot("#chan");
			Bot.Send(":opuser!opuser@host-a.example JOIN :#chan");
			Bot.Expect("MODE #chan -o opuser");
			Assert.Equal("MODE #chan +v opuser", Bot.Reader.ReadLine());
		}

		[Fact]
		public void SystemPluginSignsOnAndKeepsSession()
		{
			// The channel list has newlines and extra spaces, and the expected JOINs show each
			// entry trimmed with blank entries dropped.
			Bot Bot = new Bot("#one\n  #two \n");
			Assert.Equal("NICK jive", Bot.Reader.ReadLine());
			Assert.Equal("USER jive 0 * :Jive Bot", Bot.Reader.ReadLine());
			Bot.Send(":srv 001 jive :Welcome");
			Assert.Equal("JOIN #one", Bot.Reader.ReadLine());
			Assert.Equal("JOIN #two", Bot.Reader.ReadLine());
			Bot.Send("PING :abc");
			Assert.Equal("PONG :abc", Bot.Reader.ReadLine());
			Bot.Send(":srv 433 * jive :Nickname already in use");
			Assert.Equal("NICK jive_", Bot.Reader.ReadLine());
			// The alternate nick refused too: no NICK again, the next line is the PONG
			Bot.Send(":srv 433 * jive_ :Nickname already in use");
			Bot.Send("PING :def");
			Assert.Equal("PONG :def", Bot.Reader.ReadLine());
			// The server closes the connection: the bot counts as disconnected
			Bot.Writer.Close();
			// Polls up to 50 times at 100 ms apart, about five seconds, for Connected to turn
			// false.
			for(int i = 0; i < 50 && Bot.Engine.Connected; i++)
				Thread.Sleep(100);
			Assert.False(Bot.Engine.Connected);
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
				// Tries port 113 up to 51 times, 100 ms apart, because the ident server may not be
				// listening yet; the last failure is rethrown.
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
