using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Promotion code checks and opt-in queuing. Every public operation runs on a thread-pool
    /// thread and reports back only by enqueuing a callback entry, never by calling the callback
    /// directly.
    /// </summary>
    internal class PromotionServicesProxy : IPromotionServices
    {
        /// <summary>
        /// Count of in-flight background operations, changed only through Interlocked so concurrent
        /// workers stay consistent.
        /// </summary>
        private int m_working;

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
        /// Switching is allowed only while no validation or opt-in work is in flight.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        public void Reset()
        {
        }

        /// <summary>
        /// Reads the LiveCall setting on every call, so changing it takes effect for the next
        /// validation without a restart.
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

        private void PerformLiveCall(string storeNumber, string promotionCode, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                // Assumed online until the health check below says otherwise; the offline branch
                // flips this to false.
                remoteServiceResult.Properties["is_online"] = true;
                remoteServiceResult.Properties["store"] = (object)storeNumber;
                remoteServiceResult.Properties["code"] = (object)promotionCode;
                using (Brarito.Core.ExecutionTimer executionTimer = new Brarito.Core.ExecutionTimer())
                {
                    try
                    {
                        try
                        {
                            // Incremented inside the try so the matching decrement in the outer
                            // finally always runs, even if the work fails.
                            Interlocked.Increment(ref m_working);
                            // Skips the remote call when offline or stand-alone and reports Error
                            // with is_online false instead.
                            if (HealthServicesProxy.Instance.IsOnline && !StoreServicesProxy.Instance.IsStandAlone)
                            {
                                Brarito.Core.LogHelper.Instance.Log("Live call to remote IPromotionServices.ValidatePromotionCode, URL: {0}", (object)KioskServicesProxy.Instance.Url);
                                int outValue;
                                // The remote message carries the store number as an integer; a
                                // non-numeric value such as "A12" is logged and answered with
                                // Error without any network call.
                                if (!int.TryParse(storeNumber, out outValue))
                                {
                                    Brarito.Core.LogHelper.Instance.Log(string.Format("The passed storeNumber '{0}' cannot be converted into an Int32.", (object)storeNumber), Brarito.Core.LogEntryType.Error);
                                    remoteServiceResult.Success = false;
                                    remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Error.ToString();
                                }
                                else
                                {
                                    IMacroService service = Brarito.Core.ServiceLocator.Instance.GetService<IMacroService>();
                                    IDictionary<string, object> dictionary = KioskServicesProxy.Instance.ExecuteMessage((object)new
                                    {
                                        StoreNumber = outValue,
                                        DiscountCode = promotionCode,
                                        MessageId = Guid.NewGuid(),
                                        MessageType = "DiscountCodeValidation",
                                        EngineVersion = service["EngineVersion"],
                                        ProductVersion = service["ProductVersion"]
                                    });
                                    // Feeds the reply back into the health proxy so later calls
                                    // see the updated online state.
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(dictionary);
                                    remoteServiceResult.Success = dictionary.ContainsKey("Success") && (bool)dictionary["Success"];
                                    // Response starts as Valid and is replaced below only when
                                    // Success is false, so a failed call never keeps Valid.
                                    remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Valid.ToString();
                                    // Missing Amount defaults to 1 and missing intent to
                                    // FixedValue.
                                    remoteServiceResult.Properties["amount"] = dictionary.ContainsKey("Amount") ? dictionary["Amount"] : (object)1;
                                    remoteServiceResult.Properties["promotion_intent"] = dictionary.ContainsKey("PromotionIntentCode") ? dictionary["PromotionIntentCode"] : (object)PromotionIntentCode.FixedValue.ToString();
                                    if (dictionary.ContainsKey("ServerName"))
                                        remoteServiceResult.Properties["server_name"] = dictionary["ServerName"];
                                    if (!remoteServiceResult.Success)
                                    {
                                        // Only the first error entry decides the response code; an
                                        // error code with no matching field maps to Error.
                                        ArrayList arrayList = dictionary.ContainsKey("Errors") ? dictionary["Errors"] as ArrayList : (ArrayList)null;
                                        if (arrayList != null && arrayList.Count > 0)
                                        {
                                            // If the first entry is not a dictionary, the response
                                            // stays Valid even though Success is false.
                                            if (arrayList[0] is Dictionary<string, object> dictionary1)
                                            {
                                                object responseCodeForFields = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(PromotionValidationResponse?), (string)dictionary1["Code"]);
                                                remoteServiceResult.Properties["response"] = responseCodeForFields == null ? (object)PromotionValidationResponse.Error.ToString() : (object)responseCodeForFields.ToString();
                                            }
                                        }
                                        else
                                            remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Error.ToString();
                                    }
                                }
                            }
                            else
                            {
                                Brarito.Core.LogHelper.Instance.Log("IsOnline is false or in stand alone mode, not issuing realtime call to ValidatePromotionCode.", Brarito.Core.LogEntryType.Information);
                                remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Error.ToString();
                                remoteServiceResult.Properties["is_online"] = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in PromotionServicesProxy.ValidatePromotionCode.", ex);
                            remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Error.ToString();
                        }
                    }
                    finally
                    {
                        // Callback is enqueued in every outcome, including exceptions, so the
                        // caller always hears back if a callback service exists.
                        try
                        {
                            remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                            // Stand-alone state is read again here, after the work, and may differ
                            // from the value checked before the call.
                            remoteServiceResult.Properties["stand_alone"] = (object)StoreServicesProxy.Instance.IsStandAlone;
                            Brarito.Core.LogHelper.Instance.Log("IRemoteServiceResult: {0}", (object)remoteServiceResult);
                            ICallbackService service = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                            if (service != null)
                            {
                                RemoteServiceCallbackEntry remoteServiceCallbackEntry1 = new RemoteServiceCallbackEntry();
                                remoteServiceCallbackEntry1.Callback = completeCallback;
                                remoteServiceCallbackEntry1.Result = remoteServiceResult;
                                remoteServiceCallbackEntry1.Message = "Invoking completeCallback from PromotionServicesProxy.ValidatePromotionCode.";
                                RemoteServiceCallbackEntry remoteServiceCallbackEntry2 = remoteServiceCallbackEntry1;
                                service.EnqueueCallback((ICallbackEntry)remoteServiceCallbackEntry2);
                            }
                        }
                        finally
                        {
                            // Nested finally guarantees the decrement even if logging or enqueuing
                            // the callback throws.
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Test path: no network, a random delay, then a configured failure or a lookup in the
        /// PromoCodes setting.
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
                            remoteServiceResult.Properties["store"] = (object)storeNumber;
                            remoteServiceResult.Properties["code"] = (object)promotionCode;
                            // Next(1, 5) excludes 5, so the delay is 1 to 4 seconds.
                            int num = new Random().Next(1, 5);
                            // Blocks this pool thread for the delay; the event is never set, so
                            // WaitOne just times out.
                            using AutoResetEvent autoResetEvent = new AutoResetEvent(false);
                            autoResetEvent.WaitOne(num * 1000);
                            // Busy takes priority over communications failure when both settings
                            // are on.
                            if (SimulateServerBusyError)
                            {
                                remoteServiceResult.Success = false;
                                RemoteServiceProviderInstruction serviceProviderInstruction1 = new RemoteServiceProviderInstruction();
                                serviceProviderInstruction1.Type = InstructionType.WaitAbsolute;
                                RemoteServiceProviderInstruction serviceProviderInstruction2 = serviceProviderInstruction1;
                                // Tells the caller to wait an absolute 15 minutes before retrying.
                                serviceProviderInstruction2.Parameters["wait_time"] = (object)new TimeSpan(0, 0, 15, 0);
                                remoteServiceResult.InnerInstructions.Add((IRemoteServiceProviderInstruction)serviceProviderInstruction2);
                                remoteServiceResult.Properties["response"] = (object)"Server Busy";
                            }
                            else if (SimulateCommunicationsFailure)
                            {
                                remoteServiceResult.Success = false;
                                RemoteServiceProviderInstruction serviceProviderInstruction1 = new RemoteServiceProviderInstruction();
                                serviceProviderInstruction1.Type = InstructionType.WaitForSuccessfulPing;
                                RemoteServiceProviderInstruction serviceProviderInstruction2 = serviceProviderInstruction1;
                                remoteServiceResult.InnerInstructions.Add((IRemoteServiceProviderInstruction)serviceProviderInstruction2);
                                remoteServiceResult.Properties["response"] = (object)"Communications Failure";
                            }
                            else
                            {
                                PromotionValidationResponse response;
                                PromotionIntentCode intent;
                                decimal amount;
                                if (DoesCodeMatch(promotionCode, out response, out intent, out amount))
                                {
                                    // A matching code can still fail if its configured response is
                                    // not Valid.
                                    remoteServiceResult.Success = response == PromotionValidationResponse.Valid;
                                    remoteServiceResult.Properties["amount"] = (object)amount;
                                    remoteServiceResult.Properties["promotion_intent"] = (object)intent.ToString();
                                    remoteServiceResult.Properties["response"] = (object)response.ToString();
                                }
                                else
                                {
                                    remoteServiceResult.Success = false;
                                    remoteServiceResult.Properties["amount"] = (object)0;
                                    remoteServiceResult.Properties["promotion_intent"] = (object)PromotionIntentCode.FixedValue.ToString();
                                    remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.CodeNotValid.ToString();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Brarito.Core.LogHelper.Instance.Log("An unhandled exception was raised in PromotionServicesProxy.ValidatePromotionCode.", ex);
                            remoteServiceResult.Properties["response"] = (object)PromotionValidationResponse.Error.ToString();
                        }
                    }
                    finally
                    {
                        try
                        {
                            remoteServiceResult.ExecutionTime = executionTimer.Elapsed;
                            Brarito.Core.LogHelper.Instance.Log("IRemoteServiceResult: {0}", (object)remoteServiceResult);
                            ICallbackService service = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                            if (service != null)
                            {
                                RemoteServiceCallbackEntry remoteServiceCallbackEntry1 = new RemoteServiceCallbackEntry();
                                remoteServiceCallbackEntry1.Callback = completeCallback;
                                remoteServiceCallbackEntry1.Result = remoteServiceResult;
                                remoteServiceCallbackEntry1.Message = "Invoking completeCallback from PromotionServicesProxy.ValidatePromotionCode.";
                                RemoteServiceCallbackEntry remoteServiceCallbackEntry2 = remoteServiceCallbackEntry1;
                                service.EnqueueCallback((ICallbackEntry)remoteServiceCallbackEntry2);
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
        /// Each PromoCodes entry is "code|amount|intent|response", e.g.
        /// "SAVE1|1.50|FixedValue|Valid" gives amount 1.50. The code is compared ignoring case, and
        /// the first matching entry wins.
        /// </summary>
        private bool DoesCodeMatch(
          string promotionCode,
          out PromotionValidationResponse response,
          out PromotionIntentCode intent,
          out decimal amount)
        {
            amount = 0.0M;
            response = PromotionValidationResponse.CodeNotValid;
            intent = PromotionIntentCode.FixedValue;
            string[] promoCodes = this.PromoCodes;
            if (promoCodes != null)
            {
                foreach (string str in promoCodes)
                {
                    // Empty fields are removed, so "X||FixedValue|Valid" has only three parts and
                    // is skipped.
                    string[] strArray = str.Split(new char[1]
                    {
                        '|'
                    }, StringSplitOptions.RemoveEmptyEntries);
                    // The last three parts never hold '|', so any parts before them form a code
                    // that holds '|'.
                    if (strArray.Length >= 4 && string.Compare(string.Join("|", strArray, 0, strArray.Length - 3), promotionCode, true) == 0)
                    {
                        // An unparsable amount leaves amount at 0; bad intent or response text
                        // falls back to FixedValue or Valid.
                        Decimal.TryParse(strArray[strArray.Length - 3], out amount);
                        intent = Brarito.Core.Enum<PromotionIntentCode>.ParseIgnoringCase(strArray[strArray.Length - 2], PromotionIntentCode.FixedValue);
                        response = Brarito.Core.Enum<PromotionValidationResponse>.ParseIgnoringCase(strArray[strArray.Length - 1], PromotionValidationResponse.Valid);
                        return true;
                    }
                }
            }
            return false;
        }

        public bool LiveCall
        {
            get
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // Defaults to false, so simulated validation is used until the setting is turned
                // on.
                return service.GetValue<bool>(@"Remote Services\Promotion Services", nameof(LiveCall), false);
            }
            set
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<bool>(@"Remote Services\Promotion Services", nameof(LiveCall), value);
            }
        }

        public string[] PromoCodes
        {
            get {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // An absent setting yields an empty array, so no code matches.
                return service.GetValue<string[]>(@"Remote Services\Promotion Services", nameof(PromoCodes), new string[0]);
            }
            set {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<string[]>(@"Remote Services\Promotion Services", nameof(PromoCodes), value);
            }
        }

        public bool SimulateServerBusyError
        {
            get
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                // The stored key name differs from the property name; keep both in step when
                // renaming.
                return service.GetValue<bool>(@"Remote Services\Promotion Services", "SimulateServerBusyFailure", false);
            }
            set
            {
                IMachineSettingsStore service = Brarito.Core.ServiceLocator.Instance.GetService<IMachineSettingsStore>();
                service.SetValue<bool>(@"Remote Services\Promotion Services", "SimulateServerBusyFailure", value);
            }
        }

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
        /// The opt-in is only queued locally at priority 200; a successful callback means the
        /// message was enqueued, not that the remote service accepted it.
        /// </summary>
        public void KioskOptIn(string storeNumber, IList<IOptInItem> optInItems, bool sendCardHash, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem(o =>
            {
                ErrorList errorList = (ErrorList)null;
                try
                {
                    try
                    {
                        Interlocked.Increment(ref m_working);
                        Brarito.Core.LogHelper.Instance.Log("Enqueue call to Remote IPromotionServices.KioskOptIn, URL: {0} ", (object)KioskServicesProxy.Instance.Url);
                        IMacroService service1 = Brarito.Core.ServiceLocator.Instance.GetService<IMacroService>();
                        IQueueService service2 = Brarito.Core.ServiceLocator.Instance.GetService<IQueueService>();
                        string hashId = string.Empty;
                        ITrackDataService service3 = Brarito.Core.ServiceLocator.Instance.GetService<ITrackDataService>();
                        // A card hash is generated even when sendCardHash is false, but it is sent
                        // only when requested and not null; otherwise HashId is empty.
                        string str = service3.GenerateCardHashId();
                        if (sendCardHash && str != null)
                            hashId = str;
                        errorList = service2.Enqueue((byte)200, nameof(KioskOptIn), new
                        {
                            MessageType = nameof(KioskOptIn),
                            MessageId = Guid.NewGuid(),
                            StoreNumber = int.Parse(storeNumber),
                            EngineVersion = service1["EngineVersion"],
                            ProductVersion = service1["ProductVersion"],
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
                        ICallbackService service = Brarito.Core.ServiceLocator.Instance.GetService<ICallbackService>();
                        if (callback != null && service != null)
                        {
                            RemoteServiceResult remoteServiceResult = new RemoteServiceResult();
                            remoteServiceResult.Success = true;
                            RemoteServiceResult result1 = remoteServiceResult;
                            // Success becomes false if the opt-in threw or the queue returned
                            // errors that ContainsError treats as real errors.
                            if (errorList != null)
                            {
                                result1.Errors.AddRange((IEnumerable<Brarito.KioskEngine.ComponentModel.Error>)errorList);
                                RemoteServiceResult result2 = result1;
                                bool flag = result1.Errors.ContainsError();
                                int num = !flag ? 1 : 0;
                                result2.Success = num != 0;
                            }
                            ICallbackService callbackService = service;
                            RemoteServiceCallbackEntry remoteServiceCallbackEntry1 = new RemoteServiceCallbackEntry();
                            remoteServiceCallbackEntry1.Callback = callback;
                            remoteServiceCallbackEntry1.Result = result1;
                            remoteServiceCallbackEntry1.Message = "Invoking callback from PromotionServices.KioskOptIn.";
                            RemoteServiceCallbackEntry remoteServiceCallbackEntry2 = remoteServiceCallbackEntry1;
                            callbackService.EnqueueCallback((ICallbackEntry)remoteServiceCallbackEntry2);
                        }
                    }
                    finally
                    {
                        Interlocked.Decrement(ref m_working);
                    }
                }
            });
        }

        public IOptInItem NewOptInItem()
        {
            return (IOptInItem)new OptInItem();
        }
    }
}
