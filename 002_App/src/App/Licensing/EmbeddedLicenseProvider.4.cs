/*
 * Keeps a static registry of license sessions and a set of timer-driven checkers that enforce
 * license limits. Each LicenseRegistry session holds a WCF channel to a license service and sends
 * heartbeats. A heartbeat refreshes lastCheckTime only when a validated reply echoes the request's
 * nonce and client GUID; after maxSilenceSeconds without one, the session reports ConnectionLost,
 * stops its timer and passes its LicenseCache to HandleLicense. The assembly, date and day-count
 * checkers each count a violation at most once per instance into a shared UsageCounter, and once
 * the counter trips they report expiry, may show a message and may terminate the process. The date
 * and day-count checkers hold the lock on EmbeddedLicenseProvider.bbo while they update and
 * persist LicenseData.
 */
namespace App.Licensing {
	internal partial class EmbeddedLicenseProvider : System.ComponentModel.LicenseProvider {
		internal partial class LicenseRegistry {
			/// <summary>
			/// Runs before any static member is used, so activeSessions exists for every registry
			/// call below.
			/// </summary>
			static LicenseRegistry() {
				activeSessions = new System.Collections.Generic.Dictionary<string, LicenseRegistry>();
			}

			/// <summary>
			/// A key that is not registered does nothing; the session keeps its channel and stays
			/// in activeSessions.
			/// </summary>
			internal static void StopTimerFor(string key) {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					// Enter with ref lockTaken lets the finally block release only a lock that was
					// actually taken, and syncRoot keeps the exact object that was locked for
					// Exit.
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					if (activeSessions.ContainsKey(key)) {
						activeSessions[key].StopTimer();
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			/// <summary>
			/// Reads Count without taking the dictionary lock, unlike the close, clear and check
			/// methods.
			/// </summary>
			internal static int GetSessionCount() {
				return activeSessions.Count;
			}

			/// <summary>
			/// Each session's channel is closed before the dictionary is emptied; session timers
			/// are not stopped here.
			/// </summary>
			internal static void CloseAllSessions() {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					foreach (System.Collections.Generic.KeyValuePair<string, LicenseRegistry> entry in activeSessions) {
						entry.Value.CloseChannel();
					}
					activeSessions.Clear();
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			/// <summary>
			/// Closes the channel before removing the entry, so the removed session holds no open
			/// channel; a missing key is a no-op.
			/// </summary>
			internal static void CloseSession(string key) {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					if (activeSessions.ContainsKey(key)) {
						activeSessions[key].CloseChannel();
						activeSessions.Remove(key);
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			/// <summary>
			/// Only drops the entries: channels are not closed and timers are not stopped, which is
			/// how this differs from CloseAllSessions.
			/// </summary>
			internal static void ClearSessions() {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					activeSessions.Clear();
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			/// <summary>
			/// No lock is taken here, and Dictionary.Add throws ArgumentException if the key is
			/// already registered.
			/// </summary>
			internal static void RegisterSession(string key, LicenseRegistry session) {
				activeSessions.Add(key, session);
			}

			/// <summary>
			/// AuthToken is a fresh GUID string for each instance, and lastCheckTime starts at
			/// construction, so the first silence window is measured from here.
			/// </summary>
			public LicenseRegistry(ulong id, byte[] data, System.Guid guid, int silenceSeconds, string name, int product, LicenseCache licenseInfo, ILicenseService serviceChannel, System.ServiceModel.ChannelFactory<ILicenseService> factory) {
				AuthToken = System.Guid.NewGuid().ToString();
				licenseId = id;
				payload = data;
				clientGuid = guid;
				maxSilenceSeconds = silenceSeconds;
				licenseName = name;
				productId = product;
				info = licenseInfo;
				channel = serviceChannel;
				lastCheckTime = System.DateTime.Now;
				channelFactory = factory;
			}

			/// <summary>
			/// Change(-1, -1) cancels further callbacks before Dispose; the field is then nulled so
			/// repeated calls do nothing, and any exception is swallowed.
			/// </summary>
			public void StopTimer() {
				if (ExpiryTimer != null) {
					try {
						ExpiryTimer.Change(-1, -1);
						ExpiryTimer.Dispose();
						ExpiryTimer = null;
					} catch {
					}
				}
			}

			/// <summary>
			/// A faulted channel is aborted rather than closed, and if Close throws it is aborted
			/// in the catch; in every path channel ends up null, so the next heartbeat reopens it.
			/// </summary>
			internal void CloseChannel() {
				System.ServiceModel.Channels.IChannel commChannel = null;
				try {
					try {
						try {
							if (channel != null) {
								commChannel = (System.ServiceModel.Channels.IChannel)channel;
								if (commChannel.State != System.ServiceModel.CommunicationState.Faulted) {
									commChannel.Close();
								} else {
									commChannel.Abort();
								}
							}
						} catch {
							if (commChannel != null) {
								commChannel.Abort();
							}
						}
					} finally {
						channel = null;
					}
				} catch {
					channel = null;
				}
			}

			/// <summary>
			/// While connecting is true, SendHeartbeat returns at once; both catches swallow
			/// everything, so the flag is always reset at the end.
			/// </summary>
			internal void OpenChannel() {
				connecting = true;
				try {
					channel = channelFactory.CreateChannel();
				} catch (System.Exception) {
					try {
						// When the existing factory cannot create a channel, a new factory is
						// built from Binding, Endpoint and, if set, Credential, and it replaces
						// channelFactory for later opens.
						System.ServiceModel.ChannelFactory<ILicenseService> newFactory = new System.ServiceModel.ChannelFactory<ILicenseService>(Binding, new System.ServiceModel.EndpointAddress(new System.Uri(Endpoint)));
						if (Credential != null) {
							newFactory.Credentials.Windows.ClientCredential = Credential;
						}
						channelFactory = newFactory;
						channel = channelFactory.CreateChannel();
					} catch (System.Exception) {
					}
				}
				connecting = false;
			}

			/// <summary>
			/// The parameter has the shape of a TimerCallback state; heartbeats run one after
			/// another while the dictionary lock is held, so a slow service call delays other
			/// registry operations.
			/// </summary>
			internal static void CheckAllSessions(object forced) {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					foreach (System.Collections.Generic.KeyValuePair<string, LicenseRegistry> entry in activeSessions) {
						entry.Value.SendHeartbeat(forced);
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			internal static void CheckSession(object forced, string key) {
				bool lockTaken = false;
				System.Collections.Generic.Dictionary<string, LicenseRegistry> syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = activeSessions, ref lockTaken);
					if (activeSessions.ContainsKey(key)) {
						activeSessions[key].SendHeartbeat(forced);
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}

			/// <summary>
			/// A heartbeat that arrives while a channel is being opened is skipped entirely,
			/// including the silence check below.
			/// </summary>
			internal void SendHeartbeat(object forced) {
				if (connecting) {
					return;
				}

				if (channel == null) {
					OpenChannel();
				}

				if (channel != null) {
					try {
						byte[] idBytes = System.BitConverter.GetBytes(licenseId);
						System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create();
						byte[] nonce = new byte[8];
						rng.GetBytes(nonce);
						// Request layout: byte 0 mode, bytes 1–8 license id, 9–16 random nonce,
						// 17–32 client GUID, then the payload; a 10-byte payload gives a 43-byte
						// request.
						byte[] request = new byte[33 + payload.Length];

						// Only a boxed true selects mode 2; null, false or any non-bool state
						// sends mode 1.
						if (forced is bool && (bool)forced) {
							request[0] = 2;
						} else {
							request[0] = 1;
						}

						System.Array.Copy(idBytes, 0, request, 1, 8);
						System.Array.Copy(nonce, 0, request, 9, 8);
						System.Array.Copy(clientGuid.ToByteArray(), 0, request, 17, 16);
						System.Array.Copy(payload, 0, request, 33, payload.Length);

						byte[] response = channel.EIGwTGOrLkVIf0FnPhJw9iR(request);

						// The reply is parsed only if it has at least 8 bytes and
						// LicenseCache.ValidateLicense accepts it; otherwise lastCheckTime is left
						// unchanged.
						if (response != null && response.Length >= 8) {
							byte[] signed = response;
							if (LicenseCache.ValidateLicense(signed)) {
								System.IO.MemoryStream stream = new System.IO.MemoryStream(signed);
								System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
								stream.Position = 0;
								// The reply starts with an Int32 length, then that many body
								// bytes, and the rest is the echo; a 100-byte reply with prefix 60
								// leaves 100 − 4 − 60 = 36 echo bytes.
								byte[] body = reader.ReadBytes(reader.ReadInt32());
								byte[] echo = reader.ReadBytes(((int)stream.Length) - 4 - body.Length);
								reader.Close();

								// lastCheckTime moves only when both BytesMatchAt checks of the
								// nonce and client GUID against the echo pass, so a reply to a
								// different request does not reset the silence clock.
								if (EmbeddedLicenseProvider.BytesMatchAt(nonce, echo, 0, 0, 8) && EmbeddedLicenseProvider.BytesMatchAt(clientGuid.ToByteArray(), echo, 0, 8, 16)) {
									lastCheckTime = System.DateTime.Now;
								}
							}
						}
					} catch {
						// On any failure the channel is closed and reopened, each step guarded,
						// and lastCheckTime is not refreshed, so repeated failures add up toward
						// the silence limit.
						try {
							CloseChannel();
						} catch {
						}

						try {
							OpenChannel();
						} catch {
						}
					}
				}

				// This runs even when no channel could be opened, so an unreachable service still
				// times out; with maxSilenceSeconds 300, a last good reply 301 seconds ago
				// triggers it.
				if ((System.DateTime.Now - lastCheckTime).TotalSeconds > maxSilenceSeconds) {
					// When Rlj8r3XEPB is set, only u188Lcgc7g is assigned; otherwise
					// ConnectionLost is reported only for the HDD or ExternalAssembly deployment
					// kinds.
					if (LicenseHost.SystemEvents.xd185R0Yy7().Rlj8r3XEPB) {
						LicenseHost.SystemEvents.xd185R0Yy7().u188Lcgc7g = LicenseActionCodes.LicenseAction.ConnectionLost;
					} else {
						if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.HDD) {
							LicenseHost.SystemEvents.xd185R0Yy7().hZktLZbCAK(LicenseActionCodes.LicenseAction.ConnectionLost);
						}

						if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.ExternalAssembly) {
							LicenseHost.SystemEvents.xd185R0Yy7().HVhtchgiEq(LicenseActionCodes.LicenseAction.ConnectionLost);
						}
					}

					// The timer is stopped first so no further heartbeat fires during the
					// handover; the session is not removed from activeSessions here.
					StopTimer();
					LicenseHost.SystemEvents.dKx8Fl24sy(AuthToken);
					LicenseHost.SystemEvents.mh68VnEjZo();
					HandleLicense(info);
				}
			}
		}

		/// <summary>
		/// Shared counting rule: with ShowBanner, action starts once ViolationCount reaches
		/// Threshold (Threshold 3 needs three counts); without it, any count above zero is enough.
		/// </summary>
		private class UsageCounter {
			internal int Threshold;
			internal int ViolationCount;

			public UsageCounter() {
			}
		}

		/// <summary>
		/// Instance is a single static slot, and Release clears it after disposing the timer.
		/// </summary>
		private class AssemblyLicenseWatcher {
			internal static AssemblyLicenseWatcher Instance;

			internal System.Threading.Timer CheckTimer;
			internal UsageCounter Counter;

			/// <summary>
			/// Ensures each watcher instance adds at most one violation to the shared counter,
			/// however often its callback runs.
			/// </summary>
			private bool counted;

			private LicenseCache options;
			private System.Reflection.Assembly assembly;

			public AssemblyLicenseWatcher(LicenseCache licenseOptions, System.Reflection.Assembly watchedAssembly) {
				assembly = watchedAssembly;
				options = licenseOptions;
			}

			public void Release() {
				if (CheckTimer != null) {
					CheckTimer.Dispose();
				}
				Instance = null;
			}

			/// <summary>
			/// Disposing its own timer first makes this callback effectively one-shot; the first
			/// call always counts a violation.
			/// </summary>
			internal void OnCheckDue(object timerState) {
				try {
					CheckTimer.Dispose();
				} catch {
				}

				if (!counted) {
					Counter.ViolationCount++;
					counted = true;
				}

				try {
					if (
						options.ShowBanner && Counter.Threshold <= Counter.ViolationCount ||
						!options.ShowBanner && Counter.ViolationCount > 0
					) {
						if (
							options != null &&
							options.AllowMigration
						) {
							// AllowMigration decides whether ExpiredMigratable or Expired is
							// passed to Rk7tdCtO2b.
							LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.ExpiredMigratable);
						} else {
							LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.Expired);
						}

						// The value from w5Zt3rxH2U is forwarded through hZktLZbCAK or HVhtchgiEq
						// depending on the deployment kind; other kinds forward nothing.
						if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.HDD) {
							LicenseHost.SystemEvents.xd185R0Yy7().hZktLZbCAK(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
						}

						if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.ExternalAssembly) {
							LicenseHost.SystemEvents.xd185R0Yy7().HVhtchgiEq(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
						}

						// With BringToFront, the main window is disabled before the message, and
						// when trialFlag is set an ExpiryWatchdog timer is started with timerDelay
						// as its due time, so termination follows on its own schedule.
						if (options.IsNotified) {
							if (options.BringToFront) {
								if (EmbeddedLicenseProvider.trialFlag) {
									EmbeddedLicenseProvider.ExpiryWatchdog.ShutdownTimer = new System.Threading.Timer(new EmbeddedLicenseProvider.ExpiryWatchdog().OnShutdownDue, null, EmbeddedLicenseProvider.timerDelay, 30000);
								}

								try {
									EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
								} catch {
								}
							}

							string message = options.DeactivationUrl;
							EmbeddedLicenseProvider.ShowMessage(message);
						}

						// RmK8h6d8lY runs whether or not a message was shown, and before any
						// termination.
						LicenseHost.SystemEvents.RmK8h6d8lY();

						// Ends the current process with exit code 1; a failure here is swallowed
						// and the callback simply returns.
						if (options.BringToFront) {
							try {
								EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
							} catch {
							}
						}
					}
				} catch {
				}
			}
		}

		/// <summary>
		/// ShutdownTimer is static so the callback can dispose the timer created on the expiry
		/// paths; each new assignment replaces the previous reference.
		/// </summary>
		private class ExpiryWatchdog {
			internal static System.Threading.Timer ShutdownTimer;

			public ExpiryWatchdog() {

			}

			/// <summary>
			/// Disposing first keeps the 30-second period from firing again; RmK8h6d8lY then runs
			/// before the process is terminated.
			/// </summary>
			internal void OnShutdownDue(object timerState) {
				ShutdownTimer.Dispose();
				LicenseHost.SystemEvents.RmK8h6d8lY();
				try {
					EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
				} catch {

				}
			}
		}

		/// <summary>
		/// Treats state.CreatedDate as the latest time seen and compares it with options.ExpiresOn.
		/// </summary>
		private class DateExpiryChecker {
			internal static DateExpiryChecker Instance;
			internal System.Threading.Timer CheckTimer;
			internal UsageCounter Counter;

			private bool counted;
			private LicenseCache options;
			private LicenseData state;
			private System.Type type;
			private byte[] primaryBytes;
			private byte[] secondaryBytes;

			public DateExpiryChecker(LicenseCache licenseOptions, LicenseData licenseState, System.Type licenseType, byte[] primary, byte[] secondary) {
				// These empty arrays are immediately replaced by the arguments, so null arguments
				// leave the fields null.
				primaryBytes = new byte[0];
				secondaryBytes = new byte[0];
				options = licenseOptions;
				state = licenseState;
				type = licenseType;
				primaryBytes = primary;
				secondaryBytes = secondary;
			}

			public void Release() {
				if (CheckTimer != null) {
					CheckTimer.Dispose();
				}
				Instance = null;
			}

			internal void OnCheckDue(object timerState) {
				bool lockTaken = false;
				object syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = EmbeddedLicenseProvider.bbo, ref lockTaken);
					// The stored date only moves forward: if the clock is set back from day 10 to
					// day 1, the stored value stays at day 10, and only a forward move is
					// persisted.
					if (System.DateTime.Compare(System.DateTime.Now, state.CreatedDate) >= 0) {
						state.CreatedDate = System.DateTime.Now;
						EmbeddedLicenseProvider.PersistLicense(ref state, type, true, null);
					}

					// Expiry is reached when the stored date equals or passes ExpiresOn.
					if (state.CreatedDate >= options.ExpiresOn) {
						if (!counted) {
							Counter.ViolationCount++;
							counted = true;
						}

						if (
							options.ShowBanner && Counter.Threshold <= Counter.ViolationCount ||
							!options.ShowBanner && Counter.ViolationCount > 0
						) {
							try {
								if (
									options != null &&
									options.AllowMigration
								) {
									LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.ExpiredMigratable);
								} else {
									LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.Expired);
								}

								if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.HDD) {
									LicenseHost.SystemEvents.xd185R0Yy7().hZktLZbCAK(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
								}

								if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.ExternalAssembly) {
									LicenseHost.SystemEvents.xd185R0Yy7().HVhtchgiEq(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
								}

								// The timer is disposed before the message is shown, so no further
								// checks queue up behind the lock.
								CheckTimer.Dispose();
								if (options.LogErrors) {
									string message = options.ApiUrl;
									// The ApiUrl template has LicenseFieldKey19 replaced by the
									// expiry date and LicenseFieldKey20 by the current time, both
									// using DateTime.ToString with the current culture.
									message = message.Replace(LicenseFieldNames.LicenseFieldKey19, options.ExpiresOn.ToString());
									message = message.Replace(LicenseFieldNames.LicenseFieldKey20, System.DateTime.Now.ToString());
									if (options.BringToFront) {
										if (EmbeddedLicenseProvider.trialFlag) {
											EmbeddedLicenseProvider.ExpiryWatchdog.ShutdownTimer = new System.Threading.Timer(new EmbeddedLicenseProvider.ExpiryWatchdog().OnShutdownDue, null, EmbeddedLicenseProvider.timerDelay, 30000);
										}

										try {
											EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
										} catch {
										}
									}
									EmbeddedLicenseProvider.ShowMessage(message);
								}
								LicenseHost.SystemEvents.RmK8h6d8lY();
								if (options.BringToFront) {
									try {
										EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
									} catch {
									}
								}
							} catch {
							}
						}
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}
		}

		/// <summary>
		/// Uses state.LicenseVersion as an accumulated day count, with state.IssuedDate marking the
		/// last time it was advanced.
		/// </summary>
		private class DayCountChecker {
			internal static DayCountChecker Instance;
			internal System.Threading.Timer CheckTimer;

			private LicenseCache options;
			private LicenseData state;

			internal UsageCounter Counter;

			private bool counted;
			private System.Type type;
			private byte[] primaryBytes;
			private byte[] secondaryBytes;

			public DayCountChecker(LicenseCache licenseOptions, LicenseData licenseState, System.Type licenseType, byte[] primary, byte[] secondary) {
				primaryBytes = new byte[0];
				secondaryBytes = new byte[0];
				options = licenseOptions;
				state = licenseState;
				type = licenseType;
				primaryBytes = primary;
				secondaryBytes = secondary;
			}

			public void Release() {
				if (CheckTimer != null) {
					CheckTimer.Dispose();
				}
				Instance = null;
			}

			internal void OnCheckDue(object timerState) {
				bool lockTaken = false;
				object syncRoot = default;
				try {
					System.Threading.Monitor.Enter(syncRoot = EmbeddedLicenseProvider.bbo, ref lockTaken);
					int days = state.LicenseVersion;
					// True whenever at least one whole day separates now and IssuedDate in either
					// direction; 2.5 days gives Days = 2, adds 2, and the half day is dropped when
					// IssuedDate is reset.
					if (days != (state.LicenseVersion + System.Math.Abs(System.DateTime.Now.Subtract(state.IssuedDate).Days))) {
						System.DateTime now = System.DateTime.Now;
						// If the clock is earlier than IssuedDate, nothing is added, but
						// IssuedDate is still reset to now, so the count never goes down.
						if (now.CompareTo(state.IssuedDate) > 0) {
							state.LicenseVersion += System.Math.Abs(System.DateTime.Now.Subtract(state.IssuedDate).Days);
						}
						state.IssuedDate = System.DateTime.Now;
						// The new count is passed to mFGtG8qjjl before the state is persisted.
						LicenseHost.SystemEvents.xd185R0Yy7().mFGtG8qjjl(state.LicenseVersion);
						EmbeddedLicenseProvider.PersistLicense(ref state, type, true, null);
					}

					// The check is strict: with ReadLimit 30, a count of 30 passes and 31 counts
					// as a violation.
					if (state.LicenseVersion > options.ReadLimit) {
						if (!counted) {
							Counter.ViolationCount++;
							counted = true;
						}

						if (
							options.ShowBanner && Counter.Threshold <= Counter.ViolationCount ||
							!options.ShowBanner && Counter.ViolationCount > 0
						) {
							try {
								if (
									options != null &&
									options.AllowMigration
								) {
									LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.ExpiredMigratable);
								} else {
									LicenseHost.SystemEvents.xd185R0Yy7().Rk7tdCtO2b(LicenseActionCodes.LicenseAction.Expired);
								}

								if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.HDD) {
									LicenseHost.SystemEvents.xd185R0Yy7().hZktLZbCAK(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
								}

								if (LicenseHost.SystemEvents.xd185R0Yy7().FAitDiJtR6() == DeploymentContext.DeploymentKind.ExternalAssembly) {
									LicenseHost.SystemEvents.xd185R0Yy7().HVhtchgiEq(LicenseHost.SystemEvents.xd185R0Yy7().w5Zt3rxH2U());
								}

								CheckTimer.Dispose();
								if (options.LogEvents) {
									// Remaining days are clamped so the message never shows a
									// negative number.
									int remaining = options.ReadLimit - state.LicenseVersion;
									if (remaining < 0) {
										remaining = 0;
									}
									// OwnerName is the template: LicenseFieldKey15 becomes the day
									// count, LicenseFieldKey18 the limit and LicenseFieldKey16 the
									// remaining days.
									string message = options.OwnerName;
									message = message.Replace(LicenseFieldNames.LicenseFieldKey15, state.LicenseVersion.ToString());
									message = message.Replace(LicenseFieldNames.LicenseFieldKey18, options.ReadLimit.ToString());
									message = message.Replace(LicenseFieldNames.LicenseFieldKey16, remaining.ToString());
									if (options.BringToFront) {
										if (EmbeddedLicenseProvider.trialFlag) {
											EmbeddedLicenseProvider.ExpiryWatchdog.ShutdownTimer = new System.Threading.Timer(new EmbeddedLicenseProvider.ExpiryWatchdog().OnShutdownDue, null, EmbeddedLicenseProvider.timerDelay, 30000);
										}

										try {
											EmbeddedLicenseProvider.EnableWindow(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, false);
										} catch {
										}
									}
									EmbeddedLicenseProvider.ShowMessage(message);
								}
								LicenseHost.SystemEvents.RmK8h6d8lY();
								if (options.BringToFront) {
									try {
										EmbeddedLicenseProvider.TerminateProcess(EmbeddedLicenseProvider.GetCurrentProcess(), 1);
									} catch {
									}
								}
							} catch {
							}
						}
					}
				} finally {
					if (lockTaken) {
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}
		}

		private partial class LicenseChecker2 {
			/// <summary>
			/// Uses the same static Instance, CheckTimer and UsageCounter pattern as the other
			/// checkers, and Release disposes the timer and clears Instance.
			/// </summary>
			internal static LicenseChecker2 Instance;
			internal System.Threading.Timer CheckTimer;

			private LicenseCache options;
			private LicenseData state;

			internal UsageCounter Counter;

			private bool counted;
			private System.Type type;
			private byte[] primaryBytes;
			private byte[] secondaryBytes;

			public void Release() {
				if (CheckTimer != null) {
					CheckTimer.Dispose();
				}
				Instance = null;
			}

			/// <summary>
			/// As in the other checkers, the empty arrays are replaced right away by the primary
			/// and secondary arguments.
			/// </summary>
			public LicenseChecker2(LicenseCache licenseOptions, LicenseData licenseState, System.Type licenseType, byte[] primary, byte[] secondary) {
				primaryBytes = new byte[0];
				secondaryBytes = new byte[0];
				options = licenseOptions;
				state = licenseState;
				type = licenseType;
				primaryBytes = primary;
				secondaryBytes = secondary;
			}
		}
	}
}
