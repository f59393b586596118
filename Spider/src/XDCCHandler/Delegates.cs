/*
 * Delegate types for bot list events: one passes the bot, two take nothing.
 */
namespace XDCCHandler
{
	public delegate void XDCCBotEventHandler(XDCCBot xdccbot);
	public delegate void XDCCBotsClearingEventHandler();
	public delegate void XDCCBotsClearedEventHandler();
}
