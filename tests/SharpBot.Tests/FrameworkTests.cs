/*
 * Checks framework pieces on their own: IRCCommand splitting a line and rebuilding it exactly, and
 * the settings rules for key lookup, a missing key and a missing config file.
 */
using System;
using System.IO;
using SharpBotFramework;
using Xunit;

namespace SharpBot.Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void IRCCommandParsesAndRebuildsLine()
		{
			string Line = ":nick!user@host PRIVMSG #chan extra :hello there: you";
			IRCCommand Command = new IRCCommand(Line);
			Assert.Equal(":nick!user@host", Command.Prefix);
			Assert.Equal("PRIVMSG", Command.Command);
			// The colon inside the trailing text does not split it, because only the first " :"
			// starts the trailing parameter.
			Assert.Equal(new string[] {"#chan", "extra", ":hello there: you"}, Command.Params);
			Assert.Equal(Line, Command.ToString());
		}

		[Fact]
		public void SettingsRules()
		{
			Bot.WriteConfig("<key name=\"Nick\">first</key><key name=\"nick\">second</key>");
			// Two keys differ only in case; the later one wins and a lookup by NICK finds it, so
			// names match regardless of case.
			SettingsManager.SettingsList Settings = new SettingsManager().Settings;
			Assert.Equal("second", Settings.FindByName("NICK").Value);
			Exception Missing = Assert.Throws<Exception>(() => Settings.FindByName("Port"));
			Assert.Equal("Setting Port does not exist in collection", Missing.Message);

			File.Delete(Path.Combine(LocalApp.LocalExecutionPath, "Settings", "Config.xml"));
			Exception NoFile = Assert.Throws<Exception>(() => new SettingsManager());
			Assert.StartsWith(SettingsManager.SETTINGSNOTFOUNDERRMSG, NoFile.Message);
		}
	}
}
