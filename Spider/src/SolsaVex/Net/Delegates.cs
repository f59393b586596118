/*
 * Callback shape for a bot event, with sender and the bot's arguments.
 */
namespace SolsaVex.Net
{
	public delegate void BotEventHandler(object sender, BotEventArgs e);
}
