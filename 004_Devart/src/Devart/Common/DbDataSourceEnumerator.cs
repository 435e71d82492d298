using System;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Net.Sockets;

namespace Devart.Common
{
  /// <summary>
  /// Lists the database servers that answer on their port. The hosts probed come from the
  /// application setting "&lt;name&gt;DataSourceHosts" (e.g. "PostgreSqlDataSourceHosts"), a list of
  /// "host" or "host:port" separated by commas or semicolons; without it this machine is probed.
  /// A host is listed when a TCP connection to it succeeds within the probe timeout.
  /// </summary>
  public abstract class DbDataSourceEnumerator : System.Data.Common.DbDataSourceEnumerator
  {
    private const int ProbeTimeoutMilliseconds = 1000;
    private readonly string providerName;
    private readonly string serverName;
    private readonly int defaultPort;

    protected DbDataSourceEnumerator(string providerName, string serverName, int defaultPort)
    {
      this.providerName = providerName;
      this.serverName = serverName;
      this.defaultPort = defaultPort;
    }

    /// <summary>
    /// One row per answering server: ServerName, InstanceName, IsClustered, Version, Port.
    /// </summary>
    public override DataTable GetDataSources()
    {
      DataTable table = new DataTable(serverName + "DataSources");
      table.Locale = CultureInfo.InvariantCulture;
      table.Columns.Add("ServerName", typeof(string));
      table.Columns.Add("InstanceName", typeof(string));
      table.Columns.Add("IsClustered", typeof(bool));
      table.Columns.Add("Version", typeof(string));
      table.Columns.Add("Port", typeof(int));
      string hosts = ConfigurationManager.AppSettings[serverName + "DataSourceHosts"];
      if (string.IsNullOrEmpty(hosts))
        hosts = "localhost";
      foreach (string entry in hosts.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
      {
        string host = entry.Trim();
        int port = defaultPort;
        int colon = host.LastIndexOf(':');
        if (colon > 0 && int.TryParse(host.Substring(colon + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
          host = host.Substring(0, colon);
        else
          port = defaultPort;
        if (Answers(host, port))
          table.Rows.Add(host, string.Empty, false, string.Empty, port);
      }
      return table;
    }

    private static bool Answers(string host, int port)
    {
      using (TcpClient client = new TcpClient())
      {
        try
        {
          IAsyncResult result = client.BeginConnect(host, port, null, null);
          if (!result.AsyncWaitHandle.WaitOne(ProbeTimeoutMilliseconds))
            return false;
          client.EndConnect(result);
          return client.Connected;
        }
        catch (SocketException)
        {
          return false;
        }
      }
    }
  }
}
