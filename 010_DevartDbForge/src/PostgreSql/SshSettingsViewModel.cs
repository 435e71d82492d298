/*
 * Holds the SSH tunnel settings of a PostgreSQL connection string while they are edited. CopyFrom
 * reads the seven SSH values from a PgSqlConnectionStringBuilder, and CopyTo writes the same seven
 * back one to one. SecuritySettingsViewModel calls CopyTo only when SSH is the chosen protocol,
 * and otherwise clears the builder's SSH host.
 */
using Devart.Data.PostgreSql;
using System.Security;

namespace Devart.DbForge.PostgreSql
{
	internal class SshSettingsViewModel
	{
		public const string PassphraseKey = "SSH Passphrase";
		public const string PasswordKey = "SSH Password";

		/// <summary>
		/// Neither this flag nor AllowSavingPassword is read or written by CopyFrom or CopyTo.
		/// </summary>
		public bool AllowSavingPassphrase { get; set; }
		public bool AllowSavingPassword { get; set; }
		public SshAuthenticationType AuthType { get; set; }
		public string Host { get; set; }
		public string Passphrase { get; set; }
		public string Password { get; set; }
		public int Port { get; set; }
		public string PrivateKey { get; set; }
		public string User { get; set; }

		public void CopyFrom(PgSqlConnectionStringBuilder connectionString)
		{
			this.AuthType = connectionString.SshAuthenticationType;
			this.Host = connectionString.SshHost;
			this.Passphrase = connectionString.SshPassphrase;
			this.Password = connectionString.SshPassword;
			this.Port = connectionString.SshPort;
			this.PrivateKey = connectionString.SshPrivateKey;
			this.User = connectionString.SshUser;
		}

		/// <summary>
		/// Overwrites each builder SSH property with the current field value, including empty ones.
		/// </summary>
		public void CopyTo(PgSqlConnectionStringBuilder connectionString)
		{
			connectionString.SshAuthenticationType = this.AuthType;
			connectionString.SshHost = this.Host;
			connectionString.SshPassphrase = this.Passphrase;
			connectionString.SshPassword = this.Password;
			connectionString.SshPort = this.Port;
			connectionString.SshPrivateKey = this.PrivateKey;
			connectionString.SshUser = this.User;
		}
	}
}
