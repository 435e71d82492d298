using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace App.Licensing
{
    internal partial class EmbeddedLicenseProvider : LicenseProvider
    {
        internal partial class LicenseCache
        {
            private static Dictionary<string, int> fieldIndexes;

            internal bool LoadLicense(byte[] data)
            {
                MemoryStream stream;
                BinaryReader reader;
                byte[] header;
                byte[] body;
                string text;
                string[] parts;
                bool found;
                int i;
                string key;
                string extras;
                string[] extraParts;
                int j;

                try
                {
                    stream = new MemoryStream(data);
                    reader = new BinaryReader((Stream)stream);
                    stream.Position = 0L;
                    header = reader.ReadBytes(reader.ReadInt32());
                    body = reader.ReadBytes((int)(stream.Length - 4L - (long)header.Length));
                    reader.Close();
                    text = System.Text.Encoding.Unicode.GetString(body, 0, body.Length);
                    this.Entries.Clear();
                    this.Extras.Clear();
                    parts = text.Split(new char[1]
                    {
                      '|'
                    });
                    found = false;
                    for (i = 0; i < parts.Length / 2; ++i)
                    {
                        key = parts[i * 2];
                        if (key != null)
                        {
                            if (fieldIndexes == null)
                            {
                                fieldIndexes = new Dictionary<string, int>(72)
                                {
                                    {Support.CryptoProvider.azw(6682), 0},
                                    {Support.CryptoProvider.azw(6726), 1},
                                    {Support.CryptoProvider.azw(6760), 2},
                                    {Support.CryptoProvider.azw(6802), 3},
                                    {Support.CryptoProvider.azw(6830), 4},
                                    {Support.CryptoProvider.azw(6850), 5},
                                    {Support.CryptoProvider.azw(6872), 6},
                                    {Support.CryptoProvider.azw(6894), 7},
                                    {Support.CryptoProvider.azw(6920), 8},
                                    {Support.CryptoProvider.azw(6948), 9},
                                    {Support.CryptoProvider.azw(6958), 10},
                                    {Support.CryptoProvider.azw(6968), 11},
                                    {Support.CryptoProvider.azw(6980), 12},
                                    {Support.CryptoProvider.azw(6988), 13},
                                    {Support.CryptoProvider.azw(7012), 14},
                                    {Support.CryptoProvider.azw(7038), 15},
                                    {Support.CryptoProvider.azw(7064), 16},
                                    {Support.CryptoProvider.azw(7074), 17},
                                    {Support.CryptoProvider.azw(7096), 18},
                                    {Support.CryptoProvider.azw(7124), 19},
                                    {Support.CryptoProvider.azw(7144), 20},
                                    {Support.CryptoProvider.azw(7174), 21},
                                    {Support.CryptoProvider.azw(7208), 22},
                                    {Support.CryptoProvider.azw(7242), 23},
                                    {Support.CryptoProvider.azw(7266), 24},
                                    {Support.CryptoProvider.azw(7310), 25},
                                    {Support.CryptoProvider.azw(7342), 26},
                                    {Support.CryptoProvider.azw(7380), 27},
                                    {Support.CryptoProvider.azw(7412), 28},
                                    {Support.CryptoProvider.azw(7456), 29},
                                    {Support.CryptoProvider.azw(7488), 30},
                                    {Support.CryptoProvider.azw(7532), 31},
                                    {Support.CryptoProvider.azw(7556), 32},
                                    {Support.CryptoProvider.azw(7592), 33},
                                    {Support.CryptoProvider.azw(7610), 34},
                                    {Support.CryptoProvider.azw(7640), 35},
                                    {Support.CryptoProvider.azw(7664), 36},
                                    {Support.CryptoProvider.azw(7700), 37},
                                    {Support.CryptoProvider.azw(7722), 38},
                                    {Support.CryptoProvider.azw(7756), 39},
                                    {Support.CryptoProvider.azw(7772), 40},
                                    {Support.CryptoProvider.azw(7820), 41},
                                    {Support.CryptoProvider.azw(7874), 42},
                                    {Support.CryptoProvider.azw(7900), 43},
                                    {Support.CryptoProvider.azw(7934), 44},
                                    {Support.CryptoProvider.azw(7982), 45},
                                    {Support.CryptoProvider.azw(8008), 46},
                                    {Support.CryptoProvider.azw(8034), 47},
                                    {Support.CryptoProvider.azw(8072), 48},
                                    {Support.CryptoProvider.azw(8118), 49},
                                    {Support.CryptoProvider.azw(8154), 50},
                                    {Support.CryptoProvider.azw(8184), 51},
                                    {Support.CryptoProvider.azw(8208), 52},
                                    {Support.CryptoProvider.azw(8248), 53},
                                    {Support.CryptoProvider.azw(8288), 54},
                                    {Support.CryptoProvider.azw(8332), 55},
                                    {Support.CryptoProvider.azw(8364), 56},
                                    {Support.CryptoProvider.azw(8402), 57},
                                    {Support.CryptoProvider.azw(8440), 58},
                                    {Support.CryptoProvider.azw(8490), 59},
                                    {Support.CryptoProvider.azw(8548), 60},
                                    {Support.CryptoProvider.azw(8596), 61},
                                    {Support.CryptoProvider.azw(8638), 62},
                                    {Support.CryptoProvider.azw(8674), 63},
                                    {Support.CryptoProvider.azw(8726), 64},
                                    {Support.CryptoProvider.azw(8782), 65},
                                    {Support.CryptoProvider.azw(8834), 66},
                                    {Support.CryptoProvider.azw(8878), 67},
                                    {Support.CryptoProvider.azw(8908), 68},
                                    {Support.CryptoProvider.azw(8952), 69},
                                    {Support.CryptoProvider.azw(8996), 70},
                                    {Support.CryptoProvider.azw(9022), 71}
                                };
                            }
                            int index;
                            if (fieldIndexes.TryGetValue(key, out index))
                            {
                                switch (index)
                                {
                                    case 0:
                                        this.IsActive = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 1:
                                        this.IsOffline = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 2:
                                        this.ContactUrl = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 3:
                                        this.ServerUrlAlias = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 4:
                                        this.AllowExport = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 5:
                                        this.AllowOffline = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 6:
                                        this.AllowTrial = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 7:
                                        this.CheckNetwork = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 8:
                                        this.AllowAnonymous = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 9:
                                        this.IsCached = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 10:
                                        this.AllowUpgrade = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 11:
                                        this.AllowRetry = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 12:
                                        this.AllowRemote = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 13:
                                        this.AllowRename = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 14:
                                        this.AllowMigration = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 15:
                                        this.Note = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 16:
                                        this.IsSilent = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 17:
                                        this.IsLocked = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 18:
                                        this.AllowSharing = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 19:
                                        this.AllowRemote2 = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 20:
                                        this.EditionName = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 21:
                                        this.IsEnabled = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 22:
                                        this.GracePeriod = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 23:
                                        this.DefaultKeyName = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 24:
                                        this.GraceDays = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 25:
                                        this.Timeout = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 26:
                                        this.AllowExport2 = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 27:
                                        this.Encrypt = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 28:
                                        this.ReadLimit = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 29:
                                        this.IsSuspended = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 30:
                                        this.ExpiresOn = this.ParseDate(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 31:
                                        this.AllowRefresh = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 32:
                                        this.MeterLimit = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 33:
                                        this.AllowReset = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 34:
                                        this.Interval = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 35:
                                        this.AllowWarning = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 36:
                                        this.CacheTime = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 37:
                                        this.AllowCopy = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 38:
                                        this.Level = this.ParseInt(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 39:
                                        this.AllowSkip = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 40:
                                        this.ShowBanner = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 41:
                                        this.AllowOffline2 = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 42:
                                        this.AllowReset2 = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 43:
                                        this.BringToFront = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 44:
                                        this.RequireRestart = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 45:
                                        this.LogEvents = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 46:
                                        this.LogErrors = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 47:
                                        this.NotifyOwner = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 48:
                                        this.AllowTransfer = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 49:
                                        this.IsBundled = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 50:
                                        this.IsDemo = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 51:
                                        this.AllowOverride = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 52:
                                        this.IsCustom = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 53:
                                        this.IsEnforced = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 54:
                                        this.SendReport = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 55:
                                        this.IsNotified = this.ParseBool(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 56:
                                        this.OwnerName = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 57:
                                        this.ApiUrl = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 58:
                                        this.CompanyName = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 59:
                                        this.ContactUrl2 = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 60:
                                        this.ActivationUrl = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 61:
                                        this.ReactivationUrl = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 62:
                                        this.Region = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 63:
                                        this.Currency = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 64:
                                        this.Message = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 65:
                                        this.Footer = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 66:
                                        this.DeactivationUrl = this.DecodeText(parts[i * 2 + 1]);
                                        continue;
                                    case 67:
                                        this.IsLegacy = this.ParseBool(parts[i * 2 + 1]);
                                        continue;
                                    case 68:
                                        this.CacheDays = this.ParseInt(parts[i * 2 + 1]);
                                        continue;
                                    case 69:
                                        this.Channel = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 70:
                                        this.Salt = this.DecodeText(parts[i * 2 + 1]);
                                        found = true;
                                        continue;
                                    case 71:
                                        found = true;
                                        extras = this.DecodeText(parts[i * 2 + 1]);
                                        extraParts = extras.Split(new char[1]
                                        {
                                            '|'
                                        });
                                        for (j = 0; j < extraParts.Length / 2; ++j)
                                        {
                                            this.Extras.Add((object)extraParts[j * 2].Replace(Support.CryptoProvider.azw(9052), Support.CryptoProvider.azw(4064)), (object)extraParts[j * 2 + 1].Replace(Support.CryptoProvider.azw(9052), Support.CryptoProvider.azw(4064)));
                                        }
                                        continue;
                                    default:
                                        continue;
                                }
                            }
                        }
                    }
                    if (!found)
                    {
                        return false;
                    }
                    if ((this.Encrypt || this.IsSuspended || this.AllowRefresh || this.AllowReset || this.AllowWarning || this.AllowCopy))
                        this.AllowSkip = false;
                    if (this.AllowExport)
                        this.ContactUrl = this.ServerUrlAlias;
                }
                catch
                {
                    return false;
                }

                return true;
            }

            internal bool ParseBool(string value)
            {
                if (value == Support.CryptoProvider.azw(296))
                    return true;
                return false;
            }

            internal int ParseInt(string value)
            {
                return Convert.ToInt32(value);
            }

            internal string DecodeText(string value)
            {
                byte[] bytes;
                if (value.Length != 0)
                {
                    bytes = Convert.FromBase64String(value);
                    return Encoding.Unicode.GetString(bytes, 0, bytes.Length).Trim();
                }
                return "";
            }

            internal DateTime ParseDate(string value)
            {
                string year = value.Substring(0, 4);
                string month = value.Substring(4, 2);
                string day = value.Substring(6, 2);
                string hour = Support.CryptoProvider.azw(4048);
                string minute = Support.CryptoProvider.azw(296);
                if (value.Length > 8)
                {
                    hour = value.Substring(8, 2);
                    minute = value.Substring(10, 2);
                }
                bool isUtc;
                isUtc = value.EndsWith(Support.CryptoProvider.azw(4054));
                if (isUtc)
                {
                    return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), 0, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    return new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day), Convert.ToInt32(hour), Convert.ToInt32(minute), 0);
                }
            }

            internal static bool AlwaysTrue()
            {
                return true;
            }

            internal static bool AlwaysFalse()
            {
                return false;
            }
        }

        internal class ActivationClient
        {
            private object proxy;

            public ActivationClient(string url)
            {
                this.proxy = (object)new ActivationService(url);
            }

            public byte[] Activate2(byte[] request)
            {
                return ((ActivationService)this.proxy).Activate(request);
            }
        }

        [WebServiceBinding(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
        [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
        [DebuggerStepThrough]
        [DesignerCategory("code")]
        internal class ActivationService : SoapHttpClientProtocol
        {
            private System.Threading.SendOrPostCallback activateCallback;

            public event ActivateCompletedEventHandler ActivateCompleted;

            public ActivationService(string url)
            {
                this.Url = url;
            }

            [SoapDocumentMethod("http://tempuri.org/Activate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
            [return: XmlElement(DataType = "base64Binary")]
            public byte[] Activate([XmlElement(DataType = "base64Binary")] byte[] license)
            {
                object[] results = this.Invoke(Support.CryptoProvider.azw(9068), new object[1]
                {
          (object) license
                });
                return (byte[])results[0];
            }

            public IAsyncResult BeginActivate(byte[] license, AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke(Support.CryptoProvider.azw(9068), new object[1]
                {
          (object) license
                }, callback, asyncState);
            }

            public byte[] EndActivate(IAsyncResult asyncResult)
            {
                object[] results = this.EndInvoke(asyncResult);
                return (byte[])results[0];
            }

            public void ActivateAsync(byte[] license)
            {
                this.ActivateAsyncWithState(license, (object)null);
            }

            public void ActivateAsyncWithState(byte[] license, object userState)
            {
                if ((this.activateCallback == null))
                {
                    this.activateCallback = new System.Threading.SendOrPostCallback(this.OnActivateCompleted);
                }
                this.InvokeAsync(Support.CryptoProvider.azw(9068), new object[1]
                {
          (object) license
                }, this.activateCallback, userState);
            }

            private void OnActivateCompleted(object arg)
            {
                if ((this.ActivateCompleted != null))
                {
                    InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                    this.ActivateCompleted((object)this, new ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
                }
            }

            public void CancelActivate(object userState)
            {
                this.CancelAsync(userState);
            }
        }

        [DebuggerStepThrough]
        [DesignerCategory("code")]
        [GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
        internal class ActivateCompletedEventArgs : AsyncCompletedEventArgs
        {
            private object[] results;

            internal ActivateCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
              : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            public byte[] GetResult()
            {
                this.RaiseExceptionIfNecessary();
                return (byte[])this.results[0];
            }
        }

        private class ClockWatchdog
        {
            internal static System.Threading.Timer CleanupTimer;
            private static bool cleanupDone;
            private static object syncRoot;

            static ClockWatchdog()
            {
                cleanupDone = false;
                syncRoot = new object();
            }

            internal static void OnTimerElapsed(object state)
            {
                bool lockTaken;
                object lockObject = null;

                lockTaken = false;
                try
                {
                    Monitor.Enter(lockObject = ClockWatchdog.syncRoot, ref lockTaken);
                    if ((!ClockWatchdog.cleanupDone && EmbeddedLicenseProvider.eventDetached))
                    {
                        ClockWatchdog.cleanupDone = true;
                        EmbeddedLicenseProvider.RefreshLicenseState(true);
                        ClockWatchdog.DisposeTimer();
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit(lockObject);
                }
            }

            public static void DisposeTimer()
            {
                if (ClockWatchdog.CleanupTimer != null)
                {
                    ClockWatchdog.CleanupTimer.Dispose();
                }
                ClockWatchdog.CleanupTimer = (System.Threading.Timer)null;
            }
        }

        internal class LicenseChecker
        {
            internal static LicenseChecker Instance;
            internal System.Threading.Timer HeartbeatTimer;
            private ulong licenseId;
            private byte[] payload;
            private int maxSilenceSeconds;
            private string serverUrl;
            private DateTime lastContact;
            private Guid clientGuid;
            private int productId;
            private EmbeddedLicenseProvider.LicenseCache info;

            internal static void ProcessLicense(EmbeddedLicenseProvider.LicenseCache license)
            {
                if (license.SendReport)
                {
                    string message = license.Message;
                    if (license.BringToFront)
                    {
                        if (EmbeddedLicenseProvider.trialFlag)
                        {
                            EmbeddedLicenseProvider.ExpiryWatchdog.ShutdownTimer = new System.Threading.Timer(new System.Threading.TimerCallback(new EmbeddedLicenseProvider.ExpiryWatchdog().OnShutdownDue), (object)null, EmbeddedLicenseProvider.timerDelay, 30000);
                        }
                        try
                        {
                            EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
                        }
                        catch
                        {
                        }
                    }
                    EmbeddedLicenseProvider.ShowMessage(message);
                }
                LicenseHost.SystemEvents.RmK8h6d8lY();
                if (license.BringToFront)
                {
                    try
                    {
                        EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
                    }
                    catch
                    {
                    }
                }
            }
            public LicenseChecker(ulong licenseId, byte[] payload, System.Guid clientGuid, int maxSilenceSeconds, string serverUrl, int productId, EmbeddedLicenseProvider.LicenseCache info)
            {
                this.licenseId = licenseId;
                this.payload = payload;
                this.clientGuid = clientGuid;
                this.maxSilenceSeconds = maxSilenceSeconds;
                this.serverUrl = serverUrl;
                this.productId = productId;
                this.info = info;
                this.lastContact = DateTime.Now;
            }

            public void Stop()
            {
                if (this.HeartbeatTimer != null)
                {
                    try
                    {
                        this.HeartbeatTimer.Change(-1, -1);
                        this.HeartbeatTimer.Dispose();
                        this.HeartbeatTimer = (System.Threading.Timer)null;
                    }
                    catch
                    {
                    }
                }
                LicenseChecker.Instance = (LicenseChecker)null;
            }

            internal void PingServer()
            {
                try
                {
                    byte[] idBytes = BitConverter.GetBytes(this.licenseId);
                    byte[] nonce = new byte[8];
                    using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                        random.GetBytes(nonce);
                    byte[] request = new byte[33 + this.payload.Length];
                    request[0] = 2;
                    Array.Copy((Array)idBytes, 0, (Array)request, 1, 8);
                    Array.Copy((Array)nonce, 0, (Array)request, 9, 8);
                    Array.Copy((Array)this.clientGuid.ToByteArray(), 0, (Array)request, 17, 16);
                    Array.Copy((Array)this.payload, 0, (Array)request, 33, this.payload.Length);
                    EmbeddedLicenseProvider.ActivationClient client = new EmbeddedLicenseProvider.ActivationClient(this.serverUrl);
                    byte[] response = client.Activate2(request);
                    if (response != null && response.Length >= 8)
                    {
                        byte[] decrypted = new byte[0];
                        SymmetricAlgorithm algorithm = Support.CryptoProvider.azt();
                        algorithm.Mode = CipherMode.CBC;
                        ICryptoTransform decryptor = algorithm.CreateDecryptor(EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
                        MemoryStream buffer = new MemoryStream();
                        CryptoStream cryptoStream = new CryptoStream((Stream)buffer, decryptor, CryptoStreamMode.Write);
                        cryptoStream.Write(response, 0, response.Length);
                        cryptoStream.FlushFinalBlock();
                        decrypted = buffer.ToArray();
                        buffer.Close();
                        cryptoStream.Close();
                        if (decrypted != null && decrypted.Length == 8 && EmbeddedLicenseProvider.BytesMatchAt(decrypted, nonce, 0, 0, 8))
                            this.lastContact = DateTime.Now;
                    }
                }
                catch
                {
                }
            }

            internal void CheckLicense(object state)
            {
                if ((DateTime.Now - this.lastContact).TotalSeconds > (double)this.maxSilenceSeconds)
                {
                    if (LicenseHost.SystemEvents.xd185R0Yy7().Rlj8r3XEPB)
                    {
                        LicenseHost.SystemEvents.xd185R0Yy7().u188Lcgc7g = LicenseActionCodes.LicenseAction.ConnectionLost;
                    }
                    else
                    {
                        if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.HDD)
                        {
                            LicenseHost.SystemEvents.xd185R0Yy7().hZktLZbCAK(LicenseActionCodes.LicenseAction.ConnectionLost);
                        }
                        if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.ExternalAssembly)
                        {
                            LicenseHost.SystemEvents.xd185R0Yy7().HVhtchgiEq(LicenseActionCodes.LicenseAction.ConnectionLost);
                        }
                    }
                    this.Stop();
                    LicenseHost.SystemEvents.mh68VnEjZo();
                    LicenseChecker.ProcessLicense(this.info);
                }
                else
                {
                    try
                    {
                        byte[] idBytes = BitConverter.GetBytes(this.licenseId);
                        byte[] nonce = new byte[8];
                        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                            random.GetBytes(nonce);
                        byte[] request = new byte[33 + this.payload.Length];
                        request[0] = 1;
                        Array.Copy((Array)idBytes, 0, (Array)request, 1, 8);
                        Array.Copy((Array)nonce, 0, (Array)request, 9, 8);
                        Array.Copy((Array)this.clientGuid.ToByteArray(), 0, (Array)request, 17, 16);
                        Array.Copy((Array)this.payload, 0, (Array)request, 33, this.payload.Length);
                        EmbeddedLicenseProvider.ActivationClient client = new EmbeddedLicenseProvider.ActivationClient(this.serverUrl);
                        byte[] response = client.Activate2(request);
                        if (response != null && response.Length >= 8)
                        {
                            byte[] decrypted = new byte[0];
                            SymmetricAlgorithm algorithm = Support.CryptoProvider.azt();
                            algorithm.Mode = CipherMode.CBC;
                            ICryptoTransform decryptor = algorithm.CreateDecryptor(EmbeddedLicenseProvider.EncryptionKey, EmbeddedLicenseProvider.EncryptionIv);
                            MemoryStream buffer = new MemoryStream();
                            CryptoStream cryptoStream = new CryptoStream((Stream)buffer, decryptor, CryptoStreamMode.Write);
                            cryptoStream.Write(response, 0, response.Length);
                            cryptoStream.FlushFinalBlock();
                            decrypted = buffer.ToArray();
                            buffer.Close();
                            cryptoStream.Close();
                            if (decrypted != null && decrypted.Length == 8 && EmbeddedLicenseProvider.BytesMatchAt(decrypted, nonce, 0, 0, 8))
                                this.lastContact = DateTime.Now;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        internal partial class LicenseRegistry
        {
            private static Dictionary<string, LicenseRegistry> activeSessions;
            internal System.Threading.Timer ExpiryTimer;
            private ulong licenseId;
            private byte[] payload;
            private int maxSilenceSeconds;
            private string licenseName;
            private DateTime lastCheckTime;
            private Guid clientGuid;
            private int productId;
            private ILicenseService channel;
            private EmbeddedLicenseProvider.LicenseCache info;
            private ChannelFactory<ILicenseService> channelFactory;
            internal NetTcpBinding Binding;
            internal NetworkCredential Credential;
            internal string Endpoint;
            internal string AuthToken;
            private bool connecting;

            private static void HandleLicense(EmbeddedLicenseProvider.LicenseCache license)
            {
                EmbeddedLicenseProvider.LicenseChecker.ProcessLicense(license);
            }

            internal static void StopAll()
            {
                bool lockTaken;
                Dictionary<string, LicenseRegistry> sessions = null;

                lockTaken = false;
                try
                {
                    Monitor.Enter((object)(sessions = LicenseRegistry.activeSessions), ref lockTaken);
                    foreach (KeyValuePair<string, LicenseRegistry> entry in LicenseRegistry.activeSessions)
                    {
                        entry.Value.StopTimer();
                    }
                }
                finally
                {
                    if (lockTaken) Monitor.Exit((object)sessions);
                }
            }
        }
    }
}
