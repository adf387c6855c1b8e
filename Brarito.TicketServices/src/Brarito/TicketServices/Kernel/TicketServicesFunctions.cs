/*
 * Exposes ticket operations to Lua scripts as kernel functions. Each function looks up the ticket
 * service and the callback service, wraps the optional Lua callback, turns Lua tables into plain
 * .NET lists and dictionaries, and forwards the call. The ticket service never runs the Lua
 * function itself: the wrapper queues a ResultCallbackEntry holding the function and the result
 * converted to a Lua table, and the callback service runs it later. The three conversion helpers
 * are shared by these functions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.TicketServices.Proxy.ComponentModel;
using Brarito.KioskServices.Kernel;

namespace Brarito.TicketServices.Kernel
{
    #region Kernel Functions

    internal static class TicketServicesFunctions
    {
        [KernelFunction(Name = "kernel.ticketsvcs_gettickets")]
        internal static void GetTickets(string storeNumber, string productionId, LuaTable priceCodeQtyTable, LuaTable lockGuidsToRelease, LuaFunction callback)
        {
            // Both services must be registered. If either is missing, the call ends silently
            // before any table is read, so Lua gets neither a callback nor an error.
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;


            // With no Lua callback the wrapper stays null and the ticket service receives a null
            // callback.
            if (callback != null)
            {
                // The wrapper only enqueues. The Lua function runs when the callback service
                // processes its queue, and it gets the result as its single argument. Here the
                // result is converted with AsTableExtended, while the lock, email and notification
                // functions use AsTable.
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTableExtended() }
                    }));
            }

            // Both tables must hold rows that are themselves tables, and each row becomes a
            // string-to-string dictionary.
            var paramList = LuaTableToListStrings(priceCodeQtyTable);
            var releaseList = LuaTableToListStrings(lockGuidsToRelease);

            ticketService.GetTickets(storeNumber, productionId, paramList, releaseList, cbWrapper);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_placeorder")]
        internal static void PlaceOrder(string storeNumber, string sessionId, LuaTable customer, LuaTable orderHeader, LuaTable orderItems, LuaTable unlockTickets, LuaTable promotions, LuaFunction callback)
        {
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;

            if (callback != null)
            {
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTableExtended() }
                    }));
            }

            // Customer and header become flat string dictionaries that drop non-string entries,
            // while items and tickets to unlock keep their nesting.
            var customerDictionary = LuaTableToDictionaryStringString(customer);
            var orderDictionary = LuaTableToDictionaryStringString(orderHeader);
            var orderItemsList = LuaTableToListObjects(orderItems);
            var unlockTicketsList = LuaTableToListObjects(unlockTickets);
            List<int> promotionsList = new List<int>();
            // Table keys are ignored, and each value is read through its text form, which must
            // parse as an Int32 or Int32.Parse throws out of PlaceOrder. For example,
            // {[1]=12,[2]=40} gives [12, 40].
            foreach (object key in promotions.Keys)
            {
                promotionsList.Add(Int32.Parse(promotions[key].ToString()));
            }

            ticketService.PlaceOrder(storeNumber, sessionId, customerDictionary, orderDictionary, orderItemsList, unlockTicketsList, promotionsList.ToArray(), cbWrapper);
        }

        /// <summary>
        /// Turns a table of rows into a list with one dictionary per row, converting every key and
        /// value with ToString, so {{code="A", qty=2}} becomes [{"code":"A","qty":"2"}]. Outer keys
        /// are dropped, and only the order that Keys yields is kept. Every row must be a LuaTable.
        /// </summary>
        internal static List<object> LuaTableToListStrings(LuaTable table)
        {
            List<object> returnTable = new List<object>();
            foreach (object key in table.Keys)
            {
                LuaTable rowItem = table[key] as LuaTable;
                Dictionary<string, string> tableRow = new Dictionary<string, string>();
                foreach (object keyValue in rowItem.Keys)
                {
                    tableRow.Add(keyValue.ToString(), rowItem[keyValue].ToString());
                }
                returnTable.Add(tableRow);
            }
            return returnTable;
        }
        /// <summary>
        /// Works like LuaTableToListStrings, but values keep their type. A value that is itself a
        /// table is converted recursively and read as a list of row tables, so {{id=5,
        /// seats={{row="A"}}}} becomes [{"id":5,"seats":[{"row":"A"}]}].
        /// </summary>
        internal static List<object> LuaTableToListObjects(LuaTable table)
        {
            List<object> returnTable = new List<object>();
            foreach (object key in table.Keys)
            {
                LuaTable rowItem = table[key] as LuaTable;
                Dictionary<string, object> tableRow = new Dictionary<string, object>();
                foreach (object keyValue in rowItem.Keys)
                {
                    LuaTable luaTableValue = rowItem[keyValue] as LuaTable;
                    if (luaTableValue == null)
                    {
                        tableRow.Add(keyValue.ToString(), rowItem[keyValue]);
                    }
                    else
                    {
                        tableRow.Add(keyValue.ToString(), LuaTableToListObjects(luaTableValue));
                    }
                }
                returnTable.Add(tableRow);
            }
            return returnTable;
        }
        /// <summary>
        /// Keeps only entries whose key and value are both non-empty strings and skips numbers,
        /// nested tables and anything else. For example, {name="A", zip=12345} gives only
        /// {"name":"A"}.
        /// </summary>
        internal static Dictionary<string, string> LuaTableToDictionaryStringString(LuaTable table)
        {
            Dictionary<string, string> returnDictionary = new Dictionary<string, string>();
            foreach (object key in table.Keys)
            {
                string stringKey = key as string ?? string.Empty;
                string stringBody = table[key] as string ?? string.Empty;
                if (stringKey != string.Empty && stringBody != string.Empty)
                {
                    returnDictionary.Add(stringKey, stringBody);                    
                }
            }
            return returnDictionary;
        }

        [KernelFunction(Name = "kernel.ticketsvcs_updateticketlock")]
        internal static void UpdateTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, LuaFunction callback)
        {
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;

            if (callback != null)
            {
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTable() }
                    }));
            }

            // All four arguments are forwarded as given, with no check here.
            ticketService.UpdateTicketLock(storeNumber, ticketGroupId, lockGuid, quantity, cbWrapper);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_releaseticketlock")]
        internal static void ReleaseTicketLock(string storeNumber, int ticketGroupId, string lockGuid, int quantity, LuaFunction callback)
        {
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;

            if (callback != null)
            {
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTable() }
                    }));
            }

            // Same shape as UpdateTicketLock; only the service call differs.
            ticketService.ReleaseTicketLock(storeNumber, ticketGroupId, lockGuid, quantity, cbWrapper);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_getemailbycard")]
        internal static void GetEmailByCard(string storeNumber, LuaFunction callback)
        {
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;

            if (callback != null)
            {
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTable() }
                    }));
            }

            // Only the store number is sent, and the result reaches Lua through the queued
            // callback.
            ticketService.GetEmailByCard(storeNumber, cbWrapper);
        }

        [KernelFunction(Name = "kernel.ticketsvcs_sendnotification")]
        internal static void EmailEvent(string storeNumber, LuaTable subscriptionTable, string email, LuaFunction callback)
        {
            var ticketService = ServiceLocator.Instance.GetService<ITicketServices>();
            if (ticketService == null) return;

            var callbackService = ServiceLocator.Instance.GetService<ICallbackService>();
            if (callbackService == null) return;

            RemoteServiceCallback cbWrapper = null;

            if (callback != null)
            {
                cbWrapper = (r =>
                    callbackService.EnqueueCallback(new ResultCallbackEntry()
                    {
                        Function = callback,
                        Parameters = new LuaTable[] { r.AsTable() }
                    }));
            }

            // Subscription rows are flattened to string dictionaries in the same way as the ticket
            // requests in GetTickets, so each row must be a table.
            var paramList = LuaTableToListStrings(subscriptionTable);

            ticketService.SendNotification(storeNumber, paramList, email, cbWrapper);
        }
    }

    #endregion
}
