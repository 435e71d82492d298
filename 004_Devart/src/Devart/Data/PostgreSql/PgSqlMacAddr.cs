using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A macaddr (6 bytes) or macaddr8 (8 bytes) value, text form "08:00:2b:01:02:03".
  /// </summary>
  [Serializable]
  public struct PgSqlMacAddr : INullable
  {
    private byte[] address;

    public static readonly PgSqlMacAddr Null = new PgSqlMacAddr();

    public PgSqlMacAddr(byte[] address)
    {
      if (address == null)
        throw new ArgumentNullException("address");
      if (address.Length != 6 && address.Length != 8)
        throw new ArgumentException("A MAC address has 6 or 8 bytes.", "address");
      this.address = (byte[])address.Clone();
    }

    public bool IsNull { get { return address == null; } }

    /// <summary>Reads hex digits in pairs, skipping the separators ':', '-' and '.'.</summary>
    public static PgSqlMacAddr Parse(string value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string hex = value.Trim().Replace(":", "").Replace("-", "").Replace(".", "");
      if (hex.Length != 12 && hex.Length != 16)
        throw new FormatException("Invalid MAC address: " + value);
      byte[] bytes = new byte[hex.Length / 2];
      for (int i = 0; i < bytes.Length; i++)
        bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
      return new PgSqlMacAddr(bytes);
    }

    public override string ToString()
    {
      if (IsNull)
        return string.Empty;
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < address.Length; i++)
      {
        if (i > 0)
          sb.Append(':');
        sb.Append(address[i].ToString("x2", CultureInfo.InvariantCulture));
      }
      return sb.ToString();
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlMacAddr && ((PgSqlMacAddr)obj).ToString() == ToString();
    }

    public override int GetHashCode()
    {
      return ToString().GetHashCode();
    }
  }
}
