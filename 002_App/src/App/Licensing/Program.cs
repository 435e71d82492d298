/*
 * Keeps a xorshift128 pseudo-random generator in four shared state words and exposes several views
 * of it. It runs two activation paths that send a fresh 8-byte nonce plus a machine key to a
 * server, one through ActivationClient and one over a WCF net.tcp channel, and accept a reply only
 * if it carries that nonce back. On acceptance they start a periodic timer; on refusal they set
 * resultState and, unless noOp is set, hand off to the expired or invalid handlers, which can
 * disable the main window, show a message and end the process. Saved LicenseData is gathered from
 * registry hives, the assembly folder, drive folders and common application data through a shared
 * ref argument, keeping the copy with the largest FeatureMask. RefreshLicenseState drives these
 * readers, rebuilds and persists the cached key strings when nothing usable was stored, and starts
 * a watchdog timer once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
#nullable disable
namespace App.Licensing
{
  internal partial class EmbeddedLicenseProvider
  {
    /// <summary>
    /// Returns a value in [c, e) from one xorshift128 step and throws when c &gt; e; c == e returns
    /// c. When e - c overflows int (num2 &lt; 0), the full 32-bit output is scaled by 1/2^32 over
    /// the range taken as double; otherwise only the low 31 bits are used, scaled by 1/2^31.
    /// Example: c = 0, e = 10 and a low 31-bit output of 2^30 gives 0.5 × 10 = 5. The fraction
    /// stays below 1, so the result never reaches e.
    /// </summary>
    private int NextIntInRange(int c, int e)
    {
      if (c > e)
        throw new Exception(Support.CryptoProvider.GetString(164));
      // One xorshift128 step: the oldest word is mixed as t ^ t<<11, the words shift down by one,
      // and the new newest word becomes D ^ D>>19 ^ t ^ t>>8. Every generator method here repeats
      // this same step.
      uint num1 = this.rngStateA ^ this.rngStateA << 11;
      this.rngStateA = this.rngStateB;
      this.rngStateB = this.rngStateC;
      this.rngStateC = this.rngStateD;
      int num2 = e - c;
      return num2 < 0 ? c + (int) ((double) (this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num1 ^ (int) (num1 >> 8))) * 2.3283064365386963E-10 * ((double) e - (double) c)) : c + (int) ((double) (2147483647L & (long) (this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num1 ^ (int) (num1 >> 8)))) * 4.6566128730773926E-10 * (double) num2);
    }

    /// <summary>
    /// Returns a double in [0, 1) by masking the new state word to 31 bits and multiplying by
    /// 1/2^31.
    /// </summary>
    internal double NextDouble()
    {
      uint num = this.rngStateA ^ this.rngStateA << 11;
      this.rngStateA = this.rngStateB;
      this.rngStateB = this.rngStateC;
      this.rngStateC = this.rngStateD;
      return (double) (2147483647L & (long) (this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num ^ (int) (num >> 8)))) * 4.6566128730773926E-10;
    }

    /// <summary>
    /// Fills the array four bytes per generator step, low byte first, working on local copies of
    /// the state and writing them back at the end. A 6-byte array takes two steps: the loop runs
    /// while index &lt; 3 and writes bytes 0–3, then the tail writes bytes 4–5 and drops the upper
    /// half of the second word. An empty array leaves the state unchanged.
    /// </summary>
    internal void FillRandomBytes(byte[] c)
    {
      uint num1 = this.rngStateA;
      uint num2 = this.rngStateB;
      uint num3 = this.rngStateC;
      uint num4 = this.rngStateD;
      int index = 0;
      uint num6;
      int num5 = c.Length - 3;
      while (index < num5)
      {
        num6 = num1 ^ num1 << 11;
        num1 = num2;
        num2 = num3;
        num3 = num4;
        num4 = num4 ^ num4 >> 19 ^ num6 ^ num6 >> 8;
        c[index++] = (byte) num4;
        c[index++] = (byte) (num4 >> 8);
        c[index++] = (byte) (num4 >> 16);
        c[index++] = (byte) (num4 >> 24);
      }
      if (index < c.Length)
      {
        num6 = num1 ^ num1 << 11;
        num1 = num2;
        num2 = num3;
        num3 = num4;
        num4 = num4 ^ num4 >> 19 ^ num6 ^ num6 >> 8;
        c[index++] = (byte) num4;
        if (index < c.Length)
        {
          c[index++] = (byte) (num4 >> 8);
          if (index < c.Length)
          {
            c[index++] = (byte) (num4 >> 16);
            if (index < c.Length)
              c[index] = (byte) (num4 >> 24);
          }
        }
      }
      this.rngStateA = num1;
      this.rngStateB = num2;
      this.rngStateC = num3;
      this.rngStateD = num4;
    }

    /// <summary>
    /// Returns the full 32-bit state word produced by one step.
    /// </summary>
    internal uint NextUInt()
    {
      uint num = this.rngStateA ^ this.rngStateA << 11;
      this.rngStateA = this.rngStateB;
      this.rngStateB = this.rngStateC;
      this.rngStateC = this.rngStateD;
      return this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num ^ (int) (num >> 8));
    }

    /// <summary>
    /// Returns the new state word masked to 31 bits, so the result lies between 0 and int.MaxValue.
    /// </summary>
    internal int NextPositiveInt()
    {
      uint num = this.rngStateA ^ this.rngStateA << 11;
      this.rngStateA = this.rngStateB;
      this.rngStateB = this.rngStateC;
      this.rngStateC = this.rngStateD;
      return (int) (2147483647L & (long) (this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num ^ (int) (num >> 8))));
    }

    /// <summary>
    /// Hands out the bits of one 32-bit output, highest first, using licenseVersion as a moving
    /// one-bit mask over rngOutput. When the mask reaches 1, meaning bit 0 was just used, the next
    /// call draws a new word and resets the mask to bit 31. That gives 32 calls per generator step.
    /// The result is true when the masked bit is zero.
    /// </summary>
    internal bool NextBit()
    {
      if (this.licenseVersion == 1U)
      {
        uint num = this.rngStateA ^ this.rngStateA << 11;
        this.rngStateA = this.rngStateB;
        this.rngStateB = this.rngStateC;
        this.rngStateC = this.rngStateD;
        this.rngOutput = this.rngStateD = (uint) ((int) this.rngStateD ^ (int) (this.rngStateD >> 19) ^ (int) num ^ (int) (num >> 8));
        this.licenseVersion = 2147483648U;
        return ((int) this.rngOutput & (int) this.licenseVersion) == 0;
      }
      this.licenseVersion >>= 1;
      return ((int) this.rngOutput & (int) this.licenseVersion) == 0;
    }

    private void Noop()
    {
    }

    /// <summary>
    /// Compares the current time with the previous call in FILETIME units of 100 ns, where
    /// 10,000,000 units is one second. If two calls come less than one second apart, in either
    /// direction, the current process is terminated with exit code 1. The time is recorded only
    /// after that check.
    /// </summary>
    private static void OnTimerElapsed(object c, System.Timers.ElapsedEventArgs e)
    {
      if (Math.Abs(DateTime.Now.ToFileTimeUtc() - EmbeddedLicenseProvider.lastClockCheck.ToFileTimeUtc()) < 10000000L)
        EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
      EmbeddedLicenseProvider.lastClockCheck = DateTime.Now;
    }

    /// <summary>
    /// Checks that t bytes of c starting at o equal t bytes of e starting at s. It returns false
    /// instead of throwing when either range runs past its array, and returns true when t is 0 and
    /// both offsets are in range.
    /// </summary>
    private static bool BytesMatchAt(byte[] c, byte[] e, int o, int s, int t)
    {
      if (o + t > c.Length || s + t > e.Length)
        return false;
      for (int index = 0; index < t; ++index)
      {
        if ((int) c[o + index] != (int) e[s + index])
          return false;
      }
      return true;
    }

    /// <summary>
    /// Shows the cache's Currency text only when IsCustom is set. With BringToFront it may also
    /// start the ExpiryWatchdog timer (first after timerDelay ms, then every 30 s) when trialFlag
    /// is set, and it disables input to the main window. Listeners are always notified of the
    /// failure. With BringToFront the process is then terminated, after ShowMessage has returned.
    /// Errors from EnableWindow and TerminateProcess are swallowed.
    /// </summary>
    private static void HandleExpiredLicense(LicenseCache c)
    {
      if (c.IsCustom)
      {
        string currency = c.Currency;
        if (c.BringToFront)
        {
          if (EmbeddedLicenseProvider.trialFlag)
            ExpiryWatchdog.ShutdownTimer = new Timer(new TimerCallback(new ExpiryWatchdog().OnShutdownDue), (object) null, EmbeddedLicenseProvider.timerDelay, 30000);
          try
          {
            EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
          }
          catch
          {
          }
        }
        ShowMessage(currency);
      }
      LicenseHost.SystemEvents.NotifyLicenseFailure();
      if (!c.BringToFront)
        return;
      try
      {
        EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Follows the same sequence as HandleExpiredLicense, but is gated by IsEnforced and shows the
    /// Footer text instead.
    /// </summary>
    private static void HandleInvalidLicense(LicenseCache c)
    {
      if (c.IsEnforced)
      {
        string footer = c.Footer;
        if (c.BringToFront)
        {
          if (EmbeddedLicenseProvider.trialFlag)
            ExpiryWatchdog.ShutdownTimer = new Timer(new TimerCallback(new ExpiryWatchdog().OnShutdownDue), (object) null, EmbeddedLicenseProvider.timerDelay, 30000);
          try
          {
            EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
          }
          catch
          {
          }
        }
        ShowMessage(footer);
      }
      LicenseHost.SystemEvents.NotifyLicenseFailure();
      if (!c.BringToFront)
        return;
      try
      {
        EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Runs local activation. It builds a request around a fresh nonce, sends it through
    /// ActivationClient, AES-CBC decrypts the reply with key c and IV e, and checks its signature
    /// with t. It then requires the inner payload to start with 0 followed by the same nonce. Every
    /// refusal path, including any exception, sets resultState, calls a handler unless noOp is set,
    /// and returns false. On success resultState is left as passed in.
    /// </summary>
    internal static bool ValidateLicenseLocal(byte[] c, byte[] e, byte[] o, LicenseCache s, LicenseCache t, ref LicenseActionCodes.LicenseAction resultState, bool noOp)
    {
      try
      {
        byte[] buffer1 = new byte[8];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
          random.GetBytes(buffer1);
        ulong uint64_1 = BitConverter.ToUInt64(buffer1, 0);
        // The machine key defaults to BuildKeyFromCacheC encoded as UTF-16. A non-empty default
        // label replaces it unless it equals the string from GetString(230).
        byte[] bytes1 = Encoding.Unicode.GetBytes(BuildKeyFromCacheC(true, true, true, true, true, true, true));
        string label = GetDefaultLabel();
        if (label != null && label.Length > 0 && label != Support.CryptoProvider.GetString(230))
          bytes1 = Encoding.Unicode.GetBytes(label);
        byte[] bytes2 = BitConverter.GetBytes(o.Length);
        // Request layout: byte 0 = 0, bytes 1–8 = nonce, byte 9 = key length in bytes, bytes 10–13
        // = length of o as an int, then the key, then o. Example: a 29-character key (58 bytes)
        // with a 100-byte o gives 14 + 58 + 100 = 172 bytes. A key longer than 255 bytes makes
        // Convert.ToByte throw, which ends in Expired.
        byte[] sourceArray = new byte[14 + bytes1.Length + o.Length];
        sourceArray[0] = (byte) 0;
        Array.Copy((Array) buffer1, 0, (Array) sourceArray, 1, 8);
        sourceArray[9] = Convert.ToByte(bytes1.Length);
        Array.Copy((Array) bytes2, 0, (Array) sourceArray, 10, 4);
        Array.Copy((Array) bytes1, 0, (Array) sourceArray, 14, bytes1.Length);
        Array.Copy((Array) o, 0, (Array) sourceArray, 14 + bytes1.Length, o.Length);
        byte[] buffer2 = (byte[]) null;
        string serverAddress = s.ContactUrl;
        // When ContactUrl holds the GetString(284) marker past position 0, it is treated as a
        // ';'-separated list. Each entry is tried in turn until one returns a non-empty reply, and
        // that entry becomes serverAddress for later heartbeats. If none answers, the last
        // exception is rethrown and becomes Expired.
        if (s.ContactUrl.IndexOf(Support.CryptoProvider.GetString(284)) > 0)
        {
          Exception exception = (Exception) null;
          foreach (string text in s.ContactUrl.Split(';'))
          {
            try
            {
              string str = text.Trim();
              ActivationClient client = new ActivationClient(str);
              buffer2 = client.Activate2(sourceArray);
              if (buffer2 != null && buffer2.Length > 0)
              {
                serverAddress = str;
                break;
              }
            }
            catch (Exception ex)
            {
              exception = ex;
            }
          }
          if ((buffer2 == null || buffer2.Length == 0) && exception != null)
            throw exception;
        }
        else
        {
          ActivationClient client = new ActivationClient(s.ContactUrl);
          buffer2 = client.Activate2(sourceArray);
        }
        // A reply whose first byte is 1 means refusal (Invalid). No reply at all means Expired.
        // Both are checked before any decryption.
        if (buffer2 != null && buffer2.Length > 0 && (int) buffer2[0] == 1)
        {
          resultState = LicenseActionCodes.LicenseAction.Invalid;
          if (!noOp)
            EmbeddedLicenseProvider.HandleInvalidLicense(t);
          return false;
        }
        if (buffer2 == null || buffer2.Length == 0)
        {
          resultState = LicenseActionCodes.LicenseAction.Expired;
          if (!noOp)
            EmbeddedLicenseProvider.HandleExpiredLicense(t);
          return false;
        }
        SymmetricAlgorithm aes = Support.CryptoProvider.CreateAes();
        aes.Mode = CipherMode.CBC;
        ICryptoTransform decryptor = aes.CreateDecryptor(c, e);
        MemoryStream memoryStream1 = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream((Stream) memoryStream1, decryptor, CryptoStreamMode.Write);
        cryptoStream.Write(buffer2, 0, buffer2.Length);
        cryptoStream.FlushFinalBlock();
        byte[] array = memoryStream1.ToArray();
        memoryStream1.Close();
        cryptoStream.Close();
        // Decrypted layout: an int32 length, that many signed bytes, then the payload. The payload
        // needs at least 33 bytes: marker 0, the 8-byte nonce at 1, a Guid at 9–24, an int at 25
        // and the heartbeat interval in seconds at 29. A shorter payload throws inside the try and
        // becomes Expired.
        if (t.VerifySignature(array))
        {
          MemoryStream input = new MemoryStream(array);
          BinaryReader binaryReader = new BinaryReader((Stream) input);
          input.Position = 0L;
          int count1 = binaryReader.ReadInt32();
          byte[] data = binaryReader.ReadBytes(count1);
          byte[] buffer4 = binaryReader.ReadBytes((int) input.Length - 4 - data.Length);
          binaryReader.Close();
          if (buffer4.Length > 0 && (int) buffer4[0] == 0)
          {
            // A nonce mismatch is reported as Expired, not Invalid. Only a wrong marker byte
            // yields Invalid.
            if (EmbeddedLicenseProvider.BytesMatchAt(buffer1, buffer4, 0, 1, 8))
            {
              byte[] destinationArray = new byte[16];
              Array.Copy((Array) buffer4, 9, (Array) destinationArray, 0, 16);
              Guid guid = new Guid(destinationArray);
              int int32_1 = BitConverter.ToInt32(buffer4, 25);
              int int32_2 = BitConverter.ToInt32(buffer4, 29);
              // Only one LicenseChecker exists at a time: any previous instance is stopped before
              // the static is replaced.
              if (LicenseChecker.Instance != null)
                LicenseChecker.Instance.Stop();
              LicenseChecker.Instance = new LicenseChecker(uint64_1, bytes1, guid, int32_1, serverAddress, int32_2, t);
              // The heartbeat first runs after the interval and then repeats every interval. With
              // an interval of 0 the callback runs once at once and does not repeat.
              LicenseChecker.Instance.HeartbeatTimer = new Timer(new TimerCallback(LicenseChecker.Instance.CheckLicense), (object) null, int32_2 * 1000, int32_2 * 1000);
              return true;
            }
            resultState = LicenseActionCodes.LicenseAction.Expired;
            if (!noOp)
              EmbeddedLicenseProvider.HandleExpiredLicense(t);
            return false;
          }
          resultState = LicenseActionCodes.LicenseAction.Invalid;
          if (!noOp)
            EmbeddedLicenseProvider.HandleInvalidLicense(t);
          return false;
        }
        resultState = LicenseActionCodes.LicenseAction.Expired;
        if (!noOp)
          EmbeddedLicenseProvider.HandleExpiredLicense(t);
        return false;
      }
      catch (Exception)
      {
        resultState = LicenseActionCodes.LicenseAction.Expired;
        if (!noOp)
          EmbeddedLicenseProvider.HandleExpiredLicense(t);
        return false;
      }
    }

    /// <summary>
    /// Closes every registered session on process exit. Errors are ignored so that the exit
    /// continues.
    /// </summary>
    private static void OnProcessExit(object c, EventArgs e)
    {
      try
      {
        LicenseRegistry.CheckAllSessions((object) true);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Runs remote activation over a net.tcp WCF channel. The request is built the same way as in
    /// the local path, but the reply is not decrypted; it goes straight to
    /// LicenseCache.ValidateLicense and is then parsed with the same layout and nonce check.
    /// sSessionId stays "" on every failure and gets the new session's AuthToken on success.
    /// </summary>
    internal static bool ValidateLicenseRemote(
      byte[] c,
      byte[] e,
      LicenseCache o,
      LicenseCache s,
      ref LicenseActionCodes.LicenseAction resultState,
      bool noOp,
      bool serverSideForceUpdate,
      out string sSessionId,
      SecurityMode securityMode,
      NetworkCredential NetworkCredential)
    {
      sSessionId = "";
      try
      {
        // The exit hook is attached only once per process, guarded by the static
        // exitHookRegistered flag.
        if (!EmbeddedLicenseProvider.exitHookRegistered)
        {
          EmbeddedLicenseProvider.exitHookRegistered = true;
          AppDomain.CurrentDomain.ProcessExit += new EventHandler(EmbeddedLicenseProvider.OnProcessExit);
        }
        byte[] buffer = new byte[8];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
          random.GetBytes(buffer);
        ulong uint64 = BitConverter.ToUInt64(buffer, 0);
        byte[] bytes1 = Encoding.Unicode.GetBytes(BuildKeyFromCacheC(true, true, true, true, true, true, true));
        string label = GetDefaultLabel();
        if (label != null && label.Length > 0 && label != Support.CryptoProvider.GetString(230))
          bytes1 = Encoding.Unicode.GetBytes(label);
        byte[] bytes2 = Encoding.Unicode.GetBytes(Environment.MachineName);
        // Request layout: byte 0 = 0, bytes 1–8 = nonce, byte 9 = key length, then the key, one
        // length byte, then the UTF-16 machine name. Example: a 58-byte key and the name "PC01" (8
        // bytes) give 11 + 58 + 8 = 77 bytes. Either part over 255 bytes throws and becomes
        // Expired.
        byte[] sourceArray = new byte[11 + bytes1.Length + bytes2.Length];
        sourceArray[0] = (byte) 0;
        Array.Copy((Array) buffer, 0, (Array) sourceArray, 1, 8);
        sourceArray[9] = Convert.ToByte(bytes1.Length);
        Array.Copy((Array) bytes1, 0, (Array) sourceArray, 10, bytes1.Length);
        sourceArray[10 + bytes1.Length] = Convert.ToByte(bytes2.Length);
        Array.Copy((Array) bytes2, 0, (Array) sourceArray, 11 + bytes1.Length, bytes2.Length);
        EndpointAddress address = new EndpointAddress(new Uri(o.ServerUrlAlias));
        // The binding uses the caller's security mode and a 4500-connection limit. Windows
        // credentials are applied only when NetworkCredential is given.
        NetTcpBinding binding = new NetTcpBinding(securityMode);
        binding.MaxConnections = 4500;
        ChannelFactory<ILicenseService> channelFactory = new ChannelFactory<ILicenseService>((Binding) binding, address);
        if (NetworkCredential != null)
          channelFactory.Credentials.Windows.ClientCredential = NetworkCredential;
        ILicenseService channel = channelFactory.CreateChannel();
        byte[] buffer2 = channel.RequestSession(sourceArray);
        if (buffer2 != null && buffer2.Length > 0 && (int) buffer2[0] == 1)
        {
          resultState = LicenseActionCodes.LicenseAction.Invalid;
          if (!noOp)
            EmbeddedLicenseProvider.HandleInvalidLicense(s);
          return false;
        }
        if (buffer2 == null || buffer2.Length == 0)
        {
          resultState = LicenseActionCodes.LicenseAction.Expired;
          if (!noOp)
            EmbeddedLicenseProvider.HandleExpiredLicense(s);
          return false;
        }
        byte[] numArray = buffer2;
        if (LicenseCache.ValidateLicense(numArray))
        {
          MemoryStream input = new MemoryStream(numArray);
          BinaryReader binaryReader = new BinaryReader((Stream) input);
          input.Position = 0L;
          int count1 = binaryReader.ReadInt32();
          byte[] data = binaryReader.ReadBytes(count1);
          byte[] buffer3 = binaryReader.ReadBytes((int) input.Length - 4 - data.Length);
          binaryReader.Close();
          if (buffer3.Length > 0 && (int) buffer3[0] == 0)
          {
            if (EmbeddedLicenseProvider.BytesMatchAt(buffer, buffer3, 0, 1, 8))
            {
              byte[] destinationArray = new byte[16];
              Array.Copy((Array) buffer3, 9, (Array) destinationArray, 0, 16);
              Guid guid = new Guid(destinationArray);
              int int32_1 = BitConverter.ToInt32(buffer3, 25);
              int int32_2 = BitConverter.ToInt32(buffer3, 29);
              // With serverSideForceUpdate, all registered sessions are cleared before the new one
              // is added. The session keeps the channel and factory, plus its own new binding with
              // the same settings, for later calls.
              if (serverSideForceUpdate)
                LicenseRegistry.ClearSessions();
              LicenseRegistry instance = new LicenseRegistry(uint64, bytes1, guid, int32_1, o.ServerUrlAlias, int32_2, s, channel, channelFactory);
              instance.Endpoint = o.ServerUrlAlias;
              instance.Binding = new NetTcpBinding(securityMode);
              instance.Binding.MaxConnections = 4500;
              instance.Credential = NetworkCredential;
              LicenseRegistry.RegisterSession(instance.AuthToken, instance);
              // The expiry timer fires every interval from bytes 29–32, converted from seconds to
              // milliseconds.
              instance.ExpiryTimer = new Timer(new TimerCallback(instance.OnExpiryTick), (object) null, int32_2 * 1000, int32_2 * 1000);
              sSessionId = instance.AuthToken;
              return true;
            }
            resultState = LicenseActionCodes.LicenseAction.Expired;
            if (!noOp)
              EmbeddedLicenseProvider.HandleExpiredLicense(s);
            return false;
          }
          resultState = LicenseActionCodes.LicenseAction.Invalid;
          if (!noOp)
            EmbeddedLicenseProvider.HandleInvalidLicense(s);
          return false;
        }
        resultState = LicenseActionCodes.LicenseAction.Expired;
        if (!noOp)
          EmbeddedLicenseProvider.HandleExpiredLicense(s);
        return false;
      }
      catch (Exception)
      {
        resultState = LicenseActionCodes.LicenseAction.Expired;
        if (!noOp)
          EmbeddedLicenseProvider.HandleExpiredLicense(s);
        return false;
      }
    }

    /// <summary>
    /// Lets RefreshLicenseState run from a BackgroundWorker in update mode.
    /// </summary>
    private static void OnBackgroundWork(object c, DoWorkEventArgs e) => EmbeddedLicenseProvider.RefreshLicenseState(true);

    /// <summary>
    /// Outside update mode this runs once. Update mode always runs, never takes the cached keys
    /// from stored data, and so always rebuilds and persists them. Stored state is read in this
    /// order: registry, assembly folder and drives, then common application data. Each step may
    /// replace c1 with a copy that has a higher FeatureMask.
    /// </summary>
    internal static void RefreshLicenseState(bool isUpdateMode)
    {
      if (EmbeddedLicenseProvider.initialized && !isUpdateMode)
        return;
      EmbeddedLicenseProvider.initialized = true;
      string str1 = "";
      bool flag1 = false;
      LicenseData c1 = null;
      try
      {
        str1 = EmbeddedLicenseProvider.BuildLicenseKey(false);
        EmbeddedLicenseProvider.ReadRegistryState(ref c1, (string) null, str1);
        EmbeddedLicenseProvider.ReadAssemblyState(ref c1, Type.GetTypeFromHandle(ResourceHelper.ResolveTypeHandle(33554592)), str1);
        EmbeddedLicenseProvider.ReadCommonAppDataState(ref c1, (string) null, str1);
        // CustomerEmail must split on '\' into at least three parts and ProductName must be base64
        // of UTF-16 text. Otherwise the exception is swallowed and flag1 stays false, because it
        // is set last.
        if (!isUpdateMode && c1 != null && c1.CustomerEmail != null && c1.CustomerEmail.Length > 0)
        {
          string[] strArray = c1.CustomerEmail.Split(new char[1]
          {
            '\\'
          }, StringSplitOptions.RemoveEmptyEntries);
          EmbeddedLicenseProvider.cachedKeyA = strArray[0].Trim();
          EmbeddedLicenseProvider.cachedKeyB = strArray[1].Trim();
          EmbeddedLicenseProvider.cachedKeyC = strArray[2].Trim();
          EmbeddedLicenseProvider.cachedIdentifier = Encoding.Unicode.GetString(Convert.FromBase64String(c1.ProductName));
          flag1 = true;
        }
      }
      catch
      {
      }
      // When GetLicenseChecksum returns 1718264361, the stored values are ignored and rebuilt.
      if (EmbeddedLicenseProvider.GetLicenseChecksum() == 1718264361)
        flag1 = false;
      if (!flag1)
      {
        // Rebuilding recomputes all three keys. The identifier comes from the first non-empty of
        // board serial, license key and disk serial, and otherwise keeps its previous value. The
        // keys are joined with the GetString(290) string, the identifier is stored as base64 of
        // UTF-16, and the result is persisted.
        EmbeddedLicenseProvider.cachedKeyA = EmbeddedLicenseProvider.BuildLicenseKeyFromCache(true, true, true, true, true, true, false);
        EmbeddedLicenseProvider.cachedKeyB = EmbeddedLicenseProvider.BuildKeyFromCacheB(true, true, true, true, true, true, false);
        EmbeddedLicenseProvider.cachedKeyC = EmbeddedLicenseProvider.BuildKeyFromCacheC(true, true, true, true, true, true, false);
        if (EmbeddedLicenseProvider.cachedBoardSerial != null && EmbeddedLicenseProvider.cachedBoardSerial.Length > 0)
          EmbeddedLicenseProvider.cachedIdentifier = EmbeddedLicenseProvider.cachedBoardSerial;
        else if (EmbeddedLicenseProvider.cachedLicenseKey != null && EmbeddedLicenseProvider.cachedLicenseKey.Length > 0)
          EmbeddedLicenseProvider.cachedIdentifier = EmbeddedLicenseProvider.cachedLicenseKey;
        else if (EmbeddedLicenseProvider.cachedDiskSerial != null && EmbeddedLicenseProvider.cachedDiskSerial.Length > 0)
          EmbeddedLicenseProvider.cachedIdentifier = EmbeddedLicenseProvider.cachedDiskSerial;
        if (c1 == null)
          c1 = new LicenseData();
        LicenseData licenseData = c1;
        string[] strArray = new string[5]
        {
          EmbeddedLicenseProvider.cachedKeyA,
          Support.CryptoProvider.GetString(290),
          EmbeddedLicenseProvider.cachedKeyB,
          Support.CryptoProvider.GetString(290),
          EmbeddedLicenseProvider.cachedKeyC
        };
        licenseData.CustomerEmail = string.Concat(strArray);
        c1.ProductName = Convert.ToBase64String(Encoding.Unicode.GetBytes(EmbeddedLicenseProvider.cachedIdentifier));
        EmbeddedLicenseProvider.PersistLicense(ref c1, Type.GetTypeFromHandle(ResourceHelper.ResolveTypeHandle(33554592)), false, str1);
      }
      bool lockTaken = false;
      try
      {
        Monitor.Enter(EmbeddedLicenseProvider.syncLock, ref lockTaken);
        // The 500 ms ClockWatchdog timer and the SystemChanged hook start at most once, and only
        // on a non-update run that accepted stored values. The lock stops two such runs from both
        // starting them.
        if (isUpdateMode || !flag1 || EmbeddedLicenseProvider.timerStarted)
          return;
        EmbeddedLicenseProvider.timerStarted = true;
        ClockWatchdog.CleanupTimer = new Timer(new TimerCallback(ClockWatchdog.OnTimerElapsed), (object) null, 500, 500);
        LicenseHost.SystemEvents.SystemChanged += new LicenseHost.SystemEvents.SystemEventHandler(EmbeddedLicenseProvider.DetachRefreshHandler);
      }
      finally
      {
        if (lockTaken)
          Monitor.Exit(EmbeddedLicenseProvider.syncLock);
      }
    }

    /// <summary>
    /// Unsubscribes itself on the first SystemChanged event, and eventDetached makes later calls
    /// return early. Removal works with a new delegate because delegates compare equal by target
    /// and method.
    /// </summary>
    private static void DetachRefreshHandler()
    {
      if (EmbeddedLicenseProvider.eventDetached)
        return;
      EmbeddedLicenseProvider.eventDetached = true;
      try
      {
        LicenseHost.SystemEvents.SystemChanged -= new LicenseHost.SystemEvents.SystemEventHandler(EmbeddedLicenseProvider.DetachRefreshHandler);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Compares the cache's DefaultKeyName with freshly built keys of 29 characters: six
    /// 4-character groups at offsets 0, 5, 10, 15, 20 and 25. It counts mismatches only in groups
    /// whose cache flag is on. It returns true when the count stays within c, and false for any
    /// other key length. DefaultKeyName shorter than 29 characters makes Substring throw out of
    /// this method.
    /// </summary>
    internal static bool CheckKeyMatch(
      int c,
      LicenseCache e,
      ref bool o,
      ref bool s,
      ref bool t,
      ref bool a,
      ref bool f,
      ref bool g)
    {
      // The out flags report per-group matches against key C only, whatever the enable flags: f =
      // group 0, o = 1, s = 2, t = 3, a = 4, g = 5.
      o = false;
      s = false;
      t = false;
      a = false;
      f = false;
      g = false;
      string str = EmbeddedLicenseProvider.BuildKeyFromCacheC(e.AllowUpgrade, e.IsSilent, e.IsLocked, e.IsCached, e.AllowRetry, e.AllowRemote, true);
      if (str.Length == 29)
      {
        int num = 0;
        if (e.AllowRetry && e.DefaultKeyName.Substring(0, 4) != str.Substring(0, 4))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(0, 4) == str.Substring(0, 4))
          f = true;
        if (e.AllowUpgrade && e.DefaultKeyName.Substring(5, 4) != str.Substring(5, 4))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(5, 4) == str.Substring(5, 4))
          o = true;
        // Groups 2 and 4 also count as matched when IsKnownMacHash or IsKnownKey accepts the
        // stored group. This tolerance applies only to key C.
        if (e.IsSilent && e.DefaultKeyName.Substring(10, 4) != str.Substring(10, 4) && !EmbeddedLicenseProvider.IsKnownMacHash(e.DefaultKeyName.Substring(10, 4)))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(10, 4) == str.Substring(10, 4))
          s = true;
        else if (EmbeddedLicenseProvider.IsKnownMacHash(e.DefaultKeyName.Substring(10, 4)))
          s = true;
        if (e.IsLocked && e.DefaultKeyName.Substring(15, 4) != str.Substring(15, 4))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(15, 4) == str.Substring(15, 4))
          t = true;
        if (e.IsCached && e.DefaultKeyName.Substring(20, 4) != str.Substring(20, 4) && !EmbeddedLicenseProvider.IsKnownKey(e.DefaultKeyName.Substring(20, 4)))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(20, 4) == str.Substring(20, 4))
          a = true;
        else if (EmbeddedLicenseProvider.IsKnownKey(e.DefaultKeyName.Substring(20, 4)))
          a = true;
        if (e.AllowRemote && e.DefaultKeyName.Substring(25, 4) != str.Substring(25, 4))
          checked { ++num; }
        if (e.DefaultKeyName.Substring(25, 4) == str.Substring(25, 4))
          g = true;
        // When mismatches exceed Timeout, key B and then the full license key are tried in turn,
        // each recounting from zero. If a key's length is not 29, the previous count carries over.
        // As a last resort the count becomes 0 when DefaultKeyName equals a default label other
        // than GetString(230).
        if (e.Timeout - num < 0)
        {
          string str2 = EmbeddedLicenseProvider.BuildKeyFromCacheB(e.AllowUpgrade, e.IsSilent, e.IsLocked, e.IsCached, e.AllowRetry, e.AllowRemote, true);
          if (str2.Length == 29)
          {
            num = 0;
            if (e.AllowRetry && e.DefaultKeyName.Substring(0, 4) != str2.Substring(0, 4))
              checked { ++num; }
            if (e.AllowUpgrade && e.DefaultKeyName.Substring(5, 4) != str2.Substring(5, 4))
              checked { ++num; }
            if (e.IsSilent && e.DefaultKeyName.Substring(10, 4) != str2.Substring(10, 4))
              checked { ++num; }
            if (e.IsLocked && e.DefaultKeyName.Substring(15, 4) != str2.Substring(15, 4))
              checked { ++num; }
            if (e.IsCached && e.DefaultKeyName.Substring(20, 4) != str2.Substring(20, 4))
              checked { ++num; }
            if (e.AllowRemote && e.DefaultKeyName.Substring(25, 4) != str2.Substring(25, 4))
              checked { ++num; }
          }
          if (e.Timeout - num < 0)
          {
            string str3 = EmbeddedLicenseProvider.BuildLicenseKeyFromCache(e.AllowUpgrade, e.IsSilent, e.IsLocked, e.IsCached, e.AllowRetry, e.AllowRemote, true);
            if (str3.Length == 29)
            {
              num = 0;
              if (e.AllowRetry && e.DefaultKeyName.Substring(0, 4) != str3.Substring(0, 4))
                checked { ++num; }
              if (e.AllowUpgrade && e.DefaultKeyName.Substring(5, 4) != str3.Substring(5, 4))
                checked { ++num; }
              if (e.IsSilent && e.DefaultKeyName.Substring(10, 4) != str3.Substring(10, 4))
                checked { ++num; }
              if (e.IsLocked && e.DefaultKeyName.Substring(15, 4) != str3.Substring(15, 4))
                checked { ++num; }
              if (e.IsCached && e.DefaultKeyName.Substring(20, 4) != str3.Substring(20, 4))
                checked { ++num; }
              if (e.AllowRemote && e.DefaultKeyName.Substring(25, 4) != str3.Substring(25, 4))
                checked { ++num; }
            }
            if (e.Timeout - num < 0)
            {
              string label = EmbeddedLicenseProvider.GetDefaultLabel();
              if (e.DefaultKeyName == label && label != Support.CryptoProvider.GetString(230))
                num = 0;
            }
          }
        }
        // Example: Timeout = 1 and c = 1, with key C differing in enabled groups 0 and 1, gives
        // num = 2, so key B is tried. If B differs in one enabled group, num = 1, which is no
        // longer over Timeout, and 1 - 1 = 0 returns true.
        if (c - num < 0)
          return false;
      }
      else
        return false;
      return true;
    }

    /// <summary>
    /// Reads the optional currentKey location first, then lastLicenseKey. Because ties keep the
    /// earlier copy, order matters only for equal FeatureMask.
    /// </summary>
    internal static void ReadRegistryStores(ref LicenseData c, string e, bool o)
    {
      if (o)
        EmbeddedLicenseProvider.ReadRegistryState(ref c, e, EmbeddedLicenseProvider.currentKey);
      EmbeddedLicenseProvider.ReadRegistryState(ref c, e, EmbeddedLicenseProvider.lastLicenseKey);
    }

    /// <summary>
    /// Tries HKCU, HKCR, HKU and HKLM in that order. With e null it opens the first of two
    /// LicenseFieldNames base paths that exists; otherwise it opens e. In each case the path ends
    /// with o and the GetString(290) string. Errors per hive are swallowed so the other hives are
    /// still read. A copy replaces c only when c is null or the copy's FeatureMask is strictly
    /// higher.
    /// </summary>
    internal static void ReadRegistryState(ref LicenseData c, string e, string o)
    {
      for (int index = 0; index < 4; ++index)
      {
        try
        {
          string str1 = LicenseFieldNames.LicenseFieldKey01;
          string str2 = LicenseFieldNames.LicenseFieldKey03;
          string subkey = o + Support.CryptoProvider.GetString(290);
          RegistryKey registryKey;
          switch (index)
          {
            case 0:
              registryKey = Registry.CurrentUser;
              break;
            case 1:
              registryKey = Registry.ClassesRoot;
              break;
            case 2:
              registryKey = Registry.Users;
              break;
            case 3:
              registryKey = Registry.LocalMachine;
              break;
            default:
              registryKey = Registry.CurrentUser;
              break;
          }
          RegistryKey key = (RegistryKey) null;
          if (e == null)
          {
            key = registryKey.OpenSubKey(str1 + subkey);
            if (key == null)
              key = registryKey.OpenSubKey(str2 + subkey);
          }
          else
            key = registryKey.OpenSubKey(e + subkey);
          if (key != null)
          {
            LicenseData licenseData = new LicenseData();
            licenseData.LoadEncrypted((string) key.GetValue(Support.CryptoProvider.GetString(296)), EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
            if (c == null)
              c = licenseData;
            if (licenseData.FeatureMask > c.FeatureMask)
              c = licenseData;
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Uses o as the file name when it is non-empty, otherwise lastLicenseKey. It reads from the
    /// assembly's folder, then from the Personal folder and each removable drive.
    /// </summary>
    internal static void ReadAssemblyState(ref LicenseData c, Type e, string o)
    {
      string sLicenseKey = EmbeddedLicenseProvider.lastLicenseKey;
      if (o != null && o.Length > 0)
        sLicenseKey = o;
      try
      {
        if (Support.CryptoProvider.GetAssemblyLocation(e.Assembly).ToString().Length > 0 && File.Exists(Support.CryptoProvider.GetAssemblyLocation(e.Assembly).ToString()))
        {
          LicenseData licenseData = new LicenseData();
          string str = EmbeddedLicenseProvider.TryReadFileText(Path.GetDirectoryName(Support.CryptoProvider.GetAssemblyLocation(e.Assembly).ToString()), sLicenseKey);
          if (str != null && str.Length > 0)
          {
            licenseData.LoadEncrypted(str, EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
            if (c == null)
              c = licenseData;
            if (licenseData.FeatureMask > c.FeatureMask)
              c = licenseData;
          }
        }
      }
      catch
      {
      }
      try
      {
        // The starting letter comes from the key's first UTF-8 byte: values over 26 keep only
        // their low 4 bits, then 64 is added. Example: 'K' (75) gives 75 & 15 = 11, so 75;
        // ReadDriveState increments first and so starts at 'L'. An empty key throws here and skips
        // the whole drive scan.
        int num1 = (int) Encoding.UTF8.GetBytes(sLicenseKey)[0] & (int) byte.MaxValue;
        if (num1 > 26)
          num1 &= 15;
        int num2 = num1 + 64;
        EmbeddedLicenseProvider.ReadDriveState(Environment.GetFolderPath(Environment.SpecialFolder.Personal), sLicenseKey, num2, ref c);
        List<DriveInfo> drives = EmbeddedLicenseProvider.GetRemovableDrives();
        foreach (DriveInfo driveInfo in drives)
        {
          try
          {
            EmbeddedLicenseProvider.ReadDriveState(driveInfo.Name, sLicenseKey, num2, ref c);
          }
          catch
          {
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Scans drives only on the first call and returns the same static list afterwards, so drives
    /// attached later are not seen. A drive whose check throws is left out.
    /// </summary>
    internal static List<DriveInfo> GetRemovableDrives()
    {
      if (EmbeddedLicenseProvider.drivesScanned)
        return EmbeddedLicenseProvider.removableDrives;
      EmbeddedLicenseProvider.drivesScanned = true;
      DriveInfo[] drives = DriveInfo.GetDrives();
      for (int index = 0; index < drives.Length; ++index)
      {
        DriveInfo driveInfo = drives[index];
        try
        {
          if (EmbeddedLicenseProvider.IsDriveUsable(driveInfo))
            EmbeddedLicenseProvider.removableDrives.Add(driveInfo);
        }
        catch
        {
        }
      }
      return EmbeddedLicenseProvider.removableDrives;
    }

    /// <summary>
    /// Requires a ready drive whose format equals the GetString(302) string and whose upper-cased
    /// DriveType name equals the GetString(314) string.
    /// </summary>
    internal static bool IsReadyRemovableDrive(object c)
    {
      DriveInfo driveInfo = (DriveInfo) c;
      return driveInfo.IsReady && driveInfo.DriveFormat == Support.CryptoProvider.GetString(302) && ((object) driveInfo.DriveType).ToString().ToUpper() == Support.CryptoProvider.GetString(314);
    }

    /// <summary>
    /// Runs the drive check on a task and waits at most 100 ms, so a slow drive counts as unusable
    /// while its task keeps running. A check that faults in time rethrows through Result and is
    /// caught by GetRemovableDrives.
    /// </summary>
    internal static bool IsDriveUsable(DriveInfo c)
    {
      Task<bool> task = Task<bool>.Factory.StartNew(new Func<object, bool>(EmbeddedLicenseProvider.IsReadyRemovableDrive), (object) c);
      task.Wait(100);
      return task.IsCompleted && task.Result;
    }

    /// <summary>
    /// Walks 26 letters starting after o, wrapping from Z to A. Example: o = 75 gives L through Z,
    /// then A through K. At each letter it looks for folders matching the letter followed by the
    /// GetString(328) pattern. The first letter with any match is read and merged, and the walk
    /// stops there even if reading fails.
    /// </summary>
    private static void ReadDriveState(string c, string e, int o, ref LicenseData s)
    {
      try
      {
        byte num = (byte) o;
        for (int index = 0; index < 26; ++index)
        {
          num = (byte) ((uint) num + 1U);
          if ((int) num > 90)
            num = (byte) 65;
          string[] directories = Directory.GetDirectories(c, Encoding.ASCII.GetString(new byte[1]{ num }) + Support.CryptoProvider.GetString(328));
          if (directories != null && directories.Length > 0)
          {
            try
            {
              LicenseData c1 = new LicenseData();
              string str = EmbeddedLicenseProvider.TryReadFileText(directories[0], e);
              if (str != null && str.Length > 0)
              {
                c1.LoadEncrypted(str, EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
                if (s == null)
                  s = c1;
                if (c1.FeatureMask > s.FeatureMask)
                  s = c1;
              }
              break;
            }
            catch
            {
              break;
            }
          }
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Reads the lastLicenseKey file first and the currentKey file second, the reverse of
    /// ReadRegistryStores' order.
    /// </summary>
    internal static void ReadFileStates(ref LicenseData c, string e, bool o)
    {
      EmbeddedLicenseProvider.ReadCommonAppDataState(ref c, e, EmbeddedLicenseProvider.lastLicenseKey);
      if (!o)
        return;
      EmbeddedLicenseProvider.ReadCommonAppDataState(ref c, e, EmbeddedLicenseProvider.currentKey);
    }

    /// <summary>
    /// Builds the path by plain concatenation: common application data, then the folder
    /// (LicenseFieldKey04 or e), then o. Any separators must therefore come from those values. The
    /// file's bytes are read as UTF-16 text before decryption, and ties keep the existing copy.
    /// </summary>
    internal static void ReadCommonAppDataState(ref LicenseData c, string e, string o)
    {
      try
      {
        string str = LicenseFieldNames.LicenseFieldKey04;
        if (e != null)
          str = e;
        if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + str + o))
        {
          LicenseData c1 = new LicenseData();
          c1.LoadEncrypted(Encoding.Unicode.GetString(EmbeddedLicenseProvider.ReadAllBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + str + o)), EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
          if (c == null)
            c = c1;
          if (c1.FeatureMask <= c.FeatureMask)
            return;
          c = c1;
        }
      }
      catch
      {
      }
    }
  }
}
