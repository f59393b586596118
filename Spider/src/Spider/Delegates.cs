/*
 * Callback shape that receives one XDCCHandler Pack.
 */
using XDCCHandler;

namespace Spider
{
	public delegate void FilterPacketEventHandler(Pack pack);
}
