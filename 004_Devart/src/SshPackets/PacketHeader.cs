/*
 * Fixed set of value fields: byte type and flags, a short, and four integers.
 */
namespace SshPackets
{
	internal struct PacketHeader
	{
		public byte Type;
		public byte Flags;
		public short Padding;
		public int Length;
		public int Sequence;
		public int Checksum;
		public int Offset;
	}
}
