/*
 * Entry point that creates an engine and starts its connection.
 */
namespace SharpBot
{
	public class JiveBot
	{
		public static void Main()
		{
			Engine Firestarter = new Engine();

			Firestarter.Start();
		}
	}
}
