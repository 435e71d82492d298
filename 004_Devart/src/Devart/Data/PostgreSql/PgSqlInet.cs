using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// An inet or cidr value: an IPv4 or IPv6 address and its netmask length. Text form
  /// "192.168.0.1", "10.0.0.0/8", "2001:db8::/32"; the mask is left out when it covers the whole
  /// address.
  /// </summary>
  [Serializable]
  public struct PgSqlInet : INullable
  {
    private byte[] address;
    private byte netmask;

    public static readonly PgSqlInet Null = new PgSqlInet();

    public PgSqlInet(byte[] address, byte netmask)
    {
      if (address == null)
        throw new ArgumentNullException("address");
      if (address.Length != 4 && address.Length != 16)
        throw new ArgumentException("An address has 4 or 16 bytes.", "address");
      this.address = (byte[])address.Clone();
      this.netmask = netmask;
    }

    public PgSqlInet(IPAddress address, byte netmask)
      : this(address.GetAddressBytes(), netmask)
    {
    }

    public bool IsNull { get { return address == null; } }

    public IPAddress Address
    {
      get
      {
        if (IsNull)
          throw new SqlNullValueException();
        return new IPAddress(address);
      }
    }

    public byte Netmask { get { return netmask; } }

    public static PgSqlInet Parse(string value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string s = value.Trim();
      int slash = s.IndexOf('/');
      IPAddress ip = IPAddress.Parse(slash < 0 ? s : s.Substring(0, slash));
      int full = ip.AddressFamily == AddressFamily.InterNetworkV6 ? 128 : 32;
      int mask = slash < 0 ? full : int.Parse(s.Substring(slash + 1), NumberStyles.None, CultureInfo.InvariantCulture);
      if (mask > full)
        throw new FormatException("Invalid inet value: " + value);
      return new PgSqlInet(ip.GetAddressBytes(), (byte)mask);
    }

    public override string ToString()
    {
      if (IsNull)
        return string.Empty;
      string text = new IPAddress(address).ToString();
      return netmask == address.Length * 8 ? text : text + "/" + netmask.ToString(CultureInfo.InvariantCulture);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is PgSqlInet))
        return false;
      PgSqlInet other = (PgSqlInet)obj;
      if (IsNull || other.IsNull)
        return IsNull == other.IsNull;
      if (netmask != other.netmask || address.Length != other.address.Length)
        return false;
      for (int i = 0; i < address.Length; i++)
        if (address[i] != other.address[i])
          return false;
      return true;
    }

    public override int GetHashCode()
    {
      return IsNull ? 0 : ToString().GetHashCode();
    }
  }
}
