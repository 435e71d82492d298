using Devart.Common;

/// <summary>
/// A session served by a native client library instead of the driver's own protocol. This build
/// has no native library, so no session is of this type; the checks against it keep their meaning.
/// </summary>
internal abstract class PgSqlNativeConnection : ConnectionBaseImpl
{
}
