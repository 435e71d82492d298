/*
 * Carries one fixed set of connection options, taken all at once by the constructor and read back
 * through getters; there are no setters, so the fields cannot be changed through this class after
 * construction. Each constructor argument is stored unchanged in the field of matching name, and
 * each getter returns that field as it is, with nothing checked, copied or defaulted. The ciphers
 * array is kept by reference, so a caller still holding the array it passed in can change its
 * elements.
 */
using Devart.Security;

internal class ConnectionSettings
{
    private ProxyConfig keyboardInteractivePrompt;
    private ConnectionKind hostKeyConfirmation;
    private string host;
    private int port;
    private string userName;
    private string password;
    /// <summary>
    /// Holds the caller's array itself rather than a copy.
    /// </summary>
    private CipherAlgorithm[] ciphers;
    private string certificatePath;
    private string passphrase;
    private AuthenticationMode authenticationMode;
    private StorageType certStorage;
    private string privateKeyPath;
    private bool compression;
    private StorageType keyStorage;
    private int keepAliveInterval;
    private string hostKey;
    private bool strictHostKeyChecking;

    /// <summary>
    /// Takes all seventeen settings in a fixed order. Seven of them are strings, two are ints and
    /// two are bools, so swapping two arguments of the same type still compiles and silently stores
    /// the wrong value in each field.
    /// </summary>
    public ConnectionSettings(
        ProxyConfig aKeyboardInteractivePrompt,
        ConnectionKind aHostKeyConfirmation,
        string aHost,
        int aPort,
        string aUserName,
        string aPassword,
        CipherAlgorithm[] aCiphers,
        string aCertificatePath,
        string aPassphrase,
        AuthenticationMode aAuthenticationMode,
        StorageType aCertStorage,
        string aPrivateKeyPath,
        bool aCompression,
        StorageType aKeyStorage,
        int aKeepAliveInterval,
        string aHostKey,
        bool aStrictHostKeyChecking)
    {
        keyboardInteractivePrompt = aKeyboardInteractivePrompt;
        hostKeyConfirmation = aHostKeyConfirmation;
        host = aHost;
        port = aPort;
        userName = aUserName;
        password = aPassword;
        ciphers = aCiphers;
        certificatePath = aCertificatePath;
        passphrase = aPassphrase;
        authenticationMode = aAuthenticationMode;
        certStorage = aCertStorage;
        privateKeyPath = aPrivateKeyPath;
        compression = aCompression;
        keyStorage = aKeyStorage;
        keepAliveInterval = aKeepAliveInterval;
        hostKey = aHostKey;
        // Every field is assigned exactly once, here, and never reassigned by this class.
        strictHostKeyChecking = aStrictHostKeyChecking;
    }

    public ConnectionKind GetHostKeyConfirmation() { return hostKeyConfirmation; }

    public ProxyConfig GetKeyboardInteractivePrompt() { return keyboardInteractivePrompt; }

    public string GetHost() { return host; }

    public int GetPort() { return port; }

    public string GetUserName() { return userName; }

    public string GetPassword() { return password; }

    /// <summary>
    /// Returns the stored array instance, so changes to its elements are seen by every other holder
    /// of this settings object.
    /// </summary>
    public CipherAlgorithm[] GetCiphers() { return ciphers; }

    public string GetCertificatePath() { return certificatePath; }

    public string GetPassphrase() { return passphrase; }

    public AuthenticationMode GetAuthenticationMode() { return authenticationMode; }

    public StorageType GetCertStorage() { return certStorage; }

    public string GetPrivateKeyPath() { return privateKeyPath; }

    public bool IsCompressionEnabled() { return compression; }

    public StorageType GetKeyStorage() { return keyStorage; }

    public int GetKeepAliveInterval() { return keepAliveInterval; }

    public string GetHostKey() { return hostKey; }

    public bool IsStrictHostKeyChecking() { return strictHostKeyChecking; }
}
