/*
 * Adds TLS to an existing Vio connection. SslProvider takes the owner's stream and wraps it in an
 * SslStream; once SetSecured(true) runs the client handshake, all reads and writes of the buffered
 * base go through the encrypted stream. Before that, CA certificates, a client certificate with
 * its RSA private key and the allowed TLS versions are loaded from storage URLs, which
 * ParseStorageUrl sorts into file, Windows store, resource, inline PEM text or memory.
 * SecureProviderBase holds the owner and the secured flag, and CreateProvider returns an
 * SslProvider whatever its last argument is. The nested CertificateLoader reads PEM blocks, store
 * entries and assembly resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Devart.Common;
using Devart.Security;

#region Tcp Connection

internal class SslProvider : SecureProviderBase
{
  /// <summary>
  /// _caCerts holds the extra trust anchors for ValidateServerCertificate; when it is null or
  /// empty, only chains the system already trusts pass.
  /// </summary>
  private X509Certificate2[] _caCerts;
  private X509Certificate2 _clientCert;
  private string _host;
  private SslStream _sslStream;
  /// <summary>
  /// InnerStream is the owner's stream until the handshake succeeds and the SslStream after it; the
  /// base class's ReadRaw and WriteRaw use whichever it holds.
  /// </summary>
  protected Stream InnerStream;
  private SslProtocols _sslProtocol = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12; // PostgreSQL 14+ refuses TLS 1.0/1.1

  /// <summary>
  /// On a buffered owner, buffering is switched off and its timeout moves to this provider. The
  /// timeout is read before the owner's own is set to 0.
  /// </summary>
  public SslProvider(Vio owner, string host)
  {
    Owner = owner;
    _host = host;
    BufferedVio bufferedOwner = owner as BufferedVio;
    if (bufferedOwner != null)
    {
      bufferedOwner.SetBuffered(false);
      SetTimeout(bufferedOwner.GetTimeout());
      bufferedOwner.SetTimeout(0);
    }
  }

  protected override Stream GetStream()
  {
    return InnerStream;
  }

  /// <summary>
  /// The file and binary sources are PEM and may give several CA certificates; store, resource and
  /// memory give one, and None clears the set. Every failure, including an unsupported type,
  /// surfaces as a ProviderException with ClientSSLConfigurationError.
  /// </summary>
  public override void LoadCaCertificate(string storage)
  {
    string path;
    StorageType type;
    ParseStorageUrl(storage, out type, out path);
    try
    {
      switch (type)
      {
        case StorageType.File:
          _caCerts = CertificateLoader.LoadCertificatesFromFile(path);
          break;
        case StorageType.WinStorage:
          _caCerts = new X509Certificate2[] { CertificateLoader.FindCertificateInStore(path) };
          break;
        case StorageType.Resource:
          _caCerts = new X509Certificate2[] { CertificateLoader.LoadCertificateFromResource(path) };
          break;
        case StorageType.Binary:
          // For the binary type, the URL text itself is the PEM data.
          _caCerts = CertificateLoader.ParsePemCertificates(Encoding.ASCII.GetBytes(path));
          break;
        case StorageType.Memory:
          _caCerts = new X509Certificate2[] { new X509Certificate2(KeyStorage.CertificateStorage.GetCaCertificate(path).RawData) };
          break;
        case StorageType.None:
          _caCerts = null;
          break;
        default:
          throw new ArgumentException(String.Format("Storage type {0} is not supported.", type));
      }
    }
    catch (Exception e)
    {
      throw new ProviderException(e, ErrorCode.ClientSSLConfigurationError, "Cannot load CA certificate.");
    }
  }

  /// <summary>
  /// Only the first certificate of a PEM file or text is used. A None certificate URL clears the
  /// certificate and returns before the key URL is read. Otherwise a key is required, a Windows
  /// store key is not accepted, and SetPrivateKey binds the key by returning a new certificate.
  /// </summary>
  public override void LoadClientCertificate(string certificateStorage, string keyStorage)
  {
    string path;
    StorageType type;
    ParseStorageUrl(certificateStorage, out type, out path);
    try
    {
      switch (type)
      {
        case StorageType.File:
          _clientCert = CertificateLoader.LoadCertificatesFromFile(path)[0];
          break;
        case StorageType.WinStorage:
          _clientCert = CertificateLoader.FindCertificateInStore(path);
          break;
        case StorageType.Resource:
          _clientCert = CertificateLoader.LoadCertificateFromResource(path);
          break;
        case StorageType.Binary:
          _clientCert = CertificateLoader.ParsePemCertificates(Encoding.ASCII.GetBytes(path))[0];
          break;
        case StorageType.Memory:
          _clientCert = new X509Certificate2(KeyStorage.CertificateStorage.GetCertificate(path).RawData);
          break;
        case StorageType.None:
          _clientCert = null;
          return;
        default:
          throw new ArgumentException(String.Format("Storage type {0} is not supported.", type));
      }
    }
    catch (Exception e)
    {
      throw new ProviderException(e, ErrorCode.ClientSSLConfigurationError, "Cannot load client certificate.");
    }
    ParseStorageUrl(keyStorage, out type, out path);
    try
    {
      byte[] pk = null;
      switch (type)
      {
        case StorageType.File:
          pk = File.ReadAllBytes(path);
          break;
        case StorageType.Resource:
          pk = CertificateLoader.ReadResourceBytes(path);
          break;
        case StorageType.Binary:
          pk = Encoding.ASCII.GetBytes(path);
          break;
        case StorageType.Memory:
          pk = KeyStorage.CertificateStorage.GetPrivateKey(path);
          break;
        case StorageType.None:
          throw new ArgumentException("Client key not found.");
        default:
          throw new ArgumentException(String.Format("Key storage type {0} is not supported.", type));
      }
      _clientCert = CertificateLoader.SetPrivateKey(_clientCert, pk);
    }
    catch (Exception e)
    {
      throw new ProviderException(e, ErrorCode.ClientSSLConfigurationError, "Cannot load client private key.");
    }
  }

  /// <summary>
  /// An empty value restores the default set. Otherwise the trimmed number enables that version and
  /// every lower one, so " 1.1 " allows TLS 1.0 and 1.1. Any other text throws a ProviderException
  /// with ClientProtocolViolation, without wrapping.
  /// </summary>
  public override void SetTlsVersion(string tlsProtocol)
  {
    if (String.IsNullOrEmpty(tlsProtocol))
    {
      _sslProtocol = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12; // PostgreSQL 14+ refuses TLS 1.0/1.1
      return;
    }
    string version = tlsProtocol.Trim();
    switch (version)
    {
      case "1.0":
        _sslProtocol = SslProtocols.Tls;
        break;
      case "1.1":
        _sslProtocol = SslProtocols.Tls | SslProtocols.Tls11;
        break;
      case "1.2":
        _sslProtocol = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
        break;
#pragma warning disable 0618
      case "1.3":
        _sslProtocol = (SslProtocols)16320; // Tls | Tls11 | Tls12 | Tls13
        break;
#pragma warning restore 0618
      default:
        throw new ProviderException(ErrorCode.ClientProtocolViolation, string.Format("The specified TLS protocol version '{0}' is not valid.", version));
    }
  }

  protected override void Connect()
  {
    // The owner is opened here if it is not yet connected, so Connect also works on a fresh owner.
    if (!Owner.IsConnected())
      Owner.Open();

    InnerStream = Owner.AsStream();

    // leaveInnerStreamOpen is true, so closing the SslStream does not close the owner's stream,
    // and server certificates go to ValidateServerCertificate. No handshake happens yet.
    _sslStream = new SslStream(InnerStream, true, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
  }

  /// <summary>
  /// Whichever stream InnerStream holds, the owner's before the handshake or the SslStream after
  /// it, is closed before the SslStream itself.
  /// </summary>
  protected override void OnClose()
  {
    if (InnerStream != null)
    {
      InnerStream.Close();
      InnerStream = null;
    }

    if (_sslStream != null)
    {
      _sslStream.Close();
      _sslStream = null;
    }
  }

  protected override void ApplySecure(bool value)
  {
    // Only a change does anything. Turning security off only clears the flag; InnerStream keeps
    // the SslStream.
    if (Secured == value)
      return;

    if (value) // session is activated
    {
      X509CertificateCollection certificates = new X509CertificateCollection();
      if (_clientCert != null)
      {
        certificates.Add(_clientCert);
      }
      try
      {
        // The handshake names _host as the expected server, offers the client certificate when one
        // is loaded, limits versions to _sslProtocol and skips revocation checks. Any failure
        // becomes a ProviderException with SSLOperationError.
        _sslStream.AuthenticateAsClient(_host, certificates, _sslProtocol, false);
      }
      catch (Exception e)
      {
        throw new ProviderException(e, ErrorCode.SSLOperationError, e.Message);
      }

      InnerStream = _sslStream;
    }

    Secured = value;
  }

  private bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
  {
    if (sslPolicyErrors == SslPolicyErrors.None)//cert is valid
    {
      return true;
    }

    // A host name mismatch is refused even when CA certificates are given. Other errors get a
    // second check below, but only if CA certificates were loaded.
    if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
      return false;

    if (_caCerts == null || _caCerts.Length == 0)
      return false;

    // A fresh chain replaces the one passed in. It uses the loaded CA certificates as an extra
    // store, skips revocation checks and ignores wrong key usage; certificates the store refuses
    // are skipped.
    chain = new X509Chain();

    // Add CA certificates to chain
    foreach (X509Certificate2 cert in _caCerts)
    {
      try
      {
        chain.ChainPolicy.ExtraStore.Add(cert);
      }
      catch
      {
        //invalid cert, do not add it
      }
    }
    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreWrongUsage;

    // A chain that builds means the system trusts the root. Otherwise the server passes only if
    // UntrustedRoot is the sole problem and the chain's last element has the thumbprint of a
    // loaded CA certificate, as for a server signed by a private CA. Any second status, such as an
    // expired certificate alongside it, fails.
    if (!chain.Build(new X509Certificate2(certificate)))
    {
      if (chain.ChainStatus.Length == 1 && chain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot)
      {
        // an untrusted root is valid only when it is one of the given CA certificates
        X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
        foreach (X509Certificate2 cert in _caCerts)
        {
          if (cert != null && cert.Thumbprint == root.Thumbprint)
            return true;
        }
        return false;
      }
      return false;
    }
    return true;
  }

  #region X509 Certificates
  private class CertificateLoader
  {
    #region Methods for reading private key (custom stuff)
    public static byte[] ReadResourceBytes(string path)
    {
      // The path is "assembly, resource", split at the last comma, so "MyLib, Certs.client.key"
      // reads resource "Certs.client.key" from assembly MyLib. With no comma, the entry assembly
      // is searched. A missing resource, or no entry assembly, throws ArgumentException.
      int indexOfAssemblySplitter = path.LastIndexOf(',');
      string assemblyName = indexOfAssemblySplitter == -1 ? null : path.Substring(0, indexOfAssemblySplitter);
      Assembly asm = null;
      if (assemblyName == null)
        asm = Assembly.GetEntryAssembly();
      else
        asm = Assembly.Load(assemblyName);
      path = path.Substring(indexOfAssemblySplitter + 1).Trim();
      if (asm != null)
      {
        Stream ms = asm.GetManifestResourceStream(path);
        if (ms != null)
        {
          byte[] certificate = new byte[ms.Length];
          ms.Read(certificate, 0, certificate.Length);
          return certificate;
        }
      }
      throw new ArgumentException("Resource ID " + path + ": resource not found.");
    }

    public static X509Certificate2 SetPrivateKey(X509Certificate2 certificate, byte[] pkData)
    {
      if (certificate == null)
        throw new ArgumentNullException("cert");

      if (pkData == null)
        throw new ArgumentNullException("pkData");

      // The key bytes are parsed into RSA parameters, and each part is resized before import.
      RSAParameters rsaParams = RsaKeyLoading.RsaKeyReader.ParsePrivateKey(pkData);
      rsaParams = NormalizePrivateKey(rsaParams);
      // the PrivateKey setter with a CSP key fails on Mono; the copy carries the key on both runtimes
      RSA rsa = RSA.Create();
      rsa.ImportParameters(rsaParams);
      return certificate.CopyWithPrivateKey(rsa);
    }

    private static RSAParameters NormalizePrivateKey(RSAParameters key)
    {
      RSAParameters rsaParameters = new RSAParameters();

      // The size of each part comes from the word state built from the modulus bit length. Extra
      // leading bytes are cut and missing ones are zero-filled, so a modulus held as 257 bytes
      // with a leading 0x00 becomes 256 bytes if ModulusSize gives 256.
      BigNumber modulus = new BigNumber(key.Modulus);
      RsaKeyLoading.WordState sizes = RsaKeyLoading.RsaKeyReader.CreateWordState((uint)modulus.BitLength());

      rsaParameters.Modulus = TakeLastBytes(key.Modulus, (int)sizes.ModulusSize());
      rsaParameters.Exponent = TakeLastBytes(key.Exponent, (int)sizes.ExponentSize());
      rsaParameters.D = TakeLastBytes(key.D, (int)sizes.DSize());
      rsaParameters.P = TakeLastBytes(key.P, (int)sizes.PSize());
      rsaParameters.Q = TakeLastBytes(key.Q, (int)sizes.QSize());
      rsaParameters.DP = TakeLastBytes(key.DP, (int)sizes.DPSize());
      rsaParameters.DQ = TakeLastBytes(key.DQ, (int)sizes.DQSize());
      rsaParameters.InverseQ = TakeLastBytes(key.InverseQ, (int)sizes.InverseQSize());

      return rsaParameters;
    }

    // take the specified count of bytes from the end
    // if the specified count is greater than the byte array length, pad with leading zeros
    private static byte[] TakeLastBytes(byte[] value, int size)
    {
      // With value {a,b,c} and size 5, copyCount is 3 and offset 0, giving {0,0,a,b,c}. With value
      // {0,a,b,c} and size 3, offset is 1, giving {a,b,c}.
      int copyCount = size > value.Length ? value.Length : size;
      int offset = size > value.Length ? 0 : value.Length - size;
      byte[] val = new byte[size];
      Buffer.BlockCopy(value, offset, val, size - copyCount, copyCount);
      return val;
    }
    #endregion

    public static X509Certificate2[] LoadCertificatesFromFile(string storageFile)
    {
      if (storageFile == null)
        throw new ArgumentNullException();
      // Only PEM text is read; a file with no certificate block throws PemException.
      return ParsePemCertificates(File.ReadAllBytes(storageFile));
    }

    //Use Encoding.ASCII.GetBytes(path) to read from string 
    public static X509Certificate2[] ParsePemCertificates(byte[] certificateFile)
    {
      if (certificateFile == null)
        throw new ArgumentNullException();
      List<X509Certificate2> certificates = new List<X509Certificate2>();
      // Each pass looks first for a CERTIFICATE block from startSearch, then for an X509
      // CERTIFICATE block, and stops when neither is found. Convert.FromBase64String skips the
      // line breaks inside a block.
      string certificateString = Encoding.ASCII.GetString(certificateFile, 0, certificateFile.Length);
      int startSearch = 0;
      while (true)
      {
        string certDataString = GetCertDataString(certificateString, "CERTIFICATE", ref startSearch);
        if (null == certDataString)
        {
          certDataString = GetCertDataString(certificateString, "X509 CERTIFICATE", ref startSearch);
          if (null == certDataString)
            break;
        }
        X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(certDataString));
        certificates.Add(certificate);
      }
      if (certificates.Count == 0)
      {
        throw new PemException("The specified PEM file does not contain a certificate.");
      }
      return certificates.ToArray();
    }

    private static string GetCertDataString(string inputString, string dataName, ref int startIndex)
    {
      int indexStart = inputString.IndexOf("-----BEGIN " + dataName + "-----", startIndex);
      if (indexStart < 0)
        return null;
      int indexEnd = inputString.IndexOf("-----END " + dataName + "-----", indexStart);
      if (indexEnd < 0)
        return null;
      // 16 is the length of "-----BEGIN " plus the closing "-----", and 14 that of "-----END "
      // plus "-----". For "CERTIFICATE" (11 characters), the data starts 27 characters after the
      // BEGIN marker, and the next search starts 25 past the start of the END marker. A BEGIN
      // without an END returns null and leaves startIndex unchanged.
      int dataStartingIndex = dataName.Length + 16;
      int certLength = indexEnd - (indexStart + dataStartingIndex);
      startIndex = indexEnd + dataName.Length + 14;
      return inputString.Substring(indexStart + dataStartingIndex, certLength);
    }

    public static X509Certificate2 FindCertificateInStore(string certificateStorageString)
    {
      // The string is split at the first dot. The part before names the store, opened through the
      // X509Store(string) constructor, which uses the current user's location; the part after is
      // searched as a subject name. So "My.server01" looks in store My for a valid certificate
      // whose subject contains server01 and returns the first match.
      int indexOfStoreSplitter = certificateStorageString.IndexOf(".");

      if (indexOfStoreSplitter == -1)
        throw new ArgumentException("Invalid certificate string.");

      string storeLocation = certificateStorageString.Substring(0, indexOfStoreSplitter);
      string storeName = certificateStorageString.Substring(indexOfStoreSplitter + 1, certificateStorageString.Length - (indexOfStoreSplitter + 1));

      if (storeLocation == "" || storeName == "")
        throw new ArgumentException("Invalid certificate string.");

      X509Store store = new X509Store(storeLocation);
      // OpenExistingOnly keeps a missing store from being created, so opening it throws instead.
      store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.OpenExistingOnly);
      X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindBySubjectName, storeName, true).OfType<X509Certificate2>().FirstOrDefault();
      store.Close();

      if (certificate == null)
        throw new Exception("Certificate is not found.");

      return certificate;
    }

    public static X509Certificate2 LoadCertificateFromResource(string certificateStorageString)
    {
      // The split and lookup work as in ReadResourceBytes, but the stream is disposed and its
      // bytes become the certificate.
      int indexOfAssemblySplitter = certificateStorageString.LastIndexOf(',');
      string assemblyName = indexOfAssemblySplitter == -1 ? null : certificateStorageString.Substring(0, indexOfAssemblySplitter);
      Assembly asm = null;
      if (assemblyName == null)
        asm = Assembly.GetEntryAssembly();
      else
        asm = Assembly.Load(assemblyName);
      certificateStorageString = certificateStorageString.Substring(indexOfAssemblySplitter + 1).Trim();
      if (asm != null)
      {
        using (Stream ms = asm.GetManifestResourceStream(certificateStorageString))
        {
          if (ms != null)
          {
            byte[] certificate = new byte[ms.Length];
            ms.Read(certificate, 0, certificate.Length);
            return new X509Certificate2(certificate);
          }
        }
      }
      throw new ArgumentException("Resource ID " + certificateStorageString + ": resource not found.");
    }
  }
  #endregion
}

internal abstract class SecureProviderBase : BufferedVio
{
  /// <summary>
  /// Owner is the transport being wrapped, and Secured records whether the handshake was done.
  /// Subclasses supply the stream, certificate loading, version choice and ApplySecure, which must
  /// set Secured itself.
  /// </summary>
  protected Vio Owner;
  protected bool Secured;

  protected abstract Stream GetStream();

  public abstract void LoadCaCertificate(string storage);

  public abstract void LoadClientCertificate(string certificateStorage, string keyStorage);

  public abstract void SetTlsVersion(string tlsProtocol);

  protected abstract void ApplySecure(bool value);

  public bool GetSecured()
  {
    return Secured;
  }

  /// <summary>
  /// ApplySecure runs only when the value changes, and Secured takes the new value only through it.
  /// </summary>
  public void SetSecured(bool value)
  {
    if (Secured != value)
      ApplySecure(value);
  }

  /// <summary>
  /// The connection counts as connected only when both this layer and its owner are connected.
  /// </summary>
  public override bool IsConnected()
  {
    return base.IsConnected() && Owner.IsConnected();
  }

  /// <summary>
  /// Has no effect, and SslProvider does not override it.
  /// </summary>
  public virtual void SetCipherList(string cipherList)
  {
  }

  /// <summary>
  /// useSecureVio is not read; every call returns a new SslProvider on the given owner.
  /// </summary>
  public static SecureProviderBase CreateProvider(Vio owner, string host, bool useSecureVio)
  {
    return new SslProvider(owner, host);
  }

  protected override int ReadRaw(byte[] buffer, int offset, int count)
  {
    // A null stream, as after close, reads as 0 bytes. A TimeoutException from the stream is
    // wrapped in a new one that carries the resource text.
    if (GetStream() == null)
      return 0;

    try
    {
      return GetStream().Read(buffer, offset, count);
    }
    catch (Exception e)
    {
      if (IsTimeoutException(e))
        throw new TimeoutException(PgSqlResources.GetString("Timeout_Exception"), e);
      throw e;
    }
  }

  protected override void WriteRaw(byte[] buffer, int offset, int count)
  {
    // Writing with no stream fails the argument check instead of being dropped.
    Utils.CheckArgumentNull(GetStream(), "stream");
    GetStream().Write(buffer, offset, count);
  }

  protected override bool IsTimeoutException(Exception e)
  {
    return e is TimeoutException;
  }

  /// <summary>
  /// Known prefixes are cut off, an empty URL gives None, and a string without "://" is a file
  /// path. An unknown scheme throws, with the part up to and including "://" quoted in the message.
  /// </summary>
  protected static void ParseStorageUrl(string url, out StorageType type, out string path)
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
      path = url.Substring(9).Replace("\r\n", "\n");
      return;
    }
    if (url.StartsWith("memory://"))
    {
      type = StorageType.Memory;
      path = url.Substring(9);
      return;
    }
    int schemeEnd = url.IndexOf("://");
    if (schemeEnd > -1)
      throw new Exception(string.Format("Unknown format of certificate URL string: '{0}'", url.Substring(0, schemeEnd + 3)));

    type = StorageType.File;
    path = url;
  }

  protected SecureProviderBase()
  {
  }
}

#endregion
