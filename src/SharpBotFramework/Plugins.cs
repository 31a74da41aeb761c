namespace SharpBotFramework
{
	public delegate void WriteRequest(IRCCommand Message);
	public delegate void MessageReceived(IRCCommand Message, SharpBotContext Context);

	// Every plugin; the program loads each class that implements it
	public interface ISharpBotPlugin
	{
		string Name
		{
			get;
		}
	}

	// Gets every line the server sends
	public interface IMessageHandler
	{
		void OnMessageReceived_Handler(IRCCommand Message, SharpBotContext Context);
	}

	// Sends lines to the server through the program
	public interface IMessageWriter
	{
		event WriteRequest Write;
	}
}
