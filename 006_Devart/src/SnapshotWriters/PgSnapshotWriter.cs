/*
 * A snapshot serializer that only hands its container to the base constructor.
 */
using Devart.DbForge.Snapshot;
using Devart.Shell;

namespace SnapshotWriters
{
	class PgSnapshotWriter : SnapshotObjectSerializer
	{
		public PgSnapshotWriter(IIocContainer container)
			: base(container)
		{ }
	}
}
