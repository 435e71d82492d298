using System;
using System.ComponentModel;

namespace Devart.Common
{
  /// <summary>
  /// Settings of the HTTP proxy (CONNECT) a connection goes through.
  /// </summary>
  [TypeConverter(typeof(ProxyOptionsConverter))]
  public sealed class ProxyOptions
  {
    public const string ProxyHostKeyword = "proxy host";
    public const string ProxyPortKeyword = "proxy port";
    public const string ProxyUserKeyword = "proxy user";
    public const string ProxyPasswordKeyword = "proxy password";
    internal const int DefaultPort = 3128;

    private string host = string.Empty;
    private int port = DefaultPort;
    private string user = string.Empty;
    private string password = string.Empty;

    public ProxyOptions()
    {
    }

    public ProxyOptions(string host, int port, string user, string password)
    {
      this.host = host ?? string.Empty;
      this.port = port;
      this.user = user ?? string.Empty;
      this.password = password ?? string.Empty;
    }

    public event ProxyOptionsPropertyChanged PropertyChanged;

    [DefaultValue("")]
    [ResourceKey("ProxyOptions_Host")]
    public string Host
    {
      get { return host; }
      set { if (host != value) { host = value ?? string.Empty; OnPropertyChanged(ProxyHostKeyword, host); } }
    }

    [DefaultValue(DefaultPort)]
    [ResourceKey("ProxyOptions_Port")]
    public int Port
    {
      get { return port; }
      set { if (port != value) { port = value; OnPropertyChanged(ProxyPortKeyword, port); } }
    }

    [DefaultValue("")]
    [ResourceKey("ProxyOptions_User")]
    public string User
    {
      get { return user; }
      set { if (user != value) { user = value ?? string.Empty; OnPropertyChanged(ProxyUserKeyword, user); } }
    }

    [DefaultValue("")]
    [PasswordPropertyText(true)]
    [ResourceKey("ProxyOptions_Password")]
    public string Password
    {
      get { return password; }
      set { if (password != value) { password = value ?? string.Empty; OnPropertyChanged(ProxyPasswordKeyword, password); } }
    }

    /// <summary>
    /// Whether any value differs from the defaults, i.e. a proxy is configured.
    /// </summary>
    public bool ShouldSerialize()
    {
      return host != string.Empty || port != DefaultPort || user != string.Empty || password != string.Empty;
    }

    public override string ToString()
    {
      return "ProxyOptions";
    }

    private void OnPropertyChanged(string name, object value)
    {
      ProxyOptionsPropertyChanged handler = PropertyChanged;
      if (handler != null)
        handler(name, value);
    }
  }

  /// <summary>
  /// Connecting to the proxy, or the proxy's CONNECT answer, failed.
  /// </summary>
  public class ProxyException : Exception
  {
    public ProxyException(Exception innerException)
      : base("Cannot connect through the proxy server: " + innerException.Message, innerException)
    {
    }
  }
}
