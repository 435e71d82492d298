/*
 * Plain value type holding start, count and capacity integers with a native handle.
 */
using System;

namespace MemoryModels
{
	internal  struct MemoryRegion
	{
		public int Start;
		public int Count;
		public int Capacity;
		public IntPtr Handle;
	}
}
