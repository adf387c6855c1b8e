/*
 * Sends customer lookup, free-trial creation and customer-credit requests to a remote message
 * service, or simulates them from values held in the machine settings store. Each request runs on
 * a thread-pool worker that fills a RemoteServiceResult and hands it to the callback service along
 * with the caller's callback. A shared counter is raised before each worker is queued and lowered
 * after its callback is queued, which lets CanSwitch report when no work is in flight. The
 * LiveCall setting picks the path. A live call builds an anonymous message, sends it through
 * KioskServicesProxy.ExecuteMessage and maps the reply dictionary into result properties. A
 * simulated call waits a few seconds and answers from stored settings, optionally failing as busy
 * or offline. Every settings-backed property goes to the store on each read and write, so a change
 * takes effect on the next call that reads it.
 */
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Lua;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// The constructor is private, so code outside the class reaches the object only through
    /// Instance. Every public property here is a pass-through to the "Remote Services\Digital
    /// Services" section of the machine settings store, so the class keeps no copies of its own
    /// apart from the m_working counter.
    /// </summary>
    internal class DigitalServicesProxy : IDigitalServices
    {
        /// <summary>
        /// Count of background calls in progress, changed only through Interlocked. Each call
        /// increments it before queueing its worker, which decrements it in the innermost
        /// finally, so the count returns to zero even when the callback enqueue throws.
        /// </summary>
        private int m_working;

        /// <summary>
        /// Chooses between the remote path and the simulated path, and defaults to true when the
        /// store has no value. GetCustomerCredits reads it once on the calling thread. GetCustomer
        /// and CreateRBIFreeTrial read it inside their workers, so a change made after one of them
        /// is queued but before its worker starts still decides the path for that worker.
        /// </summary>
        public bool LiveCall
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "LiveCall", true);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "LiveCall", value);
            }
        }

        /// <summary>
        /// Persisted under the key SimulateCommunicationFailure, which differs from the property
        /// name. Renaming either one would stop it from matching values already saved. It only
        /// matters on simulated paths, and only when SimulateServerBusyError is false, because the
        /// busy check comes first in every simulated branch.
        /// </summary>
        public bool SimulateCommunicationsFailure
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "SimulateCommunicationFailure", false);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "SimulateCommunicationFailure", value);
            }
        }

        /// <summary>
        /// Persisted under the key SimulateServerBusyFailure. On every simulated path it is checked
        /// before SimulateCommunicationsFailure, so when both are true the result always carries
        /// the WaitAbsolute instruction with a fifteen-minute wait_time, not the ping instruction.
        /// </summary>
        public bool SimulateServerBusyError
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "SimulateServerBusyFailure", false);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "SimulateServerBusyFailure", value);
            }
        }

        /// <summary>
        /// Only the simulated credit call reads this, and it defaults to Valid. Any other value
        /// makes that call report Success false, with response set to the value's name and no
        /// profile, credit or allocation properties added.
        /// </summary>
        public DigitalServicesResponse DigitalServicesResponse
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<DigitalServicesResponse>("Remote Services\\Digital Services", "DigitalServicesResponse", DigitalServicesResponse.Valid);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<DigitalServicesResponse>("Remote Services\\Digital Services", "DigitalServicesResponse", value);
            }
        }

        /// <summary>
        /// Copied into has_profile by the simulated credit call, and only when
        /// DigitalServicesResponse is Valid. Defaults to true.
        /// </summary>
        public bool HasProfile
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "HasProfile", true);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "HasProfile", value);
            }
        }

        /// <summary>
        /// Caps how many allocations the simulated credit call creates, and is echoed as
        /// total_credits_available. Defaults to 10. For example, with 12 cart items and a value of
        /// 10, the first 10 items in enumeration order get allocations and total_credits_applied is
        /// 10. A value of 0 or less gives no allocations.
        /// </summary>
        public int TotalCreditsAvailable
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<int>("Remote Services\\Digital Services", "TotalCreditsAvailable", 10);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<int>("Remote Services\\Digital Services", "TotalCreditsAvailable", value);
            }
        }

        /// <summary>
        /// Returned as cp_first_name by a simulated GetCustomer that succeeds. Defaults to an empty
        /// string.
        /// </summary>
        public string CPFirstName
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<string>("Remote Services\\Digital Services", "CPFirstName", string.Empty);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<string>("Remote Services\\Digital Services", "CPFirstName", value);
            }
        }

        /// <summary>
        /// Returned as cp_last_name by a simulated GetCustomer that succeeds. Defaults to an empty
        /// string.
        /// </summary>
        public string CPLastName
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<string>("Remote Services\\Digital Services", "CPLastName", string.Empty);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<string>("Remote Services\\Digital Services", "CPLastName", value);
            }
        }

        /// <summary>
        /// Returned as email by a simulated GetCustomer that succeeds. Defaults to an empty string.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<string>("Remote Services\\Digital Services", "EmailAddress", string.Empty);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<string>("Remote Services\\Digital Services", "EmailAddress", value);
            }
        }

        /// <summary>
        /// Returned as has_customer_profile by a simulated GetCustomer that succeeds. Defaults to
        /// true.
        /// </summary>
        public bool HasCustomerProfile
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "HasCustomerProfile", true);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "HasCustomerProfile", value);
            }
        }

        /// <summary>
        /// Returned as is_eligible_free_trial by both simulated GetCustomer and simulated
        /// CreateRBIFreeTrial when they succeed. Defaults to true.
        /// </summary>
        public bool IsEligible
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "IsEligible", true);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "IsEligible", value);
            }
        }

        /// <summary>
        /// Returned as can_create_profile by a simulated CreateRBIFreeTrial that succeeds. Defaults
        /// to true.
        /// </summary>
        public bool CanCreateProfile
        {
            get
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return machineSettingsStore.GetValue<bool>("Remote Services\\Digital Services", "CanCreateProfile", true);
            }
            set
            {
                IMachineSettingsStore machineSettingsStore = ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                machineSettingsStore.SetValue<bool>("Remote Services\\Digital Services", "CanCreateProfile", value);
            }
        }

        /// <summary>
        /// Delegates to the generic Singleton holder. The private constructor below is the only way
        /// this class can be built.
        /// </summary>
        public static DigitalServicesProxy Instance => Singleton<DigitalServicesProxy>.Instance;

        /// <summary>
        /// True only when no GetCustomer, CreateRBIFreeTrial or GetCustomerCredits worker is
        /// queued or running, because each of them holds m_working above zero until its callback
        /// has been queued.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        /// <summary>
        /// Leaves the m_working counter and all stored settings as they are.
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// LiveCall is read here, on the caller's thread, before any worker exists. Unlike the
        /// other two requests, the counter is raised inside whichever helper runs. On the live
        /// path, when the session does not exist, that helper returns without raising it and
        /// without queueing the callback.
        /// </summary>
        public void GetCustomerCredits(string sessionId, RemoteServiceCallback callback)
        {
            if (LiveCall)
            {
                PerformLiveCall(sessionId, callback);
            }
            else
            {
                SimulateCall(sessionId, callback);
            }
        }

        public void GetCustomer(string sessionId, string cardId, RemoteServiceCallback completeCallback)
        {
            // The counter is raised before queueing, not inside the worker. Otherwise CanSwitch
            // could report zero for a worker that is queued but has not started yet.
            Interlocked.Increment(ref m_working);
            ThreadPool.QueueUserWorkItem(delegate
            {
                // The timer starts when the worker starts, so the Elapsed value read in the
                // finally block covers the session lookup and the remote call or simulated wait.
                // Queue time before the worker runs is not included.
                using var executionTimer = new ExecutionTimer();
                RemoteServiceResult result = new RemoteServiceResult();
                IShoppingSessionService service = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                IShoppingSession session = service.GetSession(sessionId);
                try
                {
                    if (LiveCall)
                    {
                        LogHelper.Instance.Log("Live call to remote IDigitalServices.GetCustomer, URL: {0}", KioskServicesProxy.Instance.Url);
                        IMacroService service1 = ServiceLocator.Instance.GetService<IMacroService>();
                        // A null session, or a StoreNumber that int.Parse cannot read, throws
                        // while building this message. The catch below turns that into Success
                        // false, and no reply properties are set.
                        var message = new
                        {
                            Function = "GetCustomer",
                            MessageId = Guid.NewGuid(),
                            EngineVersion = service1["EngineVersion"],
                            ProductVersion = service1["ProductVersion"],
                            StoreNumber = int.Parse(session.StoreNumber),
                            CardId = cardId
                        };
                        IDictionary<string, object> dictionary = KioskServicesProxy.Instance.ExecuteMessage(message);
                        // Success is true only when the reply has a Success entry that is true. A
                        // missing entry gives false. A value that is not a boxed bool throws
                        // InvalidCastException, which the catch turns into a failure.
                        result.Success = dictionary.ContainsKey("Success") && (bool)dictionary["Success"];
                        if (dictionary.ContainsKey("ServerName"))
                        {
                            result.Properties["server_name"] = dictionary["ServerName"];
                        }
                        // is_online depends only on whether an ExceptionRaised key is present, not
                        // on its value. A reply carrying ExceptionRaised with any value is treated
                        // as offline.
                        result.Properties["is_online"] = !dictionary.ContainsKey("ExceptionRaised");
                        result.Properties["is_eligible_free_trial"] = dictionary.ContainsKey("IsEligibleFreeTrial") && (bool)dictionary["IsEligibleFreeTrial"];
                        result.Properties["email"] = dictionary.ContainsKey("Email") ? dictionary["Email"] : string.Empty;
                        // Profile fields are taken from the nested CustomerProfile dictionary when
                        // it exists and is a Dictionary<string, object>. Otherwise the "as" cast
                        // gives null and the top-level keys are used, each with a false or empty
                        // default.
                        Dictionary<string, object> dictionary2 = (dictionary.ContainsKey("CustomerProfile") ? (dictionary["CustomerProfile"] as Dictionary<string, object>) : null);
                        if (dictionary2 != null)
                        {
                            // Inside the nested profile, all three keys are required. A missing
                            // key throws KeyNotFoundException, which is caught below as a failure,
                            // but properties set earlier in this block stay on the result.
                            result.Properties["has_customer_profile"] = (bool)dictionary2["HasCustomerProfile"];
                            result.Properties["cp_first_name"] = dictionary2["CPFirstName"];
                            result.Properties["cp_last_name"] = dictionary2["CPLastName"];
                        }
                        else
                        {
                            result.Properties["has_customer_profile"] = dictionary.ContainsKey("HasCustomerProfile") && (bool)dictionary["HasCustomerProfile"];
                            result.Properties["cp_first_name"] = (dictionary.ContainsKey("CPFirstName") ? dictionary["CPFirstName"] : string.Empty);
                            result.Properties["cp_last_name"] = (dictionary.ContainsKey("CPLastName") ? dictionary["CPLastName"] : string.Empty);
                        }
                    }
                    else
                    {
                        LogHelper.Instance.Log("Simulating call to IDigitalServices.GetCustomer.");
                        Random random = new Random();
                        // Random.Next excludes its upper bound, so the simulated delay here is 1
                        // or 2 seconds.
                        int num = random.Next(1, 3);
                        using AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
                        // The event is never signalled, so WaitOne simply blocks this pool thread
                        // for the full timeout. This acts as a sleep that stands in for network
                        // latency.
                        autoResetEvent.WaitOne(num * 1000);
                        if (SimulateServerBusyError)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction = new RemoteServiceProviderInstruction();
                            remoteServiceProviderInstruction.Type = InstructionType.WaitAbsolute;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction2 = remoteServiceProviderInstruction;
                            // The constructor arguments are days, hours, minutes and seconds, so
                            // this is a fifteen-minute wait passed as the wait_time parameter.
                            remoteServiceProviderInstruction2.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                            result.InnerInstructions.Add(remoteServiceProviderInstruction2);
                            result.Properties["is_online"] = false;
                        }
                        else if (SimulateCommunicationsFailure)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction = new RemoteServiceProviderInstruction();
                            // This instruction carries no parameters. Its type alone tells the
                            // caller to wait for a successful ping before retrying.
                            remoteServiceProviderInstruction.Type = InstructionType.WaitForSuccessfulPing;
                            RemoteServiceProviderInstruction item = remoteServiceProviderInstruction;
                            result.InnerInstructions.Add(item);
                            result.Properties["is_online"] = false;
                        }
                        else
                        {
                            // Only this branch sets the profile and eligibility properties. The
                            // two simulated failure branches leave them unset rather than false.
                            result.Success = true;
                            result.Properties["is_online"] = true;
                            result.Properties["is_eligible_free_trial"] = IsEligible;
                            result.Properties["email"] = EmailAddress;
                            result.Properties["has_customer_profile"] = HasCustomerProfile;
                            result.Properties["cp_first_name"] = CPFirstName;
                            result.Properties["cp_last_name"] = CPLastName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Properties assigned before the exception stay on the result. Only Success is
                    // forced to false, so a consumer must check Success before trusting other
                    // fields.
                    LogHelper.Instance.Log("An unhandled exception was raised in DigitalServicesProxy.GetCustomer.", ex);
                    result.Success = false;
                }
                finally
                {
                    try
                    {
                        // ExecutionTime is written before the entry is queued, so the callback
                        // sees the final elapsed time.
                        result.ExecutionTime = executionTimer.Elapsed;
                        // The callback is handed to the callback service as an entry, not invoked
                        // on this pool thread. The Message text is carried along with the entry.
                        ServiceLocator.Instance.GetService<ICallbackService>().EnqueueCallback(new RemoteServiceCallbackEntry
                        {
                            Callback = completeCallback,
                            Result = result,
                            Message = "Invoking completeCallback from DigitalServicesProxy.GetCustomer."
                        });
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        /// <summary>
        /// Follows the same worker, timer, counter and callback pattern as GetCustomer. Its live
        /// message also carries card data from the track-data service and the shopping cart, plus
        /// the caller's email address and status.
        /// </summary>
        public void CreateRBIFreeTrial(string sessionId, string emailAddress, string status, RemoteServiceCallback completeCallback)
        {
            Interlocked.Increment(ref m_working);
            ThreadPool.QueueUserWorkItem(delegate
            {
                using var executionTimer = new ExecutionTimer();
                RemoteServiceResult result = new RemoteServiceResult();
                IShoppingSessionService service = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                IShoppingSession session = service.GetSession(sessionId);
                try
                {
                    if (LiveCall)
                    {
                        LogHelper.Instance.Log("Live call to remote IDigitalServices.CreateRBIFreeTrial, URL: {0}", KioskServicesProxy.Instance.Url);
                        IMacroService service2 = ServiceLocator.Instance.GetService<IMacroService>();
                        ITrackDataService service3 = ServiceLocator.Instance.GetService<ITrackDataService>();
                        // ConfirmTransaction and AcceptTerms are always sent as true and 1. Track2
                        // comes from ExtractFromSecure, which yields an empty string if the secure
                        // value cannot be converted. PostalCode uses the macro value only when the
                        // cart's postal code is null.
                        var message = new
                        {
                            Function = "RBiFreeTrialRequest",
                            MessageId = Guid.NewGuid(),
                            EngineVersion = service2["EngineVersion"],
                            ProductVersion = service2["ProductVersion"],
                            StoreNumber = int.Parse(session.StoreNumber),
                            ConfirmTransaction = true,
                            Status = status,
                            SecureCard = new Dictionary<string, object>
                            {
                                { "KeyId", service3.GetKeyId() },
                                { "Number", service3.GetNumber() },
                                { "CardType", service3.GetCardType() },
                                { "CardId", service3.GenerateCardHashId() },
                                { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                                { "LastName", session.ShoppingCart.LastName },
                                { "FirstName", session.ShoppingCart.FirstName },
                                { "PostalCode", (session.ShoppingCart.PostalCode ?? service2["JVHardTake:KeyPad:Text"]) },
                                { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }, 
                            },
                            EmailAddress = emailAddress,
                            AcceptTerms = 1
                        };
                        IDictionary<string, object> dictionary = KioskServicesProxy.Instance.ExecuteMessage(message);
                        // Success, server_name and is_online are derived exactly as in
                        // GetCustomer. A missing or false Success entry means failure, and the
                        // presence of ExceptionRaised means offline.
                        result.Success = dictionary.ContainsKey("Success") && (bool)dictionary["Success"];
                        if (dictionary.ContainsKey("ServerName"))
                        {
                            result.Properties["server_name"] = dictionary["ServerName"];
                        }
                        result.Properties["is_online"] = !dictionary.ContainsKey("ExceptionRaised");
                        result.Properties["is_eligible_free_trial"] = dictionary.ContainsKey("IsEligibleFreeTrial") && (bool)dictionary["IsEligibleFreeTrial"];
                        // The top-level CanCreateProfile is written first. When a nested
                        // CustomerProfile dictionary exists, its CanCreateProfile overwrites it,
                        // and that key must then be present or the lookup throws and the call
                        // fails.
                        result.Properties["can_create_profile"] = dictionary.ContainsKey("CanCreateProfile") && (bool)dictionary["CanCreateProfile"];
                        Dictionary<string, object> dictionary2 = (dictionary.ContainsKey("CustomerProfile") ? (dictionary["CustomerProfile"] as Dictionary<string, object>) : null);
                        if (dictionary2 != null)
                        {
                            result.Properties["can_create_profile"] = (bool)dictionary2["CanCreateProfile"];
                        }
                    }
                    else
                    {
                        LogHelper.Instance.Log("Simulating call to IDigitalServices.CreateRBIFreeTrial.");
                        Random random = new Random();
                        // As in GetCustomer, the simulated delay is 1 or 2 seconds, because the
                        // upper bound 3 is excluded.
                        int num = random.Next(1, 3);
                        using AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
                        autoResetEvent.WaitOne(num * 1000);
                        // The busy and communications-failure branches build the same instructions
                        // as GetCustomer: a fifteen-minute WaitAbsolute, or WaitForSuccessfulPing.
                        if (SimulateServerBusyError)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction = new RemoteServiceProviderInstruction();
                            remoteServiceProviderInstruction.Type = InstructionType.WaitAbsolute;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction2 = remoteServiceProviderInstruction;
                            remoteServiceProviderInstruction2.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                            result.InnerInstructions.Add(remoteServiceProviderInstruction2);
                            result.Properties["is_online"] = false;
                        }
                        else if (SimulateCommunicationsFailure)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction remoteServiceProviderInstruction = new RemoteServiceProviderInstruction();
                            remoteServiceProviderInstruction.Type = InstructionType.WaitForSuccessfulPing;
                            RemoteServiceProviderInstruction item = remoteServiceProviderInstruction;
                            result.InnerInstructions.Add(item);
                            result.Properties["is_online"] = false;
                        }
                        else
                        {
                            // A successful simulation reports only eligibility and
                            // can_create_profile from the stored settings. No email or profile
                            // names are returned here.
                            result.Success = true;
                            result.Properties["is_online"] = true;
                            result.Properties["is_eligible_free_trial"] = IsEligible;
                            result.Properties["can_create_profile"] = CanCreateProfile;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // As in GetCustomer, only Success is forced to false. Properties set before
                    // the throw remain on the result.
                    LogHelper.Instance.Log("An unhandled exception was raised in DigitalServicesProxy.CreateRBIFreeTrial.", ex);
                    result.Success = false;
                }
                finally
                {
                    try
                    {
                        // The decrement in the inner finally runs even if the callback service
                        // lookup or EnqueueCallback throws, so CanSwitch can return true again.
                        result.ExecutionTime = executionTimer.Elapsed;
                        ServiceLocator.Instance.GetService<ICallbackService>().EnqueueCallback(new RemoteServiceCallbackEntry
                        {
                            Callback = completeCallback,
                            Result = result,
                            Message = "Invoking completeCallback from DigitalServicesProxy.CreateRBIFreeTrial."
                        });
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        /// <summary>
        /// Private so that Instance stays the only way to obtain the proxy.
        /// </summary>
        private DigitalServicesProxy()
        {
        }

        /// <summary>
        /// The session is resolved on the caller's thread. When it is missing, the method logs and
        /// returns before raising the counter, so the caller's callback is never queued for that
        /// request.
        /// </summary>
        private void PerformLiveCall(string sessionId, RemoteServiceCallback callback)
        {
            IMacroService macroService = ServiceLocator.Instance.GetService<IMacroService>();
            IShoppingSessionService service = ServiceLocator.Instance.GetService<IShoppingSessionService>();
            IShoppingSession session = service.GetSession(sessionId);
            if (session == null)
            {
                LogHelper.Instance.Log("The specified shopping session does not exist: {0}", sessionId);
                return;
            }
            Interlocked.Increment(ref m_working);
            ThreadPool.QueueUserWorkItem(delegate
            {
                // is_online and stand_alone are set before the try block, so every outcome carries
                // stand_alone. Later steps overwrite is_online when the reply arrives or an
                // exception is caught.
                RemoteServiceResult result = new RemoteServiceResult();
                result.Properties["is_online"] = true;
                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;
                try
                {
                    LogHelper.Instance.Log("Enqeue call to remote IDigitalServices.GetCustomerCredits");
                    ITrackDataService trackDataService = ServiceLocator.Instance.GetService<ITrackDataService>();
                    // MessageTime and TransactionTime each read the local clock while the message
                    // is built. Contents starts empty. The anonymous type's properties are
                    // read-only, but the dictionary itself is mutable, so the loop below fills it
                    // in place.
                    var message = new
                    {
                        Function = "GetCustomerCredits",
                        MessageId = Guid.NewGuid(),
                        MessageTime = DateTime.Now,
                        StoreNumber = int.Parse(session.StoreNumber),
                        EngineVersion = macroService["EngineVersion"],
                        ProductVersion = macroService["ProductVersion"],
                        IsFreeTradeInUsed = false,
                        DiscountCode = session.ShoppingCart.DiscountCode,
                        DiscountValue = session.ShoppingCart.DiscountValue,
                        SecureCard = new Dictionary<string, object>
                        {
                            { "FirstName", session.ShoppingCart.FirstName },
                            { "LastName", session.ShoppingCart.LastName },
                            { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                            { "KeyId", trackDataService.GetKeyId() },
                            { "Number", trackDataService.GetNumber() },
                            { "CardType", trackDataService.GetCardType() },
                            { "CardId", trackDataService.GenerateCardHashId() }, 
                            { "PostalCode", session.ShoppingCart.PostalCode },
                            { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                            { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }, 
                        },
                        Contents = new Dictionary<string, object>(),
                        TransactionTime = DateTime.Now
                    };
                    // Runs after Track2 and the other card fields have been copied into the
                    // message, and before the remote call. Moving it above the message
                    // construction would change what Track2 carries.
                    session.ShoppingCart.ClearTrackData();
                    foreach (KeyValuePair<string, IShoppingCartLineItemGroup> group in session.ShoppingCart.Groups)
                    {
                        // One entry is built per cart group. TaxRate is scaled by 100, so a stored
                        // rate of 0.0825 is sent as 8.25. AppliedDiscount is taken from
                        // DiscountedSubtotal.
                        var groupContents = new
                        {
                            Items = new List<object>(),
                            TotalCharged = new
                            {
                                TaxRate = group.Value.Totals.TaxRate * 100m,
                                TotalAmount = group.Value.Totals.SubTotal,
                                TaxCharge = group.Value.Totals.TaxAmount,
                                FinalCharge = group.Value.Totals.GrandTotal,
                                AppliedDiscount = group.Value.Totals.DiscountedSubtotal
                            }
                        };
                        foreach (IShoppingCartLineItem item in group.Value.Items)
                        {
                            var groupItem = new
                            {
                                Barcode = item.Barcode,
                                ProductFamily = item.ProductFamily,
                                ProductCode = item.ProductType,
                                Prices = new Dictionary<string, decimal>()
                            };
                            foreach (KeyValuePair<string, decimal> price in item.Prices)
                            {
                                // Underscores are stripped from price keys, so "rental_price" is
                                // sent as "rentalprice". Two keys that become equal after
                                // stripping, such as "a_b" and "ab", collide, and the later one in
                                // enumeration order wins.
                                string key = price.Key.Replace("_", string.Empty);
                                groupItem.Prices[key] = price.Value;
                            }
                            groupContents.Items.Add(groupItem);
                        }
                        // Items are keyed by the group's key. Since the keys come from enumerating
                        // a keyed collection, each group gets its own entry.
                        message.Contents[group.Key] = groupContents;
                    }
                    IDictionary<string, object> reply = KioskServicesProxy.Instance.ExecuteMessage(message);
                    // response starts as Valid and is replaced only in the failure branch below,
                    // or in the catch block.
                    result.Properties["response"] = DigitalServicesResponse.Valid.ToString();
                    result.Properties["is_online"] = (!reply.ContainsKey("ExceptionRaised"));
                    result.Success = (reply.ContainsKey("Success") && (bool)reply["Success"]);
                    if (reply.ContainsKey("ServerName"))
                    {
                        result.Properties["server_name"] = reply["ServerName"];
                    }
                    // Error codes are examined only when the call failed without ExceptionRaised.
                    // An offline reply keeps response as Valid but has is_online false and Success
                    // false.
                    if (!result.Success && !reply.ContainsKey("ExceptionRaised"))
                    {
                        ArrayList errors = (reply.ContainsKey("Errors") ? (reply["Errors"] as ArrayList) : null);
                        if (errors != null && errors.Count > 0)
                        {
                            Dictionary<string, object> error = errors[0] as Dictionary<string, object>;
                            if (error != null)
                            {
                                // The first error's Code must be present and must be a string, or
                                // the call falls to the catch block with response Error. A code
                                // that matches no DigitalServicesResponse field maps to Error. A
                                // matched field is reported by its ToString name.
                                object fieldsForResponseCode = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(DigitalServicesResponse?), (string)error["Code"]);
                                result.Properties["response"] = ((fieldsForResponseCode != null) ? fieldsForResponseCode.ToString() : DigitalServicesResponse.Error.ToString());
                            }
                        }
                        else
                        {
                            result.Properties["response"] = DigitalServicesResponse.Error.ToString();
                        }
                    }
                    // When a CustomerProfile dictionary exists, its Valid and FirstName keys are
                    // required. Valid must be a boxed bool.
                    Dictionary<string, object> profile = (reply.ContainsKey("CustomerProfile") ? (reply["CustomerProfile"] as Dictionary<string, object>) : null);
                    if (profile != null)
                    {
                        result.Properties["has_profile"] = (bool)profile["Valid"];
                        result.Properties["first_name"] = profile["FirstName"];
                    }
                    // Credit totals are copied as whatever objects the reply holds, with no
                    // conversion.
                    Dictionary<string, object> creditSummary = (reply.ContainsKey("CreditSummary") ? (reply["CreditSummary"] as Dictionary<string, object>) : null);
                    if (creditSummary != null)
                    {
                        result.Properties["total_credits_applied"] = creditSummary["TotalCreditsApplied"];
                        result.Properties["total_credits_available"] = creditSummary["TotalCreditsAvailable"];
                    }
                    IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
                    // Allocations go into a table created by the kernel service, keyed 0, 1, 2 and
                    // so on in reply order. For example, two allocations occupy keys 0 and 1.
                    LuaTable allocations = (LuaTable)kernelService.NewTable();
                    int index = 0;
                    if (reply.ContainsKey("CreditAllocations"))
                    {
                        // CreditAllocations must be an ArrayList whose entries are
                        // IDictionary<string, object>. Missing sub-keys default to an empty
                        // barcode, 0 amount and 0 applied. Present values must already be a
                        // string, a decimal and an int, because the unboxing casts throw on any
                        // other type.
                        foreach (IDictionary<string, object> creditAllocation in (ArrayList)reply["CreditAllocations"])
                        {
                            LuaTable allocation = (LuaTable)kernelService.NewTable();
                            allocation["barcode"] = (creditAllocation.ContainsKey("Barcode") ? ((string)creditAllocation["Barcode"]) : string.Empty);
                            allocation["amount"] = (creditAllocation.ContainsKey("Amount") ? ((decimal)creditAllocation["Amount"]) : 0m);
                            allocation["number_applied"] = (creditAllocation.ContainsKey("NumberApplied") ? ((int)creditAllocation["NumberApplied"]) : 0);
                            allocations[index++] = allocation;
                        }
                    }
                    // Once the reply has been parsed this far, credit_allocations is always
                    // present, even as an empty table, so a consumer can read it without checking
                    // for absence.
                    result.Properties["credit_allocations"] = allocations;
                    Dictionary<string, object> giftCardSummary = (reply.ContainsKey("GiftCardSummary") ? (reply["GiftCardSummary"] as Dictionary<string, object>) : null);
                    if (giftCardSummary != null)
                    {
                        // Both gift card limits are copied as raw reply objects, and only when a
                        // GiftCardSummary dictionary is present.
                        result.Properties["gift_card_max_discs"] = giftCardSummary["MaxDiscs"];
                        result.Properties["gift_card_max_games"] = giftCardSummary["MaxGames"];
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in building, sending or parsing ends here. response becomes
                    // Error and is_online becomes false, overriding earlier values, while other
                    // properties already set remain.
                    LogHelper.Instance.Log("An unhandled exception was raised in DigitalServicesProxy.GetCustomerCredits.", ex);
                    result.Properties["response"] = DigitalServicesResponse.Error.ToString();
                    result.Success = false;
                    result.Properties["is_online"] = false;
                }
                finally
                {
                    try
                    {
                        // If no callback service is registered, the result is dropped, but the
                        // inner finally still lowers the counter.
                        ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                        if (callbackService != null)
                        {
                            callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking callback from DigitalServicesProxy.GetCustomerCredits."
                            });
                        }
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        /// <summary>
        /// The session is looked up on the caller's thread. A null session only surfaces in the
        /// Valid branch, where reading its cart throws inside the try block and produces response
        /// Error with Success false.
        /// </summary>
        private void SimulateCall(string sessionId, RemoteServiceCallback callback)
        {
            IShoppingSessionService service = ServiceLocator.Instance.GetService<IShoppingSessionService>();
            IShoppingSession session = service.GetSession(sessionId);
            Interlocked.Increment(ref m_working);
            ThreadPool.QueueUserWorkItem(delegate
            {
                LogHelper.Instance.Log("Simulating call to IDigitalServices.GetCustomerCredits.");
                RemoteServiceResult result = new RemoteServiceResult();
                // Set before the timer and the try block, so stand_alone accompanies every
                // simulated result, including failures.
                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;
                using (ExecutionTimer executionTimer = new ExecutionTimer())
                {
                    try
                    {
                        Random random = new Random();
                        // The upper bound 5 is excluded, so the simulated delay is one to four
                        // whole seconds.
                        int delaySeconds = random.Next(1, 5);
                        using AutoResetEvent autoResetEvent = new AutoResetEvent(initialState: false);
                        autoResetEvent.WaitOne(delaySeconds * 1000);
                        if (SimulateServerBusyError)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction();
                            instruction.Type = InstructionType.WaitAbsolute;
                            instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                            result.InnerInstructions.Add(instruction);
                            // In the simulated failure branches, response holds the literal text
                            // "Server Busy" or "Communications Failure", not a
                            // DigitalServicesResponse name.
                            result.Properties["response"] = "Server Busy";
                            result.Properties["is_online"] = false;
                        }
                        else if (SimulateCommunicationsFailure)
                        {
                            result.Success = false;
                            RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction();
                            instruction.Type = InstructionType.WaitForSuccessfulPing;
                            result.InnerInstructions.Add(instruction);
                            result.Properties["response"] = "Communications Failure";
                            result.Properties["is_online"] = false;
                        }
                        else
                        {
                            // Success and response both follow the stored DigitalServicesResponse.
                            // Only Valid succeeds, and response carries the enum name, such as
                            // "Valid" or "Error".
                            result.Success = (DigitalServicesResponse == DigitalServicesResponse.Valid);
                            result.Properties["response"] = DigitalServicesResponse.ToString();
                            result.Properties["is_online"] = true;
                            if (DigitalServicesResponse == DigitalServicesResponse.Valid)
                            {
                                result.Properties["has_profile"] = HasProfile;
                                // The simulated first name comes from the shopping cart, not from
                                // the CPFirstName setting.
                                result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                IKernelService kernelService = ServiceLocator.Instance.GetService<IKernelService>();
                                LuaTable allocations = (LuaTable)kernelService.NewTable();
                                int index = 0;
                                foreach (KeyValuePair<string, IShoppingCartLineItemGroup> group in session.ShoppingCart.Groups)
                                {
                                    foreach (IShoppingCartLineItem item in group.Value.Items)
                                    {
                                        // TotalCreditsAvailable is read from the store for each
                                        // item. Once index reaches that value, the remaining items
                                        // are skipped. With 3 items and a value of 2, the third
                                        // item gets no allocation.
                                        if (index < TotalCreditsAvailable)
                                        {
                                            LuaTable allocation = (LuaTable)kernelService.NewTable();
                                            allocation["barcode"] = item.Barcode;
                                            // Each simulated allocation covers one unit at the
                                            // item's full price.
                                            allocation["amount"] = item.Price;
                                            allocation["number_applied"] = 1;
                                            allocations[index++] = allocation;
                                        }
                                    }
                                }
                                // total_credits_applied equals the number of allocations created,
                                // which is the smaller of the item count and
                                // TotalCreditsAvailable, and never less than zero.
                                result.Properties["total_credits_applied"] = index;
                                result.Properties["total_credits_available"] = TotalCreditsAvailable;
                                result.Properties["credit_allocations"] = allocations;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Instance.Log("An unhandled exception was raised in DigitalServicesProxy.GetCustomerCredits.", ex);
                        result.Properties["response"] = DigitalServicesResponse.Error.ToString();
                        result.Success = false;
                        result.Properties["is_online"] = false;
                    }
                    finally
                    {
                        try
                        {
                            // The timer is still live inside its using block, so Elapsed includes
                            // the simulated delay and result building.
                            result.ExecutionTime = executionTimer.Elapsed;
                            // The full result is logged before it is handed to the callback
                            // service, so the log shows exactly what the callback will receive.
                            LogHelper.Instance.Log("IRemoteServiceResult: {0}", result);
                            ICallbackService callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                            if (callbackService != null)
                            {
                                callbackService.EnqueueCallback(new RemoteServiceCallbackEntry
                                {
                                    Callback = callback,
                                    Result = result,
                                    Message = "Invoking callback from DigitalServicesProxy.GetCustomerCredits."
                                });
                            }
                        }
                        finally
                        {
                            // The counter is lowered whether or not the callback service exists or
                            // enqueueing throws, keeping CanSwitch accurate.
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Copies the SecureString into an unmanaged BSTR, reads it back as a managed string, then
        /// zeroes and frees the BSTR. Any exception, including one for a null value, yields an
        /// empty string. In that case the pointer is still zero and nothing is freed.
        /// </summary>
        private string ExtractFromSecure(SecureString value)
        {
            var intPtr = default(IntPtr);
            try
            {
                intPtr = Marshal.SecureStringToBSTR(value);
                return Marshal.PtrToStringBSTR(intPtr);
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // The pointer stays zero when SecureStringToBSTR throws, so this check avoids
                // freeing a buffer that was never allocated.
                if (intPtr != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(intPtr);
                }
            }
        }

        /// <summary>
        /// A plain holder implementing ICreditAllocation. Each value can be set freely, with no
        /// range or null checks.
        /// </summary>
        private sealed class CreditAllocation : ICreditAllocation
        {
            public string Barcode
            {
                get; set;
            }

            public decimal Amount
            {
                get; set;
            }

            public int NumberApplied
            {
                get; set;
            }
        }
    }
}
