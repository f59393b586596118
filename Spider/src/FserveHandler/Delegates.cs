/*
 * Callbacks for file servers: one carries the server; two mark clearing.
 */
namespace FserveHandler
{
	public delegate void FServeEventHandler(FServe fserve);
	public delegate void FServesClearingEventHandler();
	public delegate void FServesClearedEventHandler();
}
