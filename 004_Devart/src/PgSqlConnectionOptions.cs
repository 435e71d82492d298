/*
 * Turns a connection string into a fixed set of typed settings for a PostgreSQL client connection.
 * A static table maps every accepted keyword and alias to one canonical name, and that table is
 * handed to the base constructor. The string constructor then reads each canonical name with a
 * default. Enum-valued entries go through text-to-enum helpers on the connection string builder,
 * and out-of-range numbers are rejected with ArgumentException. A copy constructor clones the
 * fields, which ToDisplayString uses to drop the password without touching this instance. Equals
 * compares every setting with per-field case rules, and read-only properties expose the values.
 */
using Devart.Common;
using Devart.Data.PostgreSql;
using System;
using System.Collections;
using System.Security.Principal;

internal sealed class PgSqlConnectionOptions : ConnectionStringOptionsBase
{
	/// <summary>
	/// Defaults to true when the string has no pooling entry; ConnectionPoolRegistry produces no
	/// pool settings when it is false.
	/// </summary>
	private bool pooling;

	/// <summary>
	/// Defaults to 0; negative values are rejected, and it may not exceed maxPoolSize.
	/// </summary>
	private int minPoolSize;

	/// <summary>
	/// Defaults to 100 and must be at least 1, so max pool size=0 fails even when min pool size is
	/// also 0.
	/// </summary>
	private int maxPoolSize;

	/// <summary>
	/// Defaults to 0; negative values are rejected.
	/// </summary>
	private int connectionLifetime;

	/// <summary>
	/// Not readonly: the UserId getter may overwrite it with the current Windows account name when
	/// integrated security is on and the string gave no user.
	/// </summary>
	private string userId;

	private string password;

	private string host;

	private string database;

	private string characterSet;

	/// <summary>
	/// Defaults to 5432, the standard PostgreSQL port; only negative values are rejected.
	/// </summary>
	private int port;

	/// <summary>
	/// Defaults to 15 and may not be negative.
	/// </summary>
	private int connectionTimeout;

	/// <summary>
	/// Defaults to 30 and may not be negative.
	/// </summary>
	private int commandTimeout;

	private bool unicode;

	/// <summary>
	/// Each constructor overwrites this initializer; the string constructor reads the protocol
	/// entry with the same Undefined default.
	/// </summary>
	private ProtocolVersion protocol = ProtocolVersion.Undefined;

	private TransactionErrorBehavior transactionErrorBehavior;

	private string schema;

	private bool persistSecurityInfo;

	private bool integratedSecurity;

	private int keepAlive;

	private bool enlist;

	private bool transactionScopeLocal;

	private bool allowDateTimeOffset;

	private bool unpreparedExecute;

	private bool ignoreUnnamedParameters;

	private bool defaultFetchAll;

	private string applicationName;

	private bool validateConnection;

	private bool joinStatementNotices;

	private bool forceIPv4;

	private string sshHost;

	private int sshPort;

	private string sshUser;

	private string sshPassword;

	private string sshCipherList;

	private string sshPrivateKey;

	private string sshPassphrase;

	private SshAuthenticationType sshAuthenticationType;

	private string sshHostKey;

	private bool sshStrictHostKeyChecking;

	private SslMode sslMode;

	private string sslCipherList;

	private string sslCaCert;

	private string sslCert;

	private string sslKey;

	private string sslTlsProtocol;

	private bool sslOld;

	private string reservedText;

	private int reservedNumber;

	private int reservedCount;

	private bool reservedFlag;

	private string proxyHost;

	private int proxyPort;

	private string proxyUser;

	private string proxyPassword;

	/// <summary>
	/// Shared by all instances and filled once by the static constructor. Keys are the accepted
	/// spellings, and values are the canonical names that the constructor passes to ReadOption.
	/// </summary>
	private static Hashtable keywords;

	static PgSqlConnectionOptions()
	{
		// Hashtable.Add throws ArgumentException for a key already present, so a new alias must
		// not repeat an existing key.
		keywords = Utils.CreateHashtable(true);
		keywords.Add("pooling", "pooling");
		keywords.Add("min pool size", "min pool size");
		keywords.Add("max pool size", "max pool size");
		keywords.Add("connection lifetime", "connection lifetime");
		// The user id has five spellings, including extuid, and all of them resolve to user id;
		// pwd and extpwd likewise resolve to password.
		keywords.Add("user id", "user id");
		keywords.Add("userid", "user id");
		keywords.Add("user", "user id");
		keywords.Add("uid", "user id");
		keywords.Add("password", "password");
		keywords.Add("pwd", "password");
		keywords.Add("extuid", "user id");
		keywords.Add("extpwd", "password");
		keywords.Add("host", "host");
		// data source and server are both aliases for host.
		keywords.Add("data source", "host");
		keywords.Add("server", "host");
		keywords.Add("database", "database");
		keywords.Add("port", "port");
		keywords.Add("connection timeout", "connection timeout");
		keywords.Add("connect timeout", "connection timeout");
		keywords.Add("default command timeout", "default command timeout");
		keywords.Add("unicode", "unicode");
		keywords.Add("protocol", "protocol");
		keywords.Add("charset", "character set");
		keywords.Add("character set", "character set");
		keywords.Add("schema", "schema");
		keywords.Add("initial schema", "schema");
		keywords.Add("persist security info", "persist security info");
		keywords.Add("integrated security", "integrated security");
		keywords.Add("integratedsecurity", "integrated security");
		keywords.Add("Keep Alive", "Keep Alive");
		keywords.Add("KeepAlive", "Keep Alive");
		keywords.Add("transaction error behavior", "transaction error behavior");
		keywords.Add("transactionerrorbehavior", "transaction error behavior");
		keywords.Add("ssh host", "ssh host");
		keywords.Add("ssh port", "ssh port");
		keywords.Add("ssh user", "ssh user");
		keywords.Add("ssh password", "ssh password");
		keywords.Add("ssh cipher list", "ssh cipher list");
		keywords.Add("ssh ciphers", "ssh cipher list");
		keywords.Add("ssh cipher", "ssh cipher list");
		keywords.Add("ssh private key", "ssh private key");
		keywords.Add("ssh passphrase", "ssh passphrase");
		keywords.Add("ssh authentication type", "ssh authentication type");
		keywords.Add("ssh host key", "ssh host key");
		keywords.Add("ssh strict host key checking", "ssh strict host key checking");
		keywords.Add("ssh stricthostkeychecking", "ssh strict host key checking");
		keywords.Add("sslmode", "sslmode");
		keywords.Add("ssl mode", "sslmode");
		keywords.Add("ssl cipher list", "ssl cipher list");
		keywords.Add("ssl ciphers", "ssl cipher list");
		keywords.Add("ssl cipher", "ssl cipher list");
		keywords.Add("ssl ca cert", "ssl ca cert");
		keywords.Add("ssl cert", "ssl cert");
		keywords.Add("ssl key", "ssl key");
		keywords.Add("ssl tls protocol", "ssl tls protocol");
		keywords.Add("ssl tlsprotocol", "ssl tls protocol");
		keywords.Add("ssl old", "ssl old");
		keywords.Add("sslold", "ssl old");
		// Proxy keywords come from ProxyOptions constants and map to themselves.
		keywords.Add(ProxyOptions.ProxyHostKeyword, ProxyOptions.ProxyHostKeyword);
		keywords.Add(ProxyOptions.ProxyPortKeyword, ProxyOptions.ProxyPortKeyword);
		keywords.Add(ProxyOptions.ProxyUserKeyword, ProxyOptions.ProxyUserKeyword);
		keywords.Add(ProxyOptions.ProxyPasswordKeyword, ProxyOptions.ProxyPasswordKeyword);
		keywords.Add("enlist", "enlist");
		keywords.Add("Transaction Scope Local", "Transaction Scope Local");
		keywords.Add("TransactionScopeLocal", "Transaction Scope Local");
		keywords.Add("AllowDateTimeOffset", "AllowDateTimeOffset");
		keywords.Add("Allow DateTimeOffset", "AllowDateTimeOffset");
		keywords.Add("unpreparedexecute", "unprepared execute");
		keywords.Add("unprepared execute", "unprepared execute");
		keywords.Add("ignore unnamed parameters", "ignore unnamed parameters");
		keywords.Add("ignoreUnnamedParameters", "ignore unnamed parameters");
		keywords.Add("DefaultFetchAll", "Default FetchAll");
		keywords.Add("Default FetchAll", "Default FetchAll");
		keywords.Add("Default Fetch All", "Default FetchAll");
		keywords.Add("Join Statement Notices", "Join Statement Notices");
		keywords.Add("JoinStatementNotices", "Join Statement Notices");
		keywords.Add("Force IPv4", "Force IPv4");
		keywords.Add("ForceIPv4", "Force IPv4");
		keywords.Add("ApplicationName", "ApplicationName");
		keywords.Add("Application Name", "ApplicationName");
		keywords.Add("validateconnection", "validate connection");
		keywords.Add("validate connection", "validate connection");
		keywords.Add("initialization command", "initialization command");
		keywords.Add("initializationcommand", "initialization command");
		keywords.Add("runoncecommand", "run once command");
		keywords.Add("run once command", "run once command");
	}

	/// <summary>
	/// Reads every setting by its canonical name with a default, then validates; an
	/// ArgumentException means no instance is produced. For example, "server=db;min pool
	/// size=10;max pool size=5" gives host db, min 10 and max 5, passes each single-value check and
	/// fails the min/max comparison.
	/// </summary>
	public PgSqlConnectionOptions(string connectionString)
		: base(connectionString, keywords, false)
	{
		// With an empty string, the defaults give pooling on, pool sizes 0 to 100, port 5432,
		// connection timeout 15 and command timeout 30.
		pooling = ReadOption("pooling", true);
		minPoolSize = ReadOption("min pool size", 0);
		maxPoolSize = ReadOption("max pool size", 100);
		connectionLifetime = ReadOption("connection lifetime", 0);
		// Text settings read here default to the empty string rather than null.
		userId = ReadOption("user id", "");
		password = ReadOption("password", "");
		host = ReadOption("host", "");
		database = ReadOption("database", "");
		port = ReadOption("port", 5432);
		connectionTimeout = ReadOption("connection timeout", 15);
		commandTimeout = ReadOption("default command timeout", 30);
		characterSet = ReadOption("character set", "");
		unicode = ReadOption("unicode", false);
		// Enum-valued settings go through the GetOption overloads, which read the entry as text
		// and convert it.
		protocol = GetOption("protocol", ProtocolVersion.Undefined);
		schema = ReadOption("schema", "");
		persistSecurityInfo = ReadOption("persist security info", false);
		integratedSecurity = ReadOption("integrated security", false);
		keepAlive = ReadOption("Keep Alive", 0);
		unpreparedExecute = ReadOption("unprepared execute", false);
		ignoreUnnamedParameters = ReadOption("ignore unnamed parameters", false);
		defaultFetchAll = ReadOption("Default FetchAll", true);
		applicationName = ReadOption("ApplicationName", "");
		validateConnection = ReadOption("validate connection", false);
		transactionErrorBehavior = GetOption("Transaction Error Behavior", Devart.Data.PostgreSql.TransactionErrorBehavior.None);
		joinStatementNotices = ReadOption("Join Statement Notices", true);
		forceIPv4 = ReadOption("Force IPv4", false);
		enlist = ReadOption("enlist", true);
		transactionScopeLocal = ReadOption("Transaction Scope Local", false);
		allowDateTimeOffset = ReadOption("AllowDateTimeOffset", false);
		// SSH strings default to empty and the SSH port to 22; none of them is range-checked here.
		sshHost = ReadOption("ssh host", "");
		sshPort = ReadOption("ssh port", 22);
		sshUser = ReadOption("ssh user", "");
		sshPassword = ReadOption("ssh password", "");
		sshCipherList = ReadOption("ssh cipher list", "");
		sshPrivateKey = ReadOption("ssh private key", "");
		sshPassphrase = ReadOption("ssh passphrase", "");
		// Password is the SSH authentication default.
		sshAuthenticationType = GetOption("ssh authentication type", Devart.Data.PostgreSql.SshAuthenticationType.Password);
		sshHostKey = ReadOption("ssh host key", "");
		sshStrictHostKeyChecking = ReadOption("ssh strict host key checking", false);
		// SSL stays off unless the string names another mode, since the default is Disable.
		sslMode = GetOption("sslmode", Devart.Data.PostgreSql.SslMode.Disable);
		sslCipherList = ReadOption("ssl cipher list", "");
		sslCaCert = ReadOption("ssl ca cert", "");
		sslCert = ReadOption("ssl cert", "");
		sslKey = ReadOption("ssl key", "");
		sslTlsProtocol = ReadOption("ssl tls protocol", "");
		sslOld = ReadOption("ssl old", false);
		// Proxy settings default to an empty host and credentials and to port 3128.
		proxyHost = ReadOption(ProxyOptions.ProxyHostKeyword, string.Empty);
		proxyPort = ReadOption(ProxyOptions.ProxyPortKeyword, 3128);
		proxyUser = ReadOption(ProxyOptions.ProxyUserKeyword, string.Empty);
		proxyPassword = ReadOption(ProxyOptions.ProxyPasswordKeyword, string.Empty);
		// Validation runs only after every value is read, so the defaults are checked too; they
		// all pass.
		if (connectionTimeout < 0)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "connection timeout"));
		}
		if (commandTimeout < 0)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "default command timeout"));
		}
		if (connectionLifetime < 0)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "connection lifetime"));
		}
		if (maxPoolSize < 1)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "max pool size"));
		}
		if (minPoolSize < 0)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "min pool size"));
		}
		// This comes after the individual checks, so min 10 with max 5 reports the combined
		// min/max message, while max 0 is caught earlier by the max-only check.
		if (maxPoolSize < minPoolSize)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidMinMaxPoolSizeValues"));
		}
		if (port < 0)
		{
			throw new ArgumentException(PgSqlResources.GetString("InvalidConnectionOptionValue", "port"));
		}
	}

	/// <summary>
	/// Copies each field directly without reparsing, so the copy matches the source field for
	/// field, including a user id that UserId already resolved. ToDisplayString relies on this to
	/// edit a copy.
	/// </summary>
	public PgSqlConnectionOptions(PgSqlConnectionOptions options)
		: base(options)
	{
		pooling = options.pooling;
		minPoolSize = options.minPoolSize;
		maxPoolSize = options.maxPoolSize;
		connectionLifetime = options.connectionLifetime;
		userId = options.userId;
		password = options.password;
		host = options.host;
		database = options.database;
		port = options.port;
		connectionTimeout = options.connectionTimeout;
		commandTimeout = options.commandTimeout;
		characterSet = options.characterSet;
		unicode = options.unicode;
		protocol = options.protocol;
		schema = options.schema;
		persistSecurityInfo = options.persistSecurityInfo;
		integratedSecurity = options.integratedSecurity;
		unpreparedExecute = options.unpreparedExecute;
		ignoreUnnamedParameters = options.ignoreUnnamedParameters;
		joinStatementNotices = options.joinStatementNotices;
		forceIPv4 = options.forceIPv4;
		keepAlive = options.keepAlive;
		defaultFetchAll = options.defaultFetchAll;
		applicationName = options.applicationName;
		validateConnection = options.validateConnection;
		transactionErrorBehavior = options.transactionErrorBehavior;
		enlist = options.enlist;
		transactionScopeLocal = options.transactionScopeLocal;
		allowDateTimeOffset = options.allowDateTimeOffset;
		sshHost = options.sshHost;
		sshPort = options.sshPort;
		sshUser = options.sshUser;
		sshPassword = options.sshPassword;
		sshCipherList = options.sshCipherList;
		sshPrivateKey = options.sshPrivateKey;
		sshPassphrase = options.sshPassphrase;
		sshAuthenticationType = options.sshAuthenticationType;
		sshHostKey = options.sshHostKey;
		sshStrictHostKeyChecking = options.sshStrictHostKeyChecking;
		sslMode = options.sslMode;
		sslCipherList = options.sslCipherList;
		sslCaCert = options.sslCaCert;
		sslCert = options.sslCert;
		sslKey = options.sslKey;
		sslTlsProtocol = options.sslTlsProtocol;
		sslOld = options.sslOld;
		reservedText = options.reservedText;
		reservedNumber = options.reservedNumber;
		reservedCount = options.reservedCount;
		reservedFlag = options.reservedFlag;
		proxyHost = options.proxyHost;
		proxyPort = options.proxyPort;
		proxyUser = options.proxyUser;
		proxyPassword = options.proxyPassword;
	}

	/// <summary>
	/// Turns the default enum into its text form, reads the entry as text and converts the result
	/// back, so a missing entry round-trips to the default value.
	/// </summary>
	private ProtocolVersion GetOption(string name, ProtocolVersion defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToProtocol(ReadOption(name, PgSqlConnectionStringBuilder.ProtocolToString(defaultValue)));
	}

	private TransactionErrorBehavior GetOption(string name, TransactionErrorBehavior defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToTransactionErrorBehavior(ReadOption(name, PgSqlConnectionStringBuilder.TransactionErrorBehaviorToString(defaultValue)));
	}

	private SslMode GetOption(string name, SslMode defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToSslMode(ReadOption(name, PgSqlConnectionStringBuilder.SslModeToString(defaultValue)));
	}

	private SshAuthenticationType GetOption(string name, SshAuthenticationType defaultValue)
	{
		// Unlike the other overloads, this one uses the enum's own ToString for the default and
		// lowercases the text before converting, so an entry in any letter case is normalised
		// first.
		return PgSqlConnectionStringBuilder.ConvertToSshAuthenticationType(Utils.ToLowerInvariant(ReadOption(name, defaultValue.ToString())));
	}

	public override bool Equals(object obj)
	{
		// Anything that is not a PgSqlConnectionOptions, including null, is unequal.
		if (!(obj is PgSqlConnectionOptions other))
		{
			return false;
		}
		// Besides base.Equals, every field is compared. Host, schema, character set, reserved
		// text, proxy host and proxy user ignore case. User id and database use current-culture,
		// case-sensitive comparison. Passwords and the SSH and SSL strings use exact ordinal ==.
		// UserId is read through its property, so with integrated security an empty user id is
		// resolved before comparing.
		if (base.Equals(obj) && pooling == other.pooling && minPoolSize == other.minPoolSize && maxPoolSize == other.maxPoolSize && connectionLifetime == other.connectionLifetime && integratedSecurity == other.integratedSecurity && string.Compare(UserId, other.UserId, StringComparison.CurrentCulture) == 0 && password == other.password && string.Compare(host, other.host, StringComparison.CurrentCultureIgnoreCase) == 0 && string.Compare(database, other.database, StringComparison.CurrentCulture) == 0 && string.Compare(schema, other.schema, StringComparison.CurrentCultureIgnoreCase) == 0 && port == other.port && connectionTimeout == other.connectionTimeout && commandTimeout == other.commandTimeout && string.Compare(characterSet, other.characterSet, StringComparison.CurrentCultureIgnoreCase) == 0 && unicode == other.unicode && persistSecurityInfo == other.persistSecurityInfo && sshHost == other.sshHost && sshPort == other.sshPort && sshUser == other.sshUser && sshPassword == other.sshPassword && sshCipherList == other.sshCipherList && sshPrivateKey == other.sshPrivateKey && sshPassphrase == other.sshPassphrase && sshAuthenticationType == other.sshAuthenticationType && sshHostKey == other.sshHostKey && sshStrictHostKeyChecking == other.sshStrictHostKeyChecking && sslMode == other.sslMode && sslCipherList == other.sslCipherList && sslCaCert == other.sslCaCert && sslCert == other.sslCert && sslKey == other.sslKey && sslTlsProtocol == other.sslTlsProtocol && sslOld == other.sslOld && string.Compare(reservedText, other.reservedText, ignoreCase: true) == 0 && reservedNumber == other.reservedNumber && reservedCount == other.reservedCount && reservedFlag == other.reservedFlag && string.Compare(proxyHost, other.proxyHost, ignoreCase: true) == 0 && proxyPort == other.proxyPort && string.Compare(proxyUser, other.proxyUser, ignoreCase: true) == 0 && proxyPassword == other.proxyPassword && enlist == other.enlist && transactionScopeLocal == other.transactionScopeLocal && allowDateTimeOffset == other.allowDateTimeOffset && unpreparedExecute == other.unpreparedExecute && ignoreUnnamedParameters == other.ignoreUnnamedParameters && joinStatementNotices == other.joinStatementNotices && forceIPv4 == other.forceIPv4 && keepAlive == other.keepAlive && defaultFetchAll == other.defaultFetchAll && applicationName == other.applicationName && protocol == other.protocol && transactionErrorBehavior == other.transactionErrorBehavior)
		{
			return validateConnection == other.validateConnection;
		}
		return false;
	}

	public override string ToDisplayString(bool safe)
	{
		// Works on a copy so this instance keeps its own values. When safe is false or persist security info is
		// true, base.ToString() is returned.
		if (safe && !persistSecurityInfo)
		{
			PgSqlConnectionOptions copy = new PgSqlConnectionOptions(this);
			return copy.ToStringWithout("Password");
		}
		return base.ToString();
	}

	/// <summary>
	/// Uses only the base hash; the extra fields that Equals checks do not change it.
	/// </summary>
	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public int MinPoolSize
	{
		get
		{
			return minPoolSize;
		}
	}

	public int MaxPoolSize
	{
		get
		{
			return maxPoolSize;
		}
	}

	public bool Pooling
	{
		get
		{
			return pooling;
		}
	}

	public int ConnectionLifetime
	{
		get
		{
			return connectionLifetime;
		}
	}

	public string UserId
	{
		get
		{
			if (integratedSecurity && string.IsNullOrEmpty(userId))
			{
				WindowsIdentity current = WindowsIdentity.GetCurrent();
				userId = current.Name.Substring(current.Name.LastIndexOf('\\') + 1);
			}
			return userId;
		}
	}

	public string Password
	{
		get
		{
			return password;
		}
	}

	public string Host
	{
		get
		{
			return host;
		}
	}

	public string Database
	{
		get
		{
			return database;
		}
	}

	public int Port
	{
		get
		{
			return port;
		}
	}

	public int ConnectionTimeout
	{
		get
		{
			return connectionTimeout;
		}
	}

	public string CharacterSet
	{
		get
		{
			return characterSet;
		}
	}

	public ProtocolVersion Protocol
	{
		get
		{
			return protocol;
		}
	}

	public bool Unicode
	{
		get
		{
			return unicode;
		}
	}

	public string Schema
	{
		get
		{
			return schema;
		}
	}

	public int CommandTimeout
	{
		get
		{
			return commandTimeout;
		}
	}

	public string SshHost
	{
		get
		{
			return sshHost;
		}
	}

	public int SshPort
	{
		get
		{
			return sshPort;
		}
	}

	public string SshUser
	{
		get
		{
			return sshUser;
		}
	}

	public string SshPassword
	{
		get
		{
			return sshPassword;
		}
	}

	public string SshCipherList
	{
		get
		{
			return sshCipherList;
		}
	}

	public string SshPrivateKey
	{
		get
		{
			return sshPrivateKey;
		}
	}

	public string SshPassphrase
	{
		get
		{
			return sshPassphrase;
		}
	}

	public SshAuthenticationType SshAuthenticationType
	{
		get
		{
			return sshAuthenticationType;
		}
	}

	public string SshHostKey
	{
		get
		{
			return sshHostKey;
		}
	}

	public bool SshStrictHostKeyChecking
	{
		get
		{
			return sshStrictHostKeyChecking;
		}
	}

	public SslMode SslMode
	{
		get
		{
			return sslMode;
		}
	}

	public string SslCipherList
	{
		get
		{
			return sslCipherList;
		}
	}

	public string SslCaCert
	{
		get
		{
			return sslCaCert;
		}
	}

	public string SslCert
	{
		get
		{
			return sslCert;
		}
	}

	public string SslKey
	{
		get
		{
			return sslKey;
		}
	}

	public string SslTlsProtocol
	{
		get
		{
			return sslTlsProtocol;
		}
	}

	public bool SslOld
	{
		get
		{
			return sslOld;
		}
	}

	public string ReservedText
	{
		get
		{
			return reservedText;
		}
	}

	public int ReservedNumber
	{
		get
		{
			return reservedNumber;
		}
	}

	public int ReservedCount
	{
		get
		{
			return reservedCount;
		}
	}

	public bool ReservedFlag
	{
		get
		{
			return reservedFlag;
		}
	}

	public string ProxyHost
	{
		get
		{
			return proxyHost;
		}
	}

	public int ProxyPort
	{
		get
		{
			return proxyPort;
		}
	}

	public string ProxyUser
	{
		get
		{
			return proxyUser;
		}
	}

	public string ProxyPassword
	{
		get
		{
			return proxyPassword;
		}
	}

	/// <summary>
	/// Overrides the base-class property; defaults to true.
	/// </summary>
	public override bool Enlist
	{
		get
		{
			return enlist;
		}
	}

	/// <summary>
	/// Overrides the base-class property; defaults to false.
	/// </summary>
	public override bool TransactionScopeLocal
	{
		get
		{
			return transactionScopeLocal;
		}
	}

	public bool AllowDateTimeOffset
	{
		get
		{
			return allowDateTimeOffset;
		}
	}

	/// <summary>
	/// Defaults to 0 when the string has no Keep Alive entry.
	/// </summary>
	public int KeepAlive
	{
		get
		{
			return keepAlive;
		}
	}

	public bool UnpreparedExecute
	{
		get
		{
			return unpreparedExecute;
		}
	}

	public bool IgnoreUnnamedParameters
	{
		get
		{
			return ignoreUnnamedParameters;
		}
	}

	public bool JoinStatementNotices
	{
		get
		{
			return joinStatementNotices;
		}
	}

	public bool ForceIPv4
	{
		get
		{
			return forceIPv4;
		}
	}

	/// <summary>
	/// Defaults to true, unlike most of the other flags here.
	/// </summary>
	public bool DefaultFetchAll
	{
		get
		{
			return defaultFetchAll;
		}
	}

	public string ApplicationName
	{
		get
		{
			return applicationName;
		}
	}

	/// <summary>
	/// When true, it also changes how UserId and Equals obtain the user name.
	/// </summary>
	public bool IntegratedSecurity
	{
		get
		{
			return integratedSecurity;
		}
	}

	/// <summary>
	/// Overrides the base-class property; defaults to false, and it is the last field Equals
	/// compares.
	/// </summary>
	public override bool ValidateConnection
	{
		get
		{
			return validateConnection;
		}
	}

	/// <summary>
	/// Defaults to None and is read through the TransactionErrorBehavior overload of GetOption.
	/// </summary>
	public TransactionErrorBehavior TransactionErrorBehavior
	{
		get
		{
			return transactionErrorBehavior;
		}
	}
}
