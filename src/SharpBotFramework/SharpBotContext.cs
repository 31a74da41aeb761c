/*
 * Holds a read-only snapshot of the bot's settings and connection flags, filled once by the
 * constructor and passed to handlers with each line.
 */
namespace SharpBotFramework
{
	/// <summary>
	/// The bot's settings and state as they were when a line arrived.
	/// </summary>
	public class SharpBotContext
	{
		public readonly string Nick;
		public readonly string AlternateNick;
		public readonly string RealName;
		public readonly int Port;
		public readonly string Server;
		/// <summary>
		/// Readonly stops the field from being reassigned but not the array's entries from being
		/// changed; SessionKeeper sends a JOIN for each entry in order.
		/// </summary>
		public readonly string[] Channels;
		public readonly bool Connected;
		public readonly bool Identified;

		public SharpBotContext(string Nick, string AlternateNick, string RealName, int Port, string Server, string[] Channels, bool Connected, bool Identified)
		{
			this.Nick = Nick;
			this.AlternateNick = AlternateNick;
			this.RealName = RealName;
			this.Port = Port;
			this.Server = Server;
			this.Channels = Channels;
			this.Connected = Connected;
			this.Identified = Identified;
		}
	}
}
