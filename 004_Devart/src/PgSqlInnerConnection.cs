/*
 * Opens and manages one PostgreSQL wire-protocol session for a PgSqlConnection, and exposes server
 * facts gathered at connect time. InitializeConnection builds the protocol 3.0 handler and
 * connects through optional SSL, SSH and proxy settings. InitSession then reads the server version
 * and, depending on it, integer_datetimes, bytea_output and the geometry/geography type OIDs, and
 * sends datestyle and client_encoding. The answers are cached in fields that readers and commands
 * read through properties. OnOpened reconnects a disconnected session and applies search_path and
 * application_name on each open. LargeObjectFunctions resolves the large-object function OIDs once
 * and calls them by OID through CallFunction.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Devart.Common;
using Devart.Data.PostgreSql;
using Devart.DbForge.Data;

internal sealed class PgSqlInnerConnection : ConnectionBaseImpl
{
    /// <summary>
    /// Bit tested against Options.Protocol. For example, an option value of 3 (binary 11) has this
    /// bit set and selects the 3.0 handler, while a value of 1 does not and is rejected.
    /// </summary>
    private const int ProtocolVersion3Flag = 2;

    private string serverVersion;
    private bool integerDatetimes;
    private bool byteaOutputHex;
    /// <summary>
    /// Holds -1 when the geometry type was not found or the lookup failed. Servers for which
    /// InitSession skips the lookup leave it at 0.
    /// </summary>
    private int geometryOid;
    private int geographyOid;
    /// <summary>
    /// Created lazily by the LargeObjects property, so the catalog lookup runs only when large
    /// objects are first used.
    /// </summary>
    private LargeObjectFunctions largeObjects;
    private PgSqlProtocol protocol;
    private bool isRedshift;
    private bool isDenodo;
    private bool isVertica;

    /// <summary>
    /// Connects first, then initializes the session. If initialization throws, the protocol is
    /// terminated before the original exception is rethrown.
    /// </summary>
    public PgSqlInnerConnection(PgSqlConnectionOptions connectionString, PgSqlConnection connection)
    {
        connectionOptions = connectionString;
        InitializeConnection(connection);

        try
        {
            InitSession();
        }
        catch
        {
            // Errors from Terminate are swallowed so that the caller sees the InitSession failure
            // rather than a cleanup error.
            try { Protocol.Terminate(); }
            catch { }
            throw;
        }
    }

    /// <summary>
    /// A graceful Terminate is sent only on explicit disposal, and its errors are ignored. The
    /// transport is closed in every case, including finalization and a failed Terminate.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing)
            {
                Terminate();
            }
        }
        catch
        {
        }
        finally
        {
            if (Session != null)
            {
                Session.Close();
            }
        }
    }

    /// <summary>
    /// Picks the protocol handler, wires the outer connection's SSH prompt callbacks, chooses the
    /// string encoding and connects. Socket, VIO, cipher and provider exceptions come out as
    /// PgSqlException with SQLSTATE 08006.
    /// </summary>
    public void InitializeConnection(PgSqlConnection connection)
    {
        global::Support.LevelFilter.Notify(1);
        Options.ToDisplayString(true);

        try
        {
            if (((int)Options.Protocol & ProtocolVersion3Flag) != 0)
            {
                protocol = new ProtocolVersion3Handler(this);
            }
            else
            {
                // Protocol 2.0 (servers before 7.4) is not supported by this build.
                throw new NotSupportedException("Protocol version 2.0 is not supported.");
            }

            if (connection != null)
            {
                // Callbacks are attached only when an outer connection exists, because they route
                // to its OnAuthenticationPrompt and OnSshHostKeyConfirmation handlers.
                protocol.SetSshPromptCallback(new ProxyConfig(connection.OnAuthenticationPrompt));
                protocol.SetSshHostKeyCallback(new ConnectionKind(connection.OnSshHostKeyConfirmation));
            }

            Encoding encoding = null;
            // The Unicode option, or a CharacterSet of UTF8 or UNICODE in any case, gives UTF-8.
            // Every other setting, an empty one included, uses EncodingHelper.DefaultEncoding.
            // ApplySessionSettings repeats this choice after login.
            if (Options.Unicode || string.Equals(Options.CharacterSet, "UTF8", StringComparison.InvariantCultureIgnoreCase) ||
                string.Equals(Options.CharacterSet, "UNICODE", StringComparison.InvariantCultureIgnoreCase))
            {
                encoding = Encoding.UTF8;

            }
            else
            {
                encoding = EncodingHelper.DefaultEncoding();
            }

            protocol.Connect(
                Options.Host,
                Options.Port,
                Options.ConnectionTimeout,
                Options.Database,
                Options.UserId,
                Options.Password,
                Options.IntegratedSecurity,
                GetSslOptions(),
                GetSshOptions(),
                GetProxyOptions(),
                Options.KeepAlive,
                Options.ForceIPv4,
                encoding);
        }
        catch (Exception e)
        {
            // The checks compare exact types, so subclasses of these exceptions are rethrown
            // unchanged.
            if (e.GetType() == typeof(SocketException) || e.GetType() == typeof(VioConnectException) || e.GetType() == typeof(CipherNotSupportedException) || e.GetType() == typeof(ProviderException))
            {
                // For VIO failures the inner exception carries the useful message, so that
                // exception is wrapped instead.
                if (e is VioConnectException)
                    e = e.InnerException;
                e = new PgSqlException(Severity.Error, "08006", e.Message, "CONNECTION FAILURE", e.HelpLink, 0, e.StackTrace, e.Source, 0, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                throw e;
            }
            else
                throw;
        }
    }

    /// <summary>
    /// Tracing surrounds the termination. A restricted session, one with no transport or a
    /// disconnected one, skips the protocol Terminate but is still traced. A failure is wrapped,
    /// and then the after-event trace is not raised.
    /// </summary>
    internal void Terminate()
    {
        PgSqlMonitor.TraceDisconnect(MonitorTracePoint.BeforeEvent, internalConnection);
        if (!IsRestricted())
        {
            try
            {
                Protocol.Terminate();
            }
            catch (Exception e)
            {
                throw new PgSqlException("Terminate Connection error.", e);
            }
        }
        PgSqlMonitor.TraceDisconnect(MonitorTracePoint.AfterEvent, internalConnection);
    }

    /// <summary>
    /// Returns false when there is no protocol. When the state check fails, the internals are also
    /// closed, so callers must not reuse this instance afterwards.
    /// </summary>
    public bool CheckAlive()
    {
        if (Protocol != null)
            if (Protocol.SynchronizeState(true))
                return true;
            else
            {
                this.CloseInternals();
                return false;
            }
        return false;
    }

    /// <summary>
    /// Unlike CheckAlive, this leaves the connection untouched when the check fails.
    /// </summary>
    public bool Ping()
    {
        return Protocol.SynchronizeState(true);
    }

    /// <summary>
    /// Returns a reader whose first batch is already loaded, so the caller only calls Read. Tracing
    /// needs the outer connection, because GetConnection throws without one.
    /// </summary>
    private PgSqlDataReader ExecuteReader(Command command)
    {
        if (InternalConnection != null)
            PgSqlMonitor.TraceExecute(MonitorTracePoint.BeforeEvent, new PgSqlCommand(command.GetCommandText(), GetConnection()), command.GetCommandText(), -1);

        PgSqlDataReader reader = new PgSqlDataReader(this, command);
        reader.LoadFirstBatch();

        if (InternalConnection != null)
            PgSqlMonitor.TraceExecute(MonitorTracePoint.AfterEvent, new PgSqlCommand(command.GetCommandText(), GetConnection()), command.GetCommandText(), -1);

        return reader;
    }

    /// <summary>
    /// Builds a connection-failure error (SQLSTATE 08006). The context and the failing SQL go into
    /// their own fields of the exception.
    /// </summary>
    private static PgSqlException CreateConnectionFailure(string context, string sql)
    {
        return new PgSqlException(Severity.Error, "08006", "CONNECTION FAILURE", string.Empty, string.Empty, 0, string.Empty, string.Empty, 0, context, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, sql);
    }

    /// <summary>
    /// An empty result is treated as a broken connection and thrown. Every later version-dependent
    /// step relies on serverVersion set here.
    /// </summary>
    private void ReadServerVersion()
    {
        using (Command command = new Command(Protocol, "SELECT version()", true, true))
        {
            PgSqlDataReader reader = ExecuteReader(command);
            if (!reader.Read())
            {
                throw CreateConnectionFailure(string.Empty, "SELECT version()");
            }
            serverVersion = reader.GetString(0);
        }
    }

    /// <summary>
    /// Any failure, including the empty-result exception thrown inside the try, is only traced and
    /// leaves hex output off. The comparison trims and lowercases the value, so " HEX " counts as
    /// hex.
    /// </summary>
    private void GetByteaHexFormat()
    {
        try
        {
            using (Command command = new Command(Protocol, "show bytea_output", true, true))
            {
                PgSqlDataReader reader = ExecuteReader(command);
                if (!reader.Read())
                {
                    throw CreateConnectionFailure("Connect", "show bytea_output");
                }
                byteaOutputHex = reader.GetString(0).Trim().ToLower() == "hex";
            }
        }
        catch (Exception e)
        {
            byteaOutputHex = false;
            PgSqlMonitor.TraceError(e, this);
        }
    }

    /// <summary>
    /// Same pattern as GetByteaHexFormat: only the value "on" enables integer datetimes, and errors
    /// fall back to false without being rethrown.
    /// </summary>
    private void GetIntegerDateTimes()
    {
        try
        {
            using (Command command = new Command(Protocol, "show integer_datetimes", true, true))
            {
                PgSqlDataReader reader = ExecuteReader(command);
                if (!reader.Read())
                {
                    throw CreateConnectionFailure(string.Empty, "show integer_datetimes");
                }
                integerDatetimes = reader.GetString(0).Trim().ToLower() == "on";
            }
        }
        catch (Exception e)
        {
            integerDatetimes = false;
            PgSqlMonitor.TraceError(e, this);
        }
    }

    /// <summary>
    /// One row comes back only when a type named geometry exists, and the geography OID rides along
    /// as a subquery column. So if geometry is missing, both OIDs become -1 even if geography
    /// exists. LIKE without wildcards acts as equality here.
    /// </summary>
    private void GetGeoTypeInfo()
    {
        try
        {
            using (Command command = new Command(Protocol, "SELECT oid, (SELECT oid FROM pg_type WHERE typname like 'geography') as dd " +" FROM pg_type WHERE typname like 'geometry'", true, true))
            {
                PgSqlDataReader reader = ExecuteReader(command);
                if (!reader.Read())
                {
                    geometryOid = geographyOid = -1;
                    return;
                }
                this.geometryOid = reader.IsDBNull(0) ? -1 : reader.GetInt32(0);
                geographyOid = reader.IsDBNull(1) ? -1 : reader.GetInt32(1);
            }
        }
        catch (Exception e)
        {
            this.geometryOid = geographyOid = -1;
            PgSqlMonitor.TraceError(e, this);
        }
    }

    /// <summary>
    /// Returns null when no SSH tunnel is configured, so Connect receives null rather than an empty
    /// option set.
    /// </summary>
    private SshOptions GetSshOptions()
    {
        var instance = new SshOptions(
            this.Options.SshHost,
            this.Options.SshPort,
            this.Options.SshUser,
            this.Options.SshPassword,
            this.Options.SshCipherList,
            this.Options.SshPrivateKey,
            this.Options.SshPassphrase,
            this.Options.SshAuthenticationType,
            this.Options.SshHostKey,
            this.Options.SshStrictHostKeyChecking);

        if (!instance.IsConfigured())
            return null;

        return instance;
    }

    /// <summary>
    /// Unlike SSH and proxy settings, SSL options are always passed, and SslMode decides how they
    /// are used.
    /// </summary>
    private SslOptions GetSslOptions()
    {
        return new SslOptions(
            this.Options.SslCipherList,
            this.Options.SslCaCert,
            this.Options.SslCert,
            this.Options.SslKey,
            this.Options.SslMode,
            this.Options.SslTlsProtocol,
            this.Options.SslOld
        );
    }

    /// <summary>
    /// Returns null when no proxy property needs serializing, so Connect goes direct.
    /// </summary>
    private ProxyOptions GetProxyOptions()
    {
        ProxyOptions options = new ProxyOptions(this.Options.ProxyHost, this.Options.ProxyPort, this.Options.ProxyUser, this.Options.ProxyPassword);
        if (!options.ShouldSerialize())
            return null;
        return options;
    }

    /// <summary>
    /// Runs only when Schema is not empty. Each comma-separated element is unquoted and then
    /// requoted as needed, so the value "a,b" becomes "SET search_path TO a,b;". Errors propagate
    /// from Execute.
    /// </summary>
    private void SetSearchPath()
    {
        if (Options.Schema != string.Empty)
        {
            string[] elements = Options.Schema.Split(new char[]{','});

            for (int i = 0; i < elements.Length; i++)
                elements[i] = PgSqlUtils.QuoteIfNeed(PgSqlUtils.UnQuoteName(elements[i]));
            using (Command command = new Command(Protocol, "SET search_path TO " + String.Join(",", elements) + ";", true, true))
            {
                Execute(command);
            }
        }
    }

    private void SetApplicationName()
    {
        // Applied only from server version 9.00, where application_name exists. The string
        // comparison works as a version test because the normalized version and "09.00" share a
        // zero-padded format.
        if (!Utils.IsEmpty(Options.ApplicationName) && ServerVersionNormalized.CompareTo("09.00") >= 0)
        {
            // Single quotes are doubled for the SQL literal, so app's becomes 'app''s'.
            using (Command command = new Command(Protocol, "SET APPLICATION_NAME='" + Options.ApplicationName.Replace("'", "''") + "';", true, true))
            {
                Execute(command);
            }
        }
    }

    private void Execute(Command command)
    {
        Execute(command, true);
    }

    /// <summary>
    /// Traces before and after running the command through Open. Without an outer connection,
    /// tracing falls back to the internalConnection field. Unlike the Get* probes, errors are
    /// traced and then rethrown. The needSafe flag is only handed to GetConnection.
    /// </summary>
    private void Execute(Command command, bool needSafe)
    {
        try
        {
            if (InternalConnection != null)
                PgSqlMonitor.TraceExecute(MonitorTracePoint.BeforeEvent, new PgSqlCommand(command.GetCommandText(), GetConnection(needSafe)), command.GetCommandText(), -1);
            else
                PgSqlMonitor.TraceExecute(MonitorTracePoint.BeforeEvent, new PgSqlCommand(command.GetCommandText(), this.internalConnection as PgSqlConnection), command.GetCommandText(), -1);


            command.Open();

            if (InternalConnection != null)
                PgSqlMonitor.TraceExecute(MonitorTracePoint.AfterEvent, new PgSqlCommand(command.GetCommandText(), GetConnection(needSafe)), command.GetCommandText(), -1);
            else
                PgSqlMonitor.TraceExecute(MonitorTracePoint.AfterEvent, new PgSqlCommand(command.GetCommandText(), this.internalConnection as PgSqlConnection), command.GetCommandText(), -1);

        }
        catch (Exception e)
        {
            PgSqlMonitor.TraceError(e, this);
            throw;
        }
    }

    /// <summary>
    /// Sends datestyle and client_encoding in one batch, then tells the transport which encoding to
    /// use for strings. A sample batch is "SET datestyle=ISO ; SET client_encoding='UTF8'".
    /// </summary>
    internal void ApplySessionSettings()
    {
        PgSqlTransport session = Session;
        string sql = "SET datestyle=ISO";
        string clientEncoding = null;

        Encoding encoding = null;

        if (Options.Unicode)
        {
            // Version 08.01 and later get 'UTF8', while older servers get the 'UNICODE' spelling.
            // Both map to Encoding.UTF8 on the client.
            if (ServerVersionNormalized.CompareTo("08.01") >= 0)
            {
                clientEncoding = "SET client_encoding='UTF8'";
            }
            else
            {
                clientEncoding = "SET client_encoding='UNICODE'";
            }
            encoding = Encoding.UTF8;
        }
        else if (Options.CharacterSet != string.Empty)
        {
            // Any other CharacterSet is sent to the server as given, with quotes doubled. The
            // client side still uses UTF-8 only for UTF8/UNICODE and the default encoding
            // otherwise.
            clientEncoding = string.Format("SET client_encoding='{0}'", Options.CharacterSet.Replace("'", "''"));
            if (Options.CharacterSet.ToUpper() == "UTF8" || Options.CharacterSet.ToUpper() == "UNICODE")
                encoding = Encoding.UTF8;
            else
                encoding = EncodingHelper.DefaultEncoding();
        }
        else
            encoding = EncodingHelper.DefaultEncoding();

        if (clientEncoding != null)
            sql = sql + " ; " + clientEncoding;

        using (Command command = new Command(Protocol, sql, true, true))
        {
            Execute(command);
        }

        // Set after Execute, so the SET statements themselves go out in the encoding chosen during
        // InitializeConnection.
        session.SetStringEncoding(encoding);
    }

    internal int CallFunction(int functionOid, byte[][] parameters, int[] offsets, int[] lengths, byte[] result, int resultOffset)
    {
        return this.Protocol.CallFunction(functionOid, parameters, offsets, lengths, result, resultOffset);
    }

    /// <summary>
    /// args[0] is the function OID and every later int is one 4-byte argument, so at least the OID
    /// must be given. Each int is sent in network (big-endian) order: 5 becomes 00 00 00 05. The
    /// 4-byte reply is swapped back the same way.
    /// </summary>
    internal int CallFunctionPacked(params int[] args)
    {
        byte[][] parameters = new byte[args.Length - 1][];
        for (int i = 1; i < args.Length; i++)
            parameters[i - 1] = BitConverter.GetBytes(IPAddress.NetworkToHostOrder(args[i]));
        byte[] result = new byte[4];
        CallFunction(args[0], parameters, null, null, result, 0);
        return IPAddress.HostToNetworkOrder(BitConverter.ToInt32(result, 0));
    }

    private void CreateLargeObjects()
    {
        largeObjects = new LargeObjectFunctions(this);
    }

    /// <summary>
    /// Does nothing when no protocol exists. Otherwise the cancel request goes to the protocol
    /// handler.
    /// </summary>
    public void CancelCommand()
    {
        if (this.Protocol == null)
            return;
        this.Protocol.Cancel();
    }

    private PgSqlConnection GetConnection()
    {
        return GetConnection(true);
    }

    /// <summary>
    /// Throws when this inner connection has no outer PgSqlConnection attached.
    /// </summary>
    private PgSqlConnection GetConnection(bool needSafe)
    {
        PgSqlConnection result = (PgSqlConnection)base.InternalConnection;
        if (result == null)
            throw new InvalidOperationException(PgSqlResources.GetString("InternalConnectionWithoutProxy"));
        return result;
    }

    /// <summary>
    /// Retries are tied to the Enlist option.
    /// </summary>
    protected override bool ShouldRetry
    {
        get { return this.Options.Enlist; }
    }

    /// <summary>
    /// A restricted session, one with no transport or a disconnected one, is reconnected and
    /// reinitialized before the base open logic runs. search_path and application_name are applied
    /// here, on every open, not in the constructor.
    /// </summary>
    protected override void OnOpened()
    {
        if (IsRestricted())
        {
            InitializeConnection(InternalConnection as PgSqlConnection);
            InitSession();

        }
        base.OnOpened();

        SetSearchPath();
        SetApplicationName();

        Options.ToDisplayString(true);
    }

    /// <summary>
    /// Order matters. The version is read first because variant detection and every version
    /// comparison depend on it. Detection stops at the first match, so at most one of the three
    /// variant flags is set. SetInitialized comes last, after the encoding and type probes have
    /// finished.
    /// </summary>
    internal void InitSession()
    {
        ReadServerVersion();
        isRedshift = !string.IsNullOrEmpty(serverVersion) && serverVersion.IndexOf("Redshift", StringComparison.InvariantCultureIgnoreCase) != -1;
        if (!isRedshift)
            isDenodo = !string.IsNullOrEmpty(serverVersion) && serverVersion.IndexOf("Denodo", StringComparison.InvariantCultureIgnoreCase) != -1;
        if (!isRedshift && !isDenodo)
            isVertica = !string.IsNullOrEmpty(serverVersion) && serverVersion.IndexOf("Vertica Analytic", StringComparison.InvariantCultureIgnoreCase) != -1;

        // For two of the variants integer datetimes are assumed, not queried. Others are queried
        // unless the protocol reports 2.0.
        if (isRedshift || isVertica)
            integerDatetimes = true;
        else if (ProtocolVersion != ProtocolVersion.Ver20)
            GetIntegerDateTimes();

        // bytea_output exists from 9.00, so older servers keep hex off. One variant skips the
        // probe.
        if (ServerVersionNormalized.CompareTo("09.00") >= 0 && !isVertica)
            GetByteaHexFormat();

        ApplySessionSettings();
        // The geometry/geography lookup runs only for servers outside the three detected variants,
        // which leaves both OIDs at 0 for those servers.
        if (!isRedshift && !isDenodo && !isVertica)
            GetGeoTypeInfo();
        Session.SetInitialized(true);
    }

    public override DbTransaction BeginTransaction(System.Data.IsolationLevel isolevel)
    {
        return new PgSqlTransaction(GetConnection(), isolevel);
    }

    protected override void OnClosing()
    {
        base.OnClosing();
    }

    protected override void OnReset()
    {
    }

    protected override void OnEventRaised(object context)
    {
    }

    public void RaiseInfoMessage(PgSqlErrorCollection errors)
    {
        PgSqlConnection connection = (PgSqlConnection)InternalConnection;
        if (connection != null)
            connection.OnInfoMessage(errors);
    }

    public void RaiseNotification(int processId, String channel, String payload)
    {
        PgSqlConnection connection = (PgSqlConnection)InternalConnection;
        if (connection != null)
            connection.OnNotification(processId, channel, payload);
    }

    /// <summary>
    /// Only a PgSqlException that PgSqlUtils judges fatal closes the internals and raises the close
    /// event. The true result tells the caller that the connection is gone.
    /// </summary>
    internal bool HandleFatalError(Exception ex)
    {
        PgSqlException pgex = ex as PgSqlException;
        if (pgex != null && PgSqlUtils.IsFatalError(pgex))
        {
            CloseInternals();
            base.RaiseCloseConnection();
            return true;
        }
        return false;
    }

    public PgSqlProtocol Protocol
    {
        get { return protocol; }
    }

    public bool IsOpen
    {
        // Open means the protocol exists and is either Ready or Active, so any other protocol
        // state reads as not open.
        get { return protocol != null && (protocol.State() == MessageType.Ready || protocol.State() == MessageType.Active); }
    }

    public ProtocolVersion ProtocolVersion
    {
        get { return Protocol.GetProtocolVersion(); }
    }

    private bool IsRestricted()
    {
        // True when there is no transport or it reports being disconnected. Terminate and OnOpened
        // branch on this.
        return Session == null || Session.Disconnected == true;
    }

    public PgSqlTransport Session
    {
        get
        {
            if (Protocol == null)
                return null;
            return Protocol.GetTransport();
        }
    }

    public override string ServerVersion
    {
        get { return serverVersion; }
    }

    /// <summary>
    /// Encoding does not overload ==, so this compares references and matches the Encoding.UTF8
    /// instance that ApplySessionSettings sets. Otherwise it reports the configured CharacterSet,
    /// which may be empty.
    /// </summary>
    public string ClientEncodingName
    {
        get
        {
            if (Session != null && Session.StringEncoding == Encoding.UTF8)
                return "UTF8";
            else
                return Options.CharacterSet;
        }
    }

    internal bool IntegerDatetimes
    {
        get { return integerDatetimes; }
    }

    internal bool ByteaOutputHex
    {
        get { return byteaOutputHex; }
    }

    internal int GeometryOid
    {
        get { return this.geometryOid; }
    }

    internal int GeographyOid
    {
        get { return geographyOid; }
    }

    internal LargeObjectFunctions LargeObjects
    {
        get
        {
            if (largeObjects == null)
                CreateLargeObjects();
            return largeObjects;
        }
    }

    public override string ServerVersionNormalized
    {
        get { return PgSqlUtils.NormalizeServerVersion(serverVersion); }
    }

    /// <summary>
    /// Always reports Open, whatever the protocol state. IsOpen gives the live check.
    /// </summary>
    public override ConnectionState State
    {
        get { return ConnectionState.Open; }
    }

    public string SearchPath
    {
        get { return Options.Schema; }
    }

    public bool IsRedshift
    {
        get { return isRedshift; }
    }

    public bool IsVertica
    {
        get { return isVertica; }
    }

    /// <summary>
    /// Whether the server describes prepared statements (Redshift-like servers may not).
    /// </summary>
    internal bool SupportDescribeMetadata()
    {
        // All three detected server variants opt out.
        return !isRedshift && !isVertica && !isDenodo;
    }

    /// <summary>
    /// Parameters are sent by position ($n) under protocol 3.0.
    /// </summary>
    internal bool IsPositionalQuery()
    {
        return ProtocolVersion == ProtocolVersion.Ver30;
    }

    /// <summary>
    /// A simple query's rows come in the formats the server describes (text). A prepared
    /// statement's rows come in the formats the driver asks for at Bind (binary for the types it
    /// converts itself).
    /// </summary>
    internal bool GetUseServerFormats()
    {
        // False when there is no protocol or no command in progress.
        Command command = protocol == null ? null : protocol.CurrentCommand();
        return command != null && command.UsesSimpleQuery();
    }

    public PgSqlConnectionOptions Options
    {
        get { return (PgSqlConnectionOptions)base.ConnectionOptions; }
    }
}

/// <summary>
/// Wraps PostgreSQL's server-side large-object functions. Init looks up their OIDs in pg_catalog
/// once, and each method then calls one by OID through the owner connection, passing ints in
/// network byte order.
/// </summary>
internal class LargeObjectFunctions
{
    private PgSqlInnerConnection owner;
    private int pgLoCreat;
    private int pgLoOpen;
    private int pgLoLSeek;
    private int pgLoTell;
    private int pgLoTruncate;
    private int pgLoRead;
    private int pgLoWrite;
    private int pgLoClose;
    private int pgLoUnlink;

    public LargeObjectFunctions(PgSqlInnerConnection owner)
    {
        this.owner = owner;
        Init();
    }

    public int CreateLargeObject()
    {
        // Passes 0 as the single mode argument of lo_creat.
        return owner.CallFunctionPacked(pgLoCreat, 0);
    }

    public int OpenLargeObject(int oID, int mode)
    {
        return owner.CallFunctionPacked(pgLoOpen, oID, mode);
    }

    public int SeekLargeObject(int fd, int offset, int whence)
    {
        return owner.CallFunctionPacked(pgLoLSeek, fd, offset, whence);
    }

    public int TellLargeObject(int fd)
    {
        return owner.CallFunctionPacked(pgLoTell, fd);
    }

    public int TruncateLargeObject(int fd, int size)
    {
        return owner.CallFunctionPacked(pgLoTruncate, fd, size);
    }

    /// <summary>
    /// fd and len go as 4-byte big-endian arguments. The returned bytes are written straight into
    /// buf starting at offset, so buf must have room for len bytes there.
    /// </summary>
    public int ReadLargeObject(int fd, byte[] buf, int offset, int len)
    {
        byte[][] parameters = new byte[2][];
        parameters[0] = BitConverter.GetBytes(IPAddress.NetworkToHostOrder(fd));
        parameters[1] = BitConverter.GetBytes(IPAddress.NetworkToHostOrder(len));
        return owner.CallFunction(pgLoRead, parameters, null, null, buf, offset);
    }

    /// <summary>
    /// Parameter slices: fd's 4 bytes from offset 0, then nbytes of buf from offset. The 4-byte
    /// reply is converted back from network order.
    /// </summary>
    public int WriteLargeObject(int fd, byte[] buf, int offset, int nbytes)
    {
        byte[][] parameters = new byte[2][];
        parameters[0] = BitConverter.GetBytes(IPAddress.NetworkToHostOrder(fd));
        parameters[1] = buf;
        int[] par_offset = new int[] { 0, offset };
        int[] par_length = new int[] { 4, nbytes };
        byte[] result = new byte[4];
        owner.CallFunction(pgLoWrite, parameters, par_offset, par_length, result, 0);
        return IPAddress.HostToNetworkOrder(BitConverter.ToInt32(result, 0));
    }

    public void CloseLargeObject(int fd)
    {
        owner.CallFunctionPacked(pgLoClose, fd);
    }

    public void UnlinkLargeObject(int oID)
    {
        owner.CallFunctionPacked(pgLoUnlink, oID);
    }

    /// <summary>
    /// Only functions in the pg_catalog schema are matched. A function the query does not return
    /// keeps OID 0 in its field.
    /// </summary>
    private void Init()
    {
        String sql = @"SELECT proname, oid FROM pg_catalog.pg_proc WHERE 
        proname IN ('lo_open', 'lo_close', 'lo_creat', 'lo_unlink',
        'lo_lseek', 'lo_tell', 'loread', 'lowrite', 'lo_truncate') AND pronamespace = (
        SELECT oid FROM pg_catalog.pg_namespace WHERE nspname = 'pg_catalog')";
        using (Command command = new Command(owner.Protocol, sql, true, true))
        {
            PgSqlDataReader reader = new PgSqlDataReader(owner, command);
            reader.LoadFirstBatch();
            while (reader.Read())
            {
                switch (reader.GetString(0))
                {
                    case "lo_creat":
                        pgLoCreat = reader.GetInt32(1);
                        break;
                    case "lo_open":
                        pgLoOpen = reader.GetInt32(1);
                        break;
                    case "lo_lseek":
                        pgLoLSeek = reader.GetInt32(1);
                        break;
                    case "lo_tell":
                        pgLoTell = reader.GetInt32(1);
                        break;
                    case "lo_truncate":
                        pgLoTruncate = reader.GetInt32(1);
                        break;
                    case "lowrite":
                        pgLoWrite = reader.GetInt32(1);
                        break;
                    case "loread":
                        pgLoRead = reader.GetInt32(1);
                        break;
                    case "lo_close":
                        pgLoClose = reader.GetInt32(1);
                        break;
                    case "lo_unlink":
                        pgLoUnlink = reader.GetInt32(1);
                        break;
                }
            }
        }
    }
}
