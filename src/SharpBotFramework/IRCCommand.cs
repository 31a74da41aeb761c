using System;
using System.Collections;

namespace SharpBotFramework
{
	/// <summary>
	/// One raw IRC line: "[:prefix ]command param... [:trailing param]". The prefix and the
	/// trailing parameter keep their leading colon.
	/// </summary>
	public class IRCCommand
	{
		public string Prefix;
		public string Command;
		public string[] Params = new string[] {};

		public IRCCommand()
		{
		}

		public IRCCommand(string Line)
		{
			// Everything after the first " :" is one parameter, spaces and all
			int Trailing = Line.IndexOf(" :");
			string Head = (Trailing < 0) ? Line : Line.Substring(0, Trailing);
			ArrayList Parts = new ArrayList(Head.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries));

			if(Parts.Count > 0 && ((string)Parts[0]).StartsWith(":"))
			{
				Prefix = (string)Parts[0];
				Parts.RemoveAt(0);
			}
			if(Parts.Count > 0)
			{
				Command = (string)Parts[0];
				Parts.RemoveAt(0);
			}
			if(Trailing >= 0)
				Parts.Add(Line.Substring(Trailing + 1));

			Params = (string[])Parts.ToArray(typeof(string));
		}

		// The line to send: prefix, command and parameters joined by single spaces
		public override string ToString()
		{
			string Line = (Prefix == null || Prefix == "") ? Command : Prefix + " " + Command;
			if(Params != null && Params.Length > 0)
				Line += " " + String.Join(" ", Params);
			return Line;
		}
	}

	public class CommandProvider
	{
		public const string Join = "JOIN";
		public const string Mode = "MODE";
		public const string Message = "PRIVMSG";
		public const string Nick = "NICK";
		public const string User = "USER";
		public const string Ping = "PING";
		public const string Pong = "PONG";
		public const string Welcome = "001";
		public const string NickInUse = "433";
	}
}
