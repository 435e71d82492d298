/*
 * Contract for writing single bytes, integers and strings to some output.
 */
namespace DataWriters
{
	internal interface IDataWriter
	{
		void WriteByte(byte value);

		void WriteInt(int value);

		void WriteString(string value);
	}
}
