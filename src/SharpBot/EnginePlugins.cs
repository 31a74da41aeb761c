using SharpBotFramework;

namespace SharpBot
{
	public partial class Engine
	{
		// Loads the plugins of a folder beside the program and joins each to the bot
		private PluginAuditor LoadPlugins(string Folder, ref Listener Main)
		{
			PluginAuditor Auditor = new PluginAuditor(Folder);

			foreach(object Plugin in Auditor.LoadedPlugins)
				Join(Plugin, Main);

			return Auditor;
		}

		// A handler gets every line the listener reads; what a writer writes goes to the server
		private void Join(object Plugin, Listener Main)
		{
			if(Plugin is IMessageHandler)
				Main.OnMessageReceived += new MessageReceived(((IMessageHandler)Plugin).OnMessageReceived_Handler);

			if(Plugin is IMessageWriter)
				((IMessageWriter)Plugin).Write += new WriteRequest(OnWriteRequest);
		}
	}
}
