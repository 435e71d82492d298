/*
 * Holds the SSL certificate, key, cipher list and TLS version of a PostgreSQL connection string.
 * CopyFrom loads them from a PgSqlConnectionStringBuilder, and CopyTo writes them back and turns
 * SSL on.
 */
using Devart.Data.PostgreSql;

namespace Devart.DbForge.PostgreSql
{
	internal class SslSettingsViewModel
	{
		public static readonly string[] SupportedTLS = { "1.0", "1.1", "1.2" };

		public string SslCACert { get; set; }
		public string SslCert { get; set; }
		public string SslKey { get; set; }
		public string SslCipherList { get; set; }
		public string TlsVersion { get; set; }

		public void CopyFrom(PgSqlConnectionStringBuilder connectionString)
		{
			this.SslCACert = connectionString.SslCACert;
			this.SslCert = connectionString.SslCert;
			this.SslKey = connectionString.SslKey;
			this.SslCipherList = connectionString.SslCipherList;
			// A missing or empty protocol shows as "1.2", the newest entry in SupportedTLS.
			this.TlsVersion = string.IsNullOrEmpty(connectionString.SslTlsProtocol) ? "1.2" : connectionString.SslTlsProtocol;
		}

		public void CopyTo(PgSqlConnectionStringBuilder connectionString)
		{
			connectionString.SslCACert = SslCACert;
			connectionString.SslCert = SslCert;
			connectionString.SslKey = SslKey;
			connectionString.SslCipherList = this.SslCipherList;
			// SecuritySettingsViewModel.CopyFrom treats Require as meaning SSL, so the choice
			// survives a reload.
			connectionString.SslMode = SslMode.Require;
			connectionString.SslTlsProtocol = TlsVersion;
		}
	}
}
