/*
 * Sends a kiosk shopping session's card and cart data to a remote merchant service, or simulates
 * that service, and hands the outcome back through a callback. Each public operation (Reconcile,
 * Authorize, GCAuthorize, ReservationAuthorize, ValidatePickup) looks up the session, then does
 * its work on a thread-pool thread. That work builds an anonymous request from the cart and the
 * track-data service. It then sends the request live, queues it, or fakes a reply from machine
 * settings. The live, stand-alone and simulated branches all fill a RemoteServiceResult property
 * bag, which is handed to ICallbackService rather than to the caller directly. The shared
 * m_working counter tracks in-flight workers so CanSwitch can report idleness, and every
 * setting-backed property re-reads the machine settings store on each access.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using DictionaryTree = System.Collections.Generic.Dictionary<string, object>;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Implements IMerchantServices as a single shared instance. It holds no per-call state except
    /// the m_working counter; everything else is read from services or settings at the moment it is
    /// needed.
    /// </summary>
    internal class MerchantServicesProxy : IMerchantServices
    {
        /// <summary>
        /// Settings section that holds the live/simulate switches and canned responses used by
        /// Reconcile, Authorize, GCAuthorize and ValidatePickup. The gift-card switches also live
        /// here under GC-prefixed keys.
        /// </summary>
        private const string MerchantServicesSection = "Remote Services\\Merchant Services";
        /// <summary>
        /// Separate settings section used only by ReservationAuthorize. Its keys share names with
        /// the merchant section ("LiveCall", "AuthorizeResponse"), so the same key can hold
        /// different values per section.
        /// </summary>
        private const string ReservationAuthSection = "Remote Services\\Reservation Auth Services";

        /// <summary>
        /// Count of worker callbacks currently between their Interlocked.Increment and the matching
        /// Decrement in a finally block. It is only changed through Interlocked, so concurrent
        /// workers from different methods can share it.
        /// </summary>
        private int m_working;

        /// <summary>
        /// Every access goes through Singleton&lt;MerchantServicesProxy&gt;.Instance. Because the
        /// constructor is private, this property is the only way other code obtains the proxy.
        /// </summary>
        public static MerchantServicesProxy Instance
        {
            get { return Singleton<MerchantServicesProxy>.Instance; }
        }

        /// <summary>
        /// Returns true only when no worker has incremented m_working without yet decrementing it.
        /// For example, with one Authorize and one Reconcile both running, m_working is 2 and this
        /// returns false.
        /// </summary>
        public bool CanSwitch()
        {
            return m_working == 0;
        }

        /// <summary>
        /// Queues the cart for later reconciliation instead of calling the server directly. The
        /// callback receives Success=true unless queueing threw or returned an error list
        /// containing an error.
        /// </summary>
        public void Reconcile(string sessionId, RemoteServiceCallback callback)
        {
            var macroService = ServiceLocator.Instance.GetService<IMacroService>();
            var sessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();
            // The session is resolved on the caller's thread, so the worker closure captures the
            // session object itself rather than the id.
            IShoppingSession session = sessionService.GetSession(sessionId);

            // With no session, the method logs and returns before anything is queued. In that case
            // the callback is never invoked and m_working is not touched.
            if (session == null)
            {
                LogHelper.Instance.Log("The specified shopping session does not exist: {0}", sessionId);
                return;
            }

            // All further work runs on a thread-pool thread, so Reconcile returns immediately. Any
            // result reaches the caller only through the ICallbackService queue in the finally
            // block.
            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    // el stays null if Enqueue is never reached and no exception is raised. The
                    // finally block treats a null el as success.
                    ErrorList el = null;
                    try
                    {
                        // The counter is raised inside the try so that the nested finally always
                        // lowers it again, even when building the request throws.
                        Interlocked.Increment(ref m_working);
                        LogHelper.Instance.Log(
                            "Enqueue call to remote IMerchantServices.Reconcile, URL: {0}",
                            KioskServicesProxy.Instance.Url);
                        var trackInfoService = ServiceLocator.Instance.GetService<ITrackDataService>();
                        // UseCredits is derived from the cart type here, whereas the authorize
                        // methods send the cart's UseCredits flag as a string.
                        var useCredits = (session.ShoppingCart.Type == ShoppingCartType.WithCredits);
                        // The request is an anonymous object. Its property names become the wire
                        // field names, so renaming one changes what the queue consumer sees.
                        // int.Parse throws FormatException on a non-numeric StoreNumber, which the
                        // catch turns into an error result. Unlike the authorize requests, no
                        // Track2 entry is included.
                        var request = new
                                      {
                                          Command = "Reconcile",
                                          ConversationId = Guid.NewGuid(),
                                          UseCredits = useCredits,
                                          EmailAddress = session.ShoppingCart.Email,
                                          EngineVersion = macroService["EngineVersion"],
                                          ProductVersion = macroService["ProductVersion"],
                                          OriginalStoreNumber = int.Parse(session.StoreNumber),
                                          DiscountCode = session.ShoppingCart.DiscountCode,
                                          DiscountAmount = session.ShoppingCart.DiscountValue,
                                          ReferenceNumber = session.ShoppingCart.ReferenceNumber,
                                          CreditCard = new DictionaryTree
                                                       {
                                                           { "KeyId", trackInfoService.GetKeyId() },
                                                           { "Number", trackInfoService.GetNumber() },
                                                           { "CardType", trackInfoService.GetCardType() },
                                                           { "CardId", trackInfoService.GenerateCardHashId() },
                                                           { "LastFour", "9999" },
                                                           { "LastName", session.ShoppingCart.LastName },
                                                           { "FirstName", session.ShoppingCart.FirstName },
                                                           { "PostalCode", session.ShoppingCart.PostalCode },
                                                           { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                                           { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }
                                                       },
                                          Contents = new DictionaryTree(),
                                          RequestDate = DateTime.Now
                                      };
                        // Contents maps each cart group key to its totals and line items. A cart
                        // with no groups leaves Contents empty, and the request is still queued.
                        foreach (var groupPair in session.ShoppingCart.Groups)
                        {
                            // TaxRate is stored as a fraction and sent as a percentage. For
                            // example, a TaxRate of 0.0825 gives a TaxPercentage of 8.25.
                            var groupInfo = new
                                            {
                                                TaxPercentage = groupPair.Value.Totals.TaxRate* 100,
                                                SubTotal = groupPair.Value.Totals.SubTotal,
                                                TaxAmount = groupPair.Value.Totals.TaxAmount,
                                                TotalAmount = groupPair.Value.Totals.GrandTotal,
                                                DiscountedSubtotal = groupPair.Value.Totals.DiscountedSubtotal,
                                                Items = new List<Object>()
                                            };
                            // Each line item becomes an anonymous itemInfo. Only in Reconcile does
                            // that record also carry VendStatus, converted from the item's status.
                            foreach (IShoppingCartLineItem item in groupPair.Value.Items)
                            {
                                // Title is filled from ProductFamily, not from a title field, so
                                // the server receives the family name under the Title key.
                                var itemInfo = new
                                               {
                                                   Barcode = item.Barcode,
                                                   Title = item.ProductFamily,
                                                   ProductType = item.ProductType,
                                                   Prices = new Dictionary<string, decimal>(),
                                                   VendStatus = item.Status.ToVendStatus()
                                               };
                                // Price keys lose every underscore before they are sent: "A_B_C"
                                // becomes "ABC". The indexer assignment means two keys that
                                // collapse to the same text overwrite each other, and the later
                                // one in iteration order wins.
                                foreach (var pricePair in item.Prices)
                                {
                                    string key = pricePair.Key.Replace("_", string.Empty);
                                    itemInfo.Prices[key] = pricePair.Value;
                                }
                                groupInfo.Items.Add(itemInfo);
                            }
                            // Add the group info to the contents dictionary
                            request.Contents[groupPair.Key] = groupInfo;
                        }
                        // The request is handed to the queue service rather than sent over the
                        // network here. The ErrorList it returns decides the callback's Success
                        // flag.
                        var queue = ServiceLocator.Instance.GetService<IQueueService>();
                        el = queue.Enqueue(200, "Reconcile", request);
                    }
                    catch (Exception ex)
                    {
                        // Any failure while building or queueing, such as a bad store number or a
                        // missing service, is logged with the exception.
                        LogHelper.Instance.Log(
                            "An unhandled exception was raised in MerchantServicesProxy.Reconcile.",
                            ex);
                        // The exception becomes a one-entry ErrorList. The finally block sees an
                        // error in it and reports Success=false.
                        el = new ErrorList { Error.NewError("", ex.Message, ex) };
                    }
                    finally
                    {
                        // The inner try/finally guarantees the counter is decremented even if the
                        // callback service lookup or EnqueueCallback throws.
                        try
                        {
                            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                            // A null callback, or no registered ICallbackService, means no
                            // callback is queued. The work and logging have still happened.
                            if (callback != null && callbackService != null)
                            {
                                // Success starts true and is overwritten only when an error list
                                // exists. So a null el, meaning Enqueue returned null, counts as
                                // success.
                                var result = new RemoteServiceResult
                                             {
                                                 Success = true
                                             };
                                if (el != null)
                                {
                                    result.Errors.AddRange(el);
                                    // Success becomes false only when ContainsError finds an
                                    // actual error. An ErrorList holding only non-error entries
                                    // still yields Success=true, and those entries are still
                                    // copied into Errors.
                                    result.Success = !result.Errors.ContainsError();
                                }
                                callbackService.EnqueueCallback(
                                    new RemoteServiceCallbackEntry
                                    {
                                        Callback = callback,
                                        Result = result,
                                        Message = "Invoking callback from MerchantServicesProxy.Reconcile."
                                    });
                            }
                        }
                        finally
                        {
                            // This runs last on every path through the worker, balancing the
                            // increment and letting CanSwitch return true again.
                            Interlocked.Decrement(ref m_working);
                        }
                    }
                });
        }

        /// <summary>
        /// Authorizes the session's card and cart. Depending on settings it makes a live server
        /// call, a stand-alone approval, or a simulated reply. The outcome goes to completeCallback
        /// as a RemoteServiceResult whose Properties use keys such as response, is_online,
        /// first_name, last_name, offers and stand_alone.
        /// </summary>
        public void Authorize(string sessionId, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    // The timer spans the whole worker, including simulated delays. Its Elapsed
                    // value is copied into result.ExecutionTime in the finally block.
                    using (var timer = new ExecutionTimer())
                    {
                        // is_online is set to true before any branch runs. Later branches, and the
                        // catch, overwrite it when the call is offline or fails.
                        var result = new RemoteServiceResult();
                        // Everything is considered online unless the response comes back with the corresponding flag set in the result.
                        result.Properties["is_online"] = true;
                        // The session is looked up on the worker thread, unlike Reconcile. A
                        // missing session therefore still produces a callback, with response Error
                        // and Success left at its default.
                        var sessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                        IShoppingSession session = sessionService.GetSession(sessionId);
                        try
                        {
                            // The increment comes after the session lookup. If that lookup throws,
                            // the exception escapes the try entirely and no callback is queued.
                            Interlocked.Increment(ref m_working);
                            // A null session gives response Error with no live or simulated call.
                            // The finally block still delivers the callback.
                            if (session == null)
                            {
                                result.Properties["response"] = AuthorizeResponse.Error.ToString();
                            }
                            else if (LiveCall)
                            {
                                // A live call is made only when LiveCall is on and the store is
                                // not stand-alone. Stand-alone mode falls through to an
                                // unconditional approval below.
                                if (!StoreServicesProxy.Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log(
                                        "Live call to remote IMerchantServices.Authorize, URL: {0}",
                                        KioskServicesProxy.Instance.Url);
                                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    var trackInfoService = ServiceLocator.Instance.GetService<ITrackDataService>();
                                    // Track2 is read out of the cart's SecureString into a plain
                                    // string while the request is built. ClearTrackData runs right
                                    // after construction, so the track data must be extracted
                                    // before that line or it is gone. The request carries the
                                    // caller-supplied cart details plus card fields from
                                    // ITrackDataService.
                                    var request = new
                                    {
                                        Command = "Authorize",
                                        ConversationId = Guid.NewGuid(),
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"],
                                        OriginalStoreNumber = int.Parse(session.StoreNumber),
                                        DiscountCode = session.ShoppingCart.DiscountCode,
                                        DiscountAmount = session.ShoppingCart.DiscountValue,
                                        CreditCard = new DictionaryTree
                                                     {
                                                         { "KeyId", trackInfoService.GetKeyId() },
                                                         { "Number", trackInfoService.GetNumber() },
                                                         { "CardType", trackInfoService.GetCardType() },
                                                         { "CardId", trackInfoService.GenerateCardHashId() },
                                                         { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                                                         { "LastFour", "9999" },
                                                         { "LastName", session.ShoppingCart.LastName },
                                                         { "FirstName", session.ShoppingCart.FirstName },
                                                         { "PostalCode", session.ShoppingCart.PostalCode },
                                                         { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                                         { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }
                                                     },
                                        Contents = new DictionaryTree(),
                                        RequestDate = DateTime.Now,
                                        UseCredits = session.ShoppingCart.UseCredits.ToString()
                                    };
                                    // Remove the trackdata so that it does not linger in memory
                                    session.ShoppingCart.ClearTrackData();
                                    // Same group/item projection as Reconcile, without VendStatus.
                                    // TaxPercentage is the rate times 100, and price keys have
                                    // their underscores removed.
                                    foreach (var groupPair in session.ShoppingCart.Groups)
                                    {
                                        var groupInfo = new
                                        {
                                            TaxPercentage = groupPair.Value.Totals.TaxRate * 100,
                                            SubTotal = groupPair.Value.Totals.SubTotal,
                                            TaxAmount = groupPair.Value.Totals.TaxAmount,
                                            TotalAmount = groupPair.Value.Totals.GrandTotal,
                                            DiscountedSubtotal = groupPair.Value.Totals.DiscountedSubtotal,
                                            Items = new List<Object>()
                                        };
                                        foreach (IShoppingCartLineItem item in groupPair.Value.Items)
                                        {
                                            var itemInfo = new
                                            {
                                                Barcode = item.Barcode,
                                                Title = item.ProductFamily,
                                                ProductType = item.ProductType,
                                                Prices = new Dictionary<string, decimal>()
                                            };
                                            foreach (var pricePair in item.Prices)
                                            {
                                                string key = pricePair.Key.Replace("_", string.Empty);
                                                itemInfo.Prices[key] = pricePair.Value;
                                            }
                                            groupInfo.Items.Add(itemInfo);
                                        }
                                        request.Contents[groupPair.Key] = groupInfo;
                                    }
                                    // This is a synchronous network round trip on the worker
                                    // thread. The response is a string-keyed dictionary, and every
                                    // field below is probed with ContainsKey before use.
                                    var response = KioskServicesProxy.Instance.ExecuteMessage(request);
                                    // Update our online status...
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(response);
                                    // Process the response
                                    result.Success = response.ContainsKey("Success") && (bool)response["Success"];
                                    // server_name is passed through only when the server supplied
                                    // it. Otherwise the property is absent, not null.
                                    if (response.ContainsKey("ServerName"))
                                    {
                                        result.Properties["server_name"] = response["ServerName"];
                                    }
                                    // The cart's reference number is updated only on success, with
                                    // Convert.ToInt64 accepting either a numeric or string value.
                                    // A non-numeric string throws and lands in the catch.
                                    if (result.Success && response.ContainsKey("ReferenceNumber"))
                                    {
                                        session.ShoppingCart.SetReferenceNumber(Convert.ToInt64(response["ReferenceNumber"]));
                                    }
                                    // response is set to Approved first and is replaced further
                                    // down only when Success is false and no ExceptionRaised key
                                    // is present. So a failed response that carries
                                    // ExceptionRaised keeps response Approved, with is_online set
                                    // to false on the next line.
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    // The mere presence of an ExceptionRaised key, whatever its
                                    // value, marks the result offline.
                                    result.Properties["is_online"] = !response.ContainsKey("ExceptionRaised");
                                    // email defaults to an empty string, but reference_number
                                    // defaults to null when absent. Consumers must handle both
                                    // shapes.
                                    result.Properties["email"] = response.ContainsKey("Email") ? response["Email"] : string.Empty;
                                    result.Properties["reference_number"] = response.ContainsKey("ReferenceNumber") ? response["ReferenceNumber"] : null;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;

                                    // A CustomerProfile entry that is not a DictionaryTree is
                                    // treated like no profile. When present, Valid must be a boxed
                                    // bool or the cast throws, and the profile's FirstName
                                    // replaces the cart's first_name set just above.
                                    var profile = response.ContainsKey("CustomerProfile") ? response["CustomerProfile"] as DictionaryTree : null;
                                    if(profile != null)
                                    {
                                        result.Properties["has_profile"] = (bool)profile["Valid"];
                                        result.Properties["first_name"] = profile["FirstName"];
                                    }
                                    // Credit totals are copied only when a CreditSummary
                                    // dictionary came back. Otherwise neither total_credits key is
                                    // set.
                                    var summary = response.ContainsKey("CreditSummary") ? response["CreditSummary"] as DictionaryTree : null;
                                    if (summary != null)
                                    {
                                        result.Properties["total_credits_applied"] = summary["TotalCreditsApplied"];
                                        result.Properties["total_credits_available"] = summary["TotalCreditsAvailable"];
                                    }
                                    // ConfirmationStatus is unboxed straight to the enum, so the
                                    // server must send a boxed ConfirmationStatus value or the
                                    // cast throws. An absent key yields DoNotShow.
                                    result.Properties["confirmation_status"] = response.ContainsKey("ConfirmationStatus")
                                                                        ? ((ConfirmationStatus)response["ConfirmationStatus"]).ToString()
                                                                        : ConfirmationStatus.DoNotShow.ToString();
                                    // Offers are renumbered from 1 in arrival order: three offers
                                    // give keys offer_1, offer_2 and offer_3, each holding that
                                    // offer's Name. Each element must be a DictionaryTree or the
                                    // cast throws. offers is always set, empty when the server
                                    // sent none.
                                    var offers = response.ContainsKey("Offers") ? response["Offers"] as ArrayList : null;
                                    var offersDict = new Dictionary<string, object>();
                                    if (offers != null)
                                    {
                                        int i = 1;
                                        foreach (var offer in offers)
                                        {
                                            offersDict.Add("offer_" + i, ((DictionaryTree) offer)["Name"]);
                                            i++;
                                        }
                                    }
                                    result.Properties["offers"] = offersDict;
                                    // Error mapping applies only to a plain failure. When
                                    // ExceptionRaised is present, the response text stays as set
                                    // above.
                                    if (!result.Success && !response.ContainsKey("ExceptionRaised"))
                                    {
                                        // Only the first entry of Errors is examined. A missing or
                                        // empty Errors list sets response to Error.
                                        ArrayList errors = response.ContainsKey("Errors") ? response["Errors"] as ArrayList : null;
                                        // Should be at least 1
                                        if (errors != null && errors.Count > 0)
                                        {
                                            // If the first error is not a Dictionary<string,
                                            // object>, nothing changes and response stays Approved
                                            // even though Success is false.
                                            var error = errors[0] as Dictionary<string, object>;
                                            if(error != null)
                                            {
                                                // The server's error Code string is looked up
                                                // against AuthorizeResponse. When the lookup returns
                                                // null, response falls back to Error; otherwise it
                                                // is the returned value's text.
                                                var code = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(AuthorizeResponse?), (string)error["Code"]);
                                                result.Properties["response"] = code != null ? code.ToString() : AuthorizeResponse.Error.ToString();
                                            }
                                        }
                                        else
                                        {
                                            result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // In stand-alone mode the authorization is approved without
                                    // contacting the server, marked offline, and given DoNotShow
                                    // confirmation. Names come from the cart.
                                    LogHelper.Instance.Log("In stand alone mode, skipping realtime call to Authorize.");
                                    result.Success = true;
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = false;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();

                                    // Add a little delay - to simulate call-ahead
                                    using var pause = new AutoResetEvent(false);
                                    // The event is never signalled, so WaitOne simply blocks this
                                    // worker for the full 1000 ms before the callback is queued.
                                    pause.WaitOne(1000);
                                }
                            }
                            else
                            {
                                // The simulated path returns canned values from the merchant
                                // settings section. Because the session was checked for null
                                // earlier, the session reads below are not guarded.
                                LogHelper.Instance.Log("Simulating call to IMerchantServices.Authorize.");
                                // Wait for a random period of time (between 1-2 seconds) to act as if we're calling out over the net.
                                var random = new Random();
                                // Random.Next(1, 3) excludes the upper bound, so waitInterval is 1
                                // or 2 and the wait below lasts 1000 or 2000 ms.
                                int waitInterval = random.Next(1, 3);
                                using var waitHandle = new AutoResetEvent(false);
                                waitHandle.WaitOne(waitInterval * 1000);
                                result.Properties["store_number"] = session.StoreNumber;
                                result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                result.Properties["last_name"] = session.ShoppingCart.LastName;
                                // Server-busy takes precedence over communications-failure when
                                // both simulate switches are on.
                                if (SimulateServerBusyError)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitAbsolute
                                    };
                                    // TimeSpan(0, 0, 15, 0) is days, hours, minutes, seconds: 15
                                    // minutes. It travels with a WaitAbsolute instruction in
                                    // InnerInstructions for the consumer of the result.
                                    busyInstruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                    result.Properties["is_online"] = false;
                                }
                                else if (SimulateCommunicationsFailure)
                                {
                                    // A communications failure is signalled with a
                                    // WaitForSuccessfulPing instruction that has no parameters,
                                    // plus a literal response string instead of an enum name.
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitForSuccessfulPing
                                    };
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = "Communications Failure";
                                    result.Properties["is_online"] = false;
                                }
                                else
                                {
                                    // Success is true only when the configured AuthorizeResponse
                                    // is Approved. Any other configured value still produces its
                                    // own name as the response text.
                                    result.Success = AuthorizeResponse == AuthorizeResponse.Approved;
                                    result.Properties["response"] = AuthorizeResponse.ToString();
                                    result.Properties["is_online"] = true;
                                    result.Properties["has_profile"] = HasCustomerProfile;
                                    result.Properties["email"] = EmailAddress;
                                    result.Properties["first_name"] = CPFirstName;
                                    result.Properties["last_name"] = CPLastName;
                                    result.Properties["total_credits_applied"] = 0;
                                    // total_credits_available is filled from DigitalServicesProxy
                                    // only for the credits-question response combined with a
                                    // configured profile. In every other case only
                                    // total_credits_applied (0) is set.
                                    if(AuthorizeResponse == AuthorizeResponse.CheckIfCustomerWantsToUseCredits && HasCustomerProfile)
                                    {
                                        result.Properties["total_credits_available"] = DigitalServicesProxy.Instance.TotalCreditsAvailable;
                                    }
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();
                                    var offersDict = new Dictionary<string, object>();
                                    int i = 1;
                                    // UserOffers strings are numbered from offer_1, the same way
                                    // as live offers. The default empty array yields an empty
                                    // offers dictionary.
                                    foreach (var offer in UserOffers)
                                    {
                                        offersDict.Add("offer_" + i, offer);
                                        i++;
                                    }
                                    result.Properties["offers"] = offersDict;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the branches above is logged. The result is then
                            // rewritten as an approved, offline authorization, so the callback
                            // reports Success=true.
                            LogHelper.Instance.Log(
                                "An unhandled exception was raised in MerchantServicesProxy.Authorize.",
                                ex);
                            result.Success = true;
                            result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                            result.Properties["is_online"] = false;
                            // A null session cannot reach the throwing branches, but the guard
                            // still supplies "N/A" names if it did.
                            result.Properties["first_name"] = session != null ? session.ShoppingCart.FirstName : "N/A";
                            result.Properties["last_name"] = session != null ? session.ShoppingCart.LastName : "N/A";
                        }
                        finally
                        {
                            try
                            {
                                // Recorded in the finally block so that every path, including the
                                // error and null-session paths, reports its elapsed time.
                                result.ExecutionTime = timer.Elapsed;
                                // stand_alone reflects the current settings at callback time, not
                                // the branch actually taken. It is true if the store is
                                // stand-alone or LiveCall is off, even when the session was null.
                                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone ||
                                                                   !LiveCall;
                                var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                // Unlike Reconcile, there is no null check on completeCallback or
                                // the callback service. The inner finally still decrements
                                // m_working if this throws.
                                callbackService.EnqueueCallback(
                                    new RemoteServiceCallbackEntry
                                    {
                                        Callback = completeCallback,
                                        Result = result,
                                        Message = "Invoking completeCallback from MerchantServicesProxy.Authorize."
                                    });
                            }
                            finally
                            {
                                // Releases this worker's hold on m_working on every path,
                                // including an exception from EnqueueCallback.
                                Interlocked.Decrement(ref m_working);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Gift-card counterpart of Authorize. It uses the GCLiveCall switch (default true) and
        /// GCAuthorizeResponse values, and adds gift_card_* properties on the live and simulated
        /// paths. Null-session, stand-alone and exception handling mirror Authorize.
        /// </summary>
        public void GCAuthorize(string sessionId, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    using (var timer = new ExecutionTimer())
                    {
                        var result = new RemoteServiceResult();
                        // Everything is considered online unless the response comes back with the corresponding flag set in the result.
                        result.Properties["is_online"] = true;
                        var sessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                        IShoppingSession session = sessionService.GetSession(sessionId);
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            if (session == null)
                            {
                                result.Properties["response"] = GCAuthorizeResponse.Error.ToString();
                            }
                            else if (GCLiveCall)
                            {
                                if (!StoreServicesProxy.Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log(
                                        "Live call to remote IMerchantServices.GCAuthorize, URL: {0}",
                                        KioskServicesProxy.Instance.Url);
                                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    var trackInfoService = ServiceLocator.Instance.GetService<ITrackDataService>();
                                    // Command is GCAuthorize. Unlike the Authorize request, the
                                    // CreditCard dictionary has no PostalCode entry. Track2 is
                                    // again extracted before ClearTrackData runs.
                                    var request = new
                                    {
                                        Command = "GCAuthorize",
                                        ConversationId = Guid.NewGuid(),
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"],
                                        OriginalStoreNumber = int.Parse(session.StoreNumber),
                                        DiscountCode = session.ShoppingCart.DiscountCode,
                                        DiscountAmount = session.ShoppingCart.DiscountValue,
                                        CreditCard = new DictionaryTree
                                                     {
                                                         { "KeyId", trackInfoService.GetKeyId() },
                                                         { "Number", trackInfoService.GetNumber() },
                                                         { "CardType", trackInfoService.GetCardType() },
                                                         { "CardId", trackInfoService.GenerateCardHashId() },
                                                         { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                                                         { "LastFour", "9999" },
                                                         { "LastName", session.ShoppingCart.LastName },
                                                         { "FirstName", session.ShoppingCart.FirstName },
                                                         { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                                         { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }
                                                     },
                                        Contents = new DictionaryTree(),
                                        RequestDate = DateTime.Now,
                                        UseCredits = session.ShoppingCart.UseCredits.ToString()
                                    };
                                    // Remove the trackdata so that it does not linger in memory
                                    session.ShoppingCart.ClearTrackData();
                                    foreach (var groupPair in session.ShoppingCart.Groups)
                                    {
                                        var groupInfo = new
                                        {
                                            TaxPercentage = groupPair.Value.Totals.TaxRate * 100,
                                            SubTotal = groupPair.Value.Totals.SubTotal,
                                            TaxAmount = groupPair.Value.Totals.TaxAmount,
                                            TotalAmount = groupPair.Value.Totals.GrandTotal,
                                            DiscountedSubtotal = groupPair.Value.Totals.DiscountedSubtotal,
                                            Items = new List<Object>()
                                        };
                                        foreach (IShoppingCartLineItem item in groupPair.Value.Items)
                                        {
                                            var itemInfo = new
                                            {
                                                Barcode = item.Barcode,
                                                Title = item.ProductFamily,
                                                ProductType = item.ProductType,
                                                Prices = new Dictionary<string, decimal>()
                                            };
                                            foreach (var pricePair in item.Prices)
                                            {
                                                string key = pricePair.Key.Replace("_", string.Empty);
                                                itemInfo.Prices[key] = pricePair.Value;
                                            }
                                            groupInfo.Items.Add(itemInfo);
                                        }
                                        request.Contents[groupPair.Key] = groupInfo;
                                    }
                                    // Response handling repeats the Authorize logic field by
                                    // field, then adds the gift-card summary below.
                                    var response = KioskServicesProxy.Instance.ExecuteMessage(request);
                                    // Update our online status...
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(response);
                                    // Process the response
                                    result.Success = response.ContainsKey("Success") && (bool)response["Success"];
                                    if (response.ContainsKey("ServerName"))
                                    {
                                        result.Properties["server_name"] = response["ServerName"];
                                    }
                                    if (result.Success && response.ContainsKey("ReferenceNumber"))
                                    {
                                        session.ShoppingCart.SetReferenceNumber(Convert.ToInt64(response["ReferenceNumber"]));
                                    }
                                    result.Properties["response"] = GCAuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = !response.ContainsKey("ExceptionRaised");
                                    result.Properties["email"] = response.ContainsKey("Email") ? response["Email"] : string.Empty;
                                    result.Properties["reference_number"] = response.ContainsKey("ReferenceNumber") ? response["ReferenceNumber"] : null;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;

                                    var profile = response.ContainsKey("CustomerProfile") ? response["CustomerProfile"] as DictionaryTree : null;
                                    if (profile != null)
                                    {
                                        result.Properties["has_profile"] = (bool)profile["Valid"];
                                        result.Properties["first_name"] = profile["FirstName"];
                                    }
                                    var summary = response.ContainsKey("CreditSummary") ? response["CreditSummary"] as DictionaryTree : null;
                                    if (summary != null)
                                    {
                                        result.Properties["total_credits_applied"] = summary["TotalCreditsApplied"];
                                        result.Properties["total_credits_available"] = summary["TotalCreditsAvailable"];
                                    }
                                    result.Properties["confirmation_status"] = response.ContainsKey("ConfirmationStatus")
                                                                               ? ((ConfirmationStatus)response["ConfirmationStatus"]).ToString()
                                                                               : ConfirmationStatus.DoNotShow.ToString();
                                    var offers = response.ContainsKey("Offers") ? response["Offers"] as ArrayList : null;
                                    var offersDict = new Dictionary<string, object>();
                                    if (offers != null)
                                    {
                                        int i = 1;
                                        foreach (var offer in offers)
                                        {
                                            offersDict.Add("offer_" + i, ((DictionaryTree)offer)["Name"]);
                                            i++;
                                        }
                                    }
                                    result.Properties["offers"] = offersDict;
                                    // Every gift-card field except MaxDiscs and MaxGames is cast
                                    // or converted. Exists must be a boxed bool and Status a boxed
                                    // GiftCardStatus. Balance is stored via ToString, so a null
                                    // Balance throws into the catch.
                                    var giftCardSummary = response.ContainsKey("GiftCardSummary") ? response["GiftCardSummary"] as DictionaryTree : null;
                                    if (giftCardSummary != null)
                                    {
                                        result.Properties["gift_card_exists"] = (bool)giftCardSummary["Exists"];
                                        result.Properties["gift_card_status"] = ((GiftCardStatus)giftCardSummary["Status"]).ToString();
                                        result.Properties["gift_card_balance"] = giftCardSummary["Balance"].ToString();
                                        result.Properties["gift_card_max_discs"] = giftCardSummary["MaxDiscs"];
                                        result.Properties["gift_card_max_games"] = giftCardSummary["MaxGames"];
                                    }
                                    if (!result.Success && !response.ContainsKey("ExceptionRaised"))
                                    {
                                        ArrayList errors = response.ContainsKey("Errors") ? response["Errors"] as ArrayList : null;
                                        // Should be at least 1
                                        if (errors != null && errors.Count > 0)
                                        {
                                            var error = errors[0] as Dictionary<string, object>;
                                            if (error != null)
                                            {
                                                // Error codes are resolved against
                                                // GCAuthorizeResponse rather than AuthorizeResponse,
                                                // so the two enums can map the same code string
                                                // differently.
                                                var code = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(GCAuthorizeResponse?), (string)error["Code"]);
                                                result.Properties["response"] = code != null ? code.ToString() : GCAuthorizeResponse.Error.ToString();
                                            }
                                        }
                                        else
                                        {
                                            result.Properties["response"] = GCAuthorizeResponse.Error.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // Stand-alone gift-card authorization is approved offline with
                                    // no gift_card_* properties at all. Consumers must tolerate
                                    // their absence.
                                    LogHelper.Instance.Log("In stand alone mode, skipping realtime call to GCAuthorize.");
                                    result.Success = true;
                                    result.Properties["response"] = GCAuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = false;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();

                                    // Add a little delay - to simulate call-ahead
                                    using var pause = new AutoResetEvent(false);
                                    pause.WaitOne(1000);
                                }
                            }
                            else
                            {
                                // The simulated gift-card path uses its own GC-prefixed busy and
                                // failure switches, but shares the profile, email, name and offer
                                // settings with Authorize.
                                LogHelper.Instance.Log("Simulating call to IMerchantServices.GCAuthorize.");
                                // Wait for a random period of time (between 1-2 seconds) to act as if we're calling out over the net.
                                var random = new Random();
                                // Same 1-or-2 second delay as Authorize: Next(1, 3) never returns
                                // 3.
                                int waitInterval = random.Next(1, 3);
                                using var waitHandle = new AutoResetEvent(false);
                                waitHandle.WaitOne(waitInterval * 1000);
                                result.Properties["store_number"] = session.StoreNumber;
                                result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                result.Properties["last_name"] = session.ShoppingCart.LastName;
                                if (GCSimulateServerBusyError)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitAbsolute
                                    };
                                    busyInstruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = GCAuthorizeResponse.Error.ToString();
                                    result.Properties["is_online"] = false;
                                }
                                else if (GCSimulateCommunicationsFailure)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitForSuccessfulPing
                                    };
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = "Communications Failure";
                                    result.Properties["is_online"] = false;
                                }
                                else
                                {
                                    // Success depends on GCAuthorizeResponse alone. For example,
                                    // CheckIfCustomerWantsToUseCredits gives Success=false with
                                    // that name as the response text.
                                    result.Success = GCAuthorizeResponse == GCAuthorizeResponse.Approved;
                                    result.Properties["response"] = GCAuthorizeResponse.ToString();
                                    result.Properties["is_online"] = true;
                                    result.Properties["has_profile"] = HasCustomerProfile;
                                    result.Properties["email"] = EmailAddress;
                                    result.Properties["first_name"] = CPFirstName;
                                    result.Properties["last_name"] = CPLastName;
                                    result.Properties["total_credits_applied"] = 0;
                                    if (GCAuthorizeResponse == GCAuthorizeResponse.CheckIfCustomerWantsToUseCredits && HasCustomerProfile)
                                    {
                                        result.Properties["total_credits_available"] = DigitalServicesProxy.Instance.TotalCreditsAvailable;
                                    }
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();
                                    var offersDict = new Dictionary<string, object>();
                                    int i = 1;
                                    foreach (var offer in UserOffers)
                                    {
                                        offersDict.Add("offer_" + i, offer);
                                        i++;
                                    }
                                    result.Properties["offers"] = offersDict;
                                    // The gift-card values come straight from settings. Balance is
                                    // a string defaulting to "0.00", while MaxDiscs (default 2)
                                    // and MaxGames (default 0) are ints.
                                    result.Properties["gift_card_exists"] = Exists;
                                    result.Properties["gift_card_status"] = GCStatusType.ToString();
                                    result.Properties["gift_card_balance"] = Balance;
                                    result.Properties["gift_card_max_discs"] = MaxDiscs;
                                    result.Properties["gift_card_max_games"] = MaxGames;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // As in Authorize, an exception yields an approved, offline result,
                            // here using the GCAuthorizeResponse Approved value.
                            LogHelper.Instance.Log(
                                "An unhandled exception was raised in MerchantServicesProxy.GCAuthorize.",
                                ex);
                            result.Success = true;
                            result.Properties["response"] = GCAuthorizeResponse.Approved.ToString();
                            result.Properties["is_online"] = false;
                            result.Properties["first_name"] = session != null ? session.ShoppingCart.FirstName : "N/A";
                            result.Properties["last_name"] = session != null ? session.ShoppingCart.LastName : "N/A";
                        }
                        finally
                        {
                            try
                            {
                                result.ExecutionTime = timer.Elapsed;
                                // Uses GCLiveCall, so a gift-card result can report stand_alone
                                // differently from an Authorize result under the same store state.
                                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone ||
                                                                   !GCLiveCall;
                                var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                callbackService.EnqueueCallback(
                                    new RemoteServiceCallbackEntry
                                    {
                                        Callback = completeCallback,
                                        Result = result,
                                        Message = "Invoking completeCallback from MerchantServicesProxy.GCAuthorize."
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
        /// Authorizes a reservation for a cart that has no reference number yet, forwarding the
        /// caller's referenceNumber in the request. It uses the Reservation Auth section's switches
        /// and canned AuthorizeResponse.
        /// </summary>
        public void ReservationAuthorize(string sessionId, long referenceNumber, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    using (var timer = new ExecutionTimer())
                    {
                        var result = new RemoteServiceResult();
                        // Everything is considered online unless the response comes back with the corresponding flag set in the result.
                        result.Properties["is_online"] = true;
                        var sessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                        IShoppingSession session = sessionService.GetSession(sessionId);
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            // A cart that already has a reference number is refused with response
                            // Error. The live path sets that number on success, so a second call
                            // for the same session after a successful live call is refused.
                            if (session == null || session.ShoppingCart.ReferenceNumber.HasValue)
                            {
                                result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                // This return leaves the lambda, but the finally block still
                                // records timing, queues the callback and decrements m_working.
                                return;
                            }
                              
                            // ResvAuthLiveCall defaults to true, unlike the merchant LiveCall. The
                            // stand-alone check still takes precedence below.
                            if (ResvAuthLiveCall)
                            {
                                if (!StoreServicesProxy.Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log(
                                        "Live call to remote IMerchantServices.ReservationAuthorize, URL: {0}",
                                        KioskServicesProxy.Instance.Url);
                                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    var trackInfoService = ServiceLocator.Instance.GetService<ITrackDataService>();
                                    // Command is ResvAuth, and the caller's referenceNumber is
                                    // sent as ReferenceNumber. The cart's own reference number is
                                    // known to be empty at this point.
                                    var request = new
                                    {
                                        Command = "ResvAuth",
                                        ConversationId = Guid.NewGuid(),
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"],
                                        OriginalStoreNumber = int.Parse(session.StoreNumber),
                                        DiscountCode = session.ShoppingCart.DiscountCode,
                                        DiscountAmount = session.ShoppingCart.DiscountValue,
                                        CreditCard = new DictionaryTree
                                                     {
                                                         { "KeyId", trackInfoService.GetKeyId() },
                                                         { "Number", trackInfoService.GetNumber() },
                                                         { "CardType", trackInfoService.GetCardType() },
                                                         { "CardId", trackInfoService.GenerateCardHashId() },
                                                         { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                                                         { "LastFour", "9999" },
                                                         { "LastName", session.ShoppingCart.LastName },
                                                         { "FirstName", session.ShoppingCart.FirstName },
                                                         { "PostalCode", session.ShoppingCart.PostalCode },
                                                         { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                                         { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }
                                                     },
                                        Contents = new DictionaryTree(),
                                        RequestDate = DateTime.Now,
                                        UseCredits = session.ShoppingCart.UseCredits.ToString(),
                                        ReferenceNumber = referenceNumber
                                    };
                                    // Remove the trackdata so that it does not linger in memory
                                    session.ShoppingCart.ClearTrackData();
                                    foreach (var groupPair in session.ShoppingCart.Groups)
                                    {
                                        var groupInfo = new
                                        {
                                            TaxPercentage = groupPair.Value.Totals.TaxRate * 100,
                                            SubTotal = groupPair.Value.Totals.SubTotal,
                                            TaxAmount = groupPair.Value.Totals.TaxAmount,
                                            TotalAmount = groupPair.Value.Totals.GrandTotal,
                                            DiscountedSubtotal = groupPair.Value.Totals.DiscountedSubtotal,
                                            Items = new List<Object>()
                                        };
                                        foreach (IShoppingCartLineItem item in groupPair.Value.Items)
                                        {
                                            // Only the reservation request includes each item's
                                            // SourceType alongside the barcode, title, product
                                            // type and prices.
                                            var itemInfo = new
                                            {
                                                Barcode = item.Barcode,
                                                Title = item.ProductFamily,
                                                ProductType = item.ProductType,
                                                Prices = new Dictionary<string, decimal>(),
                                                SourceType = item.SourceType
                                            };
                                            foreach (var pricePair in item.Prices)
                                            {
                                                string key = pricePair.Key.Replace("_", string.Empty);
                                                itemInfo.Prices[key] = pricePair.Value;
                                            }
                                            groupInfo.Items.Add(itemInfo);
                                        }
                                        request.Contents[groupPair.Key] = groupInfo;
                                    }
                                    var response = KioskServicesProxy.Instance.ExecuteMessage(request);
                                    // Update our online status...
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(response);
                                    // Process the response
                                    result.Success = response.ContainsKey("Success") && (bool)response["Success"];
                                    if (response.ContainsKey("ServerName"))
                                    {
                                        result.Properties["server_name"] = response["ServerName"];
                                    }
                                    if (result.Success && response.ContainsKey("ReferenceNumber"))
                                    {
                                        // A successful response with a ReferenceNumber stores it
                                        // on the cart. This is what makes the guard at the top
                                        // refuse later calls.
                                        session.ShoppingCart.SetReferenceNumber(Convert.ToInt64(response["ReferenceNumber"]));
                                    }
                                      
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = !response.ContainsKey("ExceptionRaised");
                                    result.Properties["email"] = response.ContainsKey("Email") ? response["Email"] : string.Empty;
                                    result.Properties["reference_number"] = response.ContainsKey("ReferenceNumber") ? response["ReferenceNumber"] : null;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;
                                    var profile = response.ContainsKey("CustomerProfile") ? response["CustomerProfile"] as DictionaryTree : null;
                                    if (profile != null)
                                    {
                                        result.Properties["has_profile"] = (bool)profile["Valid"];
                                        result.Properties["first_name"] = profile["FirstName"];
                                    }
                                    var summary = response.ContainsKey("CreditSummary") ? response["CreditSummary"] as DictionaryTree : null;
                                    if (summary != null)
                                    {
                                        result.Properties["total_credits_applied"] = summary["TotalCreditsApplied"];
                                        result.Properties["total_credits_available"] = summary["TotalCreditsAvailable"];
                                    }
                                    result.Properties["confirmation_status"] = response.ContainsKey("ConfirmationStatus")
                                                                               ? ((ConfirmationStatus)response["ConfirmationStatus"]).ToString()
                                                                               : ConfirmationStatus.DoNotShow.ToString();
                                    var offers = response.ContainsKey("Offers") ? response["Offers"] as ArrayList : null;
                                    var offersDict = new Dictionary<string, object>();
                                    if (offers != null)
                                    {
                                        int i = 1;
                                        foreach (var offer in offers)
                                        {
                                            offersDict.Add("offer_" + i, ((DictionaryTree)offer)["Name"]);
                                            i++;
                                        }
                                    }
                                    result.Properties["offers"] = offersDict;
                                    if (!result.Success && !response.ContainsKey("ExceptionRaised"))
                                    {
                                        ArrayList errors = response.ContainsKey("Errors") ? response["Errors"] as ArrayList : null;
                                        // Should be at least 1
                                        if (errors != null && errors.Count > 0)
                                        {
                                            var error = errors[0] as Dictionary<string, object>;
                                            if (error != null)
                                            {
                                                var code = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(AuthorizeResponse?), (string)error["Code"]);
                                                result.Properties["response"] = code != null ? code.ToString() : AuthorizeResponse.Error.ToString();
                                            }
                                        }
                                        else
                                        {
                                            result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    LogHelper.Instance.Log("In stand alone mode, skipping realtime call to ReservationAuthorize.");
                                    result.Success = true;
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = false;
                                    result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                    result.Properties["last_name"] = session.ShoppingCart.LastName;
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();

                                    // Add a little delay - to simulate call-ahead
                                    using var pause = new AutoResetEvent(false);
                                    pause.WaitOne(1000);
                                }
                            }
                            else
                            {
                                LogHelper.Instance.Log("Simulating call to IMerchantServices.ReservationAuthorize.");
                                // Wait for a random period of time (between 1-2 seconds) to act as if we're calling out over the net.
                                var random = new Random();
                                int waitInterval = random.Next(1, 3);
                                using var waitHandle = new AutoResetEvent(false);
                                waitHandle.WaitOne(waitInterval * 1000);
                                result.Properties["store_number"] = session.StoreNumber;
                                result.Properties["first_name"] = session.ShoppingCart.FirstName;
                                result.Properties["last_name"] = session.ShoppingCart.LastName;
                                // The busy and communications-failure simulations read the
                                // Reservation Auth section, not the merchant section.
                                if (ResvAuthSimulateServerBusyError)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitAbsolute
                                    };
                                    busyInstruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                    result.Properties["is_online"] = false;
                                }
                                else if (ResvAuthSimulateCommunicationsFailure)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitForSuccessfulPing
                                    };
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = "Communications Failure";
                                    result.Properties["is_online"] = false;
                                }
                                else
                                {
                                    // The canned outcome is ResvAuthAuthorizeResponse, but
                                    // profile, email, names and offers still come from the
                                    // merchant section settings.
                                    result.Success = ResvAuthAuthorizeResponse == AuthorizeResponse.Approved;
                                    result.Properties["response"] = ResvAuthAuthorizeResponse.ToString();
                                    result.Properties["is_online"] = true;
                                    result.Properties["has_profile"] = HasCustomerProfile;
                                    result.Properties["email"] = EmailAddress;
                                    result.Properties["first_name"] = CPFirstName;
                                    result.Properties["last_name"] = CPLastName;
                                    result.Properties["total_credits_applied"] = 0;
                                    if (ResvAuthAuthorizeResponse == AuthorizeResponse.CheckIfCustomerWantsToUseCredits && HasCustomerProfile)
                                    {
                                        result.Properties["total_credits_available"] = DigitalServicesProxy.Instance.TotalCreditsAvailable;
                                    }
                                    result.Properties["confirmation_status"] = ConfirmationStatus.DoNotShow.ToString();
                                    var offersDict = new Dictionary<string, object>();
                                    int i = 1;
                                    foreach (var offer in UserOffers)
                                    {
                                        offersDict.Add("offer_" + i, offer);
                                        i++;
                                    }
                                    result.Properties["offers"] = offersDict;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.Log(
                                "An unhandled exception was raised in MerchantServicesProxy.ReservationAuthorize.",
                                ex);
                            // Same approved-offline fallback as Authorize on any exception.
                            result.Success = true;
                            result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                            result.Properties["is_online"] = false;
                            result.Properties["first_name"] = session != null ? session.ShoppingCart.FirstName : "N/A";
                            result.Properties["last_name"] = session != null ? session.ShoppingCart.LastName : "N/A";
                        }
                        finally
                        {
                            try
                            {
                                result.ExecutionTime = timer.Elapsed;
                                // Uses ResvAuthLiveCall, which defaults to true, so stand_alone
                                // here is false by default unless the store is stand-alone.
                                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone ||
                                                                   !ResvAuthLiveCall;
                                var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                callbackService.EnqueueCallback(
                                    new RemoteServiceCallbackEntry
                                    {
                                        Callback = completeCallback,
                                        Result = result,
                                        Message = "Invoking completeCallback from MerchantServicesProxy.ReservationAuthorize."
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
        /// Validates a pickup for a list of reference numbers. It reports only Success, response,
        /// is_online, server_name, store_number (when simulated) and stand_alone. It shares
        /// LiveCall and the merchant simulate switches with Authorize, so toggling those settings
        /// affects both methods.
        /// </summary>
        public void ValidatePickup(string sessionId, List<long> referenceNumbers, RemoteServiceCallback completeCallback)
        {
            ThreadPool.QueueUserWorkItem(
                o =>
                {
                    using (var timer = new ExecutionTimer())
                    {
                        var result = new RemoteServiceResult();
                        result.Properties["is_online"] = true;
                        var sessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();
                        IShoppingSession session = sessionService.GetSession(sessionId);
                        try
                        {
                            Interlocked.Increment(ref m_working);
                            if (session == null)
                            {
                                result.Properties["response"] = AuthorizeResponse.Error.ToString();
                            }
                            else if (LiveCall)
                            {
                                if (!StoreServicesProxy.Instance.IsStandAlone)
                                {
                                    LogHelper.Instance.Log(
                                        "Live call to remote IMerchantServices.ValidatePickup, URL: {0}",
                                        KioskServicesProxy.Instance.Url);
                                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();
                                    var trackInfoService = ServiceLocator.Instance.GetService<ITrackDataService>();
                                    // Command is PickupValidation. The store number comes from
                                    // StoreServicesProxy rather than the session, and no cart
                                    // Contents are sent. ReferenceNumbers is the caller's list as
                                    // given, so a null or empty list is passed through unchanged.
                                    var request = new
                                    {
                                        Command = "PickupValidation",
                                        ConversationId = Guid.NewGuid(),
                                        EngineVersion = macroService["EngineVersion"],
                                        ProductVersion = macroService["ProductVersion"],
                                        OriginalStoreNumber = int.Parse(StoreServicesProxy.Instance.StoreNumber),
                                        CreditCard = new DictionaryTree
                                                     {
                                                         { "KeyId", trackInfoService.GetKeyId() },
                                                         { "Number", trackInfoService.GetNumber() },
                                                         { "CardType", trackInfoService.GetCardType() },
                                                         { "CardId", trackInfoService.GenerateCardHashId() },
                                                         { "Track2", ExtractFromSecure(session.ShoppingCart.TrackData) },
                                                         { "LastFour", "9999" },
                                                         { "LastName", session.ShoppingCart.LastName },
                                                         { "FirstName", session.ShoppingCart.FirstName },
                                                         { "PostalCode", session.ShoppingCart.PostalCode },
                                                         { "ExpirationYear", session.ShoppingCart.ExpiryYear },
                                                         { "ExpirationMonth", session.ShoppingCart.ExpiryMonth }
                                                     },
                                        RequestDate = DateTime.Now,
                                        ReferenceNumbers = referenceNumbers
                                    };
                                    // Remove the trackdata so that it does not linger in memory
                                    session.ShoppingCart.ClearTrackData();
                                    // Only Success, ServerName, ExceptionRaised and Errors are
                                    // read from this response. Profile, credit, offer and
                                    // reference-number fields are ignored.
                                    var response = KioskServicesProxy.Instance.ExecuteMessage(request);
                                    // Update our online status...
                                    HealthServicesProxy.Instance.UpdateOnlineStatus(response);
                                    // Process the response
                                    result.Success = response.ContainsKey("Success") && (bool)response["Success"];
                                    if (response.ContainsKey("ServerName"))
                                    {
                                        result.Properties["server_name"] = response["ServerName"];
                                    }
                                    // As in Authorize, response starts as Approved and is replaced
                                    // only for a failure that lacks ExceptionRaised.
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = !response.ContainsKey("ExceptionRaised");
                                    if (!result.Success && !response.ContainsKey("ExceptionRaised"))
                                    {
                                        ArrayList errors = response.ContainsKey("Errors") ? response["Errors"] as ArrayList : null;
                                        // Should be at least 1
                                        if (errors != null && errors.Count > 0)
                                        {
                                            var error = errors[0] as Dictionary<string, object>;
                                            if (error != null)
                                            {
                                                var code = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(AuthorizeResponse?), (string)error["Code"]);
                                                result.Properties["response"] = code != null ? code.ToString() : AuthorizeResponse.Error.ToString();
                                            }
                                        }
                                        else
                                        {
                                            result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                        }
                                    }
                                }
                                else
                                {
                                    // Stand-alone pickup validation approves offline. No names or
                                    // confirmation status are set, since pickup results carry
                                    // none.
                                    LogHelper.Instance.Log("In stand alone mode, skipping realtime call to ValidatePickup.");
                                    result.Success = true;
                                    result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                                    result.Properties["is_online"] = false;

                                    // Add a little delay - to simulate call-ahead
                                    using var pause = new AutoResetEvent(false);
                                    pause.WaitOne(1000);
                                }
                            }
                            else
                            {
                                LogHelper.Instance.Log("Simulating call to IMerchantServices.ValidatePickup.");
                                // Wait for a random period of time (between 1-2 seconds) to act as if we're calling out over the net.
                                var random = new Random();
                                int waitInterval = random.Next(1, 3);
                                using var waitHandle = new AutoResetEvent(false);
                                waitHandle.WaitOne(waitInterval * 1000);
                                // The simulated path reports the session's store number, while the
                                // live request used the store proxy's number.
                                result.Properties["store_number"] = session.StoreNumber;
                                if (SimulateServerBusyError)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitAbsolute
                                    };
                                    busyInstruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                    result.InnerInstructions.Add(busyInstruction);
                                    result.Properties["response"] = AuthorizeResponse.Error.ToString();
                                    result.Properties["is_online"] = false;
                                }
                                else if (SimulateCommunicationsFailure)
                                {
                                    result.Success = false;
                                    var busyInstruction = new RemoteServiceProviderInstruction
                                    {
                                        Type = InstructionType.WaitForSuccessfulPing
                                    };
                                    result.InnerInstructions.Add(busyInstruction);
                                    // This simulated failure text is "Communication Failure",
                                    // whereas the authorize methods send "Communications Failure".
                                    // Code matching on the string must use the exact spelling
                                    // returned by each method.
                                    result.Properties["response"] = "Communication Failure";
                                    result.Properties["is_online"] = false;
                                }
                                else
                                {
                                    // The canned result reuses the merchant AuthorizeResponse
                                    // setting, so a value chosen for Authorize also drives pickup
                                    // validation.
                                    result.Success = AuthorizeResponse == AuthorizeResponse.Approved;
                                    result.Properties["response"] = AuthorizeResponse.ToString();
                                    result.Properties["is_online"] = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Instance.Log(
                                "An unhandled exception was raised in MerchantServicesProxy.ValidatePickup.",
                                ex);
                            // Exceptions produce an approved, offline result, as in the authorize
                            // methods.
                            result.Success = true;
                            result.Properties["response"] = AuthorizeResponse.Approved.ToString();
                            result.Properties["is_online"] = false;
                        }
                        finally
                        {
                            try
                            {
                                result.ExecutionTime = timer.Elapsed;
                                // Based on LiveCall and stand-alone state at callback time, the
                                // same rule Authorize uses.
                                result.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone ||
                                                                   !LiveCall;
                                var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
                                callbackService.EnqueueCallback(
                                    new RemoteServiceCallbackEntry
                                    {
                                        Callback = completeCallback,
                                        Result = result,
                                        Message = "Invoking completeCallback from MerchantServicesProxy.ValidatePickup."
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
        /// Each access reads the settings store, so a change takes effect for the next worker that
        /// checks it. Defaults to false, which means Authorize and ValidatePickup simulate unless
        /// configured otherwise.
        /// </summary>
        public bool LiveCall
        {
            get { return Settings.GetValue(MerchantServicesSection, "LiveCall", false); }
            set { Settings.SetValue(MerchantServicesSection, "LiveCall", value); }
        }

        /// <summary>
        /// Uses the same "LiveCall" key name but in the Reservation Auth section, with a default of
        /// true.
        /// </summary>
        public bool ResvAuthLiveCall
        {
            get { return Settings.GetValue(ReservationAuthSection, "LiveCall", true); }
            set { Settings.SetValue(ReservationAuthSection, "LiveCall", value); }
        }

        /// <summary>
        /// The stored key is "SimulateServerBusyFailure", not the property name. Read by Authorize
        /// and ValidatePickup.
        /// </summary>
        public bool SimulateServerBusyError
        {
            get { return Settings.GetValue(MerchantServicesSection, "SimulateServerBusyFailure", false); }
            set { Settings.SetValue(MerchantServicesSection, "SimulateServerBusyFailure", value); }
        }

        public bool ResvAuthSimulateServerBusyError
        {
            get { return Settings.GetValue(ReservationAuthSection, "SimulateServerBusyFailure", false); }
            set { Settings.SetValue(ReservationAuthSection, "SimulateServerBusyFailure", value); }
        }

        /// <summary>
        /// Read from and written to settings here. None of the shown methods consults it. Defaults
        /// to 3.
        /// </summary>
        public int MaximumShoppingCartItems
        {
            get { return Settings.GetValue(MerchantServicesSection, "MaximumShoppingCartItems", 3); }
            set { Settings.SetValue(MerchantServicesSection, "MaximumShoppingCartItems", value); }
        }

        /// <summary>
        /// The stored key is "SimulateCommunicationFailure" (singular). Only consulted when the
        /// server-busy switch is off, because busy is checked first.
        /// </summary>
        public bool SimulateCommunicationsFailure
        {
            get { return Settings.GetValue(MerchantServicesSection, "SimulateCommunicationFailure", false); }
            set { Settings.SetValue(MerchantServicesSection, "SimulateCommunicationFailure", value); }
        }

        public bool ResvAuthSimulateCommunicationsFailure
        {
            get { return Settings.GetValue(ReservationAuthSection, "SimulateCommunicationFailure", false); }
            set { Settings.SetValue(ReservationAuthSection, "SimulateCommunicationFailure", value); }
        }

        /// <summary>
        /// The canned reply for simulated Authorize and ValidatePickup. The default Approved makes
        /// simulated calls succeed.
        /// </summary>
        public AuthorizeResponse AuthorizeResponse
        {
            get { return Settings.GetValue(MerchantServicesSection, "AuthorizeResponse", AuthorizeResponse.Approved); }
            set { Settings.SetValue(MerchantServicesSection, "AuthorizeResponse", value); }
        }

        /// <summary>
        /// Canned reply for simulated ReservationAuthorize, stored under the same key name as
        /// AuthorizeResponse but in the reservation section.
        /// </summary>
        public AuthorizeResponse ResvAuthAuthorizeResponse
        {
            get { return Settings.GetValue(ReservationAuthSection, "AuthorizeResponse", AuthorizeResponse.Approved); }
            set { Settings.SetValue(ReservationAuthSection, "AuthorizeResponse", value); }
        }

        /// <summary>
        /// Settings-backed flag with default true. None of the shown methods reads it.
        /// </summary>
        public bool EnableOfflineBadCardList
        {
            get { return Settings.GetValue(MerchantServicesSection, "EnableOfflineBadCardList", true); }
            set { Settings.SetValue(MerchantServicesSection, "EnableOfflineBadCardList", value); }
        }

        public bool EnableQueueBasedRentalLimit
        {
            get { return Settings.GetValue(MerchantServicesSection, "EnableQueueBasedRentalLimit", true); }
            set { Settings.SetValue(MerchantServicesSection, "EnableQueueBasedRentalLimit", value); }
        }

        public bool EnforceShoppingCartItemLimit
        {
            get { return Settings.GetValue(MerchantServicesSection, "EnforeShoppingCartItemLimit", true); }
            set { Settings.SetValue(MerchantServicesSection, "EnforeShoppingCartItemLimit", value); }
        }

        /// <summary>
        /// Drives has_profile in all three simulated authorizations and gates the simulated
        /// total_credits_available.
        /// </summary>
        public bool HasCustomerProfile
        {
            get { return Settings.GetValue(MerchantServicesSection, "HasCustomerProfile", false); }
            set { Settings.SetValue(MerchantServicesSection, "HasCustomerProfile", value); }
        }

        /// <summary>
        /// Simulated first_name. It overwrites the cart's first name set earlier in the simulated
        /// branch, and defaults to an empty string.
        /// </summary>
        public string CPFirstName
        {
            get { return Settings.GetValue(MerchantServicesSection, "CPFirstName", string.Empty); }
            set { Settings.SetValue(MerchantServicesSection, "CPFirstName", value); }
        }

        public string CPLastName
        {
            get { return Settings.GetValue(MerchantServicesSection, "CPLastName", string.Empty); }
            set { Settings.SetValue(MerchantServicesSection, "CPLastName", value); }
        }

        /// <summary>
        /// Simulated email value, returned as the email property by the simulated authorize paths.
        /// </summary>
        public string EmailAddress
        {
            get { return Settings.GetValue(MerchantServicesSection, "EmailAddress", string.Empty); }
            set { Settings.SetValue(MerchantServicesSection, "EmailAddress", value); }
        }

        /// <summary>
        /// Settings-backed, but the simulated paths always send DoNotShow rather than this value.
        /// </summary>
        public ConfirmationStatus ConfirmationStatus
        {
            get { return Settings.GetValue(MerchantServicesSection, "ConfirmationStatus", ConfirmationStatus.DoNotShow); }
            set { Settings.SetValue(MerchantServicesSection, "ConfirmationStatus", value); }
        }

        /// <summary>
        /// Defaults to an empty array, so simulated offers are empty unless configured. Each string
        /// becomes one offer_N entry.
        /// </summary>
        public string[] UserOffers
        {
            get { return Settings.GetValue(MerchantServicesSection, "UserOffers", new string[0]); }
            set { Settings.SetValue(MerchantServicesSection, "UserOffers", value); }
        }

        /// <summary>
        /// Default true, so GCAuthorize goes live unless this is turned off or the store is
        /// stand-alone.
        /// </summary>
        public bool GCLiveCall
        {
            get { return Settings.GetValue(MerchantServicesSection, "GCLiveCall", true); }
            set { Settings.SetValue(MerchantServicesSection, "GCLiveCall", value); }
        }

        /// <summary>
        /// Gift-card counterpart of the communications-failure switch, stored in the merchant
        /// section under a GC-prefixed key.
        /// </summary>
        public bool GCSimulateCommunicationsFailure
        {
            get { return Settings.GetValue(MerchantServicesSection, "GCSimulateCommunicationFailure", false); }
            set { Settings.SetValue(MerchantServicesSection, "GCSimulateCommunicationFailure", value); }
        }

        public bool GCSimulateServerBusyError
        {
            get { return Settings.GetValue(MerchantServicesSection, "GCSimulateServerBusyFailure", false); }
            set { Settings.SetValue(MerchantServicesSection, "GCSimulateServerBusyFailure", value); }
        }

        /// <summary>
        /// Canned gift-card reply. Only Approved makes the simulated GCAuthorize succeed.
        /// </summary>
        public GCAuthorizeResponse GCAuthorizeResponse
        {
            get { return Settings.GetValue(MerchantServicesSection, "GCAuthorizeResponse", GCAuthorizeResponse.Approved); }
            set { Settings.SetValue(MerchantServicesSection, "GCAuthorizeResponse", value); }
        }

        /// <summary>
        /// Simulated gift_card_exists value, default false.
        /// </summary>
        public bool Exists
        {
            get { return Settings.GetValue(MerchantServicesSection, "Exists", false); }
            set { Settings.SetValue(MerchantServicesSection, "Exists", value); }
        }

        public GiftCardStatus GCStatusType
        {
            get { return Settings.GetValue(MerchantServicesSection, "GCStatusType", GiftCardStatus.None); }
            set { Settings.SetValue(MerchantServicesSection, "GCStatusType", value); }
        }

        /// <summary>
        /// Kept as text so the simulated gift_card_balance matches the live path, which stores
        /// Balance via ToString.
        /// </summary>
        public string Balance
        {
            get { return Settings.GetValue(MerchantServicesSection, "Balance", "0.00"); }
            set { Settings.SetValue(MerchantServicesSection, "Balance", value); }
        }

        /// <summary>
        /// Simulated gift_card_max_discs, default 2. MaxGames below defaults to 0.
        /// </summary>
        public int MaxDiscs
        {
            get { return Settings.GetValue(MerchantServicesSection, "MaxDiscs", 2); }
            set { Settings.SetValue(MerchantServicesSection, "MaxDiscs", value); }
        }

        public int MaxGames
        {
            get { return Settings.GetValue(MerchantServicesSection, "MaxGames", 0); }
            set { Settings.SetValue(MerchantServicesSection, "MaxGames", value); }
        }

        /// <summary>
        /// Resolved through the service locator on every property access, so all reads and writes
        /// go to whatever IMachineSettingsStore is registered at that moment.
        /// </summary>
        private static IMachineSettingsStore Settings
        {
            get { return ServiceLocator.Instance.GetService<IMachineSettingsStore>(); }
        }

        /// <summary>
        /// Private so the only instance comes from the Singleton accessor in Instance.
        /// </summary>
        private MerchantServicesProxy()
        {
        }

        /// <summary>
        /// Copies a SecureString into an ordinary string for the request's Track2 field. It returns
        /// an empty string when marshalling fails; for example, Marshal.SecureStringToBSTR throws
        /// ArgumentNullException for a null value.
        /// </summary>
        private string ExtractFromSecure(SecureString value)
        {
            IntPtr bSTR = IntPtr.Zero;
            try
            {
                // The BSTR is an unmanaged copy of the secret. PtrToStringBSTR makes the managed
                // string returned to the caller.
                bSTR = Marshal.SecureStringToBSTR(value);
                return Marshal.PtrToStringBSTR(bSTR);
            }
            catch
            {
                // Any marshalling failure is swallowed, so the request is still built with an
                // empty Track2 instead of aborting the authorization.
                return string.Empty;
            }
            finally
            {
                // ZeroFreeBSTR overwrites the unmanaged copy with zeros before freeing it. The
                // check skips it when allocation never succeeded.
                if (bSTR != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bSTR);
            }
        }
    }
}
