using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Microsoft.Win32;
using Devart.Common;
using Support;

namespace App.Licensing
{
  /// <summary>
  /// The members the other pieces of the provider call: the licence decision (GetLicense), its
  /// state, the hardware getters (WMI, with Linux fallbacks), the stores' helpers and the native
  /// calls. Nothing here grants a licence without a signed one that matches this machine.
  /// </summary>
  internal partial class EmbeddedLicenseProvider
  {
    // placeholder key and initialization vector of the stored licence state
    internal static byte[] EncryptionKey = new byte[32];
    internal static byte[] EncryptionIv = new byte[16];

    internal static bool trialFlag;
    internal static bool exitHookRegistered;
    internal static bool initialized;
    internal static bool drivesScanned;
    internal static bool timerStarted;
    internal static bool eventDetached;
    internal static int timerDelay = 30000;
    internal static DateTime lastClockCheck = DateTime.Now;
    internal static string cachedKeyA;
    internal static string cachedKeyB;
    internal static string cachedKeyC;
    internal static string cachedIdentifier = "";
    internal static string cachedBoardSerial;
    internal static string cachedLicenseKey;
    internal static string cachedDiskSerial;
    internal static string currentKey = "";
    internal static string lastLicenseKey = "";
    internal static string cachedLocation;
    internal static List<DriveInfo> removableDrives = new List<DriveInfo>();
    internal static object syncLock = new object();
    internal static object bbo = new object();
    private static readonly object syncRoot = new object();

    private uint rngStateA = (uint)Environment.TickCount;
    private uint rngStateB = 842502087U;
    private uint rngStateC = 3579807591U;
    private uint rngStateD = 273326509U;
    private uint rngOutput;
    private uint licenseVersion = 1U;

    /// <summary>
    /// Reads the stored licence where the stores are (registry, beside the assembly, Documents and
    /// removable drives, common application data). It grants only a licence whose signature holds,
    /// whose hardware key matches this machine, that has not expired and, when it names a licence
    /// server, that the server accepts. Anything else is refused with the reason.
    /// </summary>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
    {
      lastLicenseKey = BuildLicenseKey(false);
      currentKey = BuildLicenseKey(true);
      RefreshLicenseState(false);
      LicenseData data = null;
      ReadRegistryStores(ref data, null, true);
      ReadAssemblyState(ref data, type, null);
      ReadFileStates(ref data, null, true);
      string reason = "no licence is stored on this machine";
      LicenseCache options = new LicenseCache();
      if (data != null && data.LicenseBlob.Length > 0)
      {
        bool o = false, s = false, t = false, a = false, f = false, g = false;
        LicenseActionCodes.LicenseAction state = LicenseActionCodes.LicenseAction.Invalid;
        if (!LicenseCache.ValidateLicense(data.LicenseBlob) || !options.LoadLicense(data.LicenseBlob))
          reason = "the stored licence is not validly signed";
        else if (!CheckKeyMatch(options.Timeout, options, ref o, ref s, ref t, ref a, ref f, ref g))
          reason = "the licence belongs to another machine";
        else if (options.ExpiresOn <= DateTime.Now)
          reason = "the licence expired on " + options.ExpiresOn.ToShortDateString();
        else if (options.ContactUrl.Length > 0 && !ValidateLicenseLocal(EncryptionKey, EncryptionIv, data.LicenseBlob, options, options, ref state, false))
          reason = "the licence server refused the licence (" + state + ")";
        else
          return new GrantedLicense(options.DefaultKeyName);
      }
      if (allowExceptions)
        throw new LicenseException(type, instance, "A valid licence for " + type.FullName + " could not be granted: " + reason + ".");
      return null;
    }

    private class GrantedLicense : License
    {
      private readonly string key;

      internal GrantedLicense(string key)
      {
        this.key = key;
      }

      public override string LicenseKey
      {
        get { return key; }
      }

      public override void Dispose()
      {
      }
    }

    internal static object SyncRoot()
    {
      return syncRoot;
    }

    /// <summary>
    /// The name of this program's licence stores: a hash of the program's name, with this
    /// machine's key added when withMachine is set.
    /// </summary>
    internal static string BuildLicenseKey(bool withMachine)
    {
      string seed = Path.GetFileNameWithoutExtension(GetEntryAssemblyPath());
      if (withMachine)
        seed += BuildKeyFromCacheC(true, true, true, true, true, true, true);
      return BitConverter.ToString(CryptoProvider.azu(Encoding.Unicode.GetBytes(seed)), 0, 8).Replace("-", "");
    }

    internal static int GetLicenseChecksum()
    {
      return BitConverter.ToInt32(CryptoProvider.azu(Encoding.Unicode.GetBytes(GetEntryAssemblyPath())), 0);
    }

    /// <summary>
    /// The key group a hardware value gives, as the key builders write it.
    /// </summary>
    private static string KeyGroup(string value)
    {
      byte[] hash = CryptoProvider.azu(Encoding.Unicode.GetBytes(value));
      return hash[3].ToString("X2") + hash[11].ToString("X2");
    }

    /// <summary>
    /// True when the group comes from the MAC address of any network adapter of this machine.
    /// </summary>
    internal static bool IsKnownMacHash(string group)
    {
      foreach (string mac in GetMacAddresses())
      {
        if (KeyGroup(mac) == group)
          return true;
      }
      return false;
    }

    /// <summary>
    /// True when the group comes from any of the values the fifth key group is built from.
    /// </summary>
    internal static bool IsKnownKey(string group)
    {
      return KeyGroup(GetDiskId()) == group || KeyGroup(GetMacAddress2()) == group || KeyGroup(GetHostId()) == group;
    }

    /// <summary>
    /// Writes the state to the first registry store (current user), where ReadRegistryState reads
    /// it. s names the store; without it the program's store is used.
    /// </summary>
    internal static void PersistLicense(ref LicenseData c, Type e, bool o, string s)
    {
      string key = string.IsNullOrEmpty(s) ? lastLicenseKey : s;
      try
      {
        using (RegistryKey store = Registry.CurrentUser.CreateSubKey(LicenseFieldNames.LicenseFieldKey01 + key + CryptoProvider.GetString(290)))
          store.SetValue(CryptoProvider.GetString(296), c.ToEncrypted(EncryptionKey, EncryptionIv));
      }
      catch
      {
      }
    }

    internal static string TryReadFileText(string directory, string name)
    {
      try
      {
        string path = Path.Combine(directory, name);
        return File.Exists(path) ? File.ReadAllText(path) : null;
      }
      catch
      {
        return null;
      }
    }

    internal static byte[] ReadAllBytes(string path)
    {
      return File.ReadAllBytes(path);
    }

    internal static string GetSystemUuid()
    {
      cachedLicenseKey = Hardware("Win32_ComputerSystemProduct", "UUID", "/sys/class/dmi/id/product_uuid", "/etc/machine-id", "/var/lib/dbus/machine-id");
      return cachedLicenseKey;
    }

    internal static string GetDiskSerial()
    {
      cachedDiskSerial = Hardware("Win32_PhysicalMedia", "SerialNumber", "/sys/block/sda/device/serial", "/sys/block/vda/serial", "/sys/block/nvme0n1/device/serial", "/sys/block/sda/device/wwid", "/sys/block/nvme0n1/wwid");
      return cachedDiskSerial;
    }

    internal static string GetProcessorId()
    {
      string id = Hardware("Win32_Processor", "ProcessorId");
      if (id.Length > 0)
        return id;
      try
      {
        // The first processor's identity lines (vendor, family, model, stepping).
        StringBuilder text = new StringBuilder();
        foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
        {
          if (line.Trim().Length == 0)
            break;
          if (line.StartsWith("vendor_id") || line.StartsWith("cpu family") || line.StartsWith("model\t") || line.StartsWith("stepping"))
            text.Append(line.Substring(line.IndexOf(':') + 1).Trim());
        }
        return text.ToString();
      }
      catch
      {
        return "";
      }
    }

    internal static string GetBoardSerial()
    {
      cachedBoardSerial = Hardware("Win32_BaseBoard", "SerialNumber", "/sys/class/dmi/id/board_serial");
      return cachedBoardSerial;
    }

    internal static string GetDiskId()
    {
      string id = Hardware("Win32_DiskDrive", "Signature");
      if (id.Length > 0)
        return id;
      try
      {
        string[] ids = Directory.GetFileSystemEntries("/dev/disk/by-uuid");
        Array.Sort(ids, StringComparer.Ordinal);
        return ids.Length > 0 ? Path.GetFileName(ids[0]) : "";
      }
      catch
      {
        return "";
      }
    }

    internal static string GetBiosSerial()
    {
      return Hardware("Win32_BIOS", "SerialNumber", "/sys/class/dmi/id/product_serial", "/sys/class/dmi/id/bios_version");
    }

    internal static string GetMacAddress()
    {
      List<string> macs = GetMacAddresses();
      return macs.Count > 0 ? macs[0] : "";
    }

    internal static string GetMacAddress2()
    {
      List<string> macs = GetMacAddresses();
      return macs.Count > 1 ? macs[1] : "";
    }

    internal static string GetHostId()
    {
      return Environment.MachineName;
    }

    /// <summary>
    /// The MAC addresses of the adapters other than loopback, in name order.
    /// </summary>
    private static List<string> GetMacAddresses()
    {
      SortedList<string, string> found = new SortedList<string, string>();
      try
      {
        foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
          string mac = adapter.GetPhysicalAddress().ToString();
          if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && mac.Trim('0').Length > 0 && !found.ContainsKey(adapter.Name))
            found.Add(adapter.Name, mac);
        }
      }
      catch
      {
      }
      return new List<string>(found.Values);
    }

    /// <summary>
    /// A WMI property (Windows); where WMI is missing (Mono) the first readable file of the
    /// fallbacks; else "".
    /// </summary>
    private static string Hardware(string wmiClass, string property, params string[] fallbackFiles)
    {
      try
      {
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
        {
          foreach (ManagementBaseObject item in searcher.Get())
          {
            object value = item[property];
            if (value != null && value.ToString().Trim().Length > 0)
              return value.ToString().Trim();
          }
        }
      }
      catch
      {
      }
      foreach (string file in fallbackFiles)
      {
        try
        {
          string text = File.ReadAllText(file).Trim();
          if (text.Length > 0)
            return text;
        }
        catch
        {
        }
      }
      return "";
    }

    internal static bool TerminateProcess(IntPtr process, int exitCode)
    {
      return UnsafeNativeMethods.TerminateProcess(process, (uint)exitCode);
    }

    internal static IntPtr GetCurrentProcess()
    {
      return UnsafeNativeMethods.GetCurrentProcess();
    }

    internal static int GetModuleFileName(IntPtr module, StringBuilder fileName, int size)
    {
      return UnsafeNativeMethods.GetModuleFileName(module, fileName, size);
    }

    internal static bool EnableWindow(IntPtr window, bool enable)
    {
      return UnsafeNativeMethods.EnableWindow(window, enable);
    }

    internal delegate void ActivateCompletedEventHandler(object sender, ActivateCompletedEventArgs e);

    /// <summary>
    /// The session contract of a licence server reached over NetTcp.
    /// </summary>
    [ServiceContract]
    internal interface ILicenseService
    {
      [OperationContract]
      byte[] RequestSession(byte[] request);

      [OperationContract]
      byte[] EIGwTGOrLkVIf0FnPhJw9iR(byte[] request);
    }

    internal partial class LicenseCache
    {
      internal ArrayList Entries = new ArrayList();
      internal Hashtable Extras = new Hashtable();
      internal static LicenseTable CachedTable;

      internal bool IsActive, IsOffline, AllowExport, AllowOffline, AllowTrial, CheckNetwork, AllowAnonymous, IsCached;
      internal bool AllowUpgrade, AllowRetry, AllowRemote, AllowRename, AllowMigration, IsSilent, IsLocked, AllowSharing;
      internal bool AllowRemote2, IsEnabled, AllowExport2, Encrypt, IsSuspended, AllowRefresh, AllowReset, AllowWarning;
      internal bool AllowCopy, AllowSkip, ShowBanner, AllowOffline2, AllowReset2, BringToFront, RequireRestart, LogEvents;
      internal bool LogErrors, NotifyOwner, AllowTransfer, IsBundled, IsDemo, AllowOverride, IsCustom, IsEnforced;
      internal bool SendReport, IsNotified, IsLegacy;
      internal string ContactUrl = "", ServerUrlAlias = "", Note = "", EditionName = "", DefaultKeyName = "", OwnerName = "";
      internal string ApiUrl = "", CompanyName = "", ContactUrl2 = "", ActivationUrl = "", ReactivationUrl = "", Region = "";
      internal string Currency = "", Message = "", Footer = "", DeactivationUrl = "", Channel = "", Salt = "";
      internal int GracePeriod, GraceDays, Timeout, ReadLimit, MeterLimit, Interval, CacheTime, Level, CacheDays;
      internal DateTime ExpiresOn;

      /// <summary>
      /// Reads one entry of the key table: a 4-byte length, then that many bytes.
      /// </summary>
      internal static byte[] ReadEntry(ref int position, byte[] data)
      {
        int length = BitConverter.ToInt32(data, position);
        byte[] entry = new byte[length];
        Array.Copy(data, position + 4, entry, 0, length);
        position += 4 + length;
        return entry;
      }

      /// <summary>
      /// RSA signature (SHA-1) over the payload, checked with the table's public key (modulus,
      /// exponent). Without a table nothing verifies.
      /// </summary>
      internal static bool VerifySignature(LicenseTable table, byte[] payload, byte[] signature)
      {
        if (table == null || table.Entry1 == null || table.Entry2 == null)
          return false;
        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(table.KeySize))
        {
          rsa.ImportParameters(new RSAParameters { Modulus = table.Entry1.Value, Exponent = table.Entry2.Value });
          return rsa.VerifyData(payload, new SHA1CryptoServiceProvider(), signature);
        }
      }

      internal bool VerifySignature(byte[] signed)
      {
        return ValidateLicense(signed);
      }
    }

    internal partial class LicenseRegistry
    {
      /// <summary>
      /// The session's timer: one heartbeat per tick.
      /// </summary>
      internal void OnExpiryTick(object state)
      {
        SendHeartbeat(state);
      }
    }

    internal class LicenseTable
    {
      internal readonly int KeySize;
      internal LicenseEntry Entry1, Entry2, Entry3, Entry4, Entry5, Entry6, Entry7, Entry8;

      internal LicenseTable(int keySize)
      {
        KeySize = keySize;
      }
    }

    internal class LicenseEntry
    {
      internal readonly byte[] Value;

      internal LicenseEntry(byte[] value)
      {
        Value = value;
      }
    }
  }

  /// <summary>
  /// The licence state kept in the stores: feature level, the machine's keys and identifier, the
  /// first and last use dates, the count of days used and the signed licence. Stored encrypted
  /// (AES-CBC) as base64 text.
  /// </summary>
  internal class LicenseData
  {
    internal int FeatureMask;
    internal string CustomerEmail = "";
    internal string ProductName = "";
    internal DateTime CreatedDate = DateTime.Now;
    internal DateTime IssuedDate = DateTime.Now;
    internal int LicenseVersion;
    internal byte[] LicenseBlob = new byte[0];

    internal void LoadEncrypted(string text, byte[] key, byte[] iv)
    {
      byte[] plain;
      using (SymmetricAlgorithm aes = CryptoProvider.CreateAes())
      using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
      {
        byte[] cipher = Convert.FromBase64String(text);
        plain = decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
      }
      using (BinaryReader reader = new BinaryReader(new MemoryStream(plain), Encoding.UTF8))
      {
        FeatureMask = reader.ReadInt32();
        CustomerEmail = reader.ReadString();
        ProductName = reader.ReadString();
        CreatedDate = DateTime.FromBinary(reader.ReadInt64());
        IssuedDate = DateTime.FromBinary(reader.ReadInt64());
        LicenseVersion = reader.ReadInt32();
        LicenseBlob = reader.ReadBytes(reader.ReadInt32());
      }
    }

    internal string ToEncrypted(byte[] key, byte[] iv)
    {
      MemoryStream plain = new MemoryStream();
      using (BinaryWriter writer = new BinaryWriter(plain, Encoding.UTF8))
      {
        writer.Write(FeatureMask);
        writer.Write(CustomerEmail);
        writer.Write(ProductName);
        writer.Write(CreatedDate.ToBinary());
        writer.Write(IssuedDate.ToBinary());
        writer.Write(LicenseVersion);
        writer.Write(LicenseBlob.Length);
        writer.Write(LicenseBlob);
      }
      byte[] bytes = plain.ToArray();
      using (SymmetricAlgorithm aes = CryptoProvider.CreateAes())
      using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
        return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
    }
  }

  internal static class LicenseActionCodes
  {
    internal enum LicenseAction
    {
      Invalid,
      Expired,
      ExpiredMigratable,
      ConnectionLost
    }
  }

  internal static class DeploymentContext
  {
    internal enum DeploymentKind
    {
      HDD,
      ExternalAssembly
    }
  }
}
