using Devart.Common;
using Devart.Data;
using Devart.Data.PostgreSql;
using System;
using System.Collections.Generic;

namespace Devart.DbForge.PostgreSql
{
	internal class SecuritySettingsViewModel
	{
		public SecurityProtocol Protocol { get; set; }
		public SshSettingsViewModel SSH { get; private set; }
		public SslSettingsViewModel SSL { get; private set; }

		public SecuritySettingsViewModel()
		{
			this.SSH = new SshSettingsViewModel();
			this.SSL = new SslSettingsViewModel();
		}

		public void CopyFrom(PgSqlConnectionStringBuilder connectionString)
		{
			// SSL is checked first, so a connection string carrying both Require mode and an SSH
			// host loads as SSL; any other SSL mode with no SSH host loads as None.
			if (connectionString.SslMode == SslMode.Require)
				this.Protocol = SecurityProtocol.SSL;
			else if (!String.IsNullOrEmpty(connectionString.SshHost))
				this.Protocol = SecurityProtocol.SSH;
			else
				this.Protocol = SecurityProtocol.None;

			this.SSH.CopyFrom(connectionString);
			this.SSL.CopyFrom(connectionString);
		}

		/// <summary>
		/// The chosen protocol is written; the other one is switched off (SSL mode no longer
		/// Require, no SSH host), so the string loads back with the chosen protocol.
		/// </summary>
		public void CopyTo(PgSqlConnectionStringBuilder connectionString)
		{
			if (this.Protocol == SecurityProtocol.SSH)
				this.SSH.CopyTo(connectionString);
			else if (this.Protocol == SecurityProtocol.SSL)
			{
				this.SSL.CopyTo(connectionString);
			}
			if (this.Protocol != SecurityProtocol.SSL && connectionString.SslMode == SslMode.Require)
				connectionString.SslMode = SslMode.Prefer;
			if (this.Protocol != SecurityProtocol.SSH)
				connectionString.SshHost = string.Empty;
		}
	}

}
