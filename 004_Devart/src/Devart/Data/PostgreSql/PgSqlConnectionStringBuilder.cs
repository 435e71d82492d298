/*
 * Maps PostgreSQL connection-string keywords, with many alternative spellings, to typed properties
 * and keeps those properties in step with the DbConnectionStringBuilder dictionary underneath. Two
 * static tables drive every lookup: keywords turns any accepted spelling into a Keywords value,
 * and validKeywords turns that value back into the one canonical name used for storage. Reads go
 * from keyword to Keywords to GetAt, which returns a property or field. Writes go through the
 * indexer, which converts the raw value and calls a property setter; the setter calls SetValue
 * under the canonical name and then updates its backing field. Remove and Clear undo both sides by
 * editing the base dictionary and calling Reset.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Provides a means of creating and managing the contents of connection strings used by the PgSqlConnection object.
	/// </summary>
	public class PgSqlConnectionStringBuilder : DbConnectionStringBuilder
	{
		#region Static

		/// <summary>
		/// Canonical keyword names indexed by the integer value of Keywords, so
		/// validKeywords[(int)Keywords.Port] is "Port". Remove and ShouldSerialize use these names
		/// to address entries in the base dictionary, Keys returns this array as it is, and the
		/// names match the strings the property setters pass to SetValue.
		/// </summary>
		private static readonly string[] validKeywords;
		/// <summary>
		/// Lookup from every accepted spelling, including aliases, to a boxed Keywords value.
		/// Several keys can share one value: "User Id", "UserId", "user", "uid" and "extuid" all
		/// resolve to Keywords.UserId. Every public entry point resolves its keyword through this
		/// table before it touches a field or the base dictionary.
		/// </summary>
		private static readonly Hashtable keywords;

		/// <summary>
		/// Fills both tables once per AppDomain, before any instance exists. The order of the
		/// assignments does not matter, because each array slot is chosen by the enum value and not
		/// by position in this list.
		/// </summary>
		static PgSqlConnectionStringBuilder()
		{
			// The length must equal the number of Keywords members, 52 at present. Clear, Values
			// and the Reset loop all run from 0 to validKeywords.Length - 1 and cast each index
			// back to Keywords, so a new enum member needs this size raised and its slot filled
			// here.
			validKeywords = new string[52];
			validKeywords[(int)Keywords.UserId] = "User Id";
			validKeywords[(int)Keywords.Password] = "Password";
			validKeywords[(int)Keywords.Host] = "Host";
			validKeywords[(int)Keywords.Port] = "Port";
			validKeywords[(int)Keywords.Database] = "Database";
			validKeywords[(int)Keywords.ConnectionTimeout] = "Connection Timeout";
			validKeywords[(int)Keywords.DefaultCommandTimeout] = "Default Command Timeout";
			validKeywords[(int)Keywords.Charset] = "Character Set";
			validKeywords[(int)Keywords.Unicode] = "Unicode";
			validKeywords[(int)Keywords.Protocol] = "Protocol";
			validKeywords[(int)Keywords.Pooling] = "Pooling";
			validKeywords[(int)Keywords.MinPoolSize] = "Min Pool Size";
			validKeywords[(int)Keywords.MaxPoolSize] = "Max Pool Size";
			validKeywords[(int)Keywords.ConnectionLifetime] = "Connection Lifetime";
			validKeywords[(int)Keywords.Schema] = "Initial Schema";
			validKeywords[(int)Keywords.PersistSecurityInfo] = "Persist Security Info";
			validKeywords[(int)Keywords.IntegratedSecurity] = "Integrated Security";
			validKeywords[(int)Keywords.SshHost] = "SSH Host";
			validKeywords[(int)Keywords.SshPort] = "SSH Port";
			validKeywords[(int)Keywords.SshUser] = "SSH User";
			validKeywords[(int)Keywords.SshPassword] = "SSH Password";
			validKeywords[(int)Keywords.SshCipherList] = "SSH Cipher List";
			validKeywords[(int)Keywords.SshPrivateKey] = "SSH Private Key";
			validKeywords[(int)Keywords.SshPassphrase] = "SSH Passphrase";
			validKeywords[(int)Keywords.SshAuthenticationType] = "SSH Authentication Type";
			validKeywords[(int)Keywords.SshHostKey] = "SSH Host Key";
			validKeywords[(int)Keywords.SshStrictHostKeyChecking] = "SSH Strict Host Key Checking";
			validKeywords[(int)Keywords.SslMode] = "SSLMode";
			validKeywords[(int)Keywords.SslCipherList] = "SSL Cipher List";
			validKeywords[(int)Keywords.SslCACert] = "SSL CA Cert";
			validKeywords[(int)Keywords.SslCert] = "SSL Cert";
			validKeywords[(int)Keywords.SslKey] = "SSL Key";
			validKeywords[(int)Keywords.SslTlsProtocol] = "SSL TLS Protocol";
			validKeywords[(int)Keywords.SslOld] = "SSL Old";
			validKeywords[(int)Keywords.ProxyHost] = "Proxy Host";
			validKeywords[(int)Keywords.ProxyPort] = "Proxy Port";
			validKeywords[(int)Keywords.ProxyUser] = "Proxy User";
			validKeywords[(int)Keywords.ProxyPassword] = "Proxy Password";
			validKeywords[(int)Keywords.Enlist] = "Enlist";
			validKeywords[(int)Keywords.TransactionScopeLocal] = "Transaction Scope Local";
			validKeywords[(int)Keywords.AllowDateTimeOffset] = "AllowDateTimeOffset";
			validKeywords[(int)Keywords.KeepAlive] = "Keep Alive";
			validKeywords[(int)Keywords.UnpreparedExecute] = "Unprepared Execute";
			validKeywords[(int)Keywords.IgnoreUnnamedParameters] = "Ignore Unnamed Parameters";
			validKeywords[(int)Keywords.DefaultFetchAll] = "Default FetchAll";
			validKeywords[(int)Keywords.ApplicationName] = "ApplicationName";
			validKeywords[(int)Keywords.ValidateConnection] = "Validate Connection";
			validKeywords[(int)Keywords.InitializationCommand] = "Initialization Command";
			validKeywords[(int)Keywords.RunOnceCommand] = "Run Once Command";
			validKeywords[(int)Keywords.TransactionErrorBehavior] = "Transaction Error Behavior";
			validKeywords[(int)Keywords.JoinStatementNotices] = "Join Statement Notices";
			validKeywords[(int)Keywords.ForceIPv4] = "Force IPv4";


			// The table compares keys with OrdinalIgnoreCase, so "HOST", "host" and "Host" all
			// find Keywords.Host. Only spacing and spelling variants need their own entries, and
			// each variant below is listed once per distinct form.
			keywords = new Hashtable(StringComparer.OrdinalIgnoreCase);

			// Aliases added here only widen what the indexer, ContainsKey, TryGetValue, Remove and
			// ShouldSerialize accept. The name that gets stored is still the canonical one from
			// validKeywords.
			keywords["User Id"] = Keywords.UserId;
			keywords["UserId"] = Keywords.UserId;
			keywords["Password"] = Keywords.Password;
			keywords["Host"] = Keywords.Host;
			keywords["Database"] = Keywords.Database;
			keywords["Port"] = Keywords.Port;
			keywords["Connection Timeout"] = Keywords.ConnectionTimeout;
			keywords["Default Command Timeout"] = Keywords.DefaultCommandTimeout;
			keywords["Character Set"] = Keywords.Charset;
			keywords["Unicode"] = Keywords.Unicode;
			keywords["Protocol"] = Keywords.Protocol;
			keywords["Pooling"] = Keywords.Pooling;
			keywords["Min Pool Size"] = Keywords.MinPoolSize;
			keywords["Max Pool Size"] = Keywords.MaxPoolSize;
			keywords["Connection Lifetime"] = Keywords.ConnectionLifetime;
			// These short forms are accepted on input only. A connection string parsed with
			// "uid=bob" is stored under "User Id", because the UserId setter always calls SetValue
			// with the canonical name.
			keywords["user"] = Keywords.UserId;
			keywords["uid"] = Keywords.UserId;
			keywords["pwd"] = Keywords.Password;
			keywords["extuid"] = Keywords.UserId;
			keywords["extpwd"] = Keywords.Password;
			// "data source" and "server" are further spellings of Host. Any of the three sets the
			// same field and the same stored entry.
			keywords["data source"] = Keywords.Host;
			keywords["server"] = Keywords.Host;
			keywords["connect timeout"] = Keywords.ConnectionTimeout;
			keywords["charset"] = Keywords.Charset;
			// Both "initial schema" and plain "schema" reach Keywords.Schema, whose canonical
			// stored name is "Initial Schema".
			keywords["initial schema"] = Keywords.Schema;
			keywords["schema"] = Keywords.Schema;
			keywords["Persist Security Info"] = Keywords.PersistSecurityInfo;
			keywords["Integrated Security"] = Keywords.IntegratedSecurity;
			keywords["IntegratedSecurity"] = Keywords.IntegratedSecurity;
			keywords["SSH Host"] = Keywords.SshHost;
			keywords["SSH Port"] = Keywords.SshPort;
			keywords["SSH User"] = Keywords.SshUser;
			keywords["SSH Password"] = Keywords.SshPassword;
			keywords["SSH Cipher List"] = Keywords.SshCipherList;
			keywords["SSH Private Key"] = Keywords.SshPrivateKey;
			keywords["SSH Passphrase"] = Keywords.SshPassphrase;
			keywords["SSH Authentication Type"] = Keywords.SshAuthenticationType;
			keywords["SSH Host Key"] = Keywords.SshHostKey;
			keywords["SSH Strict Host Key Checking"] = Keywords.SshStrictHostKeyChecking;
			// This entry adds the form without spaces inside the last three words. Its value is
			// the same enum member as the spaced "SSH Strict Host Key Checking" entry just above.
			keywords["SSH StrictHostKeyChecking"] = Keywords.SshStrictHostKeyChecking;
			keywords["SSLMode"] = Keywords.SslMode;
			keywords["SSL Mode"] = Keywords.SslMode;
			keywords["SSL Cipher List"] = Keywords.SslCipherList;
			keywords["SSL CA Cert"] = Keywords.SslCACert;
			keywords["SSL Cert"] = Keywords.SslCert;
			keywords["SSL Key"] = Keywords.SslKey;
			keywords["SSL TLS Protocol"] = Keywords.SslTlsProtocol;
			keywords["SSL TLSProtocol"] = Keywords.SslTlsProtocol;
			keywords["SSL Old"] = Keywords.SslOld;
			keywords["SSLOld"] = Keywords.SslOld;
			keywords["Proxy Host"] = Keywords.ProxyHost;
			keywords["Proxy Port"] = Keywords.ProxyPort;
			keywords["Proxy User"] = Keywords.ProxyUser;
			keywords["Proxy Password"] = Keywords.ProxyPassword;
			keywords["Enlist"] = Keywords.Enlist;
			keywords["Transaction Scope Local"] = Keywords.TransactionScopeLocal;
			keywords["AllowDateTimeOffset"] = Keywords.AllowDateTimeOffset;
			keywords["Allow DateTimeOffset"] = Keywords.AllowDateTimeOffset;
			keywords["Keep Alive"] = Keywords.KeepAlive;
			keywords["KeepAlive"] = Keywords.KeepAlive;
			keywords["UnpreparedExecute"] = Keywords.UnpreparedExecute;
			keywords["Unprepared Execute"] = Keywords.UnpreparedExecute;
			keywords["IgnoreUnnamedParameters"] = Keywords.IgnoreUnnamedParameters;
			keywords["Ignore Unnamed Parameters"] = Keywords.IgnoreUnnamedParameters;
			keywords["DefaultFetchAll"] = Keywords.DefaultFetchAll;
			keywords["Default FetchAll"] = Keywords.DefaultFetchAll;
			// DefaultFetchAll is reachable under three spellings, and "Default FetchAll" is the
			// canonical one in validKeywords.
			keywords["Default Fetch All"] = Keywords.DefaultFetchAll;
			keywords["ApplicationName"] = Keywords.ApplicationName;
			keywords["Application Name"] = Keywords.ApplicationName;
			keywords["Validate Connection"] = Keywords.ValidateConnection;
			keywords["ValidateConnection"] = Keywords.ValidateConnection;
			keywords["Initialization Command"] = Keywords.InitializationCommand;
			keywords["InitializationCommand"] = Keywords.InitializationCommand;
			keywords["Run Once Command"] = Keywords.RunOnceCommand;
			keywords["RunOnceCommand"] = Keywords.RunOnceCommand;
			keywords["TransactionErrorBehavior"] = Keywords.TransactionErrorBehavior;
			keywords["Transaction Error Behavior"] = Keywords.TransactionErrorBehavior;
			keywords["JoinStatementNotices"] = Keywords.JoinStatementNotices;
			keywords["Join Statement Notices"] = Keywords.JoinStatementNotices;
			// Both spellings map to ForceIPv4. Any keyword that has no entry in this table makes
			// GetIndex throw NotSupportedException and makes ContainsKey return false.
			keywords["Force IPv4"] = Keywords.ForceIPv4;
			keywords["ForceIPv4"] = Keywords.ForceIPv4;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Each backing field holds the typed value of one keyword. A property setter writes its
		/// field only after SetValue returns, and GetAt and the property getters read these fields
		/// directly. A keyword that was never set therefore reads back as the default assigned in
		/// the constructor.
		/// </summary>
		private bool pooling;

		private int minPoolSize;

		private int maxPoolSize;

		private int connectionLifetime;

		private string userId;

		private string password;

		private string host;

		private string database;

		private string charset;

		private int port;

		private int connectionTimeout;

		private int defaultCommandTimeout;

		private bool unicode;

		private ProtocolVersion protocol;

		private string schema;

		private bool persistSecurityInfo;

		private bool integratedSecurity;

		private bool unpreparedExecute;

		private bool ignoreUnnamedParameters;

		private bool defaultFetchAll;

		private string applicationName;

		private bool validateConnection;

		/// <summary>
		/// The four proxy settings live in one ProxyOptions object that is created at the field
		/// declaration, not in the constructor body. The proxy properties read and write its Host,
		/// Port, User and Password members. Reset restores the same empty strings and port 3128
		/// used here.
		/// </summary>
		private ProxyOptions proxyOptions = new ProxyOptions(string.Empty, 3128, string.Empty, string.Empty);

		private int keepAlive;

		/// <summary>
		/// Holds the enum value. The stored string form comes from
		/// TransactionErrorBehaviorToString, so None is stored as an empty string.
		/// </summary>
		private TransactionErrorBehavior transactionErrorBehavior;

		private bool joinStatementNotices;

		private bool forceIPv4;

		private bool enlist;

		private bool transactionScopeLocal;

		private bool allowDateTimeOffset;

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

		private string sslCACert;

		private string sslCert;

		private string sslKey;

		private string sslTlsProtocol;

		private bool sslOld;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlConnectionStringBuilder"/> class.
		/// </summary>
		public PgSqlConnectionStringBuilder() : this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlConnectionStringBuilder"/> class
		/// </summary>
		/// <param name="connectionString">The string to be used for initializing the ConnectionString property.</param>
		public PgSqlConnectionStringBuilder(string connectionString)
		{
			// Connection
			pooling = true;
			// The constructor writes its defaults straight to the fields and calls no setter, so
			// nothing reaches the base dictionary and a new builder starts with an empty
			// ConnectionString. Each value here must match the value in the corresponding Reset
			// case, because Clear and Remove rely on Reset to restore the state a fresh instance
			// has.
			minPoolSize = 0;
			maxPoolSize = 100;
			connectionLifetime = 0;
			userId = "";
			password = "";
			host = "";
			database = "";
			// 5432 matches the DefaultValue(5432) attribute on Port and the Reset case for
			// Keywords.Port.
			port = 5432;
			connectionTimeout = 15;
			// Initialization
			defaultCommandTimeout = 30;
			charset = "";
			unicode = false;
			// Undefined is the value that ProtocolToString renders as an empty string, and
			// ConvertToProtocol maps an empty string back to Undefined.
			protocol = ProtocolVersion.Undefined;
			schema = string.Empty;
			// Security
			persistSecurityInfo = false;
			integratedSecurity = false;
			// SSH
			sshHost = "";
			// Matches the Reset case for SshPort and the documented default of 22.
			sshPort = 22;
			sshUser = "";
			sshPassword = "";
			sshCipherList = "";
			sshPrivateKey = "";
			sshPassphrase = "";
			// The namespace is spelled out here because the property SshAuthenticationType has the
			// same name as its enum type, so the qualifier makes the name refer to the enum.
			sshAuthenticationType = Data.PostgreSql.SshAuthenticationType.Password;
			sshHostKey = "";
			sshStrictHostKeyChecking = false;
			// SSL Options
			sslMode = SslMode.Disable;
			// SSL text settings start as empty strings, like the SSH ones above. The mode starts
			// as SslMode.Disable, which SslModeToString renders as "Disable".
			sslCipherList = "";
			sslCACert = "";
			sslCert = "";
			sslKey = "";
			sslTlsProtocol = "";
			sslOld = false;
			// Behaviour
			enlist = true;
			transactionScopeLocal = false;
			allowDateTimeOffset = false;
			keepAlive = 0;
			unpreparedExecute = false;
			ignoreUnnamedParameters = false;
			applicationName = "";
			// DefaultFetchAll and Enlist start as true, unlike most flags here. Reset restores
			// true for both, so removing either keyword switches it back on.
			defaultFetchAll = true;
			validateConnection = false;
			// The initialization command is kept in a field with a different naming pattern, and
			// the InitializationCommand property serves it. Reset clears this same field for
			// Keywords.InitializationCommand.
			initializationCommandInternal = "";
			transactionErrorBehavior = TransactionErrorBehavior.None;
			// True, in line with the DefaultValue(true) attribute on JoinStatementNotices and with
			// its Reset case.
			joinStatementNotices = true;
			forceIPv4 = false;

			// Null and empty input skip parsing, so both constructors give the same all-default
			// state.
			if (connectionString != null && connectionString != "")
			{
				// This runs after every default is in place. The DbConnectionStringBuilder setter
				// parses the pairs and assigns each one through this class's indexer, so each
				// value is converted and stored by the matching property setter and overwrites its
				// default. An unknown keyword in the string surfaces as the NotSupportedException
				// from GetIndex.
				ConnectionString = connectionString;
			}
		}

		#endregion

		#region DbConnectionStringBuilder implementations

		/// <summary>
		/// Clears the contents of the PgSqlConnectionStringBuilder instance.
		/// </summary>
		public override void Clear()
		{
			// Empties the base dictionary first. The fields are then restored separately, because
			// they do not follow the dictionary by themselves.
			base.Clear();

			// Reset has a case for every Keywords member, so walking every index never reaches its
			// throwing default branch.
			for (int i = 0; i < validKeywords.Length; ++i)
				Reset((Keywords)i);
		}

		internal void ClearPropertyDescriptors()
		{
			// Makes the protected base method reachable from inside the assembly, so cached
			// property descriptors can be dropped and rebuilt through GetProperties.
			base.ClearPropertyDescriptors();
		}

		/// <summary>
		/// Determines whether the PgSqlConnectionStringBuilder contains a specific key.
		/// </summary>
		/// <param name="keyword">The key to locate in the PgSqlConnectionStringBuilder.</param>
		/// <returns><b>true</b> if the PgSqlConnectionStringBuilder contains an element that has the specified key; otherwise, <b>false</b>.</returns>
		public override bool ContainsKey(string keyword)
		{
			// A null keyword is rejected here, before the table lookup is attempted.
			Utils.CheckArgumentNull(keyword, "keyword");

			// Answers whether the keyword is recognised, not whether a value was set.
			// ContainsKey("uid") is true on a fresh builder, because the answer comes from the
			// static alias table and not from the base dictionary.
			return keywords.ContainsKey(keyword);
		}

		/// <summary>
		/// This method has inherited documentation: <see cref="DbConnectionStringBuilder.EquivalentTo"/>.
		/// </summary>
		public override bool EquivalentTo(DbConnectionStringBuilder connectionStringBuilder, bool loginOnly)
		{
			// Only an exact PgSqlConnectionStringBuilder matches; a builder of any other type,
			// including a derived one, compares as not equivalent.
			if (connectionStringBuilder.GetType() != typeof(PgSqlConnectionStringBuilder))
				return false;

			PgSqlConnectionStringBuilder obj = (PgSqlConnectionStringBuilder)connectionStringBuilder;
			// The loginOnly mode compares just the settings that identify the login target and
			// ignores pooling, SSL, SSH and other options.
			if (loginOnly)
			{
				// Password is compared with plain string equality. UserId, Host and Database go
				// through Utils.Compare with its flag set to true, and Port is compared as an
				// integer. All five must agree for a true result.
				return Password == obj.Password &&
					Utils.Compare(UserId, obj.UserId, true) &&
					Utils.Compare(Host, obj.Host, true) &&
					Port == obj.Port &&
					Utils.Compare(Database, obj.Database, true);
			}
			else
			{
				// Without loginOnly, the base implementation compares the stored keyword/value
				// pairs.
				return base.EquivalentTo(connectionStringBuilder);
			}
		}

		private object GetAt(Keywords index)
		{
			// Returns the current typed value for one keyword. Ints, bools and enums come back
			// boxed, and unset keywords yield their defaults. TryGetValue, the indexer getter and
			// Values all read through this switch, so each Keywords member needs a case here.
			switch (index)
			{
				case Keywords.UserId:
					return UserId;
				case Keywords.Password:
					return Password;
				case Keywords.Host:
					return Host;
				case Keywords.Database:
					return Database;
				case Keywords.Port:
					return Port;
				case Keywords.ConnectionTimeout:
					return ConnectionTimeout;
				case Keywords.DefaultCommandTimeout:
					return DefaultCommandTimeout;
				case Keywords.Charset:
					return Charset;
				case Keywords.Unicode:
					return Unicode;
				case Keywords.Protocol:
					return Protocol;
				case Keywords.Pooling:
					return Pooling;
				case Keywords.MinPoolSize:
					return MinPoolSize;
				case Keywords.MaxPoolSize:
					return MaxPoolSize;
				case Keywords.ConnectionLifetime:
					return ConnectionLifetime;
				case Keywords.Schema:
					// Schema, the SSH settings and SslOld are read from their fields, which hold
					// the same values their properties return.
					return schema;
				case Keywords.PersistSecurityInfo:
					return PersistSecurityInfo;
				case Keywords.IntegratedSecurity:
					return IntegratedSecurity;
				case Keywords.SshHost:
					return sshHost;
				case Keywords.SshPort:
					return sshPort;
				case Keywords.SshUser:
					return sshUser;
				case Keywords.SshPassword:
					return sshPassword;
				case Keywords.SshCipherList:
					return sshCipherList;
				case Keywords.SshPrivateKey:
					return sshPrivateKey;
				case Keywords.SshPassphrase:
					return sshPassphrase;
				case Keywords.SshAuthenticationType:
					return sshAuthenticationType;
				case Keywords.SshHostKey:
					return sshHostKey;
				case Keywords.SshStrictHostKeyChecking:
					return sshStrictHostKeyChecking;
				case Keywords.SslMode:
					return SslMode;
				case Keywords.SslCipherList:
					return SslCipherList;
				case Keywords.SslCACert:
					return SslCACert;
				case Keywords.SslCert:
					return SslCert;
				case Keywords.SslKey:
					return SslKey;
				case Keywords.SslTlsProtocol:
					return SslTlsProtocol;
				case Keywords.SslOld:
					return sslOld;
				case Keywords.ProxyHost:
					return ProxyHost;
				case Keywords.ProxyPort:
					return ProxyPort;
				case Keywords.ProxyUser:
					return ProxyUser;
				case Keywords.ProxyPassword:
					return ProxyPassword;
				case Keywords.Enlist:
					return Enlist;
				case Keywords.TransactionScopeLocal:
					return TransactionScopeLocal;
				case Keywords.AllowDateTimeOffset:
					return AllowDateTimeOffset;
				case Keywords.KeepAlive:
					return KeepAlive;
				case Keywords.UnpreparedExecute:
					return UnpreparedExecute;
				case Keywords.IgnoreUnnamedParameters:
					return IgnoreUnnamedParameters;
				case Keywords.DefaultFetchAll:
					return DefaultFetchAll;
				case Keywords.ApplicationName:
					return ApplicationName;
				case Keywords.ValidateConnection:
					return ValidateConnection;
				case Keywords.InitializationCommand:
					return InitializationCommand;
				case Keywords.RunOnceCommand:
					return RunOnceCommand;
				case Keywords.TransactionErrorBehavior:
					return TransactionErrorBehavior;
				case Keywords.JoinStatementNotices:
					return JoinStatementNotices;
				case Keywords.ForceIPv4:
					return ForceIPv4;
				default:
					// The message names the keyword through validKeywords, so an index without a
					// case here still produces a readable keyword name in the error.
					throw new NotSupportedException(MessageResources.GetString("KeywordNotSupported", validKeywords[(int)index]));
			}
		}

		private Attribute[] GetAttributeArrayFromCollection(AttributeCollection collection)
		{
			// The array is sized from collection.Count so that CopyTo fills it exactly; it is
			// needed because the descriptor constructor takes an Attribute[] and not an
			// AttributeCollection.
			Attribute[] attrs = new Attribute[collection.Count];
			collection.CopyTo(attrs, 0);

			return attrs;
		}

		private Keywords GetIndex(string keyword)
		{
			// GetIndex throws rather than returning a flag. Callers that must not throw, such as
			// Remove, ShouldSerialize and TryGetValue, look up the table themselves.
			Utils.CheckArgumentNull(keyword, "keyword");

			object value;
			// The value comes back boxed and is unboxed to Keywords. Any alias yields the same
			// member as its canonical name.
			if (Utils.TryGetValue(keywords, keyword, out value))
				return (Keywords)value;

			// The indexer getter and setter rely on this exception for unknown keywords, including
			// ones met while a connection string is parsed.
			throw new NotSupportedException(MessageResources.GetString("KeywordNotSupported", keyword));
		}

		protected override void GetProperties(Hashtable propertyDescriptors)
		{
			// Walks this instance's reflected properties and builds custom descriptors for three
			// of them only. Every other property is skipped with continue and left to the base
			// implementation called at the end.
			foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(this, true))
			{
				bool visible = false;
				bool readOnly = false;
				string displayName = propertyDescriptor.DisplayName;

				// Matching is by DisplayName, the value from each property's DisplayName
				// attribute, not by the property's CLR name.
				if ("Integrated Security" == displayName)
				{
					// Integrated Security stays visible and keeps the read-only state of its
					// reflected descriptor.
					visible = true;
					readOnly = propertyDescriptor.IsReadOnly;
				}
				else if ("Password" == displayName || "User Id" == displayName)
				{
					// Password and User Id get writable descriptors with visible left false, so
					// SetVisibility hides them while they remain settable.
					readOnly = false;
				}
				else
					continue;

				// The reflected attributes are carried over so Category, DisplayName and
				// PasswordPropertyText still apply to the new descriptor.
				Attribute[] attributes = GetAttributeArrayFromCollection(propertyDescriptor.Attributes);
				ConnectionPropertyDescriptor descriptor = new ConnectionPropertyDescriptor(propertyDescriptor.Name, propertyDescriptor.ComponentType, propertyDescriptor.PropertyType, readOnly, attributes);
				// Visibility is set after construction. For the two login properties this passes
				// false, and for Integrated Security it passes true.
				descriptor.SetVisibility(visible);

				// Entries are keyed by display name, for example "User Id", which matches the
				// canonical keyword names in validKeywords.
				propertyDescriptors[displayName] = descriptor;
			}

			// The base call comes last and receives the table that already holds the three custom
			// descriptors.
			base.GetProperties(propertyDescriptors);
		}

		/// <summary>
		/// Removes the entry with the specified key from the PgSqlConnectionStringBuilder instance.
		/// </summary>
		/// <param name="keyword">The key of the key/value pair to be removed from the connection string in this PgSqlConnectionStringBuilder.</param>
		/// <returns><b>true</b> if the key existed within the connection string and was removed; <b>false</b> if the key did not exist.</returns>
		public override bool Remove(string keyword)
		{
			// Null is rejected up front; an unknown keyword is not an error here and just yields
			// false.
			Utils.CheckArgumentNull(keyword, "keyword");

			object value;
			// Any alias is accepted. Remove("pwd") clears the same entry as Remove("Password").
			if (Utils.TryGetValue(keywords, keyword, out value))
			{
				// The base dictionary is addressed by the canonical name, because that is the only
				// name the setters store under.
				base.Remove(validKeywords[(int)value]);
				// Resetting the field keeps GetAt and the properties in line with the now-missing
				// entry. Without it, a removed keyword would still read back its old value.
				Reset((Keywords)value);
				// The result is true for any recognised keyword, whether or not a value had been
				// stored for it.
				return true;
			}

			// Reached only when the keyword is not in the alias table.
			return false;
		}

		private void Reset(Keywords index)
		{
			// Restores the field behind one keyword to its constructor default without calling
			// SetValue, so the base dictionary is left as it is. Clear and Remove update the
			// dictionary themselves before or around this call, and each Keywords member needs a
			// case here that matches the constructor.
			switch (index)
			{
				case Keywords.Pooling:
					pooling = true;
					break;
				case Keywords.MinPoolSize:
					minPoolSize = 0;
					break;
				case Keywords.MaxPoolSize:
					maxPoolSize = 100;
					break;
				case Keywords.ConnectionLifetime:
					connectionLifetime = 0;
					break;
				case Keywords.UserId:
					userId = "";
					break;
				case Keywords.Password:
					password = "";
					break;
				case Keywords.Host:
					host = "";
					break;
				case Keywords.Database:
					database = "";
					break;
				case Keywords.Port:
					port = 5432;
					break;
				case Keywords.ConnectionTimeout:
					connectionTimeout = 15;
					break;
				case Keywords.DefaultCommandTimeout:
					defaultCommandTimeout = 30;
					break;
				case Keywords.Charset:
					charset = "";
					break;
				case Keywords.Unicode:
					unicode = false;
					break;
				case Keywords.Protocol:
					protocol = ProtocolVersion.Undefined;
					break;
				case Keywords.PersistSecurityInfo:
					persistSecurityInfo = false;
					break;
				case Keywords.IntegratedSecurity:
					integratedSecurity = false;
					break;
				case Keywords.SshHost:
					sshHost = "";
					break;
				case Keywords.SshPort:
					sshPort = 22;
					break;
				case Keywords.SshUser:
					sshUser = "";
					break;
				case Keywords.SshPassword:
					sshPassword = "";
					break;
				case Keywords.SshCipherList:
					sshCipherList = "";
					break;
				case Keywords.SshPrivateKey:
					sshPrivateKey = "";
					break;
				case Keywords.SshPassphrase:
					sshPassphrase = "";
					break;
				case Keywords.SshAuthenticationType:
					sshAuthenticationType = Data.PostgreSql.SshAuthenticationType.Password;
					break;
				case Keywords.SshHostKey:
					sshHostKey = "";
					break;
				case Keywords.SshStrictHostKeyChecking:
					sshStrictHostKeyChecking = false;
					break;
				case Keywords.SslMode:
					sslMode = SslMode.Disable;
					break;
				case Keywords.SslCipherList:
					sslCipherList = "";
					break;
				case Keywords.SslCACert:
					sslCACert = "";
					break;
				case Keywords.SslCert:
					sslCert = "";
					break;
				case Keywords.SslKey:
					sslKey = "";
					break;
				case Keywords.SslTlsProtocol:
					sslTlsProtocol = "";
					break;
				case Keywords.SslOld:
					sslOld = false;
					break;
				case Keywords.ProxyHost:
					// Proxy defaults are written into the shared proxyOptions object, matching the
					// values given where that field is declared.
					proxyOptions.Host = string.Empty;
					break;
				case Keywords.ProxyPort:
					proxyOptions.Port = 3128;
					break;
				case Keywords.ProxyUser:
					proxyOptions.User = string.Empty;
					break;
				case Keywords.ProxyPassword:
					proxyOptions.Password = string.Empty;
					break;
				case Keywords.Enlist:
					enlist = true;
					break;
				case Keywords.TransactionScopeLocal:
					transactionScopeLocal = false;
					break;
				case Keywords.AllowDateTimeOffset:
					allowDateTimeOffset = false;
					break;
				case Keywords.Schema:
					schema = string.Empty;
					break;
				case Keywords.KeepAlive:
					keepAlive = 0;
					break;
				case Keywords.UnpreparedExecute:
					unpreparedExecute = false;
					break;
				case Keywords.IgnoreUnnamedParameters:
					ignoreUnnamedParameters = false;
					break;
				case Keywords.DefaultFetchAll:
					defaultFetchAll = true;
					break;
				case Keywords.ApplicationName:
					applicationName = "";
					break;
				case Keywords.ValidateConnection:
					validateConnection = false;
					break;
				case Keywords.InitializationCommand:
					// Both command settings reset to an empty string.
					initializationCommandInternal = "";
					break;
				case Keywords.RunOnceCommand:
					runOnceCommandInternal = "";
					break;
				case Keywords.TransactionErrorBehavior:
					transactionErrorBehavior = TransactionErrorBehavior.None;
					break;
				case Keywords.JoinStatementNotices:
					joinStatementNotices = true;
					break;
				case Keywords.ForceIPv4:
					forceIPv4 = false;
					break;
				default:
					// Reached only by a Keywords value with no case above. The message names it
					// through validKeywords.
					throw new NotSupportedException(MessageResources.GetString("KeywordNotSupported", validKeywords[(int)index]));
			}
		}

		/// <summary>
		/// This method has inherited documentation: <see cref="DbConnectionStringBuilder.ShouldSerialize"/>.
		/// </summary>
		public override bool ShouldSerialize(string keyword)
		{
			// Null is rejected before the lookup, the same way as in ContainsKey and Remove.
			Utils.CheckArgumentNull(keyword, "keyword");

			object value;
			// Unknown keywords give false without throwing. Known ones are checked under their
			// canonical name, so ShouldSerialize("server") asks the base class about "Host".
			return Utils.TryGetValue(keywords, keyword, out value) && base.ShouldSerialize(validKeywords[(int)value]);
		}

		/// <summary>
		/// This method has inherited documentation: <see cref="DbConnectionStringBuilder.TryGetValue"/>.
		/// </summary>
		public override bool TryGetValue(string keyword, out object value)
		{
			// Unlike the other keyword methods, this one does not call CheckArgumentNull first;
			// the key goes straight to Utils.TryGetValue.
			object indexValue;
			if (Utils.TryGetValue(keywords, keyword, out indexValue))
			{
				// A recognised keyword always gives true with its current typed value, its default
				// if never set. Unset and default-valued keywords cannot be told apart here.
				value = GetAt((Keywords)indexValue);
				return true;
			}

			// Unknown keywords give false with a null value, and no exception is thrown.
			value = null;
			return false;
		}

		/// <summary>
		/// This class inherits documentation from the <see cref="DbConnectionStringBuilder.Keys"/>
		/// </summary>
		public override ICollection Keys
		{
			// The key list is fixed at the 52 canonical names in enum order, whatever the
			// connection string contains. Values returns the matching values at the same
			// positions.
			get { return validKeywords; }
		}

		/// <summary>
		/// This class inherits documentation from the <see cref="DbConnectionStringBuilder.Values"/>
		/// </summary>
		public override ICollection Values
		{
			get
			{
				// A new array is built on each read, with one slot per canonical keyword.
				object[] values = new object[validKeywords.Length];

				// Slot i holds GetAt((Keywords)i), so Values[i] pairs with the name at Keys[i].
				// For example, index 3 is Port and holds 5432 on a fresh builder.
				for (int i = 0; i < validKeywords.Length; ++i)
					values[i] = GetAt((Keywords)i);
				return values;
			}
		}

		#endregion

		#region Utils

		#region Protocol

		/// <summary>
		/// Accepts either a ProtocolVersion or any value that ValueConverter can turn into a
		/// string. The indexer uses this to parse the Protocol keyword.
		/// </summary>
		internal static ProtocolVersion ConvertToProtocol(object value)
		{
			// A typed enum value is returned as is, with no check on its range.
			if (value is ProtocolVersion)
				return (ProtocolVersion)value;

			// Matching is done on the invariant lower-case form, so "Ver30", "VER30" and "ver30"
			// all give Ver30.
			switch (Utils.ToLowerInvariant(ValueConverter.ConvertToString(value)))
			{
				// An empty value means Undefined. This lets the empty string that ProtocolToString
				// writes for Undefined parse back to the same value.
				case "":
				case "undefined":
					return ProtocolVersion.Undefined;
				// Both the bare number and the enum-style name are accepted; "2" and "Ver20" give
				// the same result.
				case "2":
				case "ver20":
					return ProtocolVersion.Ver20;
				case "3":
				case "ver30":
					return ProtocolVersion.Ver30;
				default:
					// Any other text, such as "4" or "v3", is rejected with ArgumentException.
					throw new ArgumentException(MessageResources.GetString("InvalidProtocol"));
			}
		}

		/// <summary>
		/// Turns the enum into the form the Protocol setter stores. Its output, "2", "3" or "", is
		/// exactly what ConvertToProtocol reads back.
		/// </summary>
		internal static string ProtocolToString(ProtocolVersion value)
		{
			switch (value)
			{
				case ProtocolVersion.Ver20:
					return "2";
				case ProtocolVersion.Ver30:
					return "3";
				// Undefined becomes an empty string and not the word "undefined", although
				// ConvertToProtocol accepts both.
				case ProtocolVersion.Undefined:
					return "";
			}

			// Reached for any integer cast to ProtocolVersion that is none of the three named
			// values. The Protocol setter then throws before SetValue or the field are touched.
			throw new ArgumentException(MessageResources.GetString("InvalidProtocolValue"));
		}

		#endregion

		#region Transaction error behavior

		/// <summary>
		/// Parses the Transaction Error Behavior keyword from an enum value or from text, in the
		/// same pattern as ConvertToProtocol.
		/// </summary>
		internal static TransactionErrorBehavior ConvertToTransactionErrorBehavior(object value)
		{
			// A typed value skips parsing and is returned unchanged.
			if (value is TransactionErrorBehavior)
				return (TransactionErrorBehavior)value;

			// Matching ignores case through the invariant lower-case form. "RollbackTransaction"
			// and "Rollback Transaction" both reach the rollback case.
			switch (Utils.ToLowerInvariant(ValueConverter.ConvertToString(value)))
			{
				// An empty value, "0" or "none" gives None, so the empty string stored for None
				// parses back to None.
				case "":
				case "0":
				case "none":
					return TransactionErrorBehavior.None;
				// The numeric form "1" is accepted alongside both spellings of the name.
				case "1":
				case "rollbacktransaction":
				case "rollback transaction":
					return TransactionErrorBehavior.RollbackTransaction;

				default:
					// The message repeats the original text, not the lower-cased form used for
					// matching.
					throw new ArgumentException(string.Format("Can not determine transaction error behavior: {0}.", ValueConverter.ConvertToString(value)));
			}
		}

		/// <summary>
		/// Gives the stored form for each behavior. The output round-trips: "RollbackTransaction"
		/// lowers to "rollbacktransaction", which the parser accepts.
		/// </summary>
		internal static string TransactionErrorBehaviorToString(TransactionErrorBehavior value)
		{
			switch (value)
			{
				case TransactionErrorBehavior.None:
					// None is stored as an empty string, which ConvertToTransactionErrorBehavior
					// maps back to None.
					return "";
				case TransactionErrorBehavior.RollbackTransaction:
					return "RollbackTransaction";
			}

			throw new ArgumentException("Transaction error behavior is invalid.");
		}

		#endregion

		#region SslMode

		/// <summary>
		/// Parses the SSLMode keyword from an SslMode value or from text. It accepts only the four
		/// mode names.
		/// </summary>
		internal static SslMode ConvertToSslMode(object value)
		{
			if (value is SslMode)
				return (SslMode)value;

			// The text is lower-cased with ToLower() before matching, so "Require" and "REQUIRE"
			// both select Require.
			switch (ValueConverter.ConvertToString(value).ToLower())
			{
				case "allow":
					return SslMode.Allow;
				case "disable":
					return SslMode.Disable;
				case "prefer":
					return SslMode.Prefer;
				case "require":
					return SslMode.Require;
				default:
					// Unlike the protocol and transaction parsers, there is no case for an empty
					// string, so an empty value throws ArgumentException here.
					throw new ArgumentException(MessageResources.GetString("InvalidSslMode"));
			}
		}

		/// <summary>
		/// Gives the capitalised name that the SslMode setter stores. Each output lowers to a case
		/// that ConvertToSslMode accepts.
		/// </summary>
		internal static string SslModeToString(SslMode value)
		{
			switch (value)
			{
				case SslMode.Allow:
					return "Allow";
				case SslMode.Disable:
					return "Disable";
				case SslMode.Prefer:
					return "Prefer";
				case SslMode.Require:
					return "Require";
				default:
					throw new ArgumentException(MessageResources.GetString("InvalidSslModeValue"));
			}
		}

		/// <summary>
		/// Parses the SSH Authentication Type keyword from an enum value or from text.
		/// </summary>
		internal static SshAuthenticationType ConvertToSshAuthenticationType(object value)
		{
			if (value is SshAuthenticationType)
				return (SshAuthenticationType)value;

			// Both spaced and run-together names are accepted after invariant lower-casing, so
			// "Public Key" and "PublicKey" both give PublicKey.
			switch (Utils.ToLowerInvariant(ValueConverter.ConvertToString(value)))
			{
				case "password":
					return SshAuthenticationType.Password;
				// The setter stores value.ToString(), the enum name such as "PublicKey". Its
				// lower-case form "publickey" is matched here, so the stored text parses back.
				case "public key":
				case "publickey":
					return SshAuthenticationType.PublicKey;
				case "keyboard interactive":
				case "keyboardinteractive":
					return SshAuthenticationType.KeyboardInteractive;
				default:
					throw new ArgumentException(MessageResources.GetString("InvalidSshAuthenticationType"));
			}
		}

		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// This class inherits documentation from the <see cref="DbConnectionStringBuilder.IsFixedSize"/>
		/// </summary>
		[Browsable(false)]
		public override bool IsFixedSize
		{
			// True, because the set of keys is the fixed list of canonical keywords; Keys always
			// has the same 52 entries.
			get { return true; }
		}

		/// <summary>
		/// Gets or sets the value associated with the specified key.
		/// </summary>
		public override object this[string keyword]
		{
			get
			{
				// Unknown keywords throw NotSupportedException from GetIndex. Known ones return
				// the typed value from GetAt, so this["port"] gives a boxed int.
				Keywords index = GetIndex(keyword);
				return GetAt(index);
			}
			set
			{
				// A null value is treated as a request to remove the keyword, which clears its
				// stored entry and resets its field.
				if (value != null)
				{
					// Each case converts the raw value, often a string from a parsed connection
					// string, to the property's type and assigns it through the property. The
					// setter then stores it under the canonical name. A value that cannot be
					// converted throws before anything changes.
					switch (GetIndex(keyword))
					{
						case Keywords.Pooling:
							Pooling = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.MinPoolSize:
							MinPoolSize = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.MaxPoolSize:
							MaxPoolSize = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.ConnectionLifetime:
							ConnectionLifetime = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.UserId:
							UserId = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Password:
							Password = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Host:
							Host = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Database:
							Database = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Port:
							Port = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.ConnectionTimeout:
							ConnectionTimeout = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.DefaultCommandTimeout:
							DefaultCommandTimeout = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.Charset:
							Charset = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Unicode:
							Unicode = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.Protocol:
							// Protocol text goes through ConvertToProtocol, so "3" sets Ver30. The
							// Protocol setter then stores "3" again through ProtocolToString.
							Protocol = ConvertToProtocol(value);
							break;
						case Keywords.Schema:
							Schema = ValueConverter.ConvertToString(value);
							break;
						case Keywords.PersistSecurityInfo:
							PersistSecurityInfo = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.IntegratedSecurity:
							IntegratedSecurity = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.SshHost:
							SshHost = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshPort:
							SshPort = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.SshUser:
							SshUser = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshPassword:
							SshPassword = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshCipherList:
							SshCipherList = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshPrivateKey:
							SshPrivateKey = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshPassphrase:
							SshPassphrase = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshAuthenticationType:
							// Uses this class's parser, which accepts the spaced and unspaced
							// forms of each authentication type.
							SshAuthenticationType = ConvertToSshAuthenticationType(value);
							break;
						case Keywords.SshHostKey:
							SshHostKey = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SshStrictHostKeyChecking:
							SshStrictHostKeyChecking = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.SslMode:
							// Uses ConvertToSslMode, so an empty SSLMode value throws instead of
							// falling back to Disable.
							SslMode = ConvertToSslMode(value);
							break;
						case Keywords.SslCipherList:
							SslCipherList = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SslCACert:
							SslCACert = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SslCert:
							SslCert = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SslKey:
							SslKey = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SslTlsProtocol:
							SslTlsProtocol = ValueConverter.ConvertToString(value);
							break;
						case Keywords.SslOld:
							SslOld = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.ProxyHost:
							ProxyHost = ValueConverter.ConvertToString(value);
							break;
						case Keywords.ProxyPort:
							ProxyPort = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.ProxyUser:
							ProxyUser = ValueConverter.ConvertToString(value);
							break;
						case Keywords.ProxyPassword:
							ProxyPassword = ValueConverter.ConvertToString(value);
							break;
						case Keywords.Enlist:
							Enlist = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.TransactionScopeLocal:
							TransactionScopeLocal = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.AllowDateTimeOffset:
							AllowDateTimeOffset = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.KeepAlive:
							KeepAlive = ValueConverter.ConvertToInt32(value);
							break;
						case Keywords.UnpreparedExecute:
							UnpreparedExecute = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.IgnoreUnnamedParameters:
							IgnoreUnnamedParameters = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.DefaultFetchAll:
							DefaultFetchAll = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.ApplicationName:
							ApplicationName = ValueConverter.ConvertToString(value);
							break;
						case Keywords.ValidateConnection:
							ValidateConnection = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.InitializationCommand:
							InitializationCommand = ValueConverter.ConvertToString(value);
							break;
						case Keywords.RunOnceCommand:
							RunOnceCommand = ValueConverter.ConvertToString(value);
							break;
						case Keywords.TransactionErrorBehavior:
							// Accepts the numeric, spaced and unspaced forms listed in
							// ConvertToTransactionErrorBehavior.
							TransactionErrorBehavior = ConvertToTransactionErrorBehavior(value);
							break;
						case Keywords.JoinStatementNotices:
							JoinStatementNotices = ValueConverter.ConvertToBoolean(value);
							break;
						case Keywords.ForceIPv4:
							ForceIPv4 = ValueConverter.ConvertToBoolean(value);
							break;
						default:
							// Reached only if the alias table holds a value that has no case in
							// this switch.
							throw new NotSupportedException(MessageResources.GetString("KeywordNotSupported", keyword));
					}
				}
				else
					Remove(keyword);
			}
		}

		#region Pooling

		/// <summary>
		/// Gets or sets a value that indicates whether a connection should be closed or returned to the connection pool.
		/// </summary>
		/// <value><b>True</b> by default.</value>
		[Category("Pooling")]
		[DisplayName("Pooling")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Pooling")]
		public bool Pooling
		{
			// Getters return the backing field, never the stored text. Every property below
			// follows the same get/set pattern.
			get { return pooling; }
			set
			{
				// SetValue comes before the field assignment, so if SetValue throws, the field
				// keeps its old value. Each setter below passes its canonical keyword name here.
				SetValue("Pooling", value);
				pooling = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum number of connections allowed in the connection pool.
		/// </summary>
		/// <value><b>0</b> by default.</value>
		[Category("Pooling")]
		[DisplayName("Min Pool Size")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_MinPoolSize")]
		public int MinPoolSize
		{
			get { return minPoolSize; }
			set
			{
				SetValue("Min Pool Size", value);
				minPoolSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the maximum number of connections allowed in the connection pool.
		/// </summary>
		/// <value><b>100</b> by default.</value>
		[Category("Pooling")]
		[DisplayName("Max Pool Size")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_MaxPoolSize")]
		public int MaxPoolSize
		{
			get { return maxPoolSize; }
			set
			{
				SetValue("Max Pool Size", value);
				maxPoolSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the minimum time, in seconds, for which an inactive connection is to remain in the connection pool.
		/// </summary>
		/// <value><b>0</b> by default.</value>
		[Category("Pooling")]
		[DisplayName("Connection Lifetime")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_ConnectionLifetime")]
		public int ConnectionLifetime
		{
			get { return connectionLifetime; }
			set
			{
				SetValue("Connection Lifetime", value);
				connectionLifetime = value;
			}
		}

		#endregion

		#region Security

		/// <summary>
		/// Gets or sets the User ID.  
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Security")]
		[DisplayName("User Id")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_UserId")]
		public string UserId
		{
			get { return userId; }
			set
			{
				SetValue("User Id", value);
				userId = value;
			}
		}

		/// <summary>
		/// Gets or sets the password to be used. 
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Security")]
		[DisplayName("Password")]
		[PasswordPropertyText(true)]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Password")]
		public string Password
		{
			get { return password; }
			set
			{
				SetValue("Password", value);
				password = value;
			}
		}

		#endregion

		#region Source

		/// <summary>
		/// Gets or sets the database server name or address.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Source")]
		[DisplayName("Host")]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionHostEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Host")]
		public string Host
		{
			get { return host; }
			set
			{
				SetValue("Host", value);
				host = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the database to be used.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Source")]
		[DisplayName("Database")]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderDatabaseEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Database")]
		public string Database
		{
			get { return database; }
			set
			{
				SetValue("Database", value);
				database = value;
			}
		}

		/// <summary>
		/// Gets or sets the PostgreSQL server port number.
		/// </summary>
		/// <value><b>5432</b> by default.</value>
		[Category("Source")]
		[DefaultValue(5432)]
		[DisplayName("Port")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Port")]
		public int Port
		{
			// The getter returns the field, which starts at 5432 to match the DefaultValue
			// attribute.
			get { return port; }
			set
			{
				SetValue("Port", value);
				port = value;
			}
		}

		/// <summary>
		/// Gets or sets the initial schema.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Source")]
		[DisplayName("Initial Schema")]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderInitialSchemaEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_InitialSchema")]
		public string Schema
		{
			get { return schema; }
			set
			{
				SetValue("Initial Schema", value);
				schema = value;
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Gets or sets the amount of time (in seconds) to wait for a connection to open. 
		/// </summary>
		/// <value><b>15</b> by default.</value>
		/// <exception cref="ArgumentException">The property value is not valid.</exception>
		[Category("Initialization")]
		[DisplayName("Connection Timeout")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_ConnectionTimeout")]
		public int ConnectionTimeout
		{
			get { return connectionTimeout; }
			set
			{
				SetValue("Connection Timeout", value);
				connectionTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets the time (in seconds) to wait for a command to execute. 
		/// </summary>
		/// <value><b>30</b> by default.</value>
		/// <exception cref="ArgumentException">The property value is not valid.</exception>
		[Category("Initialization")]
		[DisplayName("Default Command Timeout")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_DefaultCommandTimeout")]
		public int DefaultCommandTimeout
		{
			get { return defaultCommandTimeout; }
			set
			{
				SetValue("Default Command Timeout", value);
				defaultCommandTimeout = value;
			}
		}

		/// <summary>
		/// Gets or sets encoding for connection.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("Initialization")]
		[DisplayName("Character Set")]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderCharSetEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_CharSet")]
		public string Charset
		{
			get { return charset; }
			set
			{
				SetValue("Character Set", value);
				charset = value;
			}
		}

		/// <summary>
		/// Gets or sets the protocol version.
		/// </summary>
		/// <value>Undefined by default.</value>
		[Category("Initialization")]
		[DisplayName("Protocol")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Protocol")]
		public ProtocolVersion Protocol
		{
			get { return protocol; }
			set
			{
				// The string form is stored, so Ver20 is written as "2" and Undefined as an empty
				// string. An out-of-range value throws in ProtocolToString and leaves both the
				// entry and the field unchanged.
				SetValue("Protocol", ProtocolToString(value));
				protocol = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a session is to use Unicode encoding for client-server interaction.
		/// </summary>
		/// <value><b>False</b> by default.</value>
		[Category("Initialization")]
		[DisplayName("Unicode")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Unicode")]
		public bool Unicode
		{
			get { return unicode; }
			set
			{
				SetValue("Unicode", value);
				unicode = value;
			}
		}

		/// <summary>
		/// Gets or sets the keep-alive value.
		/// </summary>
		/// <value>0 by default.</value>
		[Category("Initialization")]
		[DisplayName("Keep Alive")]
		[DefaultValue(0)]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_KeepAlive")]
		public int KeepAlive
		{
			get { return keepAlive; }
			set
			{
				SetValue("Keep Alive", value);
				keepAlive = value;
			}
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether to use unprepared execute mode. True for unprepared mode; otherwise false.
		/// </summary>
		/// <value><c>false</c> by default.</value>
		[Category("Behaviour")]
		[DisplayName("Unprepared Execute")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_UnpreparedExecute")]
		public bool UnpreparedExecute
		{
			get { return unpreparedExecute; }
			set
			{
				SetValue("Unprepared Execute", value);
				unpreparedExecute = value;
			}
		}

		/// <summary>
		/// Unlike its neighbours, this property has no XML summary. Its DisplayName "Default
		/// FetchAll" matches the canonical name in validKeywords, and the setter stores under that
		/// same name.
		/// </summary>
		[Category("Initialization")]
		[DisplayName("Default FetchAll")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_DefaultFetchAll")]
		public bool DefaultFetchAll
		{
			get { return defaultFetchAll; }
			set
			{
				SetValue("Default FetchAll", value);
				defaultFetchAll = value;
			}
		}

		/// <summary>
		/// Sets a ApplicationName for connection.
		/// </summary>
		[Category("Initialization")]
		[DisplayName("ApplicationName")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_ApplicationName")]
		public string ApplicationName
		{
			get { return applicationName; }
			set
			{
				SetValue("ApplicationName", value);
				applicationName = value;
			}
		}

		#endregion

		#region Behaviour

		/// <summary>
		/// Gets or sets a value indicating whether to check the connection for data readability.
		/// </summary>
		/// <value><c>false</c> by default.</value>
		[Category("Behaviour")]
		[DisplayName("Validate Connection")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_ValidateConnection")]
		public bool ValidateConnection
		{
			get { return validateConnection; }
			set
			{
				SetValue("Validate Connection", value);
				validateConnection = value;
			}
		}

		/// <summary>
		/// Gets or sets the behavior of the connection if errors are generated while a transaction executes.
		/// </summary>
		/// <value>None by default.</value>
		[Category("Behaviour")]
		[DisplayName("Transaction Error Behavior")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_TransactionErrorBehavior")]
		public TransactionErrorBehavior TransactionErrorBehavior
		{
			get { return transactionErrorBehavior; }
			set
			{
				// The string form is stored, so None leaves an empty string under "Transaction
				// Error Behavior" and RollbackTransaction is written as its name.
				SetValue("Transaction Error Behavior", TransactionErrorBehaviorToString(value));
				transactionErrorBehavior = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to join all statement notices.
		/// </summary>
		/// <value><b>true</b> join all statement notices; otherwise, <b>false</b>. The default value is <b>true</b>.</value>
		[Category("Behaviour")]
		[DisplayName("Join Statement Notices")]
		[DefaultValue(true)]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_JoinStatementNotices")]
		public bool JoinStatementNotices
		{
			get { return joinStatementNotices; }
			set
			{
				SetValue("Join Statement Notices", value);
				joinStatementNotices = value;
			}
		}

		/// <summary>
		/// The DefaultValue(false) attribute agrees with the constructor and the Reset case for
		/// ForceIPv4.
		/// </summary>
		[Category("Behaviour")]
		[DisplayName("Force IPv4")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_ForceIPv4")]
		public bool ForceIPv4
		{
			get { return forceIPv4; }
			set
			{
				// The name given to SetValue here is written with a lower-case first letter,
				// unlike the canonical "Force IPv4" in validKeywords.
				SetValue("force IPv4", value);
				forceIPv4 = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a connection will automatically become a part of the connection context of the Transaction object.
		/// </summary>
		/// <value><c>True</c> by default.</value>
		[Category("Behaviour")]
		[DisplayName("Enlist")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_Enlist")]
		public bool Enlist
		{
			get { return enlist; }
			set
			{
				SetValue("Enlist", value);
				enlist = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a local Transaction Scope is to be used if this connection is enlisted to DTC transaction.
		/// </summary>
		/// <value><c>False</c> by default.</value>
		[Category("Behaviour")]
		[DisplayName("Transaction Scope Local")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_TransactionScopeLocal")]
		public bool TransactionScopeLocal
		{
			get { return transactionScopeLocal; }
			set
			{
				SetValue("Transaction Scope Local", value);
				transactionScopeLocal = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the connection is to use PostgreSQL's DateTimeOffset type.
		/// </summary>
		/// <value><c>False</c> by default.</value>
		[Category("Behaviour")]
		[DisplayName("AllowDateTimeOffset")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_AllowDateTimeOffset")]
		public bool AllowDateTimeOffset
		{
			get { return allowDateTimeOffset; }
			set
			{
				SetValue("AllowDateTimeOffset", value);
				allowDateTimeOffset = value;
			}
		}

		/// <summary>
		/// Gets or sets a boolean value indicating whether to ignore unnamed parameters (parameter name is null or empty string). True - ignore; otherwise false.
		/// </summary>
		[Category("Behaviour")]
		[DisplayName("Ignore Unnamed Parameters")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_IgnoreUnnamedParameters")]
		public bool IgnoreUnnamedParameters
		{
			get { return ignoreUnnamedParameters; }
			set
			{
				SetValue("Ignore Unnamed Parameters", value);
				ignoreUnnamedParameters = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a session is to perform PersistSecurityInfo behavior.
		/// </summary>
		/// <value><b>False</b> by default.</value>
		[Category("Security")]
		[DisplayName("Persist Security Info")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("DbConnectionString_PersistSecurityInfo")]
		public bool PersistSecurityInfo
		{
			get { return persistSecurityInfo; }
			set
			{
				SetValue("Persist Security Info", value);
				persistSecurityInfo = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a session is to use integrated security for authentication.
		/// </summary>
		/// <value><b>False</b> by default.</value>
		[Category("Security")]
		[DisplayName("Integrated Security")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("PgSqlConnectionString_IntegratedSecurity")]
		public bool IntegratedSecurity
		{
			get { return integratedSecurity; }
			set
			{
				SetValue("Integrated Security", value);
				integratedSecurity = value;
			}
		}

		#endregion

		#region SSH options

		/// <summary>
		/// Gets or sets the value of the SshHost property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Host")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_Host")]
		public string SshHost
		{
			get { return sshHost; }
			set
			{
				SetValue("SSH Host", value);
				sshHost = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshPort property.
		/// </summary>
		/// <value><b>22</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Port")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_Port")]
		public int SshPort
		{
			get { return sshPort; }
			set
			{
				SetValue("SSH Port", value);
				sshPort = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshUser property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH User")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_User")]
		public string SshUser
		{
			get { return sshUser; }
			set
			{
				SetValue("SSH User", value);
				sshUser = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshPassword property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Password")]
		[RefreshProperties(RefreshProperties.All)]
		[PasswordPropertyText(true)]
		[ResourceKey("SshOptions_Password")]
		public string SshPassword
		{
			get { return sshPassword; }
			set
			{
				SetValue("SSH Password", value);
				sshPassword = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshCipherList property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Cipher List")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_CipherList")]
		public string SshCipherList
		{
			get { return sshCipherList; }
			set
			{
				SetValue("SSH Cipher List", value);
				sshCipherList = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshPrivateKey property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Private Key")]
		[RefreshProperties(RefreshProperties.All)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSshPrivateKeyEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[ResourceKey("SshOptions_PrivateKey")]
		public string SshPrivateKey
		{
			get { return sshPrivateKey; }
			set
			{
				SetValue("SSH Private Key", value);
				sshPrivateKey = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshPassphrase property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Passphrase")]
		[RefreshProperties(RefreshProperties.All)]
		[PasswordPropertyText(true)]
		[ResourceKey("")]
		public string SshPassphrase
		{
			get { return sshPassphrase; }
			set
			{
				SetValue("SSH Passphrase", value);
				sshPassphrase = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshAuthenticationType property.
		/// </summary>
		/// <value>Password by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Authentication Type")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_AuthenticationType")]
		public SshAuthenticationType SshAuthenticationType
		{
			get { return sshAuthenticationType; }
			set
			{
				// The enum name is stored as text, for example "KeyboardInteractive", which
				// ConvertToSshAuthenticationType parses back.
				SetValue("SSH Authentication Type", value.ToString());
				sshAuthenticationType = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshHostKey property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Host Key")]
		[RefreshProperties(RefreshProperties.All)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSshHostKeyEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[ResourceKey("SshOptions_HostKey")]
		public string SshHostKey
		{
			get { return sshHostKey; }
			set
			{
				// The value passes through ToString() before SetValue, while the field keeps the
				// string itself.
				SetValue("SSH Host Key", value.ToString());
				sshHostKey = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SshStrictHostKeyChecking property.
		/// </summary>
		/// <value><b>False</b> by default.</value>
		[Category("SSH")]
		[DisplayName("SSH Strict Host Key Checking")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SshOptions_Strict_Host_Key_Checking")]
		public bool SshStrictHostKeyChecking
		{
			get { return sshStrictHostKeyChecking; }
			set
			{
				// The flag is stored as the text "True" or "False", while the field keeps the
				// bool.
				SetValue("SSH Strict Host Key Checking", value.ToString());
				sshStrictHostKeyChecking = value;
			}
		}

		#endregion

		#region SSL options

		/// <summary>
		/// Gets or sets the value of the SslMode property.
		/// </summary>
		/// <value><b>Disable</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSLMode")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SslOptions_SSLMode")]
		public SslMode SslMode
		{
			get { return sslMode; }
			set
			{
				// The mode is stored through SslModeToString, so the entry holds a capitalised
				// name such as "Prefer" that parses back through ConvertToSslMode.
				SetValue("SSLMode", SslModeToString(value));
				sslMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SslCipherList property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSL Cipher List")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SslOptions_CipherList")]
		public string SslCipherList
		{
			get { return sslCipherList; }
			set
			{
				SetValue("SSL Cipher List", value);
				sslCipherList = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SslCACert property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSL CA Cert")]
		[RefreshProperties(RefreshProperties.All)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslCACertEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[ResourceKey("SslOptions_CACert")]
		public string SslCACert
		{
			get { return sslCACert; }
			set
			{
				SetValue("SSL CA Cert", value);
				sslCACert = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SslCert property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSL Cert")]
		[RefreshProperties(RefreshProperties.All)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslCertEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[ResourceKey("SslOptions_Cert")]
		public string SslCert
		{
			get { return sslCert; }
			set
			{
				SetValue("SSL Cert", value);
				sslCert = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SslKey property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSL Key")]
		[RefreshProperties(RefreshProperties.All)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringBuilderSslKeyEditor, Devart.Data.PostgreSql.Design, Version=6.1.149.0, Culture=neutral, PublicKeyToken=09af7300eec23701", typeof(UITypeEditor))]
		[ResourceKey("SslOptions_Key")]
		public string SslKey
		{
			get { return sslKey; }
			set
			{
				SetValue("SSL Key", value);
				sslKey = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the property.
		/// </summary>
		/// <value><b>""</b> by default.</value>
		[Category("SSL")]
		[DisplayName("SSL TLS Protocol")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("SslOptions_TlsProtocol")]
		public string SslTlsProtocol
		{
			get { return sslTlsProtocol; }
			set
			{
				SetValue("SSL TLS Protocol", value);
				sslTlsProtocol = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the SslOld property.
		/// </summary>
		/// <value><b>False</b> by default.</value>
		public bool SslOld
		{
			// SslOld has no Category, DisplayName or ResourceKey attributes, unlike the other SSL
			// properties. It is still reachable through the indexer under "SSL Old" or "SSLOld".
			get { return sslOld; }
			set
			{
				SetValue("SSL Old", value);
				sslOld = value;
			}
		}

		#endregion

		#region Proxy options

		/// <summary>
		/// Gets or sets the proxy host value.
		/// </summary>
		/// <value><c></c> by default.</value>
		[Category("Proxy Options")]
		[DisplayName("Proxy Host")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("ProxyOptions_Host")]
		public string ProxyHost
		{
			// The proxy properties read and write members of the shared proxyOptions object
			// instead of separate fields. Its port starts at 3128.
			get { return proxyOptions.Host; }
			set
			{
				SetValue("Proxy Host", value);
				proxyOptions.Host = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy port value.
		/// </summary>
		/// <value>3128 by default.</value>
		[Category("Proxy Options")]
		[DisplayName("Proxy Port")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("ProxyOptions_Port")]
		public int ProxyPort
		{
			get { return proxyOptions.Port; }
			set
			{
				SetValue("Proxy Port", value);
				proxyOptions.Port = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy user value.
		/// </summary>
		/// <value>empty string by default.</value>
		[Category("Proxy Options")]
		[DisplayName("Proxy User")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("ProxyOptions_User")]
		public string ProxyUser
		{
			get { return proxyOptions.User; }
			set
			{
				SetValue("Proxy User", value);
				proxyOptions.User = value;
			}
		}

		/// <summary>
		/// Gets or sets the proxy password value.
		/// </summary>
		/// <value>empty string by default.</value>
		[Category("Proxy Options")]
		[DisplayName("Proxy Password")]
		[RefreshProperties(RefreshProperties.All)]
		[ResourceKey("ProxyOptions_Password")]
		public string ProxyPassword
		{
			get { return proxyOptions.Password; }
			set
			{
				SetValue("Proxy Password", value);
				proxyOptions.Password = value;
			}
		}

		#endregion

		/// <summary>
		/// Nested.
		/// </summary>
		internal sealed class PgSqlConnectionStringBuilderConverter : ExpandableObjectConverter
		{
			/// <summary>
			/// An explicit parameterless constructor, so the type can be created by reflection
			/// where it is named as a converter.
			/// </summary>
			public PgSqlConnectionStringBuilderConverter()
			{
			}

			/// <summary>
			/// Reports InstanceDescriptor as a supported target, which lets design-time code
			/// serialization ask for a constructor-based description of a builder.
			/// </summary>
			public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
			{
				if (typeof(InstanceDescriptor) == destinationType)
					return true;

				return base.CanConvertTo(context, destinationType);
			}

			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				// A null target type is rejected before any comparison.
				if (destinationType == null)
					throw new ArgumentNullException("destinationType");

				if (typeof(InstanceDescriptor) == destinationType)
				{
					// The value is cast with as, so an object of any other type is passed to the
					// base converter instead of failing here.
					PgSqlConnectionStringBuilder connectionStringBuilder = value as PgSqlConnectionStringBuilder;
					if (connectionStringBuilder != null)
						return ConvertToInstanceDescriptor(connectionStringBuilder);
				}
				// Targets other than InstanceDescriptor, and values that are not builders, are
				// handled by ExpandableObjectConverter.
				return base.ConvertTo(context, culture, value, destinationType);
			}

			/// <summary>
			/// Describes the builder as a call to its single-string constructor with the current
			/// ConnectionString. Rebuilding from that description goes back through the indexer for
			/// each stored keyword. Any state kept only in a field, with no entry in
			/// ConnectionString, is not carried over.
			/// </summary>
			private InstanceDescriptor ConvertToInstanceDescriptor(PgSqlConnectionStringBuilder options)
			{
				return new InstanceDescriptor(typeof(PgSqlConnectionStringBuilder).GetConstructor(new Type[1] { typeof(string) }), new object[1] { options.ConnectionString });
			}
		}

		#endregion

		#region Enum Keywords

		/// <summary>
		/// The member order fixes each keyword's slot in validKeywords and its position in Keys and
		/// Values, since those use the integer value of each member. A new member needs a
		/// validKeywords slot and a larger array, an alias-table entry, and cases in GetAt, Reset
		/// and the indexer setter. It also needs a field, a constructor default and a property.
		/// </summary>
		private enum Keywords
		{
			UserId,
			Password,
			Host,
			Port,
			Database,
			Unicode,
			Charset,
			Protocol,
			ConnectionTimeout,
			DefaultCommandTimeout,
			Pooling,
			MinPoolSize,
			MaxPoolSize,
			ConnectionLifetime,
			PersistSecurityInfo,
			IntegratedSecurity,
			Schema,
			SshHost,
			SshPort,
			SshUser,
			SshPassword,
			SshPrivateKey,
			SshPassphrase,
			SshAuthenticationType,
			SshCipherList,
			SshHostKey,
			SshStrictHostKeyChecking,
			SslMode,
			SslCipherList,
			SslCACert,
			SslCert,
			SslKey,
			SslTlsProtocol,
			SslOld,
			ProxyHost,
			ProxyPort,
			ProxyUser,
			ProxyPassword,
			Enlist,
			TransactionScopeLocal,
			AllowDateTimeOffset,
			KeepAlive,
			UnpreparedExecute,
			IgnoreUnnamedParameters,
			DefaultFetchAll,
			ApplicationName,
			ValidateConnection,
			InitializationCommand,
			RunOnceCommand,
			TransactionErrorBehavior,
			JoinStatementNotices,
			ForceIPv4,
		}

		#endregion
	}
}
