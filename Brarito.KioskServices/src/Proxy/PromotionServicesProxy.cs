/*
 * Validates promotion codes and queues kiosk opt-in messages on thread-pool workers. Each outcome
 * is reported by wrapping the callback and a RemoteServiceResult in a RemoteServiceCallbackEntry
 * and handing it to ICallbackService, never by calling back directly. ValidatePromotionCode reads
 * LiveCall to choose between a remote message sent through KioskServicesProxy and a simulation.
 * The simulation waits, honours the failure switches and matches the code against the configured
 * PromoCodes. The shared m_working counter goes up inside each worker and down in a finally block,
 * which lets CanSwitch report whether any worker is still running. Every setting sits under the
 * same machine-settings key and is read again on each access.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Brarito.KioskServices.Proxy
{
    internal class PromotionServicesProxy : IPromotionServices
    {
        /// <summary>
        /// Number of workers currently running validation or opt-in code. It changes only through
        /// Interlocked, and CanSwitch reads it.
        /// </summary>
        private int m_working;

        /// <summary>
        /// The constructor is private, so outside code gets the one shared instance through
        /// Brarito.Core.Singleton.
        /// </summary>
        public static PromotionServicesProxy Instance
        {
            get
            {
                return Brarito.Core.Singleton<PromotionServicesProxy>.Instance;
            }
        }

        private PromotionServicesProxy()
        {
        }

        /// <summary>
        /// True only when no worker is between its Increment and Decrement. A call that has been
        /// queued but has not yet started on the pool is not counted.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Returns at once; the result arrives later through completeCallback. LiveCall is read on
        /// every call, so changing the setting affects the next validation.
        /// </summary>
        public void ValidatePromotionCode(string storeNumber, string promotionCode, RemoteServiceCallback completeCallback)
        {
            if (LiveCall)
            {
                PerformLiveCall(storeNumber, promotionCode, completeCallback);
                return;
            }
            SimulatedCall(storeNumber, promotionCode, completeCallback);
        }

        /// <summary>
        /// Runs on a pool thread. It builds the result and contacts the server only when health
        /// reports online and the store is not stand-alone, then always queues the callback in the
        /// finally block.
        /// </summary>
        private void PerformLiveCall(string storeNumber, string promotionCode, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                // is_online starts as true and is set to false only in the offline branch. An
                // exception thrown inside the online branch therefore leaves it true.
                remoteServiceResult.Properties["is_online"] = true;
                remoteServiceResult.Properties["store"] = storeNumber;
                remoteServiceResult.Properties["code"] = promotionCode;
                using (Brarito.Core.ExecutionTimer executionTimer = new Brarito.Core.ExecutionTimer())
                {
                    try
                    {
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            // Both conditions must hold before any message is sent. Otherwise the
                            // result gets response Error and is_online false.
                            if (HealthServicesProxy.Instance.IsOnline && !StoreServicesProxy.Instance.IsStandAlone)
                            {
                                Brarito.Core.LogHelper.Instance.Log("Live call to remote IPromotionServices.ValidatePromotionCode, URL: {0}", KioskServicesProxy.Instance.Url);
                                int parsedStoreNumber;
                                // The server message needs an Int32 store number. For example,
                                // "0042" parses to 42, while "A12" fails and gives Error without
                                // any remote call.
                                if (!int.TryParse(storeNumber, out parsedStoreNumber))
                                {
                                    Brarito.Core.LogHelper.Instance.Log(string.Format("The passed storeNumber '{0}' cannot be converted into an Int32.", storeNumber), Brarito.Core.LogEntryType.Error);
                                    remoteServiceResult.Success = false;
                                    remoteServiceResult.Properties["response"] = PromotionValidationResponse.Error.ToString();
                                }
                                else
                                {
                                    IMacroService macroService = Brarito.Core.ServiceLocator.Instance.GetService<IMacroService>();
                                    // Each call gets a fresh MessageId. EngineVersion and
                                    // ProductVersion come from the macro service at the moment the
                                    // message is built.
                                    IDictionary<string, object> response = KioskServicesProxy.Instance.ExecuteMessage(new
                                    {
                                        StoreNumber = parsedStoreNumber,
                                        DiscountCode = promotionCode,
                                        MessageId = Guid.NewGuid(),
                                        MessageType = "DiscountCodeValidation",
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"]
                                    });
                                    // The response is passed to UpdateOnlineStatus before any
                                    // field is read.
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(response);
                                    // A missing Success key counts as failure. A value that is not
                                    // a bool makes the cast throw, and the catch below then sets
                                    // Error.
                                    remoteServiceResult.Success = response.ContainsKey("Success") && (bool)response["Success"];
                                    // response is set to Valid here and replaced below only when
                                    // Success is false.
                                    remoteServiceResult.Properties["response"] = PromotionValidationResponse.Valid.ToString();
                                    // When the server omits them, amount defaults to 1 and
                                    // promotion_intent to the FixedValue name. The simulated path
                                    // uses 0 for an unmatched code instead.
                                    remoteServiceResult.Properties["amount"] = response.ContainsKey("Amount") ? response["Amount"] : 1;
                                    remoteServiceResult.Properties["promotion_intent"] = response.ContainsKey("PromotionIntentCode") ? response["PromotionIntentCode"] : PromotionIntentCode.FixedValue.ToString();
                                    if (response.ContainsKey("ServerName"))
                                        remoteServiceResult.Properties["server_name"] = response["ServerName"];
                                    if (!remoteServiceResult.Success)
                                    {
                                        // Errors is used only when it is an ArrayList. Any other
                                        // type becomes null and produces Error.
                                        ArrayList errors = response.ContainsKey("Errors") ? response["Errors"] as ArrayList : null;
                                        if (errors != null && errors.Count > 0)
                                        {
                                            // Only the first error's Code is looked up, and it
                                            // must be a Dictionary<string, object>.
                                            if (errors[0] is Dictionary<string, object> error)
                                            {
                                                // Maps the server's code to a
                                                // PromotionValidationResponse member. A null lookup
                                                // falls back to Error, and a missing Code key throws
                                                // into the catch below.
                                                object responseCodeForFields = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(PromotionValidationResponse?), (string)error["Code"]);
                                                remoteServiceResult.Properties["response"] = responseCodeForFields == null ? PromotionValidationResponse.Error.ToString() : responseCodeForFields.ToString();
                                            }
                                        }
                                        else
                                            remoteServiceResult.Properties["response"] = PromotionValidationResponse.Error.ToString();
                                    }
                                }
                            }
                            else
                            {
                                Brarito.Core.LogHelper.Instance.Log("IsOnline is false or in stand alone mode, not issuing realtime call to ValidatePromotionCode.", Brarito.Core.LogEntryType.Information);
                                remoteServiceResult.Properties["response"] = PromotionValidationResponse.Error.ToString();
                                remoteServiceResult.Properties["is_online"] = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On any exception, Success keeps whatever value it had (false unless
                            // already set), and response becomes Error.
                            Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in PromotionServicesProxy.ValidatePromotionCode.", ex);
                            remoteServiceResult.Properties["response"] = PromotionValidationResponse.Error.ToString();
                        }
                    }
                    finally
                    {
                        // The finally block ensures the callback is queued on every path,
                        // including after an exception. If no ICallbackService is registered,
                        // completeCallback is never called.
                        try
                        {
                            remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                            // stand_alone is recorded on every live path; the simulated result
                            // never carries it.
                            remoteServiceResult.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;
                            Brarito.Core.LogHelper.Instance.Log("IRemoteServiceResult: {0}", remoteServiceResult);
                            ICallbackService callbackService = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                            if (callbackService != null)
                            {
                                RemoteServiceCallbackEntry callbackEntry = new RemoteServiceCallbackEntry();
                                callbackEntry.Callback = completeCallback;
                                callbackEntry.Result = remoteServiceResult;
                                callbackEntry.Message = "Invoking completeCallback from PromotionServicesProxy.ValidatePromotionCode.";
                                callbackService.EnqueueCallback(callbackEntry);
                            }
                        }
                        finally
                        {
                            // The decrement sits in its own finally so the counter still drops if
                            // logging or enqueueing throws. Without it, CanSwitch would stay false
                            // for good.
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Simulates ValidatePromotionCode without a server. It sleeps, then applies the busy
        /// switch, then the communications switch, then PromoCodes matching, in that order of
        /// precedence.
        /// </summary>
        private void SimulatedCall(string storeNumber, string promotionCode, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                Brarito.Core.LogHelper.Instance.Log("Simulating call to IPromotionServices.ValidatePromotionCode.");
                RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                using (Brarito.Core.ExecutionTimer executionTimer = new Brarito.Core.ExecutionTimer())
                {
                    try
                    {
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            remoteServiceResult.Properties["store"] = storeNumber;
                            remoteServiceResult.Properties["code"] = promotionCode;
                            // Next(1, 5) excludes 5, so the delay is 1 to 4 seconds. For example,
                            // 3 gives a 3000 ms wait.
                            int delaySeconds = new Random().Next(1, 5);
                            using AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                            // The event is never signalled, so WaitOne always runs for the full
                            // timeout and acts as a sleep.
                            autoResetEvent.WaitOne(delaySeconds * 1000);
                            // The server-busy switch is checked first and wins over the
                            // communications-failure switch when both are on.
                            if (SimulateServerBusyError)
                            {
                                remoteServiceResult.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction();
                                instruction.Type = InstructionType.WaitAbsolute;
                                // Adds a WaitAbsolute instruction whose wait_time parameter is 15
                                // minutes.
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                remoteServiceResult.InnerInstructions.Add(instruction);
                                remoteServiceResult.Properties["response"] = "Server Busy";
                            }
                            else if (SimulateCommunicationsFailure)
                            {
                                remoteServiceResult.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction();
                                // A WaitForSuccessfulPing instruction is added with no parameters.
                                instruction.Type = InstructionType.WaitForSuccessfulPing;
                                remoteServiceResult.InnerInstructions.Add(instruction);
                                remoteServiceResult.Properties["response"] = "Communications Failure";
                            }
                            else
                            {
                                PromotionValidationResponse response;
                                PromotionIntentCode intent;
                                decimal amount;
                                if (DoesCodeMatch(promotionCode, out response, out intent, out amount))
                                {
                                    // A matched entry can name a response other than Valid, for
                                    // example CodeNotValid. Success is then false, but the amount
                                    // and intent from the entry are still reported.
                                    remoteServiceResult.Success = response == PromotionValidationResponse.Valid;
                                    remoteServiceResult.Properties["amount"] = amount;
                                    remoteServiceResult.Properties["promotion_intent"] = intent.ToString();
                                    remoteServiceResult.Properties["response"] = response.ToString();
                                }
                                else
                                {
                                    // Without a matching entry, the result is amount 0, FixedValue
                                    // and CodeNotValid.
                                    remoteServiceResult.Success = false;
                                    remoteServiceResult.Properties["amount"] = 0;
                                    remoteServiceResult.Properties["promotion_intent"] = PromotionIntentCode.FixedValue.ToString();
                                    remoteServiceResult.Properties["response"] = PromotionValidationResponse.CodeNotValid.ToString();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in PromotionServicesProxy.ValidatePromotionCode.", ex);
                            remoteServiceResult.Properties["response"] = PromotionValidationResponse.Error.ToString();
                        }
                    }
                    finally
                    {
                        try
                        {
                            remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                            Brarito.Core.LogHelper.Instance.Log("IRemoteServiceResult: {0}", remoteServiceResult);
                            ICallbackService callbackService = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                            if (callbackService != null)
                            {
                                RemoteServiceCallbackEntry callbackEntry = new RemoteServiceCallbackEntry();
                                callbackEntry.Callback = completeCallback;
                                callbackEntry.Result = remoteServiceResult;
                                callbackEntry.Message = "Invoking completeCallback from PromotionServicesProxy.ValidatePromotionCode.";
                                callbackService.EnqueueCallback(callbackEntry);
                            }
                        }
                        finally
                        {
                            // Same counter release as the live path, so an exception during
                            // simulation cannot leave m_working raised.
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Searches PromoCodes for an entry of the form code|amount|intent|response. The first
        /// entry whose code equals promotionCode, ignoring case, wins and supplies the three out
        /// values.
        /// </summary>
        private bool DoesCodeMatch(
          string promotionCode,
          out PromotionValidationResponse response,
          out PromotionIntentCode intent,
          out decimal amount)
        {
            // Defaults are assigned before searching, so a false return always yields 0,
            // CodeNotValid and FixedValue.
            amount = 0.0M;
            response = PromotionValidationResponse.CodeNotValid;
            intent = PromotionIntentCode.FixedValue;
            string[] promoCodes = this.PromoCodes;
            // The settings default is an empty array, but a stored null is still guarded against
            // here.
            if (promoCodes != null)
            {
                foreach (string entry in promoCodes)
                {
                    // RemoveEmptyEntries drops empty fields. An entry such as
                    // "X||FixedValue|Valid" therefore splits into 3 parts and is skipped, and
                    // "A||B|5|FixedValue|Valid" is matched as code "A|B".
                    string[] parts = entry.Split(new char[1]
                    {
                        '|'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // The last three parts never hold '|', so any parts before them form a code
                    // that holds '|'.
                    if (parts.Length >= 4 && string.Compare(string.Join("|", parts, 0, parts.Length - 3), promotionCode, true) == 0)
                    {
                        // An amount that fails to parse leaves amount at 0 while the entry still
                        // counts as a match. For example, "SAVE|abc|FixedValue|Valid" gives 0.
                        Decimal.TryParse(parts[parts.Length - 3], out amount);
                        // FixedValue and Valid are passed as the second argument to the intent and
                        // response parses.
                        intent = Brarito.Core.Enum<PromotionIntentCode>.ParseIgnoringCase(parts[parts.Length - 2], PromotionIntentCode.FixedValue);
                        response = Brarito.Core.Enum<PromotionValidationResponse>.ParseIgnoringCase(parts[parts.Length - 1], PromotionValidationResponse.Valid);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Read from machine settings on every access, with false as the default, so validations
        /// are simulated until the setting is turned on. nameof makes the stored value name follow
        /// the property name.
        /// </summary>
        public bool LiveCall
        {
            get
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return service.GetValue<bool>(@"Remote Services\Promotion Services", nameof(LiveCall), false);
            }
            set
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<bool>(@"Remote Services\Promotion Services", nameof(LiveCall), value);
            }
        }

        /// <summary>
        /// Each entry uses the pipe format that DoesCodeMatch parses. The default empty array means
        /// no code matches.
        /// </summary>
        public string[] PromoCodes
        {
            get {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return service.GetValue<string[]>(@"Remote Services\Promotion Services", nameof(PromoCodes), new string[0]);
            }
            set {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<string[]>(@"Remote Services\Promotion Services", nameof(PromoCodes), value);
            }
        }

        /// <summary>
        /// Stored under the value name SimulateServerBusyFailure, which differs from the property
        /// name. Renaming the property does not move the stored setting.
        /// </summary>
        public bool SimulateServerBusyError
        {
            get
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return service.GetValue<bool>(@"Remote Services\Promotion Services", "SimulateServerBusyFailure", false);
            }
            set
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<bool>(@"Remote Services\Promotion Services", "SimulateServerBusyFailure", value);
            }
        }

        /// <summary>
        /// Stored under SimulateCommunicationFailure, which differs from the property name in the
        /// same way.
        /// </summary>
        public bool SimulateCommunicationsFailure
        {
            get
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                return service.GetValue<bool>(@"Remote Services\Promotion Services", "SimulateCommunicationFailure", false);
            }
            set
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<bool>(@"Remote Services\Promotion Services", "SimulateCommunicationFailure", value);
            }
        }

        /// <summary>
        /// Only enqueues the opt-in message through IQueueService on a pool thread. The callback
        /// reports whether enqueueing succeeded, not any server-side outcome.
        /// </summary>
        public void KioskOptIn(string storeNumber, IList<IOptInItem> optInItems, bool sendCardHash, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                ErrorList errorList = null;
                try
                {
                    try
                    {
                        Interlocked.Increment(ref m_working);
                        Brarito.Core.LogHelper.Instance.Log("Enqueue call to Remote IPromotionServices.KioskOptIn, URL: {0} ", KioskServicesProxy.Instance.Url);
                        IMacroService macroService = Brarito.Core.ServiceLocator.Instance.GetService<IMacroService>();
                        IQueueService queueService = Brarito.Core.ServiceLocator.Instance.GetService<IQueueService>();
                        string hashId = string.Empty;
                        ITrackDataService trackDataService = Brarito.Core.ServiceLocator.Instance.GetService<ITrackDataService>();
                        // A card hash id is generated even when sendCardHash is false. HashId
                        // stays an empty string unless sendCardHash is true and the id is not
                        // null.
                        string cardHashId = trackDataService.GenerateCardHashId();
                        if (sendCardHash && cardHashId != null)
                            hashId = cardHashId;
                        // int.Parse throws on a storeNumber that is not numeric. The catch then
                        // builds a one-entry error list from the exception message.
                        errorList = queueService.Enqueue(200, nameof(KioskOptIn), new
                        {
                            MessageType = nameof(KioskOptIn),
                            MessageId = Guid.NewGuid(),
                            StoreNumber = int.Parse(storeNumber),
                            EngineVersion = macroService["EngineVersion"],
                            ProductVersion = macroService["ProductVersion"],
                            Timestamp = DateTime.Now,
                            HashId = hashId,
                            Items = optInItems
                        });
                    }
                    catch (Exception ex)
                    {
                        Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in PromotionServices.KioskOptIn.", ex);
                        errorList = new ErrorList { Brarito.KioskEngine.ComponentModel.Error.NewError("", ex.Message, ex) };
                    }
                }
                finally
                {
                    try
                    {
                        ICallbackService callbackService = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                        // Unlike the validation paths, nothing is queued when callback is null.
                        if (callback != null && callbackService != null)
                        {
                            RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                            remoteServiceResult.Success = true;
                            // Success becomes false if the opt-in threw or the queue returned
                            // errors that ContainsError treats as real errors.
                            if (errorList != null)
                            {
                                remoteServiceResult.Errors.AddRange(errorList);
                                remoteServiceResult.Success = !remoteServiceResult.Errors.ContainsError();
                            }
                            // Success starts true and can only be lowered by the error list, so a
                            // clean enqueue reports success.
                            RemoteServiceCallbackEntry callbackEntry = new RemoteServiceCallbackEntry();
                            callbackEntry.Callback = callback;
                            callbackEntry.Result = remoteServiceResult;
                            callbackEntry.Message = "Invoking callback from PromotionServices.KioskOptIn.";
                            callbackService.EnqueueCallback(callbackEntry);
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
        /// Lets callers obtain an IOptInItem to fill for KioskOptIn without access to the internal
        /// OptInItem class.
        /// </summary>
        public IOptInItem NewOptInItem()
        {
            return new OptInItem();
        }
    }
}
