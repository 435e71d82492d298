/// <summary>
/// Two string constants whose values repeat their own names exactly.
/// </summary>
internal class ConnectionMessages
{
	public const string ConnectoToSSHServer = "ConnectoToSSHServer";
	public const string ConnectoToMySqlServer = "ConnectoToMySqlServer";
}
