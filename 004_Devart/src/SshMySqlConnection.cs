/*
 * Carries the byte stream of a database connection through an SSH tunnel. Connect turns the stored
 * SSH settings into a ConnectionSettings, logs in to the SSH server through SshClientFactory,
 * opens a direct TCP/IP channel to the target host and port, and waits until the channel reports
 * ready. After that, the inherited buffered reader and writer reach the channel only through
 * ReadRaw and WriteRaw, and OnClose releases it. All settings are plain fields filled through the
 * accessor methods before Connect; only the timeout is also passed to a channel that is already
 * open.
 */
using System;
using System.Collections;
using System.Threading;
using Devart.Common;
using Devart.Security;

internal class SshMySqlConnection : BufferedVio
{
  /// <summary>
  /// _host and _port name the server reached through the tunnel from the SSH server, not the SSH
  /// server itself.
  /// </summary>
  private string _host;
  private int _port;
  private string _sshHost;
  private int _sshPort;
  private string _privateKeyUrl;
  private string _sshUser;
  private string _sshPassword;
  private string _ciphers;
  private string _certificateUrl;
  private string _keyPassphrase;
  private AuthenticationMode _authentication;
  private bool _compression;
  /// <summary>
  /// _transport is null before Connect and after OnClose; ReadRaw then returns 0 and WriteRaw
  /// writes nothing.
  /// </summary>
  private SshTransport _transport;
  private int _timeout;
  private ProxyConfig _keyboardInteractivePrompt;
  private ConnectionKind _hostKeyConfirmation;
  private int _keepAliveInterval;
  private string _hostKey;
  private bool _strictHostKeyChecking;
  internal const int BufferSize = 131072;

  /// <summary>
  /// The SSH endpoint starts as localhost on SshClient.DefaultPort with password authentication
  /// until the setters change it.
  /// </summary>
  public SshMySqlConnection(string aHost, int aPort)
  {
    _host = aHost;
    _port = aPort;
    _sshHost = "localhost";
    _sshPort = SshClient.DefaultPort;
    _authentication = AuthenticationMode.Password;
  }

  public override int GetTimeout()
  {
    return _timeout;
  }

  /// <summary>
  /// Only a changed value is stored, and it goes straight to the channel when one is open, so a
  /// timeout set after Connect still reaches it.
  /// </summary>
  public override void SetTimeout(int value)
  {
    if (_timeout != value)
    {
      _timeout = value;
      if (_transport != null)
        _transport.d(value);
    }
  }

  protected override void Connect()
  {
    // An SSH port of 0 falls back to SshClient.DefaultPort.
    _sshPort = _sshPort != 0 ? _sshPort : SshClient.DefaultPort;
    CipherAlgorithm[] ciphers = ParseCiphers(_ciphers);

    string certificatePath, keyPath;
    StorageType certificateStorage;
    // An empty certificate or key URL yields StorageType.None with an empty path. A URL with an
    // unknown scheme fails here, before any network call.
    ParseKeyUrl(_certificateUrl, out certificateStorage, out certificatePath);
    StorageType keyStorage;
    ParseKeyUrl(_privateKeyUrl, out keyStorage, out keyPath);

    ConnectionSettings settings = new ConnectionSettings(_keyboardInteractivePrompt, _hostKeyConfirmation, _sshHost, _sshPort, _sshUser, _sshPassword, ciphers, certificatePath, _keyPassphrase, _authentication, certificateStorage, keyPath, _compression, keyStorage, _keepAliveInterval, _hostKey, _strictHostKeyChecking);

    // timeoutDetails names the stage in progress, so a timeout during the SSH login can be told
    // apart from one while opening the channel; it is cleared only after both succeed.
    timeoutDetails = "ConnectoToSSHServer";
    SshClient client = SshClientFactory.Connect(settings);
    timeoutDetails = "ConnectoToMySqlServer";
    _transport = client.OpenDirectTcpIp(_host, _port);
    _transport.d(_timeout);

    // The wait counts down in 50 ms sleeps until the channel reports ready. With _timeout 120,
    // remaining goes 121, 71, 21, -29, so there are at most three sleeps. With _timeout 0,
    // remaining is reset to 50 on each pass, so the loop waits with no limit.
    int remaining = _timeout + 1;
    while (!_transport.e() && remaining > 0)
    {
      Thread.Sleep(50);
      if (_timeout == 0)
        remaining = 50;
      else
        remaining -= 50;
    }
    // A channel that is still not ready when the countdown ends fails the connect.
    if (!_transport.e())
      throw new Exception("Connection timeout expired.");

    // The SSH password is cleared once the tunnel is up, so a later Connect on this object sends a
    // null password unless SetSshPassword is called again.
    _sshPassword = null;
    timeoutDetails = string.Empty;
  }

  protected override void OnClose()
  {
    // Releasing the channel and nulling the field makes later reads return 0 and later writes do
    // nothing.
    if (_transport != null)
      _transport.d();
    _transport = null;
  }

  protected override int ReadRaw(byte[] buffer, int offset, int count)
  {
    if (_transport == null)
      return 0;

    try
    {
      return _transport.d(buffer, offset, count);
    }
    catch (Exception e)
    {
      // Only a socket TimedOut error becomes a TimeoutException with the resource text, keeping
      // the original as the inner exception; other failures are rethrown.
      if (IsTimeoutException(e))
        throw new TimeoutException(PgSqlResources.GetString("Timeout_Exception"), e);
      throw e;
    }
  }

  protected override bool IsTimeoutException(Exception e)
  {
    return e is System.Net.Sockets.SocketException && ((System.Net.Sockets.SocketException)e).SocketErrorCode == System.Net.Sockets.SocketError.TimedOut;
  }

  protected override void WriteRaw(byte[] buffer, int offset, int count)
  {
    // Each write is tried up to three times with 10 ms between tries. A success breaks out of the
    // loop, and the third failure is rethrown. With no channel the data is dropped without error.
    int attempts = 3;
    int retryDelay = 10;
    if (_transport != null)
    {
      for (int i = 0; i < attempts; i++)
      {
        try
        {
          _transport.e(buffer, offset, count);
        }
        catch
        {
          if (i == attempts - 1)
            throw;
          Thread.Sleep(retryDelay);
          continue;
        }
        break;
      }
    }
  }

  private CipherAlgorithm[] ParseCiphers(string ciphers)
  {
    // A null or empty list enables every CipherAlgorithm value.
    if (Utils.IsEmpty(ciphers))
      return (CipherAlgorithm[])Enum.GetValues(typeof(CipherAlgorithm));

    // Items separated by ':' apply from left to right, so order matters. "ALL:-Blowfish" gives
    // every cipher but Blowfish, while "-Blowfish:ALL" removes nothing and then adds all. A plain
    // or '+' item is added once; a '-' item removes it.
    string[] items = ciphers.Split(new char[] { ':' });
    ArrayList result = new ArrayList();
    for (int i = 0; i < items.Length; i++)
    {
      if (items[i] == "ALL")
        result.AddRange(Enum.GetValues(typeof(CipherAlgorithm)));
      else if (items[i][0] == '-')
        result.Remove(ParseCipher(items[i]));
      else if (!result.Contains(ParseCipher(items[i])))
        result.Add(ParseCipher(items[i]));
    }
    return (CipherAlgorithm[])result.ToArray(typeof(CipherAlgorithm));
  }

  private CipherAlgorithm ParseCipher(string name)
  {
    // One leading '+' or '-' is stripped. Names match case-sensitively: "AES" means 256-bit CBC,
    // and "3DES" is the same as "3DES(168)". An unknown name throws CipherNotSupportedException.
    if (name.StartsWith("+") || name.StartsWith("-"))
      name = name.Substring(1);

    switch (name)
    {
      case "3DES":
      case "3DES(168)":
        return CipherAlgorithm.tripledes_cbc;
      case "AES(128)":
        return CipherAlgorithm.aes128_cbc;
      case "AES(128)-CTR":
        return CipherAlgorithm.aes128_ctr;
      case "AES(192)":
        return CipherAlgorithm.aes192_cbc;
      case "AES(192)-CTR":
        return CipherAlgorithm.aes192_ctr;
      case "AES":
      case "AES(256)":
        return CipherAlgorithm.aes256_cbc;
      case "AES-CTR":
      case "AES(256)-CTR":
        return CipherAlgorithm.aes256_ctr;
      case "Blowfish":
        return CipherAlgorithm.blowfish_cbc;
      default:
        throw new CipherNotSupportedException(string.Format("'{0}' algorithm are not supported.", name));
    }
  }

  private void ParseKeyUrl(string url, out StorageType type, out string path)
  {
    if (string.IsNullOrEmpty(url))
    {
      type = StorageType.None;
      path = "";
      return;
    }
    if (url.StartsWith("file://"))
    {
      type = StorageType.File;
      path = url.Substring(7);
      return;
    }
    if (url.StartsWith("resource://"))
    {
      type = StorageType.Resource;
      path = url.Substring(11);
      return;
    }
    if (url.StartsWith("storage://"))
    {
      type = StorageType.WinStorage;
      path = url.Substring(10);
      return;
    }
    if (url.StartsWith("binary://"))
    {
      type = StorageType.Binary;
      // A binary URL carries the key text itself, with CRLF line ends turned into LF.
      path = url.Substring(9).Replace("\r\n", "\n");
      return;
    }
    if (url.StartsWith("memory://"))
    {
      type = StorageType.Memory;
      path = url.Substring(9);
      return;
    }
    // Any other scheme is rejected; a string without "://" is taken as a plain file path.
    if (url.IndexOf("://") > -1)
      throw new Exception("Unknown format of key URL string.");

    type = StorageType.File;
    path = url;
  }

  #region AutoGen properties

  /// <summary>
  /// The accessors only store values. Nothing is checked until Connect reads them, and some
  /// settings (password, ciphers, passphrase, host key, strict checking) can be set but not read
  /// back.
  /// </summary>
  public string GetSshHost()
  {
    return _sshHost;
  }

  public void SetSshHost(string value)
  {
    _sshHost = value;
  }

  public int GetSshPort()
  {
    return _sshPort;
  }

  public void SetSshPort(int value)
  {
    _sshPort = value;
  }

  public string GetSshUser()
  {
    return _sshUser;
  }

  public void SetSshUser(string value)
  {
    _sshUser = value;
  }

  public void SetSshPassword(string value)
  {
    _sshPassword = value;
  }

  public void SetCiphers(string value)
  {
    _ciphers = value;
  }

  public string GetCertificateUrl()
  {
    return _certificateUrl;
  }

  public void SetCertificateUrl(string value)
  {
    _certificateUrl = value;
  }

  public void SetKeyPassphrase(string value)
  {
    _keyPassphrase = value;
  }

  public AuthenticationMode GetAuthentication()
  {
    return _authentication;
  }

  public void SetAuthentication(AuthenticationMode value)
  {
    _authentication = value;
  }

  public ProxyConfig GetKeyboardInteractivePrompt()
  {
    return _keyboardInteractivePrompt;
  }

  public void SetKeyboardInteractivePrompt(ProxyConfig value)
  {
    _keyboardInteractivePrompt = value;
  }

  public ConnectionKind GetHostKeyConfirmation()
  {
    return _hostKeyConfirmation;
  }

  public void SetHostKeyConfirmation(ConnectionKind value)
  {
    _hostKeyConfirmation = value;
  }

  public string GetPrivateKeyUrl()
  {
    return _privateKeyUrl;
  }

  public void SetPrivateKeyUrl(string value)
  {
    _privateKeyUrl = value;
  }

  public bool IsCompressionEnabled()
  {
    return _compression;
  }

  public void SetCompression(bool value)
  {
    _compression = value;
  }

  public int GetKeepAliveInterval()
  {
    return _keepAliveInterval;
  }

  public void SetKeepAliveInterval(int value)
  {
    _keepAliveInterval = value;
  }

  public void SetHostKey(string value)
  {
    _hostKey = value;
  }

  public void SetStrictHostKeyChecking(bool value)
  {
    _strictHostKeyChecking = value;
  }

  #endregion AutoGen properties
}
