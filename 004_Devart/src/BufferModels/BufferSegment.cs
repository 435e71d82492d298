/*
 * Plain value type pairing two native pointers with integer offset and size fields.
 */
using System;

namespace BufferModels
{
	internal struct BufferSegment
	{
		public IntPtr Pointer;
		public int Offset;
		public int Size;
		public IntPtr Limit;
	}
}
