/*
 * Reports kiosk health to a remote service and keeps the settings that govern it. A timer started
 * by StartPingTimer calls Ping, which runs on a pool thread and builds a package of version data
 * plus any statistics queued by EnqueueStatistic. It then sends the package, records online and
 * busy state from the response and may reset the system clock to server time. SendAlert and
 * SendAuditEvent hand messages to the queue service when LiveCall is set, or e-mail them when it
 * is not, and then report back through the callback service. m_syncLock guards the statistics
 * queue and the timer, and m_working counts the two kinds of send so CanSwitch can report when
 * none is running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Apart from the statistics queue, the timer and the work counter, all state lives in the
    /// machine settings store, so each property read returns whatever the store holds at that
    /// moment.
    /// </summary>
    internal class HealthServicesProxy : IHealthServices
    {
        #region Membership

        /// <summary>
        /// One name/value pair waiting to be sent in the Statistics section of the next live ping.
        /// </summary>
        internal sealed class Statistic
        {
            public string Name { get; set; }

            public string Value { get; set; }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Ping interval in milliseconds, used when the store has no PingPeriod value: 300000 ms is
        /// five minutes.
        /// </summary>
        internal const int DefaultPingPeriod = 300000;
        /// <summary>
        /// SMTP host for the simulated e-mail path, used when the store has no SmtpServer value.
        /// </summary>
        internal const string DefaultSmtpServer = "smtp01.corp.example";
        /// <summary>
        /// Empty by default, so simulated alerts and audit events send no e-mail until Recipients
        /// is set.
        /// </summary>
        internal const string DefaultRecipients = "";

        /// <summary>
        /// Guards m_statisticsQueue and m_pingTimer, which are used from pool threads, from the
        /// timer callback and from callers.
        /// </summary>
        private readonly object m_syncLock = new object();
        /// <summary>
        /// Filled by EnqueueStatistic and emptied by each live Ping; Queue&lt;T&gt; is not
        /// thread-safe, so each access takes m_syncLock.
        /// </summary>
        private readonly Queue<Statistic> m_statisticsQueue = new Queue<Statistic>();
        /// <summary>
        /// Null while stopped; StartPingTimer creates it, and StopPingTimer disposes it and clears
        /// the field.
        /// </summary>
        private Timer m_pingTimer;
        /// <summary>
        /// Number of SendAlert and SendAuditEvent work items in progress, changed only through
        /// Interlocked.
        /// </summary>
        private int m_working;

        #endregion

        #region Instance

        /// <summary>
        /// Shared instance obtained from the Singleton helper; the private constructor keeps
        /// callers from creating others.
        /// </summary>
        public static HealthServicesProxy Instance
        {
            get { 
                return Singleton<HealthServicesProxy>.Instance;
            }
        }

        private HealthServicesProxy()
        {
        }

        #endregion
        
        #region Service methods

        /// <summary>
        /// True when no alert or audit-event work item is between its increment and its final
        /// decrement.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        /// <summary>
        /// Returns at once. The work runs on a pool thread, and any exception is logged and marks
        /// the kiosk offline instead of reaching the caller.
        /// </summary>
        public void Ping(string storeNumber)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(storeNumber))
                    {
                        // A store number of "unconfigured", in any letter case, is replaced by the
                        // cached NullKioskId, or by "1" when that is null. Without an object cache
                        // service the value stays "unconfigured", and int.Parse below throws into
                        // the catch.
                        if (string.Compare(storeNumber, "unconfigured", true) == 0)
                        {
                            var objectCache = ServiceLocator.Instance.GetService<IObjectCacheService>();
                            if (objectCache != null)
                                storeNumber = objectCache.GetObject<string>("NullKioskId") ?? "1";
                        }
                    }

					// When LiveCall is off, nothing is sent and no status changes; only a log line
					// is written.
					if (LiveCall)
                    {
						LogHelper.Instance.Log("Live call to remote IHealthServices.Ping, URL: {0}", KioskServicesProxy.Instance.Url);
						var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                        // StoreNumber must parse as an int: a null or non-numeric value throws
                        // here and ends the ping in the catch block.
                        var package = new {
                                                DateTime = "KioskPing",
                                                TransactionId = Guid.NewGuid(),
                                                StoreNumber = int.Parse(storeNumber),
                                                EngineVersion = macroService["EngineVersion"],
                                                ResourceVersion = macroService["ProductVersion"],
                                                Versions = new Dictionary<string, string>(),
                                                Statistics = new Dictionary<string, string>(),
                                            };
                        package.Versions["Hal Service"] = macroService["HALServiceVersion"] ?? "Not Found";
                        package.Versions["Hal Client"] = macroService["HALVersion"] ?? "Not Found";
                        package.Versions["Kiosk Engine"] = macroService["EngineVersion"];
                        // Extension and bundle versions are added after the fixed entries, so an
                        // item with a matching name overwrites an earlier entry, and a bundle can
                        // overwrite an extension.
                        var kernelExtensions = ServiceLocator.Instance.GetService<IKernelExtensionService>();
                        if (kernelExtensions != null)
                        {
                            foreach (var extension in kernelExtensions.Extensions)
                                package.Versions[extension.Name] = extension.Version;
                        }
                        var resourceBundles = ServiceLocator.Instance.GetService<IResourceBundleService>();
                        if (resourceBundles != null)
                        {
                            foreach (var bundle in resourceBundles.Bundles)
                                package.Versions[bundle.Name] = bundle.Version.ToString();
                        }

                        // The queue is drained completely under the lock; when two statistics
                        // share a name, the one enqueued last supplies the value sent.
                        lock (m_syncLock)
                        {
                            while (m_statisticsQueue.Count > 0)
                            {
                                var item = m_statisticsQueue.Dequeue();
                                package.Statistics[item.Name] = item.Value;
                            }
                        }

                        // Status is updated only after a response arrives; if ExecuteMessage
                        // throws, the catch sets IsOnline to false instead.
                        var response = KioskServicesProxy.Instance.ExecuteMessage(package);
                        UpdateOnlineStatus(response);
                        // The clock is corrected only when the store proxy setting is on and an
                        // engine application reports that it can shut down.
                        if (StoreServicesProxy.Instance.SynchronizeTimeToServer)
                        {
                            var app = ServiceLocator.Instance.GetService<IEngineApplication>();
                            if (app != null && app.CanShutDown())
                                SynchronizeToServerTime(response);
                        }
                    }
                    else LogHelper.Instance.Log("Simulating call to IHealthServices.Ping");
                }
                catch (Exception ex)
                {
                    LogHelper.Instance.Log("An unhandled exception was raised in HealthServicesProxy.Ping.", ex);
                    IsOnline = false;
                }
            });
        }

        /// <summary>
        /// Returns immediately. If a callback is given, it is handed to the callback service from a
        /// pool thread once the queueing or e-mail has finished.
        /// </summary>
        public void SendAlert(string storeNumber, string alertType, string subType, string message, DateTime dateTime, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem( o =>
            {
                // Stays null on the simulated path, which produces a result with Success true and
                // no errors.
                ErrorList errors = null;

                try
                {
                    // Counted before any work, so CanSwitch reports false until the decrement in
                    // the innermost finally.
                    Interlocked.Increment(ref m_working);
                    if (LiveCall)
                    {
						LogHelper.Instance.Log("Enqueue call to remote IHealthServices.SendAlert, URL: {0}", KioskServicesProxy.Instance.Url);
						var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                        var queue = ServiceLocator.Instance.GetService<IQueueService>();
                        // The queue service returns errors instead of throwing them, and they flow
                        // into the callback result below.
                        errors = queue.Enqueue(0xFF, "KioskAlert", new
                        {
                            DateTime = "KioskAlert",
                            TransactionId = Guid.NewGuid(),
                            StoreNumber = int.Parse(storeNumber),
                            EngineVersion = macroService["EngineVersion"],
                            ResourceVersion = macroService["ProductVersion"],
                            SubType = subType,
                            Message = message,
                            AlertType = alertType,
                            LogDate = dateTime
                        });
                    }
                    else
                    {
                        LogHelper.Instance.Log("Simulating enqueue to IHealthServices.SendAlert");
                        // The simulated path sends one e-mail to Recipients as given; a null or
                        // empty value skips sending and only logs.
                        if (Recipients != null && Recipients != string.Empty)
                        {
                            // The message and the client are both disposed at the end of this
                            // block, whether Send returns or throws.
                            using var mailMessage = new MailMessage("kiosk-alerts@mailer.example", 
                                Recipients, 
                                string.Format("Test Alert: {0}, Kiosk ID: {1}, Date Time: {2}", alertType, storeNumber, dateTime), 
                                message);
                            using var smtpClient = new SmtpClient(SmtpServer);
                            smtpClient.Send(mailMessage);
                        } else LogHelper.Instance.Log("> recipient list for simulated SendAlert was empty, email was not sent.");
                    }
                } catch (Exception ex)
                {
                    LogHelper.Instance.Log("An unhandled exception was raised in HealthServicesProxy.SendAlert.", ex);
                    // Any failure, such as int.Parse on a non-numeric store number or an SMTP
                    // error, becomes a single error that carries the exception.
                    errors = new ErrorList { Error.NewError("", ex.Message, ex) };
                }
                finally
                {
                    try
                    {
                        var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                        // Without a callback or a callback service, the outcome is only logged and
                        // never reported.
                        if (callback != null && callbackService != null)
                        {
                            // An exception thrown by the call is reported through errors.
                            var result = new RemoteServiceResult { Success = true }; 
                            if (errors != null)
                            {
                                result.Errors.AddRange(errors);
                                // Success becomes the negation of ContainsError over the copied
                                // errors.
                                result.Success = !result.Errors.ContainsError();
                            }
                            callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking callback from HealthServicesProxy.SendAlert.",
                            });
                        }
                    } 
                    finally
                    {
                        // The nested finally makes the decrement happen even when looking up or
                        // queuing the callback throws, so m_working returns to its earlier count.
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        /// <summary>
        /// Follows the same steps as SendAlert, with an audit payload and a different e-mail
        /// subject.
        /// </summary>
        public void SendAuditEvent(string storeNumber, string eventType, DateTime logDate, string userName, string message, string source, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem(o => 
            {
                ErrorList errors = null;

                try
                {
                    // Paired with the decrement in the innermost finally below, as in SendAlert.
                    Interlocked.Increment(ref m_working);
                    if (LiveCall)
                    {
						LogHelper.Instance.Log("Enqueue call to remote IHealthServices.SendAuditEvent, URL: {0}", KioskServicesProxy.Instance.Url);
						var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                        var queue = ServiceLocator.Instance.GetService<IQueueService>();
                        // UserName falls back to "N/A" when it is null or empty, while the
                        // simulated e-mail subject uses userName unchanged.
                        errors = queue.Enqueue(0xFE, "AuditEvent", new
                        {
                            DateTime = "AuditEvent",
                            TransactionId = Guid.NewGuid(),
                            StoreNumber = int.Parse(storeNumber),
                            EngineVersion = macroService["EngineVersion"],
                            ResourceVersion = macroService["ProductVersion"],
                            EventType = eventType,
                            LogDate = logDate,
                            UserName = string.IsNullOrEmpty(userName) ? "N/A" : userName,
                            Message = message,
                            Source = source
                        });
                    }
                    else
                    {
                        LogHelper.Instance.Log("Simulating enqueue to IHealthServices.SendAuditEvent");
                        // As in SendAlert, e-mail is only sent when recipients are configured. A
                        // failed send is caught below and reported through the callback.
                        if (Recipients != null && Recipients != string.Empty)
                        {
                            using var mailMessage = new MailMessage("kiosk-alerts@mailer.example", 
                                Recipients, 
                                string.Format("Test Audit Event: {0}, Kiosk ID: {1}, Date Time: {2}, User Name: {3}, Source: {4}", eventType, storeNumber, logDate, userName, source), 
                                message);
                            using var smtpClient = new SmtpClient(SmtpServer);
                            smtpClient.Send(mailMessage);
                        } else LogHelper.Instance.Log("> recipient list for simulated SendAuditEvent was empty, email was not sent.");
                    }
                } catch (Exception ex)
                {
                    LogHelper.Instance.Log("An unhandled exception was raised in HealthServicesProxy.SendAuditEvent.", ex);
                    // Turning the exception into an error lets the callback still run and receive
                    // the failure.
                    errors = new ErrorList { Error.NewError("", ex.Message, ex) };
                } finally
                {
                    try
                    {
                        var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                        if (callback != null && callbackService != null)
                        {
                            // The result starts as successful and is downgraded only when the
                            // error list reports an error.
                            var result = new RemoteServiceResult { Success = true };
                            if (errors != null)
                            {
                                result.Errors.AddRange(errors);
                                result.Success = !result.Errors.ContainsError();
                            }
                            callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking callback from HealthServicesProxy.SendAlert.",
                            });
                        }
                    } finally
                    {
                        // Runs whether or not the callback step threw.
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing when no timer exists. Otherwise it disposes the timer and clears the field
        /// under the lock, so a tick that is running sees null and skips re-arming.
        /// </summary>
        public void StopPingTimer()
        {
            lock (m_syncLock)
            {
                if (m_pingTimer == null) return;
                m_pingTimer.Dispose();
                m_pingTimer = null;
            }
        }

        /// <summary>
        /// Starts the periodic ping if no timer exists. A due time of 0 makes the first ping fire
        /// at once, and later pings follow every PingPeriod milliseconds.
        /// </summary>
        public void StartPingTimer()
        {
            if (m_pingTimer != null) return;
			m_pingTimer = new Timer( o => {
                // Fetched outside the try, so the settings store must be registered before the
                // first tick.
                var settings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
			    try
			    {
			        // The timer is paused while a ping is being scheduled, then re-armed with the
			        // current PingPeriod. The lock and null checks cover StopPingTimer running at
			        // the same moment.
			        lock (m_syncLock)
			            if (m_pingTimer != null)
			                m_pingTimer.Change(-1, -1);
			        // Ping only queues its work and returns, so the timer is paused only while the
			        // ping is scheduled, not during the remote call.
			        Ping(settings.GetValue<string>("Store", "ID"));
			    } finally
			    {
                    // PingPeriod is read again here, so a value changed in the store takes effect
                    // from the next interval.
                    lock (m_syncLock)
                        if (m_pingTimer != null)
			                m_pingTimer.Change(PingPeriod, PingPeriod);
			    }
			}, null, 0, PingPeriod);
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Values wait here until the next live ping, which sends each of them once.
        /// </summary>
        public void EnqueueStatistic(string name, string value)
        {
            lock (m_syncLock)
            {
                m_statisticsQueue.Enqueue(new Statistic
                                              {
                                                  Name = name,
                                                  Value = value
                                              });
            }
        }

        /// <summary>
        /// Missing keys count as false. For example, a response holding only ServerBusy = true sets
        /// IsServerBusy true, IsOnline false and RemoteServicesStatus "Busy". Any value that is
        /// present must be a boxed bool, or the cast throws.
        /// </summary>
        public void UpdateOnlineStatus(IDictionary<string, object> response)
        {
            var serverBusy = response.ContainsKey("ServerBusy") && (bool)response["ServerBusy"];
            IsServerBusy = serverBusy;
            IsOnline = response.ContainsKey("IsOnline") && (bool)response["IsOnline"];
            RemoteServicesStatus = serverBusy ? "Busy" : "Normal";
        }

        #endregion

        #region Properties
        
        /// <summary>
        /// Each property below reads or writes one key under Remote Services\Health Services on
        /// every access, with no caching. This one is off by default, which selects the simulated
        /// paths.
        /// </summary>
        public bool LiveCall
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "LiveCall", false);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "LiveCall", value);
            }
        }

        /// <summary>
        /// The setter stores the new interval and restarts the timer, which starts it even if it
        /// was stopped and fires an immediate ping because the due time is 0.
        /// </summary>
        public int PingPeriod
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "PingPeriod", DefaultPingPeriod);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "PingPeriod", value);
                StopPingTimer();
                StartPingTimer();
            }
        }

        /// <summary>
        /// Defaults to true until a ping response or a failed ping writes a value.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "IsOnline", true);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "IsOnline", value);
            }
        }

        /// <summary>
        /// Also defaults to true when no value has been stored.
        /// </summary>
        public bool IsServerBusy
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "IsServerBusy", true);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "IsServerBusy", value);
            }
        }

        /// <summary>
        /// Host used by the simulated e-mail path, falling back to DefaultSmtpServer.
        /// </summary>
        public string SmtpServer
        {
            get
            {
                var machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue("Remote Services\\Health Services", "SmtpServer", DefaultSmtpServer);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "SmtpServer", value);
            }
        }

        /// <summary>
        /// Passed directly as the To argument of MailMessage; an empty value means no e-mail is
        /// sent.
        /// </summary>
        public string Recipients
        {
            get
            {
                var machinesSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machinesSettingsStore.GetValue("Remote Services\\Health Services", "Recipients", DefaultRecipients);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "Recipients", value);
            }
        }

        /// <summary>
        /// Written by UpdateOnlineStatus as "Busy" or "Normal", and reads as "Normal" when unset.
        /// </summary>
        public string RemoteServicesStatus
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "RemoteServicesStatus", "Normal");
            }
            set 
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "RemoteServicesStatus", value);
            }
        }

        /// <summary>
        /// Stored under the key SimulateServerBusyFailure, which differs from the property name.
        /// </summary>
        public bool SimulateServerBusyError
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "SimulateServerBusyFailure", false);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "SimulateServerBusyFailure", value);
            }
        }

        /// <summary>
        /// Stored under the key SimulateCommunicationFailure.
        /// </summary>
        public bool SimulateCommunicationsFailure
        {
            get
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return store.GetValue("Remote Services\\Health Services", "SimulateCommunicationFailure", false);
            }
            set
            {
                var store = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                store.SetValue("Remote Services\\Health Services", "SimulateCommunicationFailure", value);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Mirrors the Win32 SYSTEMTIME layout: eight 16-bit fields in this order, 16 bytes in
        /// total with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi, Size = 16)]
        private struct SYSTEMTIME
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }

        /// <summary>
        /// SetLastError lets the parameterless Win32Exception below pick up the error code when the
        /// call fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLocalTime", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>
        /// Resets the clock only when the kiosk is more than five minutes off in either direction.
        /// For example, kiosk 12:07 UTC against server 12:00 UTC gives 7 minutes and resets the
        /// clock, while kiosk 11:56 gives −4 minutes and returns.
        /// </summary>
        private static void SynchronizeToServerTime(IDictionary<string, object> response)
        {
            // A response without ServerTime leaves the clock unchanged.
            if (!response.ContainsKey("ServerTime")) return;
            // This is the UTC server time in json format.
            var jsonServerTime = response["ServerTime"].ToJson();
            // Round-trips the response value through JSON to get a DateTime.
            var serverTime = jsonServerTime.ToObject<DateTime>();
            // By default the json serializer doesn't set the DateTimeKind
            // when deserializing. This should technically be UTC and the conversion
            // below would throw an exception if for some reason that ever changed.
            serverTime = DateTime.SpecifyKind(serverTime, DateTimeKind.Utc); 
            // The current UTC time from the kiosk.
            var kioskTime = DateTime.UtcNow;
            // The variance between the kiosk time and the server time, in minutes.
            var variance = kioskTime - serverTime;
            if (Math.Abs(variance.TotalMinutes) <= 5.0) return;
            // SetLocalTime expects local time, so the UTC value is first converted using the
            // kiosk's time zone.
            var serverLocalTime = serverTime.ToLocalTime(); // Convert the UTC server time to local.
            LogHelper.Instance.Log("...There's more than a five minute variance between the server and client, setting local time to match server: {0}", serverLocalTime);
            // DayOfWeek is cast from the enum, where Sunday is 0, which matches SYSTEMTIME
            // numbering.
            var st = new SYSTEMTIME
                         {
                             Hour = (ushort) serverLocalTime.Hour,
                             Minute = (ushort) serverLocalTime.Minute,
                             Second = (ushort) serverLocalTime.Second,
                             Milliseconds = (ushort) serverLocalTime.Millisecond,
                             Month = (ushort) serverLocalTime.Month,
                             Day = (ushort) serverLocalTime.Day,
                             Year = (ushort) serverLocalTime.Year,
                             DayOfWeek = (ushort) serverLocalTime.DayOfWeek
                         };
            // A failure is logged together with the Win32 error and not thrown, so the ping work
            // item still completes.
            if (!SetLocalTime(ref st))
            {
                var ex = new Win32Exception();
                LogHelper.Instance.Log("Unable to set the local time.", ex);
            }
        }

        #endregion
    }
}
