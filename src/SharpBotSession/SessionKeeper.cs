using SharpBotFramework;

namespace SharpBotSession
{
	/// <summary>
	/// Keeps the bot on the server: answers PING, joins the channels once welcomed and takes the
	/// alternate nick when the nick is in use.
	/// </summary>
	public class SessionKeeper : ISharpBotPlugin, IMessageHandler, IMessageWriter
	{
		public string Name
		{
			get
			{
				return "SessionKeeper - answers PING, joins the channels, falls back to the alternate nick";
			}
		}

		public event WriteRequest Write;

		public void OnMessageReceived_Handler(IRCCommand Message, SharpBotContext Context)
		{
			if(Message.Command == CommandProvider.Ping)
				Send(CommandProvider.Pong, Message.Params);
			else if(Message.Command == CommandProvider.Welcome)
			{
				foreach(string Channel in Context.Channels)
					Send(CommandProvider.Join, new string[] {Channel});
			}
			// Params[1] is the nick that was refused; asking for the alternate again would loop
			else if(Message.Command == CommandProvider.NickInUse && Message.Params[1] != Context.AlternateNick)
				Send(CommandProvider.Nick, new string[] {Context.AlternateNick});
		}

		private void Send(string Command, string[] Params)
		{
			IRCCommand Reply = new IRCCommand();
			Reply.Command = Command;
			Reply.Params = Params;
			Write(Reply);
		}
	}
}
