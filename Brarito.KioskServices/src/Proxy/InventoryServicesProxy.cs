/*
 * Forwards kiosk inventory events to a remote service, with each call running on a thread-pool
 * work item. Return, BackwardsDiscReturn and Snapshot put messages on a queue service.
 * SnapshotImmediate, GetRentalCount, MarkAsUnplayable, UpdateFraudStatus and FmaDiscAction instead
 * call KioskServicesProxy.ExecuteMessage directly and read fields such as Success from the reply
 * dictionary. Each of these eight methods raises the shared m_working counter before queuing its
 * work and lowers it in an innermost finally, after its result has been handed to
 * ICallbackService. CanSwitch reads that counter, so it reports true only when no such work is
 * outstanding. The settings properties at the end read and write the machine settings store on
 * every access instead of caching values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Instances come only from the Instance property. All state shared between calls is the
    /// m_working counter, which every worker thread updates through Interlocked.
    /// </summary>
    internal class InventoryServicesProxy : ComponentModel.IInventoryServices
    {
        /// <summary>
        /// Count of pool-thread work items that have been queued but not yet reached the final
        /// decrement.
        /// </summary>
        private int m_working = 0;

        // Singleton Access to API
        public static InventoryServicesProxy Instance { get { return Singleton<InventoryServicesProxy>.Instance; } }
        #region Public Property
        #endregion Public Property

        #region Public Method
        /// <summary>
        /// Takes one snapshot of the in-flight counter, so the answer can be stale. A Return or
        /// other call made just after this read raises the count again, and the caller gets no lock
        /// that holds it at zero.
        /// </summary>
        public bool CanSwitch()
        {
          int remaining = m_working;

          return (0 == remaining) ? true : false;
        }

        public void Reset()
        {
        }

        public void Deactivate()
        {
          
        }
        
        /// <summary>
        /// Builds a Return message and adds it to the queue service instead of calling the remote
        /// side directly. The caller gets only the queue outcome, never a server reply, through the
        /// callback.
        /// </summary>
        public void Return(string storeNumber, ComponentModel.ReturnType returnType, string barcode, int deck, int slot, string returnTime, ComponentModel.RemoteServiceCallback callback)
        {
          // The in-flight count goes up before the work is queued. Every path of the worker then
          // reaches the matching decrement in the inner finally, so CanSwitch sees zero only
          // after the callback is queued.
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
              // This stays null until Enqueue returns or the catch fills it. A null list here
              // means the callback reports plain success.
              Brarito.KioskEngine.ComponentModel.ErrorList errors = null;
              try
              {
            
                  try
                  {
                    LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.Return, URL: {0}", KioskServicesProxy.Instance.Url);
                      // The unique id for this message
                      Guid id = Guid.NewGuid();

                      // Guaranteed Queue
                      IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                      IQueueService queue = ServiceLocator.Instance.GetService<IQueueService>();
                      
                      DateTime parsedReturnTime;
                      // With AssumeLocal, a string that carries no zone is read as local time. An
                      // unparsable or null returnTime is logged and replaced by the current time,
                      // so a bad time never fails this call.
                      if (!DateTime.TryParse(returnTime, null, System.Globalization.DateTimeStyles.AssumeLocal, out parsedReturnTime))
                      {
                        LogHelper.Instance.Log("Invalid date time passed to Return : {0}.", returnTime);
                        parsedReturnTime = DateTime.Now;
                      }

                      // If this throws (for example, a non-numeric storeNumber in int.Parse),
                      // the catch puts the exception in errors and the callback reports failure.
                      errors = queue.Enqueue((byte)Brarito.KioskEngine.ComponentModel.TaskAction.Payload, "Return", new
                      {
                          MessageType = "Return",
                          MessageId = id,
                          StoreNumber = int.Parse(storeNumber),
                          EngineVersion = macro["EngineVersion"],
                          ProductVersion = macro["ProductVersion"],
                          Time = parsedReturnTime,
                          ReturnType = returnType,
                          Barcode = barcode,
                          Deck = deck,
                          Slot = slot
                      });

                }
                catch (Exception e)
                {
                    LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.Return.", e);
                    // A failure anywhere above, including in service lookup or message building,
                    // is turned into one Error entry with an empty code and the exception text.
                    // That entry is what makes the callback carry failure.
                    errors = new ErrorList { Error.NewError("", e.Message, e) };
                }
                }
                finally
                {
                  // Always callback                  
                  try
                  {
                      // If either the callback or the callback service is null, nothing is posted.
                      // The decrement below still runs, so the counter stays balanced.
                      ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                    if (null != callback && null != cbs)
                    {
                        // The result starts as successful and becomes false only when errors
                        // holds an entry that ContainsError treats as an error.
                        RemoteServiceResult result = new RemoteServiceResult() { Success = true };

                      if (null != errors)
                      {
                          result.Errors.AddRange(errors);
                          result.Success = !result.Errors.ContainsError();
                      }

                        cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                        {
                            Callback = callback,
                            Result = result,
                            Message = "Invoking callback from InventoryServicesProxy.Return."
                        });
                    }

                  }
                  finally
                  {
                        // Kept in its own finally so that a throw from GetService or
                        // EnqueueCallback still lowers the count. Without it, CanSwitch would
                        // report false for good.
                        Interlocked.Decrement(ref m_working);
                  }
                    
                }

              
          });
        }
          /// <summary>
          /// Sends the same Return message type, with the same fields as Return, through the same
          /// queue and callback path. It differs in how it treats the time: the string must parse
          /// or the whole call fails, with no fallback to the current time.
          /// </summary>
          public void BackwardsDiscReturn(string storeNumber, ComponentModel.ReturnType returnType, string barcode, int deck, int slot, string returnTime, ComponentModel.RemoteServiceCallback callback)
          {
              Interlocked.Increment(ref m_working);
              System.Threading.ThreadPool.QueueUserWorkItem((o) =>
              {
                  // As in Return, a null list here after the try means success is reported.
                  Brarito.KioskEngine.ComponentModel.ErrorList errors = null;                  
                  try
                  {

                      try
                      {
                          LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.BackwardsDiscReturn, URL: {0}", KioskServicesProxy.Instance.Url);

                          // Guaranteed Queue
                          IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                          IQueueService queue = ServiceLocator.Instance.GetService<IQueueService>();
                          // If returnTime cannot be parsed, DateTime.Parse throws before Enqueue
                          // runs, so nothing is queued. The catch puts the exception in errors,
                          // and the callback reports failure.
                          errors = queue.Enqueue((byte)Brarito.KioskEngine.ComponentModel.TaskAction.Payload, "Return", new
                            {
                                MessageType = "Return",
                                MessageId = Guid.NewGuid(),
                                StoreNumber = int.Parse(storeNumber),
                                EngineVersion = macro["EngineVersion"],
                                ProductVersion = macro["ProductVersion"],
                                Time = DateTime.Parse( returnTime ),
                                ReturnType = returnType,
                                Barcode = barcode,
                                Deck = deck,
                                Slot = slot
                            });

                      }
                      catch (Exception e)
                      {
                          LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.BackwardsDiscReturn.", e);
                          errors = new ErrorList { Error.NewError("", e.Message, e) };
                      }
                  }
                      finally
                      {
                          // Always callback
                          try
                          {
                              ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                              // No callback is posted when callback or the callback service is
                              // null. The counter is still decremented in the finally below.
                              if (null != callback && null != cbs)
                              {
                                  RemoteServiceResult result = new RemoteServiceResult() { Success = true };

                                  if (null != errors)
                                  {
                                      result.Errors.AddRange(errors);
                                      result.Success = !result.Errors.ContainsError();
                                  }

                                  cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                                  {
                                      Callback = callback,
                                      Result = result,
                                      Message = "Invoking callback from InventoryServicesProxy.BackwardsDiscReturn."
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
        /// Queues a SoftSync message listing the given inventory items, using EnqueueOnlyOne rather
        /// than Enqueue. On top of the queue errors, it reports the queue id and the message id to
        /// the callback.
        /// </summary>
        public void Snapshot(string storeNumber, ReadOnlyCollection<ComponentModel.IInventoryItem> items, ComponentModel.RemoteServiceCallback callback)
        {
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
            ErrorList errors = null;
            // Created before the try, so the finally can report this id even when building or
            // queuing the message throws.
            Guid messageId = Guid.NewGuid();
            // Stays 0 unless the queue reports an id. The callback then gets the string "0".
            int qid = 0;            
            try
            {
                LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.SoftSync, URL: {0}", KioskServicesProxy.Instance.Url);

                // Guaranteed Queue
                IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                // new List copies the items into a list of their own, so later changes behind the
                // read-only view do not alter the queued message. A null items throws here, and
                // the catch reports it.
                object message = new
                {
                  MessageType = "SoftSync",
                  MessageId = messageId,
                  StoreNumber = int.Parse(storeNumber),
                  EngineVersion = macro["EngineVersion"],
                  ProductVersion = macro["ProductVersion"],
                  Items = new List<ComponentModel.IInventoryItem>(items)
                };

                IQueueService queue = ServiceLocator.Instance.GetService<IQueueService>();
                // The returned list is used both for errors and as a carrier for the queue id. Its
                // entries are later passed to ContainsError to decide success.
                errors = queue.EnqueueOnlyOne((byte)TaskAction.Payload, "SoftSync", message);
                // The queue id arrives as an Error whose Code is "QID" and whose Description holds
                // the number. For example, a Description of "17" gives qid 17. A non-numeric
                // Description makes Convert.ToInt32 throw, and the catch then replaces errors
                // while qid stays 0.
                Error qidError = errors.Find((Error err) => { return (err.Code == "QID"); });
                if (null != qidError)
                    qid = Convert.ToInt32(qidError.Description);
            }
            catch (Exception ex)
            {
              LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.SoftSync.", ex);
              errors = new ErrorList { Error.NewError("", ex.Message, ex) };
            }
            finally
            {
                
              // Always callback
              try
              {
                ICallbackService callbackQueue = ServiceLocator.Instance.GetService<ICallbackService>();
                if (null != callback && null != callbackQueue)
                {
                    RemoteServiceResult result = new RemoteServiceResult() { Success = true };
                  
                  // Both properties are written only inside this branch. If EnqueueOnlyOne
                  // returned null, Find would throw and the catch would fill errors, so this
                  // branch is normally reached.
                  if (null != errors)
                  {
                      result.Errors.AddRange(errors);
                      result.Success = !result.Errors.ContainsError();

                      // If queueing threw, errors holds the exception and the queue id stays 0.
                      result.Properties["softsync_queue_id"] = qid.ToString();
                      result.Properties["message_guid"] = messageId.ToString();
                  }

                    callbackQueue.EnqueueCallback(new RemoteServiceCallbackEntry()
                    {
                        Callback = callback,
                        Result = result,
                        Message = "Invoking callback from InventoryServicesProxy.Snapshot."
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
        /// Sends the same SoftSync payload as Snapshot, but as a live call through ExecuteMessage
        /// with no queue. The callback gets the server's Success flag and the elapsed time.
        /// </summary>
        public void SnapshotImmediate(string storeNumber, ReadOnlyCollection<ComponentModel.IInventoryItem> items, ComponentModel.RemoteServiceCallback callback)
        {
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
              // The timer covers message building, the remote call and the health update. Its
              // Elapsed value is read in the finally, which still runs inside the using block.
              using (ExecutionTimer timer = new ExecutionTimer())
              {
                  Guid messageId = Guid.NewGuid();
                  
                  // Errors is never filled in this method. A failure shows up only through Success
                  // not being set true.
                  RemoteServiceResult remoteResult = new RemoteServiceResult();
                  try
                  {
                      LogHelper.Instance.Log("Live call to remote IInventoryServices.SnapshotImmediate, URL: {0}", KioskServicesProxy.Instance.Url);

                      IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                      object message = new
                      {
                          MessageType = "SoftSync",
                          MessageId = messageId,
                          StoreNumber = int.Parse(storeNumber),
                          EngineVersion = macro["EngineVersion"],
                          ProductVersion = macro["ProductVersion"],
                          Items = new List<ComponentModel.IInventoryItem>(items)
                      };
                      // The reply is a dictionary of named fields. Only "Success" is read here,
                      // after the health proxy has seen the whole reply.
                      IDictionary<string, object> result = KioskServicesProxy.Instance.ExecuteMessage(message);

                      // Runs before Success is read, so the online state is updated even when the
                      // reply reports failure.
                      HealthServicesProxy.Instance.UpdateOnlineStatus(result);

                      // A missing "Success" key gives false. A value that is not a boxed bool
                      // makes the cast throw, and that exception is only logged.
                      remoteResult.Success = result.ContainsKey("Success") ? (bool)result["Success"] : false;                      
                  }
                  catch (Exception e)
                  {
                      // Unlike the queued methods, the exception is logged but not added to the
                      // result. The callback sees no error entry.
                      LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.SnapshotImmediate", e);
                  }
                  finally
                  {
                      try
                      {
                          // Set in the finally, so the time is reported on both the success path
                          // and the failure path.
                          remoteResult.ExecutionTime = timer.Elapsed;
                          ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                          if (null != callback && null != cbs)
                          {
                              cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                              {
                                  Callback = callback,
                                  Result = remoteResult,
                                  Message = "Invoking callback from InventoryServicesProxy.SnapshotImmediate",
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
        /// Asks the server for a rental count when LiveCall is on and the health and store proxies
        /// allow a live call. The callback always gets is_online, rental_count and stand_alone,
        /// even after a failure.
        /// </summary>
        public void GetRentalCount(string storeNumber, ComponentModel.RemoteServiceCallback completeCallback)
        {
          Interlocked.Increment(ref m_working);
          ThreadPool.QueueUserWorkItem((o) =>
          {
            using (ExecutionTimer timer = new ExecutionTimer())
            {
              RemoteServiceResult remoteResult = new RemoteServiceResult();
              // These defaults are what the caller sees when no live call is made or the call
              // throws. For example, an offline kiosk gets is_online false with rental_count 0.
              remoteResult.Properties["is_online"] = true;// sidenote: 10 lines down you see online test. If failed... set this to off!!!
              remoteResult.Properties["rental_count"] = 0;

              try
              {
                // LiveCall is read from the settings store here, so changing the setting takes
                // effect on the next call without a restart.
                if (this.LiveCall)
                {
                  // All three checks must pass for a remote call. Otherwise Success is left
                  // untouched and only is_online is changed.
                  if( HealthServicesProxy.Instance.IsOnline && !HealthServicesProxy.Instance.IsServerBusy && !StoreServicesProxy.Instance.IsStandAlone )
                  { 
                    LogHelper.Instance.Log("Live call to remote IInventoryServices.GetRentalCount, URL: {0}", KioskServicesProxy.Instance.Url);

                    IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                    IDictionary<string, object> result = KioskServicesProxy.Instance.ExecuteMessage( new
                    {
                      MessageType = "RentalCount",
                      MessageId = Guid.NewGuid(),
                      StoreNumber = int.Parse(storeNumber),
                      EngineVersion = macro["EngineVersion"],
                      ProductVersion = macro["ProductVersion"],
                    });
                    // Success is stored before the optional fields are read. A later cast failure
                    // therefore keeps the server's Success while rental_count stays 0.
                    remoteResult.Success = result.ContainsKey("Success") ? (bool)result["Success"] : false;
                    if (result.ContainsKey("ServerName")){ remoteResult.Properties["server_name"] = result["ServerName"];}
                    // Unboxing with (int) needs the stored object to be a boxed int exactly. A
                    // boxed long, for example, throws InvalidCastException, and that exception is
                    // only logged.
                    if (result.ContainsKey("Count")) { remoteResult.Properties["rental_count"] = (int)result["Count"]; }
                  }
                  else
                  {
                    LogHelper.Instance.Log("IsOnline is false or stand alone, not issuing realtime call to IInventoryServices.GetRentalCount.");
                    remoteResult.Properties["is_online"] = false;
                  }
                }
                else
                {
                  // Spoof Result
                  LogHelper.Instance.Log("Simulating call to IInventoryServices.GetRentalCount");
                  // In simulation mode, the caller gets success with is_online true and
                  // rental_count 0.
                  remoteResult.Success = true;
                }
              }
              catch (Exception e)
              {
                LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.GetRentalCount.", e);
              }
              finally
              {
                try
                {
                  // Set in the finally, so the time is reported on every path.
                  remoteResult.ExecutionTime = timer.Elapsed;

                  //report whether this store is standalone
                  remoteResult.Properties["stand_alone"] = StoreServicesProxy.Instance.IsStandAlone;

                  ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                  cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                  {
                    Callback = completeCallback,
                    Result = remoteResult,
                    Message = "Invoking completeCallback from InventoryServicesProxy.GetRentalCount."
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
        /// Builds the item synchronously and returns it. It starts no pool work and does not touch
        /// the in-flight counter. Deck and slot may be null.
        /// </summary>
        public ComponentModel.IInventoryItem CreateInventoryItem(string barcode, int? deck, int? slot, ComponentModel.InventoryItemStatus status)
        {
          return new InventoryItem() { Barcode = barcode, Deck = deck, Slot = slot, Status = status };
        }

        /// <summary>
        /// Sends an UnplayableReturn message as a live ExecuteMessage call, not through the queue.
        /// Unlike the queued Return, returnTime goes out as the raw string without parsing, and no
        /// version fields are added.
        /// </summary>
        public void MarkAsUnplayable(string storeNumber, string barcode, string email, string returnTime, ComponentModel.RemoteServiceCallback completeCallback)
        {
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
            RemoteServiceResult remoteResult = new RemoteServiceResult();
            try
            {
                LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.UnplayableReturn, URL: {0}", KioskServicesProxy.Instance.Url);

                IDictionary<string, object> result = KioskServicesProxy.Instance.ExecuteMessage(new
                {
                  MessageType = "UnplayableReturn",
                  MessageId = Guid.NewGuid(),
                  StoreNumber = int.Parse(storeNumber),
                  Barcode = barcode,
                  Email = email,
                  Time = returnTime
                });

                remoteResult.Success = result.ContainsKey("Success") ? (bool)result["Success"] : false;
                // Set only when the call returns. If ExecuteMessage or the Success cast throws,
                // the callback result has no is_unplayable property at all.
                remoteResult.Properties["is_unplayable"] = result.ContainsKey("IsUnplayable") ? (bool)result["IsUnplayable"] : false;
              }
              catch (Exception e)
              {
                LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.UnplayableReturn.", e);
              }
              finally
              {
                try
                {
                  ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                  cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                  {
                    Callback = completeCallback,
                    Result = remoteResult,
                    Message = "Invoking completeCallback from InventoryServicesProxy.UnplayableReturn."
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
        /// Sends a DiscFraud message as a live call. isFraud must be text that bool.Parse accepts,
        /// such as "True" or "false" in any letter case. Anything else throws, and the exception is
        /// only logged.
        /// </summary>
        public void UpdateFraudStatus(string storeNumber, string barcode, string isFraud, string readTime, ComponentModel.RemoteServiceCallback completeCallback)
        {
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
            RemoteServiceResult remoteResult = new RemoteServiceResult();
            try
            {
                LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.UpdateFraudStatus, URL: {0}", KioskServicesProxy.Instance.Url);

                // Parse time
                DateTime parsedReadTime;
                // Only a fourteen-digit year, month, day, hour, minute, second string parses, read
                // with current-culture rules because the provider is null. Any other value falls
                // back to the current local time instead of failing.
                if (!DateTime.TryParseExact(readTime, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out parsedReadTime))
                {
                  parsedReadTime = DateTime.Now;
                }

                IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                IDictionary<string, object> result = KioskServicesProxy.Instance.ExecuteMessage(new
                {
                  MessageType = "DiscFraud",                  
                  MessageId = Guid.NewGuid(),
                  StoreNumber = int.Parse(storeNumber),
                  EngineVersion = macro["EngineVersion"],
                  ProductVersion = macro["ProductVersion"],
                  Barcode = barcode,
                  IsFraud = bool.Parse(isFraud),
                  Time = parsedReadTime
                });

                // A missing "Success" key means false. Success reaches the callback only on this
                // path.
                remoteResult.Success = result.ContainsKey("Success") ? (bool)result["Success"] : false;
              }
              catch (Exception e)
              {
                LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.UpdateFraudStatus.", e);
              }
              finally
              {
                try
                {
                  ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                  cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                  {
                    Callback = completeCallback,
                    Result = remoteResult,
                    Message = "Invoking completeCallback from InventoryServicesProxy.UpdateFraudStatus."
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
        /// Sends a DiscAction message as a live call. Its timestamp is rebuilt from a compact job
        /// time string, and actionList is passed through unchanged as the Actions field.
        /// </summary>
        public void FmaDiscAction(string storeNumber, string username, string jobName, string jobTimeStamp, List<Dictionary<string, string>> actionList, ComponentModel.RemoteServiceCallback completeCallback)
        {
          Interlocked.Increment(ref m_working);
          System.Threading.ThreadPool.QueueUserWorkItem((o) =>
          {
            RemoteServiceResult remoteResult = new RemoteServiceResult();
            try
            {
                LogHelper.Instance.Log("Enqueue call to remote IInventoryServices.FmaDiscAction, URL: {0}", KioskServicesProxy.Instance.Url);

                // Parse time
                string fmaDateFormat = jobTimeStamp.Substring(0, 4) + "-" + jobTimeStamp.Substring(4, 2) + "-" + jobTimeStamp.Substring(6, 2);
                fmaDateFormat += " " + jobTimeStamp.Substring(8, 2) + ":" + jobTimeStamp.Substring(10, 2) + ":00";
                DateTime parsedDateTimeAsLocal; // Local timestamps need to hold their kind
                // If the rebuilt text is not a valid date, such as a month of 13, the current
                // local time is used instead of failing.
                if (!DateTime.TryParse(fmaDateFormat, null, System.Globalization.DateTimeStyles.AssumeLocal, out parsedDateTimeAsLocal))
                {
                  // Assume that all FMA times are expressed in localtime
                  parsedDateTimeAsLocal = DateTime.Now;
                }

                // The T is not a format specifier, so it appears literally between the date and
                // the time.
                string stringTime = string.Format("{0:yyyy-MM-ddTHH:mm:ss}", parsedDateTimeAsLocal);

                // The time is sent as three parts: ticks, a kind label and text. The receiver gets
                // the local ticks together with an explicit "Local" label instead of a bare
                // DateTime value.
                Dictionary<string, object> parsedTime = new Dictionary<string, object>();
                parsedTime.Add("theDate", parsedDateTimeAsLocal.Ticks);
                parsedTime.Add("dateTimeKind", "Local");
                parsedTime.Add("dateString", stringTime);

                IMacroService macro = ServiceLocator.Instance.GetService<IMacroService>();
                IDictionary<string, object> result = KioskServicesProxy.Instance.ExecuteMessage(new
                {
                  MessageType = "DiscAction",
                  UserGuid = username,
                  Description = jobName,
                  TimeStamp = parsedTime,
                  Actions = actionList,
                  MessageId = Guid.NewGuid(),
                  StoreNumber = int.Parse(storeNumber),
                  EngineVersion = macro["EngineVersion"],
                  ProductVersion = macro["ProductVersion"],
                  DebugFlag = false
                });

                // As in the other live calls, a missing "Success" key means false, and a thrown
                // exception leaves Success unset.
                remoteResult.Success = result.ContainsKey("Success") ? (bool)result["Success"] : false;
              }
              catch (Exception e)
              {
                LogHelper.Instance.Log("An unhandled exception was raised in InventoryServicesProxy.UpdateFraudStatus.", e);
              }
              finally
              {
                try
                {
                  ICallbackService cbs = ServiceLocator.Instance.GetService<ICallbackService>();
                  cbs.EnqueueCallback(new RemoteServiceCallbackEntry()
                  {
                    Callback = completeCallback,
                    Result = remoteResult,
                    Message = "Invoking completeCallback from InventoryServicesProxy.UpdateFraudStatus."
                  });
                }
                finally
                {
                    Interlocked.Decrement(ref m_working);
                }

            }

          });
        }
        #endregion Public Method

        #region Internal Service Setting
          /// <summary>
          /// LiveCall
          /// </summary>
          public bool LiveCall
          {
              get
              {
                  // This is read from the settings store on every access, with no caching. When
                  // the setting is absent it defaults to false, which makes GetRentalCount return
                  // its simulated result.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "LiveCall", false);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "LiveCall", value);
              }
          }

          /// <summary>
          /// EnableOutOfStockDisplay
          /// </summary>
          public bool EnableOutOfStockDisplay
          {
              get
              {
                  // This is read from the settings store on every access and defaults to false
                  // when the setting is absent.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "EnableOutOfStockDisplay", false);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "EnableOutOfStockDisplay", value);
              }
          }

          /// <summary>
          /// EnableSellThryOfUsed
          /// </summary>
          public bool EnableSellThryOfUsed
          {
              get
              {
                  // The stored key is EnableSellThruOfUsed, which differs from the property name.
                  // It defaults to true when the setting is absent.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "EnableSellThruOfUsed", true);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "EnableSellThruOfUsed", value);
              }
          }

          /// <summary>
          /// EnableSellThryOfNew
          /// </summary>
          public bool EnableSellThryOfNew
          {
              get
              {
                  // The stored key is EnableSellThruOfNew, which differs from the property name.
                  // It defaults to true when the setting is absent.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "EnableSellThruOfNew", true);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "EnableSellThruOfNew", value);
              }
          }
          /// <summary>
          /// SimulateServerBusyError
          /// </summary>
          public bool SimulateServerBusyError
          {
              get
              {
                  // The stored key is SimulateServerBusyFailure, not the property name. Code that
                  // edits the setting directly must use that key.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "SimulateServerBusyFailure", false);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "SimulateServerBusyFailure", value);
              }
          }
          /// <summary>
          /// SimulateCommunicationsFailure
          /// </summary>
          public bool SimulateCommunicationsFailure
          {
              get
              {
                  // The stored key is SimulateCommunicationFailure, spelled without the trailing s
                  // of the property name. It defaults to false.
                  return ServiceLocator.Instance.GetService<IMachineSettingsStore>().GetValue<bool>("Remote Services\\Inventory Services", "SimulateCommunicationFailure", false);
              }
              set
              {
                  ServiceLocator.Instance.GetService<IMachineSettingsStore>().SetValue<bool>("Remote Services\\Inventory Services", "SimulateCommunicationFailure", value);
              }
          }
        #endregion

        /// <summary>
        /// Private, so no code outside the class can call new. Callers use Instance, which returns
        /// the object that Singleton&lt;InventoryServicesProxy&gt; supplies.
        /// </summary>
        private InventoryServicesProxy()
        {
        }
    }
}
