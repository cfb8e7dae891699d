namespace Ralvidor.Essentials
{
	/// <summary>
	/// A parsed packet that a core's processing loop keeps in its packet list until a waiting
	/// caller takes it.
	/// </summary>
	public interface IThreadablePacket
	{
		/// <summary>
		/// The packet type as the protocol numbers it, e.g. a Smart frame type byte.
		/// </summary>
		int GetPacketTypeCode();

		/// <summary>
		/// The subtype inside a type, such as the info or event kind; 0 where the type has none.
		/// </summary>
		int GetPacketSubTypeCode();
	}

	/// <summary>
	/// Accepts the packet a caller waits for; the core passes every queued packet in arrival
	/// order until one is accepted.
	/// </summary>
	public delegate bool IsPacketValid(IThreadablePacket p);
}
