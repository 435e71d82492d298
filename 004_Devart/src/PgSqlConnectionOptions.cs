using Devart.Common;
using Devart.Data.PostgreSql;
using System;
using System.Collections;
using System.Security.Principal;

/// <summary>
/// Parsed and range-checked form of one connection string. Every field must be handled both in the
/// copy constructor and in Equals, or copies and pool matching will disagree with the source.
/// </summary>
internal sealed class PgSqlConnectionOptions : ConnectionStringOptionsBase
{
	private bool pooling;

	private int minPoolSize;

	private int maxPoolSize;

	private int connectionLifetime;

	private string userId;

	private string password;

	private string host;

	private string database;

	private string characterSet;

	private int port;

	private int connectionTimeout;

	private int commandTimeout;

	private bool unicode;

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

	private static Hashtable keywords;

	static PgSqlConnectionOptions()
	{
		// Maps each accepted spelling to one canonical name. For example "uid", "user", "userid"
		// and "extuid" all become "user id". Hashtable.Add throws on a repeated key, so a
		// duplicate alias here fails the type initializer and every later use of the class.
		keywords = Utils.CreateHashtable(true);
		keywords.Add("pooling", "pooling");
		keywords.Add("min pool size", "min pool size");
		keywords.Add("max pool size", "max pool size");
		keywords.Add("connection lifetime", "connection lifetime");
		keywords.Add("user id", "user id");
		keywords.Add("userid", "user id");
		keywords.Add("user", "user id");
		keywords.Add("uid", "user id");
		keywords.Add("password", "password");
		keywords.Add("pwd", "password");
		keywords.Add("extuid", "user id");
		keywords.Add("extpwd", "password");
		keywords.Add("host", "host");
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
		keywords.Add("initializationcommand", "initializationcommand");
		keywords.Add("runoncecommand", "run once command");
		keywords.Add("run once command", "run once command");
	}

	public PgSqlConnectionOptions(string connectionString)
		: base(connectionString, keywords, false)
	{
		// Each name passed below is a canonical name from the keyword table, not an alias.
		pooling = bd("pooling", true);
		minPoolSize = bd("min pool size", 0);
		maxPoolSize = bd("max pool size", 100);
		connectionLifetime = bd("connection lifetime", 0);
		userId = be("user id", "");
		password = be("password", "");
		host = be("host", "");
		database = be("database", "");
		port = bd("port", 5432);
		connectionTimeout = bd("connection timeout", 15);
		commandTimeout = bd("default command timeout", 30);
		characterSet = be("character set", "");
		unicode = bd("unicode", false);
		protocol = GetOption("protocol", ProtocolVersion.Undefined);
		schema = bf("schema", "");
		persistSecurityInfo = bd("persist security info", false);
		integratedSecurity = bd("integrated security", false);
		keepAlive = bd("Keep Alive", 0);
		unpreparedExecute = bd("unprepared execute", false);
		ignoreUnnamedParameters = bd("ignore unnamed parameters", false);
		defaultFetchAll = bd("Default FetchAll", true);
		applicationName = be("ApplicationName", "");
		validateConnection = bd("validate connection", false);
		transactionErrorBehavior = GetOption("Transaction Error Behavior", Devart.Data.PostgreSql.TransactionErrorBehavior.None);
		joinStatementNotices = bd("Join Statement Notices", true);
		forceIPv4 = bd("Force IPv4", false);
		enlist = bd("enlist", true);
		transactionScopeLocal = bd("Transaction Scope Local", false);
		allowDateTimeOffset = bd("AllowDateTimeOffset", false);
		sshHost = be("ssh host", "");
		sshPort = bd("ssh port", 22);
		sshUser = be("ssh user", "");
		sshPassword = be("ssh password", "");
		sshCipherList = be("ssh cipher list", "");
		sshPrivateKey = be("ssh private key", "");
		sshPassphrase = be("ssh passphrase", "");
		sshAuthenticationType = GetOption("ssh authentication type", Devart.Data.PostgreSql.SshAuthenticationType.Password);
		sshHostKey = be("ssh host key", "");
		sshStrictHostKeyChecking = bd("ssh strict host key checking", false);
		sslMode = GetOption("sslmode", Devart.Data.PostgreSql.SslMode.Disable);
		sslCipherList = be("ssl cipher list", "");
		sslCaCert = be("ssl ca cert", "");
		sslCert = be("ssl cert", "");
		sslKey = be("ssl key", "");
		sslTlsProtocol = be("ssl tls protocol", "");
		sslOld = bd("ssl old", false);
		proxyHost = be(ProxyOptions.ProxyHostKeyword, string.Empty);
		proxyPort = bd(ProxyOptions.ProxyPortKeyword, 3128);
		proxyUser = be(ProxyOptions.ProxyUserKeyword, string.Empty);
		proxyPassword = be(ProxyOptions.ProxyPasswordKeyword, string.Empty);
		// Range checks run only after every option has been read. Zero is accepted for both
		// timeouts, the lifetime, min pool size and port. No upper bound is checked on any of
		// them.
		if (connectionTimeout < 0)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "connection timeout"));
		}
		if (commandTimeout < 0)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "default command timeout"));
		}
		if (connectionLifetime < 0)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "connection lifetime"));
		}
		// Max pool size must be at least 1. It is checked before the min/max comparison, so max 0
		// reports "max pool size" rather than the pairing error.
		if (maxPoolSize < 1)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "max pool size"));
		}
		if (minPoolSize < 0)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "min pool size"));
		}
		// Each size can be valid on its own while the pair clashes, e.g. min 10 with max 5.
		if (maxPoolSize < minPoolSize)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidMinMaxPoolSizeValues"));
		}
		if (port < 0)
		{
			throw new ArgumentException(PgSqlResources.a("InvalidConnectionOptionValue", "port"));
		}
	}

	/// <summary>
	/// Field-for-field copy. userId carries over whatever UserId() has already filled in on the
	/// source.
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
	/// Each enum overload turns the default into its string form and converts the result back. That
	/// way a missing option and an explicit default go through the same conversion.
	/// </summary>
	private ProtocolVersion GetOption(string name, ProtocolVersion defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToProtocol(be(name, PgSqlConnectionStringBuilder.ProtocolToString(defaultValue)));
	}

	private TransactionErrorBehavior GetOption(string name, TransactionErrorBehavior defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToTransactionErrorBehavior(be(name, PgSqlConnectionStringBuilder.TransactionErrorBehaviorToString(defaultValue)));
	}

	private SslMode GetOption(string name, SslMode defaultValue)
	{
		return PgSqlConnectionStringBuilder.ConvertToSslMode(be(name, PgSqlConnectionStringBuilder.SslModeToString(defaultValue)));
	}

	private SshAuthenticationType GetOption(string name, SshAuthenticationType defaultValue)
	{
		// The text is lower-cased with the invariant culture before conversion. The default comes
		// from the enum's ToString(), so Password becomes "password".
		return PgSqlConnectionStringBuilder.ConvertToSshAuthenticationType(Utils.ToLowerInvariant(be(name, defaultValue.ToString())));
	}

	public override bool Equals(object obj)
	{
		// Comparison rules differ per field. Host, schema and character set ignore case in the
		// current culture, while user id and database are case-sensitive. Password, application
		// name and the SSH and SSL strings must match exactly, since == on strings is ordinal.
		// Proxy host, user and password ignore case.
		if (!(obj is PgSqlConnectionOptions other))
		{
			return false;
		}
		// UserId() is called instead of reading the field. With integrated security, comparing may
		// therefore fill in userId from the Windows identity on both objects.
		if (base.Equals(obj) && pooling == other.pooling && minPoolSize == other.minPoolSize && maxPoolSize == other.maxPoolSize && connectionLifetime == other.connectionLifetime && integratedSecurity == other.integratedSecurity && string.Compare(UserId(), other.UserId(), StringComparison.CurrentCulture) == 0 && password == other.password && string.Compare(host, other.host, StringComparison.CurrentCultureIgnoreCase) == 0 && string.Compare(database, other.database, StringComparison.CurrentCulture) == 0 && string.Compare(schema, other.schema, StringComparison.CurrentCultureIgnoreCase) == 0 && port == other.port && connectionTimeout == other.connectionTimeout && commandTimeout == other.commandTimeout && string.Compare(characterSet, other.characterSet, StringComparison.CurrentCultureIgnoreCase) == 0 && unicode == other.unicode && persistSecurityInfo == other.persistSecurityInfo && sshHost == other.sshHost && sshPort == other.sshPort && sshUser == other.sshUser && sshPassword == other.sshPassword && sshCipherList == other.sshCipherList && sshPrivateKey == other.sshPrivateKey && sshPassphrase == other.sshPassphrase && sshAuthenticationType == other.sshAuthenticationType && sshHostKey == other.sshHostKey && sshStrictHostKeyChecking == other.sshStrictHostKeyChecking && sslMode == other.sslMode && sslCipherList == other.sslCipherList && sslCaCert == other.sslCaCert && sslCert == other.sslCert && sslKey == other.sslKey && sslTlsProtocol == other.sslTlsProtocol && sslOld == other.sslOld && string.Compare(reservedText, other.reservedText, ignoreCase: true) == 0 && reservedNumber == other.reservedNumber && reservedCount == other.reservedCount && reservedFlag == other.reservedFlag && string.Compare(proxyHost, other.proxyHost, ignoreCase: true) == 0 && proxyPort == other.proxyPort && string.Compare(proxyUser, other.proxyUser, ignoreCase: true) == 0 && string.Compare(proxyPassword, other.proxyPassword, ignoreCase: true) == 0 && enlist == other.enlist && transactionScopeLocal == other.transactionScopeLocal && allowDateTimeOffset == other.allowDateTimeOffset && unpreparedExecute == other.unpreparedExecute && ignoreUnnamedParameters == other.ignoreUnnamedParameters && joinStatementNotices == other.joinStatementNotices && forceIPv4 == other.forceIPv4 && keepAlive == other.keepAlive && defaultFetchAll == other.defaultFetchAll && applicationName == other.applicationName && protocol == other.protocol && transactionErrorBehavior == other.transactionErrorBehavior)
		{
			return validateConnection == other.validateConnection;
		}
		return false;
	}

	public override string ToDisplayString(bool safe)
	{
		// Works on a copy so this instance keeps its own values. When safe is false or c0() is
		// true, base.ToString() is returned.
		if (safe && !c0())
		{
			PgSqlConnectionOptions copy = new PgSqlConnectionOptions(this);
			return copy.bf("Password");
		}
		return base.ToString();
	}

	public override int GetHashCode()
	{
		// The hash comes from the base only. This keeps the contract because Equals requires
		// base.Equals first, so equal objects share a base hash. Options that differ only in
		// fields held here will collide.
		return base.GetHashCode();
	}

	public int MinPoolSize()
	{
		return minPoolSize;
	}

	public int MaxPoolSize()
	{
		return maxPoolSize;
	}

	public bool Pooling()
	{
		return pooling;
	}

	public int ConnectionLifetime()
	{
		return connectionLifetime;
	}

	public string UserId()
	{
		// With integrated security and no user id, the current Windows login is used without its
		// domain: "DOMAIN\name" gives "name". The result is stored in userId, so the identity is
		// read at most once per instance.
		if (integratedSecurity && string.IsNullOrEmpty(userId))
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			userId = current.Name.Split('\\')[1];
		}
		return userId;
	}

	public string Password()
	{
		return password;
	}

	public string Host()
	{
		return host;
	}

	public string Database()
	{
		return database;
	}

	public int Port()
	{
		return port;
	}

	public int ConnectionTimeout()
	{
		return connectionTimeout;
	}

	public string CharacterSet()
	{
		return characterSet;
	}

	public ProtocolVersion Protocol()
	{
		return protocol;
	}

	public bool Unicode()
	{
		return unicode;
	}

	public string Schema()
	{
		return schema;
	}

	public int CommandTimeout()
	{
		return commandTimeout;
	}

	public string SshHost()
	{
		return sshHost;
	}

	public int SshPort()
	{
		return sshPort;
	}

	public string SshUser()
	{
		return sshUser;
	}

	public string SshPassword()
	{
		return sshPassword;
	}

	public string SshCipherList()
	{
		return sshCipherList;
	}

	public string SshPrivateKey()
	{
		return sshPrivateKey;
	}

	public string SshPassphrase()
	{
		return sshPassphrase;
	}

	public SshAuthenticationType SshAuthenticationType()
	{
		return sshAuthenticationType;
	}

	public string SshHostKey()
	{
		return sshHostKey;
	}

	public bool SshStrictHostKeyChecking()
	{
		return sshStrictHostKeyChecking;
	}

	public SslMode SslMode()
	{
		return sslMode;
	}

	public string SslCipherList()
	{
		return sslCipherList;
	}

	public string SslCaCert()
	{
		return sslCaCert;
	}

	public string SslCert()
	{
		return sslCert;
	}

	public string SslKey()
	{
		return sslKey;
	}

	public string SslTlsProtocol()
	{
		return sslTlsProtocol;
	}

	public bool SslOld()
	{
		return sslOld;
	}

	public string ReservedText()
	{
		return reservedText;
	}

	public int ReservedNumber()
	{
		return reservedNumber;
	}

	public int ReservedCount()
	{
		return reservedCount;
	}

	public bool ReservedFlag()
	{
		return reservedFlag;
	}

	public string ProxyHost()
	{
		return proxyHost;
	}

	public int ProxyPort()
	{
		return proxyPort;
	}

	public string ProxyUser()
	{
		return proxyUser;
	}

	public string ProxyPassword()
	{
		return proxyPassword;
	}

	public override bool Enlist()
	{
		return enlist;
	}

	public override bool TransactionScopeLocal()
	{
		return transactionScopeLocal;
	}

	public bool AllowDateTimeOffset()
	{
		return allowDateTimeOffset;
	}

	public int KeepAlive()
	{
		return keepAlive;
	}

	public bool UnpreparedExecute()
	{
		return unpreparedExecute;
	}

	public bool IgnoreUnnamedParameters()
	{
		return ignoreUnnamedParameters;
	}

	public bool JoinStatementNotices()
	{
		return joinStatementNotices;
	}

	public bool ForceIPv4()
	{
		return forceIPv4;
	}

	public bool DefaultFetchAll()
	{
		return defaultFetchAll;
	}

	public string ApplicationName()
	{
		return applicationName;
	}

	public bool IntegratedSecurity()
	{
		return integratedSecurity;
	}

	public override bool ValidateConnection()
	{
		return validateConnection;
	}

	public TransactionErrorBehavior TransactionErrorBehavior()
	{
		return transactionErrorBehavior;
	}
}
