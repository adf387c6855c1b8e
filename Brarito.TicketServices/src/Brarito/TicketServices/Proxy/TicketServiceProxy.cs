/*
 * Connects the kiosk engine to a remote ticket controller web service for six operations: fetching
 * ticket groups, placing an order, changing or releasing a ticket lock, looking up an email by
 * card, and sending notifications. Each public operation queues its work on the thread pool,
 * builds a request from engine services and caller data, and hands a RemoteServiceResult to the
 * engine's callback service instead of returning a value. Switches in the machine settings store
 * choose per operation between the live call and a simulation that fakes busy,
 * communication-failure or configured answers. A shared counter of running work items backs
 * CanSwitch, and personal and card fields are removed or masked before requests are logged.
 */
using Brarito.KioskEngine.ComponentModel;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web.Script.Serialization;

namespace Brarito.TicketServices.Proxy
{
    using Brarito.Core;
    using Brarito.KioskServices.Proxy;
    using Brarito.KioskServices.Proxy.ComponentModel;
    using Brarito.TicketServices.Proxy.ComponentModel;
    using Brarito.TicketServices.Proxy.service;
    using System.ServiceModel;

    /// <summary>
    /// Implements ITicketServices as one shared object. Every operation returns to its caller at
    /// once and reports only through the callback it was given, so callers must not expect any
    /// result on return.
    /// </summary>
    internal class TicketServiceProxy : ITicketServices
    {
        #region Constructor

        /// <summary>
        /// Private, so code outside the class cannot construct it; the counter m_working is per
        /// instance, so CanSwitch only reflects calls made through the object that Instance hands
        /// out.
        /// </summary>
        private TicketServiceProxy() { }

        #endregion

        #region Singleton Instance

        /// <summary>
        /// Delegates to the generic Singleton holder on every access; nothing is cached in a field
        /// of this class.
        /// </summary>
        public static TicketServiceProxy Instance
        {
            get { return Singleton<TicketServiceProxy>.Instance; }
        }

        #endregion

        #region Public Members

        // A count of the calls currently underway
        private int m_working;

        /// <summary>
        /// Fallback returned by the Timeout property when the machine settings store holds no
        /// TicketServicesTimeout value.
        /// </summary>
        internal const int DefaultTicketServicesTimeout = 30000;
        /// <summary>
        /// Address constant kept beside the timeout default; the live calls in this class take
        /// their endpoint address from the Url property, which reads the configuration service.
        /// </summary>
        internal const string DefaultTicketServicesUrl = @"http://tickets-dev.example/TicketControllerService/ControllerService.svc";

        #region Interface Impl.

        /// <summary>
        /// Asks the controller for ticket groups that match the requested price codes, and in the
        /// same request releases any earlier locks the caller lists. Entries of priceCodeQtyTable
        /// are string dictionaries with PriceCodeId and Quantity; entries of lockGuidsToRelease
        /// carry Quantity, TicketGroupId and TicketGroupGuid. The callback later receives
        /// TicketGroups and SupplierDisclaimers on success, or a response name on failure.
        /// </summary>
        public void GetTickets(string storeNumber, string productionId, List<object> priceCodeQtyTable, List<object> lockGuidsToRelease, RemoteServiceCallback callback)
        {
            // The lambda captures the argument references, so the lists are read on the pool
            // thread after GetTickets has already returned to its caller.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                // The timer spans the whole work item, including any simulated wait, and is read
                // in the finally block while still undisposed.
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    // Starts as online; in this method only the simulated busy,
                    // communication-failure and timeout branches turn it to false.
                    result.Properties["is_online"] = true;

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    try
                    {
                        // The matching decrement sits in the innermost finally below, so the count
                        // comes back down even when building or enqueuing the result throws.
                        Interlocked.Increment(ref m_working);

                        // Read from the machine settings store at the moment the work runs, so
                        // toggling the switch affects the next call without a restart; the default
                        // is the live call.
                        if (LiveCallGetTickets)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.GetTickets " + Url);

                            // Convert the variable price code array into a fixed length array.
                            PriceCode[] _priceCodeQtyTable = new PriceCode[priceCodeQtyTable.Count];

                            int index = 0;

                            // Entries that are not Dictionary<string, string> are passed over by
                            // the as-cast without advancing index.
                            foreach (object objIn in priceCodeQtyTable)
                            {
                                Dictionary<string, string> priceCode = objIn as Dictionary<string, string>;

                                if (priceCode != null)
                                {
                                    // int.Parse throws on a missing key or non-numeric text, and
                                    // the catch below turns that into a failed result carrying the
                                    // exception in Errors. Example: PriceCodeId "7" and Quantity
                                    // "2" give a PriceCode with id 7 for 2 tickets.
                                    _priceCodeQtyTable[index] = new PriceCode()
                                    {
                                        PriceCodeId = int.Parse(priceCode["PriceCodeId"]),
                                        Quantity = int.Parse(priceCode["Quantity"])
                                    };
                                    index++;
                                }
                            }

                            // Sized from the caller's list, one slot per entry, filled in list
                            // order by the loop below.
                            UnlockTicket[] _lockGuidsToRelease = new UnlockTicket[lockGuidsToRelease.Count];

                            index = 0;

                            foreach (object objIn in lockGuidsToRelease)
                            {
                                // A direct cast, unlike the as-cast in the price-code loop: an
                                // entry of another type throws InvalidCastException and fails the
                                // whole call, while a null entry is passed over by the check
                                // below.
                                Dictionary<string, string> unlockTicket = (Dictionary<string, string>)objIn;
                                if (unlockTicket != null)
                                {
                                    Int32 quantity = 0;
                                    // TryParse leaves 0 when the text is not a number, so a bad
                                    // quantity is sent as 0 instead of failing; a key that is
                                    // absent still throws from the dictionary indexer.
                                    Int32.TryParse(unlockTicket["Quantity"], out quantity);

                                    Int32 ticketGroupId = 0;
                                    // Same rule as Quantity: unparseable text becomes
                                    // TicketGroupId 0 rather than an exception.
                                    Int32.TryParse(unlockTicket["TicketGroupId"], out ticketGroupId);

                                    // The Guid constructor throws FormatException on malformed
                                    // text, so a bad TicketGroupGuid fails the call even though
                                    // the two numbers above tolerate bad input.
                                    _lockGuidsToRelease[index] = new UnlockTicket()
                                    {
                                        Quantity = quantity,
                                        TicketGroupId = ticketGroupId,
                                        TicketGroupGuid = new Guid(unlockTicket["TicketGroupGuid"])
                                    };

                                    index++;
                                }
                            }

                            // A new client is built for this one call; GetControllerClient picks
                            // transport security from the URL scheme.
                            ControllerServiceClient client = GetControllerClient();

                            // KioskId and ProductionId come from int.Parse of the caller's
                            // strings. Example: a store number "0042" parses to 42, while empty or
                            // non-numeric text throws before anything is sent. EngineVersion and
                            // BundleVersion are read from the engine's macro service at request
                            // time.
                            var getTicketsRequest = new GetTicketsRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                ProductionId = int.Parse(productionId),
                                PriceCodes = _priceCodeQtyTable,
                                UnlockTickets = _lockGuidsToRelease
                            };

                            // This request holds no card or customer fields, so it is logged whole
                            // rather than through the masking round trip used by PlaceOrder.
                            LogHelper.Instance.Log(getTicketsRequest.ToJson());

                            // Blocks this pool thread until the service answers or the client
                            // gives up; Close runs only once a response has arrived.
                            var getTicketsResponse = client.GetTickets(getTicketsRequest);
                            client.Close();

                            // Copied before the branch so both the success and failure paths
                            // report the service's own verdict.
                            result.Success = getTicketsResponse.Success;

                            LogHelper.Instance.Log(getTicketsResponse.ToJson());

                            if (getTicketsResponse.Success == true)
                            {
                                // Keyed by SupplierNoteLogId as text; a second disclaimer with the
                                // same id makes Add throw, which the catch reports as a failed
                                // call.
                                Dictionary<string, object> supplierDisclaimers = new Dictionary<string, object>();
                                foreach (SupplierDisclaimer disclaimer in getTicketsResponse.SupplierDisclaimers)
                                {
                                    Dictionary<string, object> supplierDisclaimer = new Dictionary<string, object>()
                                    {
                                        { "SupplierNoteLogId", disclaimer.SupplierNoteLogId.ToString() },
                                        { "SupplierNote", disclaimer.SupplierNote.ToString() }
                                    };

                                    supplierDisclaimers.Add(disclaimer.SupplierNoteLogId.ToString(), supplierDisclaimer);
                                }

                                result.Properties["SupplierDisclaimers"] = supplierDisclaimers;


                                // Result shape: TicketGroups maps each group id string to a
                                // dictionary of fields plus nested DeliveryMethods and PriceCodes
                                // maps, each keyed by its own id string. Example: group 12 with
                                // delivery method 1 and price code 3 is read as
                                // TicketGroups["12"]["DeliveryMethods"]["1"] and
                                // TicketGroups["12"]["PriceCodes"]["3"].
                                Dictionary<string, object> ticketGroups = new Dictionary<string, object>();
                                foreach (TicketGroup tg in getTicketsResponse.TicketGroups)
                                {
                                    // Numbers and GUIDs become strings here, while Row, Section,
                                    // SuggestionTypeDisplayName, Zone and Level pass through as
                                    // the service returned them.
                                    Dictionary<string, object> ticketGroup = new Dictionary<string, object>()
                                    {
                                        { "TicketGroupId", tg.TicketGroupId.ToString() },
                                        { "LockGuid", tg.LockGuid.ToString() },
                                        { "LockDuration", tg.LockDuration.ToString() },
                                        { "Row", tg.Row },
                                        { "Section", tg.Section },
                                        { "SuggestionTypeId", tg.SuggestionTypeId.ToString() },
                                        { "SuggestionTypeDisplayName", tg.SuggestionTypeDisplayName },
                                        { "DisplayOrder", tg.DisplayOrder.ToString() },
                                        { "Zone", tg.Zone },
                                        { "Level", tg.Level },
                                        { "SupplierNoteLogId",  tg.SupplierNoteLogId.ToString() },
                                    };

                                    Dictionary<string, object> deliveryMethods = new Dictionary<string, object>();
                                    foreach (DeliveryMethod dm in tg.DeliveryMethods)
                                    {
                                        Dictionary<string, object> deliveryMethod = new Dictionary<string, object>()
                                        {
                                            { "DeliveryMethodId", dm.DeliveryMethodId.ToString() },
                                            { "DeliveryMethodDisplayName", dm.DeliveryMethodDisplayName },
                                            { "DeliveryMethodDescription", dm.DeliveryMethodDescription }
                                        };
                                        // Delivery methods are keyed by id, so two methods sharing
                                        // an id in one group would make Add throw and fail the
                                        // call.
                                        deliveryMethods.Add(dm.DeliveryMethodId.ToString(), deliveryMethod);
                                    }
                                    ticketGroup.Add("DeliveryMethods", deliveryMethods);


                                    Dictionary<string, object> priceCodes = new Dictionary<string, object>();
                                    foreach (PriceCodeResponse pc in tg.PriceCodes)
                                    {
                                        Dictionary<string, object> taxTable = new Dictionary<string, object>();

                                        // A null TaxCollection yields an empty OrderTaxCollection
                                        // map instead of an exception, so every price code entry
                                        // always has that key.
                                        if (pc.TaxCollection != null)
                                        {
                                            foreach (TaxItem ti in pc.TaxCollection)
                                            {
                                                Dictionary<string, object> tax = new Dictionary<string, object>()
                                                {
                                                    { "TaxTypeId", ti.TaxTypeId.ToString() },
                                                    { "TaxAmt", ti.TaxAmt.ToString() }
                                                };
                                                // Tax items are keyed by TaxTypeId; two taxes of the
                                                // same type within one price code would collide on
                                                // Add.
                                                taxTable.Add(ti.TaxTypeId.ToString(), tax);
                                            }
                                        }
                                        Dictionary<string, object> priceCodeResponse = new Dictionary<string, object>()
                                        {
                                            { "PriceCodeId", pc.PriceCodeId.ToString() },
                                            { "FeePerTicket", pc.FeePerTicket.ToString() },
                                            { "FeePerTicketTax", pc.FeePerTicketTax.ToString() },
                                            { "PricePerTicket", pc.PricePerTicket.ToString() },
                                            { "PricePerTicketTax", pc.PricePerTicketTax.ToString() },
                                            { "Quantity", pc.Quantity.ToString() },
                                            { "OrderTaxCollection" , taxTable }
                                        };
                                        // PriceCodeId keys the map, so the engine finds price
                                        // codes by id rather than by position in the service's
                                        // array.
                                        priceCodes.Add(pc.PriceCodeId.ToString(), priceCodeResponse);
                                    }
                                    ticketGroup.Add("PriceCodes", priceCodes);

                                    // Groups are keyed by TicketGroupId; the engine's later lock
                                    // and order calls use these id strings.
                                    ticketGroups.Add(tg.TicketGroupId.ToString(), ticketGroup);
                                }
                                // Set only on success; a failed response leaves no TicketGroups
                                // key and sets response instead.
                                result.Properties["TicketGroups"] = ticketGroups;
                            }
                            else
                            {
                                // GetFieldsForResponseCode looks the service's code up against
                                // TicketsResponseCode; when it yields null the Error name is
                                // reported, so a failed live call always has a response value.
                                object responseCode = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(TicketsResponseCode?), getTicketsResponse.Code);
                                result.Properties["response"] = (responseCode != null ? responseCode.ToString() : TicketsResponseCode.Error.ToString());
                            }
                        }
                        else
                        {
                            // The simulated outcomes are tested in order: busy, then communication
                            // failure, then timeout, then the configured response code; the first
                            // switch that is set wins.
                            LogHelper.Instance.Log("Simulating call to ITicketServices.GetTickets");

                            // Check if we are running in a scenario to always return a server busy response, used for testing retries
                            if (ServerBusyGetTickets == true)
                            {
                                // Busy: the result carries a WaitAbsolute instruction whose
                                // wait_time is 15 minutes (TimeSpan of 0 days, 0 hours, 15
                                // minutes, 0 seconds), and response is the Error name.
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = TicketsResponseCode.Error.ToString();
                                result.Properties["is_online"] = false;
                            }
                            // If comm failure
                            else if (CommFailureGetTickets == true)
                            {
                                // Communication failure: the instruction is WaitForSuccessfulPing
                                // rather than a fixed wait, and response is the literal
                                // "CommFailure" rather than a TicketsResponseCode name.
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "CommFailure";
                                result.Properties["is_online"] = false;
                            }
                            // If timeout
                            else if (ServerTimeoutGetTickets == true)
                            {
                                // Timeout: the result is filled in first and the thread then waits
                                // before the callback is queued.
                                result.Success = false;
                                result.Properties["response"] = "Timeout";
                                result.Properties["is_online"] = false;
                                // The event is never signalled, so WaitOne returns only after its
                                // full 20000 ms, holding this pool thread and keeping m_working
                                // raised for that span.
                                AutoResetEvent ev = new AutoResetEvent(false);
                                ev.WaitOne(20000);
                            }
                            else
                            {
                                // GetTicketsResponseCode defaults to Success; any other stored
                                // code makes the call fail with that code's name as response.
                                result.Success = (GetTicketsResponseCode == TicketsResponseCode.Success);
                                result.Properties["is_online"] = true;

                                if (GetTicketsResponseCode == TicketsResponseCode.Success)
                                {
                                    Dictionary<string, object> ticketGroups = new Dictionary<string, object>();
                                    // Read once into a local because each read of MockTicketGroups
                                    // goes to the settings store and may regenerate and store
                                    // defaults.
                                    List<TicketGroup> mockTicketGroups = MockTicketGroups;
                                    foreach (TicketGroup tg in mockTicketGroups)
                                    {
                                        // Only groups whose id string appears in
                                        // SelectedTicketGroupIds are returned; with the empty
                                        // default list none match and TicketGroups is an empty
                                        // map. Example: a stored selection of ["2"] with the
                                        // generated defaults returns only group 2 with the EMAIL
                                        // delivery method.
                                        if (SelectedTicketGroupIds.Contains(tg.TicketGroupId.ToString()))
                                        {
                                            // The same keys as the live branch except
                                            // SupplierNoteLogId, and the simulation sets no
                                            // SupplierDisclaimers property.
                                            Dictionary<string, object> ticketGroup = new Dictionary<string, object>()
                                            {
                                                { "TicketGroupId", tg.TicketGroupId.ToString() },
                                                { "LockGuid", tg.LockGuid.ToString() },
                                                { "LockDuration", tg.LockDuration.ToString() },
                                                { "Row", tg.Row },
                                                { "Section", tg.Section },
                                                { "SuggestionTypeId", tg.SuggestionTypeId.ToString() },
                                                { "SuggestionTypeDisplayName", tg.SuggestionTypeDisplayName },
                                                { "DisplayOrder", tg.DisplayOrder.ToString() },
                                                { "Zone", tg.Zone },
                                                { "Level", tg.Level }
                                            };

                                            Dictionary<string, object> deliveryMethods = new Dictionary<string, object>();
                                            foreach (DeliveryMethod dm in tg.DeliveryMethods)
                                            {
                                                Dictionary<string, object> deliveryMethod = new Dictionary<string, object>()
                                                {
                                                    { "DeliveryMethodId", dm.DeliveryMethodId.ToString() },
                                                    { "DeliveryMethodDisplayName", dm.DeliveryMethodDisplayName },
                                                    { "DeliveryMethodDescription", dm.DeliveryMethodDescription }
                                                };
                                                deliveryMethods.Add(dm.DeliveryMethodId.ToString(), deliveryMethod);
                                            }
                                            ticketGroup.Add("DeliveryMethods", deliveryMethods);

                                            Dictionary<string, object> priceCodes = new Dictionary<string, object>();
                                            foreach (PriceCodeResponse pc in tg.PriceCodes)
                                            {
                                                Dictionary<string, object> taxTable = new Dictionary<string, object>();
                                                foreach (TaxItem ti in pc.TaxCollection)
                                                {
                                                    Dictionary<string, object> tax = new Dictionary<string, object>()
                                                    {
                                                        { "TaxTypeId", ti.TaxTypeId.ToString() },
                                                        { "TaxAmt", ti.TaxAmt.ToString() }
                                                    };
                                                    taxTable.Add(ti.TaxTypeId.ToString(), tax);
                                                }

                                                Dictionary<string, object> priceCodeResponse = new Dictionary<string, object>()
                                                {
                                                    { "PriceCodeId", pc.PriceCodeId.ToString() },
                                                    { "FeePerTicket", pc.FeePerTicket.ToString() },
                                                    { "FeePerTicketTax", pc.FeePerTicketTax.ToString() },
                                                    { "PricePerTicket", pc.PricePerTicket.ToString() },
                                                    { "PricePerTicketTax", pc.PricePerTicketTax.ToString() },
                                                    { "Quantity", pc.Quantity.ToString() },
                                                    { "OrderTaxCollection", taxTable }
                                                };
                                                priceCodes.Add(pc.PriceCodeId.ToString(), priceCodeResponse);
                                            }
                                            ticketGroup.Add("PriceCodes", priceCodes);

                                            ticketGroups.Add(tg.TicketGroupId.ToString(), ticketGroup);
                                        }
                                    }
                                    // Set even when no group matched, so a successful simulated
                                    // result always has TicketGroups.
                                    result.Properties["TicketGroups"] = ticketGroups;

                                }
                                else
                                {
                                    // The enum name is the response, for example the Error name
                                    // when Error is stored.
                                    result.Properties["response"] = GetTicketsResponseCode.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from parsing, the service call or map building lands here,
                        // and its message and exception go into Errors so the callback can see why
                        // the call failed.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.GetTickets.", ex);
                        result.Success = false;
                        result.Errors.Add(Error.NewError("", ex.Message, ex));
                    }
                    finally
                    {
                        try
                        {
                            // Set here so failed and simulated calls report their duration too.
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            // Reached after the success path and after a caught exception alike,
                            // so the callback gets a result either way.
                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.GetTickets."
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
        /// Places an order from caller dictionaries for customer, header, items and unlocks, with
        /// card data taken from engine services and the shopping session named by sessionId. On the
        /// live path the result carries order_id and, on failure, response; the simulated path
        /// reports the configured PlaceOrderOrderId.
        /// </summary>
        public void PlaceOrder(string storeNumber, string sessionId, Dictionary<string, string> customer, Dictionary<string, string> orderHeader, List<object> orderItems, List<object> unlockTickets, int[] promotions, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    result.Properties["is_online"] = true;

                    // Access the engine's shopping service
                    var shoppingSessionService = ServiceLocator.Instance.GetService<IShoppingSessionService>();

                    // Looked up when the work item starts rather than when PlaceOrder was called,
                    // so the cart fields reflect the session at that later moment.
                    IShoppingSession shoppingSession = shoppingSessionService.GetSession(sessionId);

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    try
                    {
                        Interlocked.Increment(ref m_working);

                        // Default is the live call; the switch is read when the work runs.
                        if (LiveCallPlaceOrder)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.PlaceOrder " + Url);

                            // The order is assembled as customer, header, payment and items, then
                            // wrapped with the unlock list in a request below.
                            Order order = new Order();

                            // Create the customer portion of the order message
                            order.Customer = new Customer()
                            {
                                Email = customer["Email"]
                            };

                            // Create the order header portion of the order message
                            order.OrderHeader = new OrderHeader()
                            {
                                // These values are supplied by the caller's order header.
                                Subtotal = decimal.Parse(orderHeader["Subtotal"]),
                                TotalFee = decimal.Parse(orderHeader["TotalFee"]),
                                TotalTax = decimal.Parse(orderHeader["TotalTax"]),
                                Total = decimal.Parse(orderHeader["Total"]),
                                OrderId = int.Parse(orderHeader["OrderId"])
                            };

                            // Access the Engines card preparation service.
                            var cardPrepService = ServiceLocator.Instance.GetService<ITrackDataService>();

                            // Create the payment portion of the order message
                            order.Payment = new Payment()
                            {
                                // These identify the card without sending it in the clear.
                                KeyId = cardPrepService.GetKeyId().ToString(),
                                EncryptedCardNumber = cardPrepService.GetNumber(),
                                HashedCardId = cardPrepService.GenerateCardHashId(),

                                // The card holder's last name
                                LastName = shoppingSession.ShoppingCart.LastName,

                                // The card holder's first name
                                FirstName = shoppingSession.ShoppingCart.FirstName,

                                // Billing zip code
                                PostalCode = shoppingSession.ShoppingCart.PostalCode,

                                // Expiry year as integer YYYY
                                ExpirationYear = int.Parse(shoppingSession.ShoppingCart.ExpiryYear),

                                // Expiry month as integer MM
                                ExpirationMonth = int.Parse(shoppingSession.ShoppingCart.ExpiryMonth),

                                // Track 2 data converted to a string value
                                Track2 = ExtractFromSecure(shoppingSession.ShoppingCart.TrackData)
                            };

                            // Create the order items.

                            OrderItem[] _orderItems = new OrderItem[orderItems.Count];

                            // orderItems is a nested structure of Dictionary<string, object> and
                            // List<object>, the shape a JSON reader produces; each level is sized
                            // from its list's Count and filled through its own index.
                            int orderItemIndex = 0;

                            foreach (object orderItemEntry in orderItems)
                            {
                                Dictionary<string, object> orderItem = orderItemEntry as Dictionary<string, object>;

                                // PriceCodes has to be a List<object>; for any other type the
                                // as-cast gives null and reading Count throws, failing the order
                                // through the catch.
                                List<object> priceCodes = orderItem["PriceCodes"] as List<object>;

                                OrderPriceCode[] _priceCodes = new OrderPriceCode[priceCodes.Count];

                                int priceCodeIndex = 0;
                                foreach (object priceCodeEntry in priceCodes)
                                {
                                    Dictionary<string, object> priceCode = priceCodeEntry as Dictionary<string, object>;

                                    // Each price code needs its own OrderTaxCollection list, even
                                    // an empty one, for the same reason.
                                    List<object> taxCollection = priceCode["OrderTaxCollection"] as List<object>;

                                    OrderTaxItem[] _taxCollection = new OrderTaxItem[taxCollection.Count];

                                    int taxIndex = 0;
                                    foreach (object taxItemEntry in taxCollection)
                                    {
                                        Dictionary<string, object> taxItem = taxItemEntry as Dictionary<string, object>;

                                        // Values go through ToString before parsing, so a field
                                        // may arrive as text or as a boxed number. Example: TaxAmt
                                        // given as "1.25" or as the decimal 1.25 both end as 1.25.
                                        _taxCollection[taxIndex] = new OrderTaxItem()
                                        {
                                            TaxTypeId = int.Parse(taxItem["TaxTypeId"].ToString()),
                                            TaxAmt = decimal.Parse(taxItem["TaxAmt"].ToString())
                                        };

                                        taxIndex++;
                                    }

                                    // Every field of the price code is required; a missing key
                                    // throws KeyNotFoundException and fails the order.
                                    _priceCodes[priceCodeIndex] = new OrderPriceCode()
                                    {
                                        FeePerTicket = decimal.Parse(priceCode["FeePerTicket"].ToString()),
                                        FeePerTicketTax = decimal.Parse(priceCode["FeePerTicketTax"].ToString()),
                                        PriceCodeId = int.Parse(priceCode["PriceCodeId"].ToString()),
                                        PricePerTicket = decimal.Parse(priceCode["PricePerTicket"].ToString()),
                                        PricePerTicketTax = decimal.Parse(priceCode["PricePerTicketTax"].ToString()),
                                        Quantity = int.Parse(priceCode["Quantity"].ToString()),
                                        OrderTaxCollection = _taxCollection
                                    };

                                    priceCodeIndex++;
                                }

                                // LockGuid must be well-formed GUID text, and the ids must parse
                                // as ints, or the order fails before anything is sent.
                                OrderItem _orderItem = new OrderItem()
                                {
                                    DeliveryMethodId = int.Parse(orderItem["DeliveryMethodId"].ToString()),
                                    DeliverToName = orderItem["DeliverToName"].ToString(),
                                    LockGuid = new Guid(orderItem["LockGuid"].ToString()),
                                    TicketGroupId = int.Parse(orderItem["TicketGroupId"].ToString()),
                                    SuggestionTypeId = int.Parse(orderItem["SuggestionTypeId"].ToString()),
                                    PriceCodes = _priceCodes
                                };

                                // The supplier note is optional; only set the nullable value when the dictionary holds it.
                                if (orderItem.ContainsKey("SupplierNoteLogId"))
                                    _orderItem.SupplierNoteLogId = new int?(int.Parse(orderItem["SupplierNoteLogId"].ToString()));

                                // Items keep the order of the caller's list.
                                _orderItems[orderItemIndex] = _orderItem;

                                orderItemIndex++;
                            }

                            // Assign the order items to the order message.
                            order.OrderItems = _orderItems;


                            // Create the unlock ticket message items

                            UnlockTicket[] _unlockTickets = new UnlockTicket[unlockTickets.Count];

                            int unlockTicketIndex = 0;

                            // Unlock entries need TicketGroupId, TicketGroupGuid and Quantity;
                            // unlike GetTickets, a bad quantity here throws instead of becoming 0.
                            foreach (object unlockTicketEntry in unlockTickets)
                            {
                                Dictionary<string, object> unlockTicket = unlockTicketEntry as Dictionary<string, object>;

                                _unlockTickets[unlockTicketIndex] = new UnlockTicket()
                                {
                                    TicketGroupId = int.Parse(unlockTicket["TicketGroupId"].ToString()),
                                    TicketGroupGuid = new Guid(unlockTicket["TicketGroupGuid"].ToString()),
                                    Quantity = int.Parse(unlockTicket["Quantity"].ToString())
                                };

                                unlockTicketIndex++;
                            }


                            // Promotion ids are passed through as given, without checks.
                            order.PromotionList = promotions;

                            // Access a transient ControllerService with basicHttpEndpoint binding.
                            ControllerServiceClient client = GetControllerClient();

                            // Create the place oder message
                            var placeOrderRequest = new PlaceOrderRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                Order = order,
                                UnlockTickets = _unlockTickets
                            };

                            // The logged copy is made by serializing the request to JSON and
                            // reading it back as nested dictionaries, so the masking below edits
                            // only the copy and the request sent to the service keeps every field.
                            string requestAsJson = placeOrderRequest.ToJson();
                            Dictionary<string, object> requestDict = requestAsJson.ToObject<Dictionary<string, object>>();
                            if (requestDict.ContainsKey("Order"))
                            {
                                // The casts assume the JSON reader returns nested objects as
                                // Dictionary<string, object>.
                                Dictionary<string, object> orderDict = (Dictionary<string, object>)requestDict["Order"];
                                if (orderDict.ContainsKey("Customer"))
                                {
                                    Dictionary<string, object> customerDict = (Dictionary<string, object>)orderDict["Customer"];
                                    if (customerDict.ContainsKey("Email") && customerDict["Email"] != null)
                                    {
                                        // The email keeps its first two characters and its last
                                        // one. Example: a 10-character address logs as its first 2
                                        // characters, 7 x characters and its last character.
                                        customerDict["Email"] = ObfuscateMessageData(customerDict["Email"].ToString(), 'x', 2, 1);
                                    }
                                }
                                if (orderDict.ContainsKey("Payment"))
                                {
                                    Dictionary<string, object> paymentDict = (Dictionary<string, object>)orderDict["Payment"];
                                    // Card number, card hash, track data and expiry are dropped
                                    // from the log copy entirely rather than masked.
                                    paymentDict.Remove("Track2");
                                    paymentDict.Remove("EncryptedCardNumber");
                                    paymentDict.Remove("HashedCardId");
                                    paymentDict.Remove("ExpirationYear");
                                    paymentDict.Remove("ExpirationMonth");
                                    if (paymentDict.ContainsKey("LastName") && paymentDict["LastName"] != null)
                                    {
                                        // Last name keeps 2 leading characters and nothing at the
                                        // end. Example: a 6-letter name logs as 2 letters then 4 x
                                        // characters.
                                        paymentDict["LastName"] = ObfuscateMessageData(paymentDict["LastName"].ToString(), 'x', 2, 0);
                                    }
                                    if (paymentDict.ContainsKey("FirstName") && paymentDict["FirstName"] != null)
                                    {
                                        // First name keeps only its first character. Example:
                                        // "Abc" logs as "Axx".
                                        paymentDict["FirstName"] = ObfuscateMessageData(paymentDict["FirstName"].ToString(), 'x', 1, 0);
                                    }
                                    if (paymentDict.ContainsKey("PostalCode") && paymentDict["PostalCode"] != null)
                                    {
                                        // Postal code keeps only its last character and masks with
                                        // '#'. Example: "12345" logs as "####5".
                                        paymentDict["PostalCode"] = ObfuscateMessageData(paymentDict["PostalCode"].ToString(), '#', 0, 1);
                                    }
                                }
                            }
                            LogHelper.Instance.Log(requestDict.ToJson());

                            // Execute the web service call
                            var placeOrderResponse = client.PlaceOrder(placeOrderRequest);
                            // Close follows only a returned response, as in GetTickets.
                            client.Close();

                            LogHelper.Instance.Log(placeOrderResponse.ToJson());

                            // The service's own verdict, copied before order_id so both land in
                            // the result together.
                            result.Success = placeOrderResponse.Success;

                            // Bubble up the OrderId to the engine state system
                            result.Properties["order_id"] = placeOrderResponse.OrderId.ToString();

                            // If the response was an error, then collect the appropriate return code for the state machine.
                            if (!placeOrderResponse.Success)
                            {
                                // Interpret the return code according to the response code spec.
                                object responseCode = ResponseCodeAttribute.GetFieldsForResponseCode(typeof(TicketsResponseCode?), placeOrderResponse.Code);
                                // Same mapping as in GetTickets: an unmatched code is reported as
                                // the Error name.
                                result.Properties["response"] = (responseCode != null ? responseCode.ToString() : TicketsResponseCode.Error.ToString());
                            }
                        }
                        else
                        {
                            // Same branch order as in GetTickets; every simulated branch also sets
                            // order_id from PlaceOrderOrderId, which defaults to 1. No caller data
                            // is parsed in simulation, so malformed dictionaries only fail on the
                            // live path.
                            LogHelper.Instance.Log("Simulating call to ITicketServices.PlaceOrder");

                            // Check if we are running in a scenario to always return a server busy response, used for testing retries
                            if (ServerBusyPlaceOrder == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = TicketsResponseCode.Error.ToString();
                                result.Properties["is_online"] = false;
                                result.Properties["order_id"] = PlaceOrderOrderId.ToString();
                            }
                            // If comm failure
                            else if (CommFailurePlaceOrder == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "CommFailure";
                                result.Properties["is_online"] = false;
                                result.Properties["order_id"] = PlaceOrderOrderId.ToString();
                            }
                            // If timeout
                            else if (ServerTimeoutPlaceOrder == true)
                            {
                                result.Success = false;
                                result.Properties["response"] = "Timeout";
                                result.Properties["is_online"] = false;
                                result.Properties["order_id"] = PlaceOrderOrderId.ToString();
                                // As in GetTickets, this wait always runs its full 20000 ms before
                                // the callback is queued.
                                AutoResetEvent ev = new AutoResetEvent(false);
                                ev.WaitOne(20000);
                            }
                            else
                            {
                                // Success only when the stored PlaceOrderResponseCode is Success;
                                // otherwise its name becomes response.
                                result.Success = (PlaceOrderResponseCode == TicketsResponseCode.Success);
                                result.Properties["is_online"] = true;
                                result.Properties["order_id"] = PlaceOrderOrderId.ToString();

                                if (PlaceOrderResponseCode != TicketsResponseCode.Success)
                                {
                                    result.Properties["response"] = PlaceOrderResponseCode.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors receives the exception, as in GetTickets.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.PlaceOrder.", ex);
                        result.Success = false;
                        result.Errors.Add(Error.NewError("", ex.Message, ex));
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.PlaceOrder."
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
        /// Changes an existing lock identified by ticketGroupId and lockGuid to quantity tickets;
        /// on success the result carries the new LockDuration as text. Unlike GetTickets and
        /// PlaceOrder, this method never adds to Errors and never sets response on the live path.
        /// </summary>
        public void UpdateTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    result.Properties["is_online"] = true;

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    try
                    {
                        Interlocked.Increment(ref m_working);

                        // Default is the live call.
                        if (LiveCallUpdateTicketLock)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.UpdateTicketLock " + Url);

                            ControllerServiceClient client = GetControllerClient();

                            // lockGuid must parse as a GUID and storeNumber as an int; otherwise
                            // the constructor or int.Parse throws inside the try and the result is
                            // a plain failure.
                            var updateTicketLockRequest = new UpdateTicketLockRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                TicketGroupId = ticketGroupId,
                                LockGuid = new Guid(lockGuid),
                                Quantity = quantity
                            };

                            // The request holds no personal data, so it is logged whole.
                            LogHelper.Instance.Log(updateTicketLockRequest.ToJson());

                            var updateTicketLockResponse = client.UpdateTicketLock(updateTicketLockRequest);
                            client.Close();

                            result.Success = updateTicketLockResponse.Success;

                            LogHelper.Instance.Log(updateTicketLockResponse.ToJson());

                            if (updateTicketLockResponse.Success == true)
                            {
                                // Only set on success; a failed update leaves no LockDuration key.
                                result.Properties["LockDuration"] = updateTicketLockResponse.LockDuration.ToString();
                            }
                        }
                        else
                        {
                            // In simulation both ServerBusyUpdateTicketLock and
                            // CommFailureUpdateTicketLock default to true, so with no stored
                            // settings the busy branch is taken and the call fails with a
                            // 15-minute WaitAbsolute instruction.
                            LogHelper.Instance.Log("Simulating call to ITicketServices.UpdateTicketLock");

                            // If server busy
                            if (ServerBusyUpdateTicketLock == true)
                            {
                                // Responses here are readable text such as "Server Busy" rather
                                // than TicketsResponseCode names, and is_online stays true.
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Server Busy";
                            }
                            // If comm failure
                            else if (CommFailureUpdateTicketLock == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Communications Failure";
                            }
                            else
                            {
                                // Reached only when both failure switches are off; no LockDuration
                                // is supplied in simulation.
                                result.Success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the log records the exception; Errors stays empty and Success is
                        // false.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.UpdateTicketLock.", ex);
                        result.Success = false;
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.UpdateTicketLock."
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
        /// Gives back a lock identified by ticketGroupId and lockGuid; only Success is reported,
        /// with no data properties on the live path and no Errors entry on exceptions.
        /// </summary>
        public void ReleaseTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    result.Properties["is_online"] = true;

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    try
                    {
                        Interlocked.Increment(ref m_working);

                        if (LiveCallReleaseTicketLock)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.ReleaseTicketLock " + Url);

                            // Access a transient ControllerService with basicHttpEndpoint binding.
                            ControllerServiceClient client = GetControllerClient();

                            // Built from the same fields as the update request; lockGuid and
                            // storeNumber must parse or the call fails through the catch.
                            var releaseTicketLockRequest = new ReleaseTicketLockRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                TicketGroupId = ticketGroupId,
                                LockGuid = new Guid(lockGuid),
                                Quantity = quantity
                            };

                            LogHelper.Instance.Log(releaseTicketLockRequest.ToJson());

                            var releaseTicketLockResponse = client.ReleaseTicketLock(releaseTicketLockRequest);
                            client.Close();

                            // The service's verdict is the whole result of a live release.
                            result.Success = releaseTicketLockResponse.Success;

                            LogHelper.Instance.Log(releaseTicketLockResponse.ToJson());
                        }
                        else
                        {
                            // As with UpdateTicketLock, the busy and communication-failure
                            // switches default to true, so an unconfigured simulation reports
                            // busy.
                            LogHelper.Instance.Log("Simulating call to ITicketServices.ReleaseTicketLock");

                            // If server busy
                            if (ServerBusyReleaseTicketLock == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Server Busy";
                            }
                            // If comm failure
                            else if (CommFailureReleaseTicketLock == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Communications Failure";
                            }
                            else
                            {
                                // Success is reported only when both failure switches are off.
                                result.Success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // As in UpdateTicketLock, the exception reaches only the log.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.ReleaseTicketLock.", ex);
                        result.Success = false;
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.ReleaseTicketLock."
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
        /// Looks up a customer email by the hash of the card held by the track data service;
        /// storeNumber is the only caller input. On success the result's Email property holds the
        /// address.
        /// </summary>
        public void GetEmailByCard(string storeNumber, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    result.Properties["is_online"] = true;

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    // Access the Engine's track data service
                    var trackDataService = ServiceLocator.Instance.GetService<ITrackDataService>();

                    try
                    {
                        Interlocked.Increment(ref m_working);

                        // Default is the live call.
                        if (LiveCallGetEmailByCardID)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.GetEmailByCard " + Url);

                            // Access a transient ControllerService with basicHttpEndpoint binding.
                            ControllerServiceClient client = GetControllerClient();

                            // The card hash is produced at request time from the engine's track
                            // data service, so a card must already be read when this runs.
                            var getEmailByCardRequest = new GetEmailByCardRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                HashedCreditCardNumber = trackDataService.GenerateCardHashId()
                            };

                            string requestAsJson = getEmailByCardRequest.ToJson();
                            Dictionary<string, object> requestDict = requestAsJson.ToObject<Dictionary<string, object>>();
                            // The hash is dropped from the logged copy; the request sent to the
                            // service still carries it.
                            requestDict.Remove("HashedCreditCardNumber");
                            LogHelper.Instance.Log(requestDict.ToJson());

                            var getEmailByCardResponse = client.GetEmailByCard(getEmailByCardRequest);
                            client.Close();

                            result.Success = getEmailByCardResponse.Success;

                            // Email is only set on success; a failed lookup leaves the key out.
                            if (getEmailByCardResponse.Success == true)
                            {
                                result.Properties["Email"] = getEmailByCardResponse.Email;
                            }

                            // The response goes through the same JSON round trip so its Email can
                            // be masked before logging, keeping only the first character. Example:
                            // a 12-character address logs as its first character and 11 x
                            // characters.
                            string responseAsJson = getEmailByCardResponse.ToJson();
                            Dictionary<string, object> responseDict = responseAsJson.ToObject<Dictionary<string, object>>();
                            if (responseDict.ContainsKey("Email") && responseDict["Email"] != null)
                            {
                                responseDict["Email"] = ObfuscateMessageData(responseDict["Email"].ToString(), 'x', 1, 0);
                            }
                            LogHelper.Instance.Log(responseDict.ToJson());
                        }
                        else
                        {
                            LogHelper.Instance.Log("Simulating call to ITicketServices.GetEmailByCard");

                            // Simulate latency in the comm call
                            Random random = new Random();
                            // Random.Next excludes its upper bound, so the simulated delay is 1 to
                            // 4 seconds, that is 1000 to 4000 ms.
                            int delaySeconds = random.Next(1, 5);
                            // The event is never signalled; WaitOne only serves as a timed pause.
                            AutoResetEvent ev = new AutoResetEvent(false);
                            ev.WaitOne(delaySeconds * 1000);

                            // If server busy
                            if (ServerBusyGetEmailByCardID == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Server Busy";
                            }
                            // If comm failure
                            else if (CommFailureGetEmailByCardID == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Communications Failure";
                            }
                            else
                            {
                                // Whatever text is stored under GetEmailByCardReturnValue is
                                // returned, with Success true regardless of its content.
                                string returnValue = GetEmailByCardReturnValue;
                                result.Success = true;
                                result.Properties["Email"] = returnValue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the log records the exception, as in the lock methods.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.GetEmailByCard.", ex);
                        result.Success = false;
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.GetEmailByCard."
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
        /// Registers notification subscriptions for the given customer email; subscriptionTable
        /// entries are string dictionaries with SubscriptionType, NotificationType and
        /// SubscriptionValue. Only Success is reported.
        /// </summary>
        public void SendNotification(string storeNumber, List<object> subscriptionTable, string email, RemoteServiceCallback callback)
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                using (ExecutionTimer timer = new ExecutionTimer())
                {
                    RemoteServiceResult result = new RemoteServiceResult();
                    result.Properties["is_online"] = true;

                    // Access the engine's macro service for the [EngineVersion] and [ProductVersion] macros
                    var macroService = ServiceLocator.Instance.GetService<IMacroService>();

                    try
                    {
                        Interlocked.Increment(ref m_working);

                        // Default is the live call.
                        if (LiveCallSendNotification)
                        {
                            LogHelper.Instance.Log("Live call to remote ITicketServices.EmailEvent " + Url);

                            // One slot per caller entry, filled in list order.
                            Subscription[] _subscriptions = new Subscription[subscriptionTable.Count];

                            int index = 0;

                            foreach (object objIn in subscriptionTable)
                            {
                                Dictionary<string, string> subscription = objIn as Dictionary<string, string>;

                                // Entries that are not Dictionary<string, string> are passed over
                                // without advancing index.
                                if (subscription != null)
                                {
                                    var subscriptionType = SubscriptionType.General;
                                    // Exact, case-sensitive match: "Event" selects Event and
                                    // anything else General. Example: "event" in lower case is
                                    // sent as General.
                                    if (subscription["SubscriptionType"] == "Event")
                                    {
                                        subscriptionType = SubscriptionType.Event;
                                    }

                                    var notificationType = NotificationType.Email;
                                    // Likewise "SMS" selects SMS and anything else, including a
                                    // lower-case "sms", stays Email.
                                    if (subscription["NotificationType"] == "SMS")
                                    {
                                        notificationType = NotificationType.SMS;
                                    }

                                    // SubscriptionValue is required; a missing key throws and
                                    // fails the call.
                                    _subscriptions[index] = new Subscription()
                                    {
                                        NotificationType = notificationType,
                                        SubscriptionType = subscriptionType,
                                        SubscriptionValue = subscription["SubscriptionValue"].ToString()
                                    };
                                    index++;
                                }
                            }

                            ControllerServiceClient client = GetControllerClient();

                            var sendNotificationRequest = new SendNotificationRequest
                            {
                                MessageId = Guid.NewGuid(),
                                EngineVersion = macroService["EngineVersion"],
                                BundleVersion = macroService["ProductVersion"],
                                ChannelType = ChannelType.Kiosk,
                                KioskId = int.Parse(storeNumber),
                                MessageDateTimeUtc = DateTime.UtcNow,
                                Subscriptions = _subscriptions,
                                CustomerEmail = email
                            };

                            // The same JSON round trip as PlaceOrder, so only the logged copy is
                            // masked.
                            string requestAsJson = sendNotificationRequest.ToJson();
                            Dictionary<string, object> requestDict = requestAsJson.ToObject<Dictionary<string, object>>();
                            if (requestDict.ContainsKey("CustomerEmail") && requestDict["CustomerEmail"] != null)
                            {
                                // Email keeps its first two and last character, as in PlaceOrder.
                                requestDict["CustomerEmail"] = ObfuscateMessageData(requestDict["CustomerEmail"].ToString(), 'x', 2, 1);
                            }
                            if (requestDict.ContainsKey("CustomerSMSPhone") && requestDict["CustomerSMSPhone"] != null)
                            {
                                // Masked the same way when the serialized request holds a non-null
                                // CustomerSMSPhone.
                                requestDict["CustomerSMSPhone"] = ObfuscateMessageData(requestDict["CustomerSMSPhone"].ToString(), 'x', 2, 1);
                            }
                            LogHelper.Instance.Log(requestDict.ToJson());

                            var sendNotificationResponse = client.SendNotification(sendNotificationRequest);
                            client.Close();

                            // The service's verdict is the whole result of a live notification.
                            result.Success = sendNotificationResponse.Success;

                            LogHelper.Instance.Log(sendNotificationResponse.ToJson());
                        }
                        else
                        {
                            LogHelper.Instance.Log("Simulating call to ITicketServices.SendNotification");

                            // Simulate latency in the comm call
                            Random random = new Random();
                            // Same 1 to 4 second simulated delay as GetEmailByCard.
                            int delaySeconds = random.Next(1, 5);
                            AutoResetEvent ev = new AutoResetEvent(false);
                            ev.WaitOne(delaySeconds * 1000);

                            // Check if we are running in a scenario to always return a server busy response, used for testing retries
                            if (ServerBusySendNotification == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitAbsolute
                                };
                                instruction.Parameters["wait_time"] = new TimeSpan(0, 0, 15, 0);
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Server Busy";
                            }
                            // If comm failure
                            else if (CommFailureSendNotification == true)
                            {
                                result.Success = false;
                                RemoteServiceProviderInstruction instruction = new RemoteServiceProviderInstruction()
                                {
                                    Type = InstructionType.WaitForSuccessfulPing
                                };
                                result.InnerInstructions.Add(instruction);
                                result.Properties["response"] = "Communications Failure";
                            }
                            else
                            {
                                // Reached only when both failure switches are off.
                                result.Success = true;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the log records the exception; no Errors entry is added.
                        LogHelper.Instance.Log("An unhandled exception was raised in TicketServicesProxy.SendNotification.", ex);
                        result.Success = false;
                    }
                    finally
                    {
                        try
                        {
                            result.ExecutionTime = timer.Elapsed;

                            // Put the callback on the callback queue.
                            var backCall = ServiceLocator.Instance.GetService<ICallbackService>();

                            backCall.EnqueueCallback(new RemoteServiceCallbackEntry
                            {
                                Callback = callback,
                                Result = result,
                                Message = "Invoking completeCallback from TicketServicesProxy.SendNotification."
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

        #endregion

        /// <summary>
        /// Reports whether no work item is between its increment and decrement of m_working.
        /// </summary>
        public bool CanSwitch()
        {
            // A call can start right after this read, so a true answer holds only for the moment
            // it was taken.
            return m_working == 0;
        }

        public void Reset()
        {
        }


        #endregion
        #region Configuration-related Properties

        /// <summary>
        /// Stored under the Ticket Services section of the machine settings store, falling back to
        /// DefaultTicketServicesTimeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<int>(@"Remote Services\Ticket Services", "TicketServicesTimeout", DefaultTicketServicesTimeout);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<int>(@"Remote Services\Ticket Services", "TicketServicesTimeout", value);
            }
        }

        /// <summary>
        /// Read from the configuration service on every access, so a changed setting applies to the
        /// next call; GetControllerClient reads it twice per client.
        /// </summary>
        public string Url
        {
            get
            {
                // Access a reference to the ConfigurationData instance from the configuration service
                ConfigurationData data = null;

                // Access the Engine's configuration service
                IConfigurationService service = ServiceLocator.Instance.GetService<IConfigurationService>();

                // Access the configuration setting(s)
                bool success = service.TryGetConfigurationData("system", "general", "TicketServicesURL", out data);

                // The configured text is returned as is, with no check of its scheme or form.
                if (success)
                {
                    return data.Value;
                }
                else
                {
                    // Returns null after logging error T001; a live call then throws while
                    // building its client, inside the worker's try, and reports a failed result.
                    LogHelper.Instance.LogError("T001", "Failed to get URL.");
                    return null;
                }
            }
        }
        #endregion
        #region PlaceOrder Proxy Testing Settings

        /// <summary>
        /// PlaceOrder's switches each read or write one key under "Remote Services\Ticket
        /// Services", fetching the settings store on every access, so the worker sees the value
        /// current when it runs.
        /// </summary>
        public bool LiveCallPlaceOrder
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallPlaceOrder", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallPlaceOrder", value);
            }
        }

        /// <summary>
        /// Checked first among the simulated PlaceOrder outcomes; default false.
        /// </summary>
        public bool ServerBusyPlaceOrder
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyPlaceOrder", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyPlaceOrder", value);
            }
        }

        /// <summary>
        /// Checked only when the busy switch is off; default false.
        /// </summary>
        public bool CommFailurePlaceOrder
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailurePlaceOrder", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailurePlaceOrder", value);
            }
        }

        /// <summary>
        /// When set and the two switches above are off, the simulated PlaceOrder holds its thread
        /// 20 seconds before reporting Timeout.
        /// </summary>
        public bool ServerTimeoutPlaceOrder
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerTimeoutPlaceOrder", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerTimeoutPlaceOrder", value);
            }
        }

        /// <summary>
        /// Reported as order_id by every simulated PlaceOrder outcome, success or failure.
        /// </summary>
        public int PlaceOrderOrderId
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<int>(@"Remote Services\Ticket Services", "PlaceOrderOrderId", 1);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<int>(@"Remote Services\Ticket Services", "PlaceOrderOrderId", value);
            }
        }

        /// <summary>
        /// Success by default; any other stored value fails simulated orders with its name as
        /// response.
        /// </summary>
        public TicketsResponseCode PlaceOrderResponseCode
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<TicketsResponseCode>(@"Remote Services\Ticket Services", "PlaceOrderResponseCode", TicketsResponseCode.Success);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<TicketsResponseCode>(@"Remote Services\Ticket Services", "PlaceOrderResponseCode", value);
            }
        }

        #endregion
        #region GetTickets Proxy Testing Settings

        /// <summary>
        /// GetTickets' switches, in the same store section; live calls by default.
        /// </summary>
        public bool LiveCallGetTickets
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallGetTickets", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallGetTickets", value);
            }
        }

        /// <summary>
        /// Checked first among the simulated GetTickets outcomes; default false.
        /// </summary>
        public bool ServerBusyGetTickets
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyGetTickets", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyGetTickets", value);
            }
        }

        /// <summary>
        /// Checked only when the busy switch is off; default false.
        /// </summary>
        public bool CommFailureGetTickets
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailureGetTickets", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailureGetTickets", value);
            }
        }

        /// <summary>
        /// When set and the two switches above are off, the simulated GetTickets holds its thread
        /// 20 seconds before reporting Timeout.
        /// </summary>
        public bool ServerTimeoutGetTickets
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerTimeoutGetTickets", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerTimeoutGetTickets", value);
            }
        }

        /// <summary>
        /// Success by default; the simulated GetTickets returns groups only when this is Success.
        /// </summary>
        public TicketsResponseCode GetTicketsResponseCode
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<TicketsResponseCode>(@"Remote Services\Ticket Services", "GetTicketsResponseCode", TicketsResponseCode.Success);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<TicketsResponseCode>(@"Remote Services\Ticket Services", "GetTicketsResponseCode", value);
            }
        }

        /// <summary>
        /// Stored as a JSON list of id strings under SelectedTicketGroupIds; it filters which mock
        /// groups the simulated GetTickets returns.
        /// </summary>
        public List<string> SelectedTicketGroupIds
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Get the saved value.
                List<string> selectedTicketGroupIds = new List<string>();
                try
                {
                    // GetValue is called here without a default; any failure to read or
                    // deserialize is swallowed, and the empty-list case below takes over.
                    selectedTicketGroupIds = new JavaScriptSerializer().Deserialize<List<string>>(ms.GetValue<string>(@"Remote Services\Ticket Services", "SelectedTicketGroupIds"));
                }
                catch (Exception)
                {

                }

                // A null or empty list is written back as an empty JSON list, so the key exists
                // after the first read; a stored empty list is rewritten on every read.
                if (selectedTicketGroupIds == null || selectedTicketGroupIds.Count == 0)
                {
                    selectedTicketGroupIds = new List<string>();
                    this.SelectedTicketGroupIds = selectedTicketGroupIds;
                }

                return selectedTicketGroupIds;
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Store the value.
                ms.SetValue<string>(@"Remote Services\Ticket Services", "SelectedTicketGroupIds", value.ToJson());
            }
        }

        // Mock ticket groups kept in the machine settings store; default groups are generated
        // and stored when none are saved.
        public List<TicketGroup> MockTicketGroups
        {
            // Default groups are stored on the first read, so their random LockGuids stay the same
            // across later reads until the stored value is replaced.
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Get the saved value.
                List<TicketGroup> ticketGroups = new List<TicketGroup>();
                try
                {
                    // Kept under the key TicketGroups, apart from the selection list.
                    ticketGroups = new JavaScriptSerializer().Deserialize<List<TicketGroup>>(ms.GetValue<string>(@"Remote Services\Ticket Services", "TicketGroups"));
                }
                catch (Exception)
                {

                }

                if (ticketGroups == null || ticketGroups.Count == 0)
                {
                    ticketGroups = GenerateDefaultMockTicketGroups();
                    this.MockTicketGroups = ticketGroups;
                }

                return ticketGroups;
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Store the value.
                ms.SetValue<string>(@"Remote Services\Ticket Services", "TicketGroups", value.ToJson());
            }
        }

        /// <summary>
        /// A new array on every read, so changes to a returned element do not carry over to the
        /// next read.
        /// </summary>
        public DeliveryMethod[] MockDeliveryMethods
        {
            get
            {
                return CreateDeliveryMethods();
            }
        }

        /// <summary>
        /// Two methods with ids 1 and 2; GenerateDefaultMockTicketGroups gives each default group
        /// the method at its own index.
        /// </summary>
        private DeliveryMethod[] CreateDeliveryMethods()
        {
            return new List<DeliveryMethod>()
                {
                    new DeliveryMethod()
                        {
                        DeliveryMethodId = 1,
                        DeliveryMethodDisplayName = "WILL CALL", 
                        DeliveryMethodDescription = "I’d like to pick them up at the box office on the day of the event."
                    },
                     new DeliveryMethod
                    {
                        DeliveryMethodId = 2,
                        DeliveryMethodDisplayName = "EMAIL",
                        DeliveryMethodDescription = "I’d like to get them in an email and print them at home."
                    }
                }.ToArray();
        }

        // Generate the default mock TicketGroup data. Uses the MockDeliveryMethods property above.
        // Each group has one price code with price 50, fee 1 and fee tax 0.1
        private List<TicketGroup> GenerateDefaultMockTicketGroups()
        {
            List<TicketGroup> ticketGroups = new List<TicketGroup>();

            // Two groups; group i + 1 takes MockDeliveryMethods[i], so raising the count above the
            // two methods would throw IndexOutOfRangeException. Example: i = 1 gives TicketGroupId
            // 2, Level, Row and Section "2", SuggestionTypeId 2 and the EMAIL method.
            for (int i = 0; i < 2; i++)
            {
                // LockDuration is 5 for every default group, and each gets its own new LockGuid.
                TicketGroup ticketGroup = new TicketGroup()
                {
                    TicketGroupId = i + 1,
                    LockDuration = 5,
                    LockGuid = Guid.NewGuid(),
                    Zone = "A",
                    Level = (i + 1).ToString(),
                    Row = (i + 1).ToString(),
                    Section = (i + 1).ToString(),
                    SuggestionTypeId = i + 1,
                    SuggestionTypeDisplayName = "Suggestion Type " + (i + 1)
                };

                // A TG will have a collection of PC objects
                List<PriceCodeResponse> priceCodes = new List<PriceCodeResponse>();
                // Runs once, so each group has a single price code with id 0 and quantity 2, with
                // PricePerTicketTax 0.
                for (int j = 0; j < 1; j++)
                {
                    // A PC will have a collection of TaxItem objects.
                    List<TaxItem> taxItems = new List<TaxItem>();
                    // The one tax item is type 1 with amount 0.1, so the simulated
                    // OrderTaxCollection holds one entry keyed "1".
                    taxItems.Add(new TaxItem
                        {
                            TaxTypeId = 1,
                            TaxAmt = (decimal)0.1,
                        });

                    priceCodes.Add(new PriceCodeResponse()
                    {
                        PriceCodeId = 0,
                        PricePerTicket = 50,
                        PricePerTicketTax = 0,
                        FeePerTicket = 1,
                        FeePerTicketTax = (decimal)0.1,
                        Quantity = 2,
                        TaxCollection = taxItems.ToArray()
                    });
                }
                ticketGroup.PriceCodes = priceCodes.ToArray();

                List<DeliveryMethod> deliveryMethods = new List<DeliveryMethod>();
                // MockDeliveryMethods builds a new array on each pass of the loop.
                deliveryMethods.Add(MockDeliveryMethods[i]);
                ticketGroup.DeliveryMethods = deliveryMethods.ToArray();


                ticketGroups.Add(ticketGroup);
            }

            return ticketGroups;
        }

        #endregion
        #region GetEmailByCard Proxy Testing Settings

        /// <summary>
        /// GetEmailByCard's switches, in the same store section; live calls by default.
        /// </summary>
        public bool LiveCallGetEmailByCardID
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallGetEmailByCardID", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallGetEmailByCardID", value);
            }
        }

        /// <summary>
        /// Returned as the email by every successful simulated lookup; empty by default.
        /// </summary>
        public string GetEmailByCardReturnValue
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<string>(@"Remote Services\Ticket Services", "GetEmailByCardReturnValue", "");
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<string>(@"Remote Services\Ticket Services", "GetEmailByCardReturnValue", value);
            }
        }

        /// <summary>
        /// Checked first among the simulated lookup outcomes; default false.
        /// </summary>
        public bool ServerBusyGetEmailByCardID
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyGetEmailByCardID", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyGetEmailByCardID", value);
            }
        }

        /// <summary>
        /// Checked only when the busy switch is off; default false.
        /// </summary>
        public bool CommFailureGetEmailByCardID
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailureGetEmailByCardID", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailureGetEmailByCardID", value);
            }
        }

        #endregion
        #region SendNotification Proxy Testing Settings

        /// <summary>
        /// SendNotification's switches; live calls by default, with both failure switches
        /// defaulting to false.
        /// </summary>
        public bool LiveCallSendNotification
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallSendNotification", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallSendNotification", value);
            }
        }

        public bool ServerBusySendNotification
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusySendNotification", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusySendNotification", value);
            }
        }

        public bool CommFailureSendNotification
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailureSendNotification", false);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailureSendNotification", value);
            }
        }

        #endregion
        #region UpdateTicketLock Proxy Testing Settings

        /// <summary>
        /// UpdateTicketLock's switches; live calls by default.
        /// </summary>
        public bool LiveCallUpdateTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallUpdateTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallUpdateTicketLock", value);
            }
        }

        public bool CommFailureUpdateTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Default is true, unlike the PlaceOrder and GetTickets failure switches.
                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailureUpdateTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailureUpdateTicketLock", value);
            }
        }

        public bool ServerBusyUpdateTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Default is true and is checked before the communication-failure switch, so it
                // decides an unconfigured simulation.
                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyUpdateTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyUpdateTicketLock", value);
            }
        }

        #endregion
        #region ReleaseTicketLock Proxy Testing Settings

        /// <summary>
        /// ReleaseTicketLock's switches; live calls by default.
        /// </summary>
        public bool LiveCallReleaseTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "LiveCallReleaseTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "LiveCallReleaseTicketLock", value);
            }
        }

        public bool CommFailureReleaseTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Default is true, as for UpdateTicketLock.
                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "CommFailureReleaseTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "CommFailureReleaseTicketLock", value);
            }
        }

        public bool ServerBusyReleaseTicketLock
        {
            get
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                // Default is true and is checked first, so an unconfigured simulated release
                // reports busy.
                return ms.GetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyReleaseTicketLock", true);
            }
            set
            {
                // Access the machine settings store.
                IMachineSettingsStore ms = ServiceLocator.Instance.GetService<IMachineSettingsStore>();

                ms.SetValue<bool>(@"Remote Services\Ticket Services", "ServerBusyReleaseTicketLock", value);
            }
        }

        #endregion
        #region Private Helper Functions

        /// <summary>
        /// Copies a SecureString into a managed string through an unmanaged BSTR, which is zeroed
        /// and freed in finally. Any failure, including a null value, yields an empty string, so
        /// PlaceOrder then sends an empty Track2 rather than failing.
        /// </summary>
        private string ExtractFromSecure(System.Security.SecureString value)
        {
            // Starts at IntPtr.Zero so the finally block can tell whether a BSTR was ever
            // allocated.
            IntPtr bstr = IntPtr.Zero;
            try
            {
                bstr = Marshal.SecureStringToBSTR(value);
                // The returned string is an ordinary managed copy; only the unmanaged buffer is
                // wiped.
                return Marshal.PtrToStringBSTR(bstr);
            }
            catch
            {
                return string.Empty;
            }
            finally
            {
                // bstr stays IntPtr.Zero if the conversion threw, and then nothing is freed.
                if (bstr != IntPtr.Zero)
                    Marshal.ZeroFreeBSTR(bstr);
            }
        }

        // This function takes a string and replaces it with the characters passed in. This is used to obfuscate credit card data and other personal data in logs.
        // newChar is the desired character to use to mask the data
        // leading is the number of first characters to keep intact
        // trailing is the number of last characters to keep intact
        private string ObfuscateMessageData(string msgText, char newChar, int leading, int trailing)
        {
            // Handle boundary cases - problems could arise on very short strings and specifying too many characters to cover
            if (leading + trailing > msgText.Length)
            {
                // When the kept ends would overlap or exceed the text, the whole string is masked
                // instead. Example: "ab" with leading 2 and trailing 1 needs 3 characters, so it
                // becomes "xx".
                leading = 0;
                trailing = 0;
            }

            // Determine what characters we want to save
            string keepLeading = leading > 0 ? msgText.Substring(0, leading) : string.Empty;
            // Callers check for null before calling, because msgText.Length would throw on null;
            // Substring from Length - trailing keeps the last trailing characters.
            string keepTrailing = trailing > 0 ? msgText.Substring(msgText.Length - trailing, trailing) : string.Empty;
            // The middle is rebuilt from newChar, so the output length always equals the input
            // length. Example: "abcdefgh" with 'x', 2 and 1 gives "ab" + "xxxxx" + "h", that is
            // "abxxxxxh".
            string replaceCenter = new String(newChar, msgText.Length - (leading + trailing));
            return keepLeading + replaceCenter + keepTrailing;
        }

        private ControllerServiceClient GetControllerClient()
        {
            // "basicHttpEndpoint" selects the endpoint configuration by name, while the address
            // comes from Url. A new client is built for every call, which closes it once answered.
            ControllerServiceClient transientClient = new ControllerServiceClient("basicHttpEndpoint", Url);
            // A new BasicHttpBinding replaces whatever binding the named endpoint configuration
            // had, so only the security mode set here and the binding's defaults apply.
            BasicHttpBinding binding = new BasicHttpBinding();
            // IndexOf is case-sensitive, so only a lower-case "https:" anywhere in the URL turns
            // on transport security; an upper-case scheme falls to the None mode.
            if (Url.IndexOf("https:") != -1)
            {
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
            }
            else
            {
                binding.Security.Mode = BasicHttpSecurityMode.None;
            }
            // The binding is assigned before any call is made on the client.
            transientClient.Endpoint.Binding = binding;
            return transientClient;
        }

        #endregion
    }
}
