/*
 * Handles the marketing opt-in email confirmation. Depending on LiveCall, each SendEmailConfirm
 * either sends an EmailConfirm message through KioskServicesProxy or builds a simulated reply from
 * machine settings. Both paths run on a thread-pool thread and time themselves. They then hand a
 * RemoteServiceResult and the caller's callback to the ICallbackService queue rather than invoking
 * the callback directly. m_working counts calls in progress, and CanSwitch reports true only when
 * it is zero. All settings live under the Marketing Optin Services section of the machine settings
 * store and are read on every access.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    internal class MarketingOptinServicesProxy : IMarketingOptinServices
    {
        /// <summary>
        /// Number of work items between their increment and decrement; it is changed only through
        /// Interlocked, so concurrent pool threads don't lose counts.
        /// </summary>
        private int m_working;

        /// <summary>
        /// Singleton reference to this service.
        /// </summary>
        public static MarketingOptinServicesProxy Instance
        {
            get
            {
                return Singleton<MarketingOptinServicesProxy>.Instance;
            }
        }

        /// <summary>
        /// Determines whether or not we should call out to the MerchantServices.MarketingOptinServices instance,
        /// or simulate the call instead. For development work, we want to set this to false and set the simulated
        /// behavior scenarios through the other settings in this class.
        /// </summary>
        public bool LiveCall
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Defaults to true, so the live path runs unless the setting says otherwise.
                return settingsStore.GetValue("Remote Services\\Marketing Optin Services", "LiveCall", true);
            }
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Marketing Optin Services", "LiveCall", value);
            }
        }

        /// <summary>
        /// This is the status code returned by MSS 'ConfirmMarketingOptin' method call.
        /// </summary>
        public ConfirmationStatus ConfirmationStatusCode
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Stored as a string and parsed case-insensitively, so "donotshow" also reads as
                // DoNotShow; a name that is not in the enum makes Enum.Parse throw.
                var strValue = settingsStore.GetValue("Remote Services\\Marketing Optin Services", "ConfirmationStatusCode", ConfirmationStatus.DoNotShow.ToString());
                return (ConfirmationStatus)Enum.Parse(typeof(ConfirmationStatus), strValue, true);
            }
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Marketing Optin Services", "ConfirmationStatusCode", value);
            }
        }

        #region IMarketingOptinService Members

        /// <summary>
        /// This method starts off the handshake to see if the customer wants to receive targeted marketing communique... By
        /// sending a confirmation email off to the email address that they provide here...
        /// </summary>
        /// <param name="storeNumber"></param>
        /// <param name="emailAddress"></param>
        /// <param name="completeCallback"></param>
        public void SendEmailConfirm(string storeNumber, string emailAddress, RemoteServiceCallback completeCallback)
        {
            // LiveCall is read on each call, so changing the setting affects the next request;
            // either way this method returns as soon as the work is queued.
            if (LiveCall)
            {
                SendLiveCall(storeNumber, emailAddress, completeCallback);
            }
            else
            {
                SendSimulatedCall(storeNumber, emailAddress, completeCallback);
            }
        }

        /// <summary>
        /// Simulates MSS being offline or not. This could be a simulation of the service being offline, out
        /// of service or whatever. MSS should always be responding except if it is in ping mode shutting itself
        /// down so the service can be updated.
        /// </summary>
        public bool SimulateCommunicationsFailure
        {
            get
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Defaults to false, so the simulated path reports success unless this is set.
                return settingsStore.GetValue("Remote Services\\Marketing Optin Services", "SimulateCommunicationsFailure", false);
            }
            set
            {
                IMachineSettingsStore settingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                settingsStore.SetValue("Remote Services\\Marketing Optin Services", "SimulateCommunicationsFailure", value);
            }
        }

        public void SendSimulatedCall(string storeNumber, string emailAddress, RemoteServiceCallback completeCallback)
        {
            // The result reaches completeCallback only through the callback queue after this work
            // item finishes.
            ThreadPool.QueueUserWorkItem(o =>
            {
                LogHelper.Instance.Log("Simulated call to KioskServices.MarketingOptinServices.");
                RemoteServiceResult result = new RemoteServiceResult();

                using (var timer = new ExecutionTimer())
                {
                    try
                    {
                        // The count rises only once the work item runs, so a call that is still
                        // queued is not yet counted by CanSwitch.
                        Interlocked.Increment(ref m_working);

                        if (SimulateCommunicationsFailure)
                        {
                            // Failing call... The caller should wait for a successful ping...
                            result.Properties["has_errors"] = false;
                            result.Success = false;

                            // The failure reply tells the caller to wait for a successful ping,
                            // and reports DoNotShow whatever ConfirmationStatusCode holds.
                            RemoteServiceProviderInstruction nextInstruction = new RemoteServiceProviderInstruction { Type = InstructionType.WaitForSuccessfulPing };
                            result.InnerInstructions.Add(nextInstruction);
                            result.Properties["server_name"] = "Simulated";
                            result.Properties["server_busy"] = true;
                            result.Properties["is_online"] = false;
                            result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();
                        }
                        else
                        {
                            // Successful call...
                            result.Success = true;
                            result.Properties["has_errors"] = false;
                            // The simulated success reports whatever status the
                            // ConfirmationStatusCode setting holds.
                            result.Properties["confirmation_status"] = ConfirmationStatusCode.ToString();
                            result.Properties["server_name"] = "Simulated";
                            result.Properties["server_busy"] = false;
                            result.Properties["is_online"] = true;

                            // Return a date representing now...
                            Dictionary<string, object> innerValues = new Dictionary<string, object>();
                            // server_time carries UTC ticks, the kind as text, and a string to
                            // whole seconds such as one ending in T14:05:09.
                            DateTime dt = DateTime.UtcNow;
                            innerValues.Add("theDate", dt.Ticks);
                            innerValues.Add("dateTimeKind", "Utc");
                            innerValues.Add("dateString", dt.ToString("yyyy-MM-ddTHH:mm:ss"));

                            result.Properties["server_time"] = innerValues;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.Log("An unhandled exception was raised in MarketingOptinServicesProxy.SimulatedCall.", ex);

                        // An exception here still leaves Success true, with server_name set to
                        // Catch and status DoNotShow, which sets this outcome apart from the two
                        // normal paths by server_name.
                        result.Success = true;
                        result.Properties["server_name"] = "Catch";
                        result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();
                    }
                    finally
                    {
                        // The inner finally decrements m_working even if logging or enqueuing the
                        // callback throws, so a failed enqueue cannot leave CanSwitch false.
                        try
                        {
                            // Exit from here with the right information and ready to be sent to the callback for handling...
                            result.ExecutionTime = timer.Elapsed;
                            LogHelper.Instance.Log("IRemoteServiceResult: {0}", result);
                            ServiceLocator.Instance.GetService<ICallbackService>().EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = completeCallback,
                                Result = result,
                                Message = "Invoking completeCallback from MarketingOptinServicesProxy.SimulatedCall."
                            });
                        }
                        finally
                        {
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                }
            });
        }

        public void SendLiveCall(string storeNumber, string emailAddress, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                LogHelper.Instance.Log("Live call to MerchantServices.MarketingOptinServices.");
                RemoteServiceResult result = new RemoteServiceResult();
                // is_online starts true and is cleared only in the catch below.
                result.Properties["is_online"] = true;

                using (var timer = new ExecutionTimer())
                {
                    try
                    {
                        Interlocked.Increment(ref m_working);

                        IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
                        ITrackDataService trackDataService = ServiceLocator.Instance.GetService<ITrackDataService>();

                        Dictionary<string, object> innerValues = new Dictionary<string, object>();
                        // Unlike the simulated reply, this time stamp is local time with kind
                        // Unspecified.
                        DateTime dt = DateTime.Now;
                        innerValues.Add("theDate", dt.Ticks);
                        innerValues.Add("dateTimeKind", "Unspecified");
                        innerValues.Add("dateString", dt.ToString("yyyy-MM-ddTHH:mm:ss"));

                        // Email and CardHash go to the server as given; KioskServicesProxy masks
                        // or removes them only in its log copy. MachineSerial is a new GUID on
                        // every call, and int.Parse throws for a non-numeric storeNumber, which
                        // ends in the catch below.
                        var emailConfirmMessage = new
                        {
                            Action = "EmailConfirm",
                            TimeStamp = innerValues,
                            CardHash = trackDataService.GenerateCardHashId(),
                            Email = emailAddress,
                            MachineSerial = Guid.NewGuid(),
                            StoreNumber = int.Parse(storeNumber),
                            EngineVersion = macroService["EngineVersion"],
                            ProductVersion = macroService["ProductVersion"],
                            IsKioskMessage = false
                        };

                        IDictionary<string, object> response = KioskServicesProxy.Instance.ExecuteMessage(emailConfirmMessage);

                        // A reply with no Success key, or with Success false, counts as failure.
                        result.Success = response.ContainsKey("Success") && (bool)response["Success"];
                        // The failure dictionaries from ExecuteMessage hold only Success and
                        // possibly ExceptionRaised, so this lookup throws for them. The catch then
                        // sets is_online false, while Success stays false from the line above.
                        result.Properties["confirmation_status"] = ((ConfirmationStatus)response["ConfirmationStatus"]).ToString();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.Log("An unhandled exception was raised in MarketingOptinServicesProxy.PerformLiveCall.", ex);
                        result.Properties["is_online"] = false;
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;
                            ServiceLocator.Instance.GetService<ICallbackService>().EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = completeCallback,
                                Result = result,
                                Message = "Invoking completeCallback from MarketingOptinServicesProxy.PerformLiveCall."
                            });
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
        /// True only when no work item is between its increment and decrement.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        #endregion IMarketingOptinService Members

        #region IResettableService Members

        public void Reset()
        {
            // We don't need to implement this here...
        }

        #endregion IResettableService Members

        /// <summary>
        /// Private, so instances come only through Singleton.
        /// </summary>
        private MarketingOptinServicesProxy()
        {
        }
    }
}
