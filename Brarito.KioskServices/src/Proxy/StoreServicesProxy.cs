using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Singleton reached only through Instance; every setting lives in the machine settings store,
    /// so this class holds no state except the in-flight counter.
    /// </summary>
    internal class StoreServicesProxy : IStoreServices
    {
        /// <summary>
        /// Count of background requests currently running. It is raised inside each worker and
        /// lowered only after that worker's callback has been queued, so a request still waiting in
        /// the thread pool is not counted.
        /// </summary>
        private int m_working;

        /// <summary>
        /// Gets the singleton instance of the proxy.
        /// </summary>
        public static StoreServicesProxy Instance
        {
            get { return Singleton<StoreServicesProxy>.Instance; }
        }

        #region IStoreServices Members

        /// <summary>
        /// Checks an internal flag to determine if the call
        /// can be honored (send to the remote service).
        /// </summary>
        /// <returns>bool</returns>
        public bool CanSwitch()
        {
            // True only while no worker sits between its increment and its decrement, which
            // includes the time spent queuing its callback.
            return m_working == 0;
        }

        /// <summary>
        /// Returns the cached environment value.
        /// </summary>
        /// <returns>string</returns>
        public string GetEnvironment()
        {
            return Environment;
        }

        /// <summary>
        /// Returns the cached application value.
        /// </summary>
        /// <returns>string</returns>
        public string GetApplication()
        {
            return Application;
        }

        /// <summary>
        /// Returns the cached time value of when the next
        /// machine reboot should occur.
        /// </summary>
        /// <returns>Nullable DateTime</returns>
        public DateTime? GetRebootTime()
        {
            DateTime rebootTime;
            // RebootTime is read first, so calling this can create and store a reboot time when
            // none exists. Any text DateTime.TryParse rejects yields null. A value such as "03:42"
            // parses to that time on today's date.
            return !DateTime.TryParse(RebootTime, out rebootTime) ? null : new DateTime?(rebootTime);
        }

        /// <summary>
        /// Returns a flag indicating whether an initial sync
        /// should be run or not.
        /// </summary>
        /// <returns>bool</returns>
        public bool ShouldRunInitialSync()
        {
            return RunInitialSync;
        }

        /// <summary>
        /// Gets the cached sync (initial sync) type the client should use.
        /// </summary>
        /// <returns>String</returns>
        public string GetInitialSyncType()
        {
            return InitialSyncType;
        }

        /// <summary>
        /// Updates the run initial sync flag in the machine settings.
        /// </summary>
        /// <param name="flag"></param>
        public void SetRunInitialSync(bool flag)
        {
            RunInitialSync = flag;
        }

        /// <summary>
        /// Retrieves the pending states from the remote service
        /// and passes them to the callback.
        /// </summary>
        /// <param name="completeCallback"></param>
        public void GetPendingStates(RemoteServiceCallback completeCallback)
        {
            // The work runs on a thread-pool thread and the caller returns at once. The result
            // reaches the caller only through the callback service, never as a return value.
            ThreadPool.QueueUserWorkItem(o =>
                {
                    using (ExecutionTimer executionTimer = new ExecutionTimer())
                    {
                        // Defaults are set before any work, so the callback always finds
                        // "is_online" and an empty "states" list, even when the call throws or is
                        // skipped.
                        RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                        remoteServiceResult.Properties["is_online"] = true;
                        remoteServiceResult.Properties["states"] = new List<IState>();
                        try
                        {
                            // The increment is the first step in the try, so the finally block's
                            // decrement is always paired with it.
                            Interlocked.Increment(ref m_working);
                            // When LiveCall is off, no request is sent and the result reports
                            // success with the empty default list.
                            if (LiveCall)
                            {
                                // Offline, a busy server or stand-alone mode each skip the
                                // request. Success then stays at its default and "is_online"
                                // becomes false.
                                if (HealthServicesProxy.Instance.IsOnline && 
                                    !HealthServicesProxy.Instance.IsServerBusy &&
                                    !Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log("Live call to remote IStoreServices.GetPendingStates, URL: {0}",KioskServicesProxy.Instance.Url);
                                    IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    // MessageID is a fresh Guid on every call. The engine and
                                    // product versions come from the macro service, which must be
                                    // registered or this line throws into the catch below.
                                    IDictionary<string, object> responseMessage = KioskServicesProxy.Instance.ExecuteMessage(new
                                    {
                                        Action = "GetPendingStates",
                                        MessageID = Guid.NewGuid(), // Always unique.
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"]
                                    });
                                    // A missing "Success" key counts as failure. A "Success" value
                                    // that is not a boolean throws here, and the states list is
                                    // then left empty.
                                    remoteServiceResult.Success = responseMessage.ContainsKey("Success") && (bool)responseMessage["Success"];
                                    if (responseMessage.ContainsKey("ServerName"))
                                    {
                                        remoteServiceResult.Properties["server_name"] = responseMessage["ServerName"];
                                    }
                                    // The list is built aside and assigned only once every entry
                                    // has converted, so a bad entry leaves the empty default in
                                    // place.
                                    List<IState> states = new List<IState>();
                                    if (responseMessage.ContainsKey("States"))
                                    {
                                        // Each entry must be a dictionary with an int "Id".
                                        // "Description" is optional and becomes an empty name when
                                        // absent.
                                        ArrayList pendingStates = (ArrayList)responseMessage["States"];
                                        foreach (IDictionary<string, object> pendingState in pendingStates)
                                        {
                                            states.Add(new State
                                            {
                                                Id = (int)pendingState["Id"],
                                                Name = pendingState.ContainsKey("Description") ? (string)pendingState["Description"] : String.Empty
                                            });
                                        }
                                    }
                                    remoteServiceResult.Properties["states"] = states;
                                }
                                else
                                {
                                    LogHelper.Instance.Log("IsOnline is false or stand alone, not issuing realtime call to IStoreServices.GetPendingStates.");
                                    remoteServiceResult.Properties["is_online"] = false;
                                }
                            }
                            else
                            {
                                LogHelper.Instance.Log("Simulating call to IStoreServices.GetPendingStates.");
                                remoteServiceResult.Success = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every exception is logged and swallowed. The callback below still
                            // runs with whatever the result held at that point.
                            LogHelper.Instance.Log("An unhandled exception was raised in StoreServicesProxy.GetPendingStates.", ex);
                        }
                        finally
                        {
                            // The nested finally ensures the counter is lowered even if timing,
                            // reading settings or queuing the callback throws.
                            try
                            {
                                remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                                // IsStandAlone is read again here, so the reported flag can differ
                                // from the one checked before the request.
                                remoteServiceResult.Properties["stand_alone"] = Instance.IsStandAlone;
                                ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                // With no callback service registered, the result is dropped and
                                // completeCallback is never invoked.
                                if (callbackService != null)
                                {
                                    callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                                        {
                                            Callback = completeCallback,
                                            Result = remoteServiceResult,
                                            Message =
                                                "Invoking completeCallback from StoreServicesProxy.GetPendingStates."
                                        });
                                }
                            }
                            finally
                            {
                                Interlocked.Decrement(ref m_working);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Retrieves the pending banners for the specified
        /// state identifier from the remote service and passes
        /// them to the callback.
        /// </summary>
        /// <param name="stateId"></param>
        /// <param name="completeCallback"></param>
        public void GetPendingBanners(int stateId,RemoteServiceCallback completeCallback)
        {
            // Follows the same pattern as GetPendingStates: background work, defaults first, and a
            // callback that is always attempted.
            ThreadPool.QueueUserWorkItem(o =>
                {
                    using (ExecutionTimer executionTimer = new ExecutionTimer())
                    {
                        RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                        remoteServiceResult.Properties["is_online"] = true;
                        // An empty "banners" list is guaranteed to be present before anything can
                        // fail.
                        remoteServiceResult.Properties["banners"] = new List<IBanner>();
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            if (LiveCall)
                            {
                                if (HealthServicesProxy.Instance.IsOnline &&
                                    !HealthServicesProxy.Instance.IsServerBusy &&
                                    !Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log("Live call to remote IStoreServices.GetPendingBanners, URL: {0}",KioskServicesProxy.Instance.Url);
                                    IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    // stateId is sent as StateGroupId.
                                    IDictionary<string, object> responseMessage = KioskServicesProxy.Instance.ExecuteMessage(new
                                    {
                                        Action = "GetPendingBanners",
                                        MessageID = Guid.NewGuid(), // Always unique.
                                        StateGroupId = stateId,
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"]
                                    });
                                    remoteServiceResult.Success = responseMessage.ContainsKey("Success") && (bool)responseMessage["Success"];
                                    if (responseMessage.ContainsKey("ServerName"))
                                    {
                                        remoteServiceResult.Properties["server_name"] = responseMessage["ServerName"];
                                    }
                                    List<IBanner> banners = new List<IBanner>();
                                    if (responseMessage.ContainsKey("Banners"))
                                    {
                                        ArrayList pendingBanners = (ArrayList)responseMessage["Banners"];
                                        // Unlike states, both "Id" and "Name" are required. A
                                        // missing key throws, and the result keeps the empty list.
                                        foreach (IDictionary<string, object> pendingBanner in pendingBanners)
                                        {
                                            banners.Add(new Banner
                                            {
                                                Id = (int)pendingBanner["Id"],
                                                Name = (string)pendingBanner["Name"]
                                            });
                                        }
                                    }
                                    remoteServiceResult.Properties["banners"] = banners;
                                }
                                else
                                {
                                    LogHelper.Instance.Log("IsOnline is false or stand alone, not issuing realtime call to IStoreServices.GetPendingBanners.");
                                    remoteServiceResult.Properties["is_online"] = false;
                                }
                            }
                            else
                            {
                                LogHelper.Instance.Log("Simulating call to IStoreServices.GetPendingBanners.");
                                remoteServiceResult.Success = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.Log("An unhandled exception was raised in StoreServicesProxy.GetPendingBanners.", ex);
                        }
                        finally
                        {
                            try
                            {
                                remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                                remoteServiceResult.Properties["stand_alone"] = Instance.IsStandAlone;
                                ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                if (callbackService != null)
                                {
                                    callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                                        {
                                            Callback = completeCallback,
                                            Result = remoteServiceResult,
                                            Message =
                                                "Invoking completeCallback from StoreServicesProxy.GetPendingBanners."
                                        });
                                }
                            }
                            finally
                            {
                                Interlocked.Decrement(ref m_working);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Retrieves the pending stores for the specified banner
        /// and state from the remote service and passes them
        /// to the callback.
        /// </summary>
        /// <param name="bannerId"></param>
        /// <param name="stateId"></param>
        /// <param name="completeCallback"></param>
        public void GetPendingStores(int bannerId,int stateId,RemoteServiceCallback completeCallback)
        {
            // Follows the same pattern as GetPendingStates, but the remote action is
            // "GetPendingKiosks" and its reply key is "PendingKiosks".
            ThreadPool.QueueUserWorkItem(o =>
                {
                    using (ExecutionTimer executionTimer = new ExecutionTimer())
                    {
                        RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                        remoteServiceResult.Properties["is_online"] = true;
                        remoteServiceResult.Properties["stores"] = new List<IStore>();
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            if (LiveCall)
                            {
                                if (HealthServicesProxy.Instance.IsOnline && 
                                    !HealthServicesProxy.Instance.IsServerBusy &&
                                    !Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log("Live call to remote IStoreServices.GetPendingStores, URL: {0}",KioskServicesProxy.Instance.Url);
                                    IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    IDictionary<string, object> responseMessage = KioskServicesProxy.Instance.ExecuteMessage(new
                                    {
                                        Action = "GetPendingKiosks",
                                        MessageID = Guid.NewGuid(), // Always unique.
                                        BannerId = bannerId,
                                        StateGroupId = stateId,
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"]
                                    });
                                    remoteServiceResult.Success = responseMessage.ContainsKey("Success") && (bool)responseMessage["Success"];
                                    if (responseMessage.ContainsKey("ServerName"))
                                    {
                                        remoteServiceResult.Properties["server_name"] = responseMessage["ServerName"];
                                    }
                                    List<IStore> stores = new List<IStore>();
                                    if (responseMessage.ContainsKey("PendingKiosks"))
                                    {
                                        ArrayList pendingKiosks = (ArrayList)responseMessage["PendingKiosks"];
                                        // Every listed key must be present and hold an int or a
                                        // string, or the whole list is discarded. A null value
                                        // casts to a null string.
                                        foreach (IDictionary<string, object> pendingKiosk in pendingKiosks)
                                        {
                                            stores.Add(new Store
                                            {
                                                Id = (int)pendingKiosk["Id"],
                                                City = (string)pendingKiosk["City"],
                                                State = (string)pendingKiosk["State"],
                                                ZipCode = (string)pendingKiosk["ZipCode"],
                                                DueTime = (string)pendingKiosk["DueTime"],
                                                Address = (string)pendingKiosk["Address"],
                                                MarketName = (string)pendingKiosk["MarketName"],
                                                KaseyaMarketName = (string)pendingKiosk["KaseyaMarketName"]
                                            });
                                        }
                                    }
                                    remoteServiceResult.Properties["stores"] = stores;
                                }
                                else
                                {
                                    LogHelper.Instance.Log("IsOnline is false or stand alone, not issuing realtime call to IStoreServices.GetPendingStores.");
                                    remoteServiceResult.Properties["is_online"] = false;
                                }
                            }
                            else
                            {
                                LogHelper.Instance.Log("Simulating call to IStoreServices.GetPendingStores.");
                                remoteServiceResult.Success = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.Log("An unhandled exception was raised in StoreServicesProxy.GetPendingStores.", ex);
                        }
                        finally
                        {
                            try
                            {
                                remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                                remoteServiceResult.Properties["stand_alone"] = Instance.IsStandAlone;
                                ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                if (callbackService != null)
                                {
                                    callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                                        {
                                            Callback = completeCallback,
                                            Result = remoteServiceResult,
                                            Message =
                                                "Invoking completeCallback from StoreServicesProxy.GetPendingStores."
                                        });
                                }
                            }
                            finally
                            {
                                Interlocked.Decrement(ref m_working);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Gets or sets the LiveCall flag that when set to TRUE actually
        /// issues the calls to the remote service.
        /// </summary>
        public bool LiveCall
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // This is read from settings on every call and defaults to false, so a fresh
                // machine simulates all calls until the setting is turned on.
                return machineSettings.GetValue("Remote Services\\Store Services", "LiveCall", false);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Remote Services\\Store Services", "LiveCall", value);
            }
        }

        /// <summary>
        /// Gets or sets the flag that determines if an initial sync should
        /// take place. 
        /// </summary>
        public bool RunInitialSync 
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettings.GetValue("Store", "RunInitialSync", false);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "RunInitialSync", value);
            }
        }

        /// <summary>
        /// Gets or sets the flag that determines if the REDS client is
        /// standalone. 
        /// </summary>
        public bool IsStandAlone
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettings.GetValue("Store", "StandAlone", false);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "StandAlone", value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the store number (identifier) that is set
        /// in the machine settings.
        /// </summary>
        public string StoreNumber 
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Returns "N/A" when no store ID has been set.
                return machineSettings.GetValue("Store", "ID", "N/A");
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "ID", value);
            }
        }

        /// <summary>
        /// Gets or sets the environment the store is running under.
        /// </summary>
        public string Environment
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Null when unset. GetEnvironment passes that null through unchanged.
                return machineSettings.GetValue<string>("Store", "Environment", null);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // The value is stored first. The resource filter is then updated only if that
                // service is registered, so without it the two can diverge.
                machineSettings.SetValue("Store", "Environment", value);
                IResourceBundleService resources = ServiceLocator.Instance.GetService<IResourceBundleService>();
                if (resources != null)
                {
                    resources.Filter["environment"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the application the store is running.
        /// </summary>
        public string Application
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettings.GetValue<string>("Store", "Application", null);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Stored first, then pushed to the "application" resource filter when that service
                // exists.
                machineSettings.SetValue("Store", "Application", value);
                IResourceBundleService resources = ServiceLocator.Instance.GetService<IResourceBundleService>();
                if (resources != null)
                {
                    resources.Filter["application"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the time (hh:mm) that the client should
        /// reboot. When no value is set, a pseudo-random one is generated and stored.
        /// </summary>
        public string RebootTime
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // A null or empty stored value is replaced once, then persisted, so later reads
                // return the same time.
                string rebootTime = machineSettings.GetValue<string>("Store", "RebootTime", null);
                // If we don't have a value, we need to construct one that "seems" reasonable.
                if (String.IsNullOrEmpty(rebootTime))
                {
                    // The hour is one generated character and the minute is two. int.Parse throws
                    // if either is not numeric.
                    string hour = IdHelper.GeneratePseudoUniqueId(1, "12345");
                    string minute = IdHelper.GeneratePseudoUniqueId(2, "012345");
                    // Pads each part to two digits. For example, hour "3" and minute "42" give
                    // "03:42".
                    rebootTime = string.Format("{0:00}:{1:00}", int.Parse(hour), int.Parse(minute));
                    machineSettings.SetValue("Store", "RebootTime", rebootTime);
                }
                return rebootTime;
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "RebootTime", value);
            }
        }

        /// <summary>
        /// Gets or sets the cached collection of pending states that the
        /// store is eligible to receive content for.
        /// </summary>
        public String[] PendingStates
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Returns an empty array rather than null when nothing is stored.
                return machineSettings.GetValue("Remote Services\\Store Services", "PendingStates", new string[]{});
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Remote Services\\Store Services", "PendingStates", value);
            }
        }

        /// <summary>
        /// Gets or sets the cached collection of pending banners
        /// that the store is eligible for. 
        /// </summary>
        public String[] PendingBanners
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettings.GetValue("Remote Services\\Store Services", "PendingBanners", new string[] {});
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Remote Services\\Store Services", "PendingBanners", value);
            }
        }

        /// <summary>
        /// Gets or sets the cached collection of individual store targets
        /// that the store is eligible for. 
        /// </summary>
        public String[] PendingStores
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettings.GetValue("Remote Services\\Store Services", "PendingStores", new string[] {});
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Remote Services\\Store Services", "PendingStores", value);
            }
        }

        /// <summary>
        /// Gets or sets the value indicated the type of sync supported by the BrariTo instance.
        /// </summary>
        public String InitialSyncType
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Defaults to "Foreground" when unset.
                return machineSettings.GetValue("Store", "InitialSyncType", "Foreground");
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "InitialSyncType", value);
            }
        }

        /// <summary>
        /// Gets or sets the flag that determines of the time on the client should be
        /// synchronized to that of the server.
        /// </summary>
        public bool SynchronizeTimeToServer
        {
            get
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Unlike the other flags, this one defaults to true.
                return machineSettings.GetValue("Store", "SynchronizeTimeToServer", true);
            }
            set
            {
                IMachineSettingsStore machineSettings = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettings.SetValue("Store", "SynchronizeTimeToServer", value);
            }
        }

        #endregion

        /// <summary>
        /// Make the constructor private so that the class implements
        /// the singleton pattern.
        /// </summary>
        private StoreServicesProxy()
        { }

        /// <summary>
        /// A working copy of a state. 
        /// </summary>
        internal sealed class State : IState
        {
            #region IState Members

            /// <summary>
            /// Gets or sets the state identifier.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the name of the state.
            /// </summary>
            public string Name { get; set; }

            #endregion
        }

        /// <summary>
        /// A working copy of a banner.
        /// </summary>
        internal sealed class Banner : IBanner
        {
            #region IBanner Members

            /// <summary>
            /// Gets or sets the banner identifier.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the name of the banner.
            /// </summary>
            public string Name { get; set; }

            #endregion
        }

        /// <summary>
        /// A working copy of a pending kiosk location, filled from one "PendingKiosks" entry.
        /// </summary>
        internal sealed class Store : IStore
        {
            #region IStore Members

            /// <summary>
            /// Gets or sets the identifier.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the city.
            /// </summary>
            public string City { get; set; }
            
            /// <summary>
            /// Gets or sets the state value.
            /// </summary>
            public string State { get; set; }

            /// <summary>
            /// Gets or sets the zip code.
            /// </summary>
            public string ZipCode { get; set; }
            
            /// <summary>
            /// Gets or sets the time that a store goes from a pending state to available.
            /// </summary>
            public string DueTime { get; set; }
            
            /// <summary>
            /// Gets or sets the address.
            /// </summary>
            public string Address { get; set; }

            /// <summary>
            /// Gets or sets the name of the market (internal). 
            /// </summary>
            public string MarketName { get; set; }
            
            /// <summary>
            /// Gets or sets the market name that Kaseya will use for monitoring. 
            /// </summary>
            public string KaseyaMarketName { get; set; }

            #endregion
        }

        /// <summary>
        /// A working copy of a news entry.
        /// </summary>
        internal sealed class NewsEntry : INewsEntry
        {
            #region INewsEntry Members

            /// <summary>
            /// Gets or sets the news entry identifier.
            /// </summary>
            public int Id { get; set; }

            /// <summary>
            /// Gets or sets the body (details) of the news entry.
            /// </summary>
            public string Body { get; set; }

            /// <summary>
            /// Gets or sets the header (title) for the news entry.
            /// </summary>
            public string Header { get; set; }

            /// <summary>
            /// Gets or sets the end date for the news entry.
            /// </summary>
            public DateTime EndOn { get; set; }

            /// <summary>
            /// Gets or sets the start date for the news entry.
            /// </summary>
            public DateTime StartOn { get; set; }

            #endregion
        }
    }
}
