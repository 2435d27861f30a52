/*
 * Callback signature reporting progress as a position out of a total length.
 */
namespace Nwc.XmlRpc
{
	public delegate void ProgressEventHandler(int position, int length);
}
