namespace SolsaVex.Net
{
	using System;

	/// <summary>
	/// Carries the bot whose state changed.
	/// </summary>
	public class BotEventArgs : EventArgs
	{
		BotHandler bhBot;

		public BotEventArgs(BotHandler bot)
		{
			bhBot = bot;
		}
	}
}
