using System;

namespace SharpBotFramework
{
	public class LocalApp
	{
		// The running program's folder, without a trailing separator
		public static string LocalExecutionPath
		{
			get
			{
				return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
			}
		}
	}
}
