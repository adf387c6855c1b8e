/*
 * Exposes hardware operations to Lua scripts as kernel functions, each registered under the name
 * given in its KernelFunction attribute. Most functions look up IHardwareService through
 * ServiceLocator and return null when it is absent. Otherwise they copy Lua tables of barcodes,
 * decks, locations or stack values into .NET lists, call the service, and wrap the returned
 * ErrorList and job id in a Lua table built by CreateResultTable. Long-running commands pass the
 * caller's event and status-change handlers through to the service and return only the job id.
 * Query functions add a 1-based "results" array of rows, and HardwareNotifyIdle instead polls the
 * scheduler status on a timer until it sees a stop condition.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brarito.Core;
using Brarito.HardwareServices.Proxy.ComponentModel;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Lua;
using Brarito.REDS.Framework.Core;

namespace Brarito.HardwareServices.Kernel {

    static class HardwareFunctions {

        [KernelFunction(Name = "kernel.hardwareinint")]
        internal static LuaTable HardwareInit(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            // The service lookup is repeated in every function rather than cached, so each call
            // sees whatever IHardwareService is registered at that moment.
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            // With no service registered the function returns null, not a result table, so Lua
            // receives nil and never sees a "success" field.
            if (service == null) return null;
            string id;
            // Init fills the id through its first out parameter; that id becomes the result
            // table's job_id.
            var errors = service.Init(out id, eventHandler, statusChangeHandler);
            return CreateResultTable(id, errors);
        }

        [KernelFunction(Name = "kernel.hardwarecheckpicker")]
        internal static LuaTable HardwareCheckPicker(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string jobId;
            // Here the out job id is the last argument, after the handlers, which is the calling
            // shape most of the job-starting functions below share.
            var errors = service.CheckPicker(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.getnonthinsinvmz")]
        internal static LuaTable GetNonThinsInVMZ(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // Like the other handler-taking calls, this only starts the operation; progress and
            // completion arrive through eventHandler and statusChangeHandler, not through the
            // returned table.
            var errors = service.GetNonThinsInVMZ(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.vmzremovedthins")]
        internal static LuaTable VMZRemovedThins(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            var errors = service.VMZRemovedThins(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.getbarcodesinbin")]
        internal static LuaTable GetBarcodesInBin(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // The barcodes themselves are not in the returned table; it carries only the job id
            // and any errors from scheduling.
            var errors = service.GetBarcodesInBin(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.vmzmerchsummary")]
        internal static LuaTable VMZMerchSummary(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            var errors = service.VMZMerchSummary(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.filemarkerdisk")]
        internal static LuaTable FileMarkerDisk(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, object markerDeck, object markerSlot) {
            // The raw marker arguments are logged before conversion and again after, so both the
            // values Lua passed and the integers sent to the service appear in the log.
            LogHelper.Instance.Log("KernelFunction filemarkerdisk| markerDeck:{0} markerSlot:{1}", markerDeck, markerSlot);
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            // A nil marker argument reaches FileMarkerDisk as -1. Lua numbers arrive as doubles,
            // and Convert.ToInt32 rounds them to the nearest integer with ties going to even, so
            // 2.5 becomes 2 and 3.5 becomes 4.
            int deck = -1;
            int slot = -1;
            if (markerDeck != null) deck = Convert.ToInt32(markerDeck);
            if (markerSlot != null) slot = Convert.ToInt32(markerSlot);
            LogHelper.Instance.Log("KernelFunction filemarkerdisk| deck:{0} slot:{1}", deck, slot);
            string jobId;
            var errors = service.FileMarkerDisk(eventHandler, statusChangeHandler, deck, slot, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.clearmerchstatus")]
        internal static LuaTable ClearMerchStatus(LuaTable barcodes, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var arrBarcodes = new List<string>();
            // Each value of barcodes must itself be a LuaTable with a string "barcode" field;
            // otherwise the casts throw InvalidCastException. Duplicates are dropped and
            // first-seen order is kept, so rows "A", "B", "A" become ["A", "B"].
            foreach(var o in barcodes.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if(!arrBarcodes.Contains(barcode)) {
                    arrBarcodes.Add(barcode);
                }
            }
            string jobId;
            var errors = service.ClearMerchStatus(arrBarcodes.ToArray(), eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.getbarcodevmzposition")]
        internal static LuaTable GetBarcodeVMZPosition(LuaTable barcodes, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var arrBarcodes = new List<string>();
            // The input shape and de-duplication are the same as in ClearMerchStatus: rows
            // carrying a "barcode" field, first occurrence kept.
            foreach(var o in barcodes.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if(!arrBarcodes.Contains(barcode)) {
                    arrBarcodes.Add(barcode);
                }
            }
            string jobId;
            var errors = service.GetBarcodeVMZPosition(arrBarcodes.ToArray(), eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarevend")]
        internal static LuaTable HardwareVend(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, object prepositionedDeck, object prepositionedSlot, LuaTable barcodes) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var arrBarcodes = new List<string>();
            // Unlike ClearMerchStatus, the vend table holds barcodes directly as values, not rows.
            // Nil values are skipped and every other value is turned into text with ToString, so
            // {"B7", "A1", "B7"} yields ["B7", "A1"] before sorting.
            foreach(var k in barcodes.Keys) {
                var v = barcodes[k];
                if(v == null) continue;
                var barcode = v.ToString();
                if(!arrBarcodes.Contains(barcode)) {
                    arrBarcodes.Add(barcode);
                }
            }
            // The Lua table is disposed as soon as its values have been copied. The list holds its
            // own strings, so nothing below reads the table again.
            barcodes.Dispose();
            // An empty list, whether from an empty table or from a table of only nil values, is
            // rejected with H034 and a null job id before the service is called.
            if(arrBarcodes.Count == 0) {
                var errorList = new ErrorList {
                    Error.NewError("H034", "No barcodes specified to vend.", "The vend command requires barcodes on the stack to vend.")
                };
                return CreateResultTable(null, errorList);
            }
            // Sorting uses the default string comparer, so Vend always receives the barcodes in
            // sorted order rather than in Lua key order. From the example above, ["B7", "A1"] is
            // sent as ["A1", "B7"].
            arrBarcodes.Sort();
            // Nullable ints let a nil prepositioned deck or slot reach Vend as null, unlike
            // FileMarkerDisk, which substitutes -1.
            int? deck = null, slot = null;
            if(prepositionedDeck != null) deck = Convert.ToInt32(prepositionedDeck);
            if(prepositionedSlot != null) slot = Convert.ToInt32(prepositionedSlot);
            string jobId;
            var errors = service.Vend(eventHandler, statusChangeHandler, arrBarcodes.ToArray(), deck, slot, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarepreposvend")]
        internal static LuaTable HardwarePreposVend(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, LuaTable barcodes) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var arrBarcodes = new List<string>();
            // The collection, disposal, empty check and sort follow HardwareVend exactly; only the
            // error text and the service call differ.
            foreach(var k in barcodes.Keys) {
                var v = barcodes[k];
                if(v == null) continue;
                var barcode = v.ToString();
                if(!arrBarcodes.Contains(barcode)) {
                    arrBarcodes.Add(barcode);
                }
            }
            barcodes.Dispose();
            if(arrBarcodes.Count == 0) {
                var errorList = new ErrorList {
                    Error.NewError("H034", "No barcodes specified to preposvend.", "The preposvend command requires barcodes on the stack to vend.")
                };
                return CreateResultTable(null, errorList);
            }
            arrBarcodes.Sort();
            string jobId;
            var errors = service.PreposVend(eventHandler, statusChangeHandler, arrBarcodes.ToArray(), out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarevendlocations")]
        internal static LuaTable HardwareVendLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, LuaTable locationTable) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var locations = new List<int>();
            // Each row contributes two integers, deck then slot, so Lua rows {deck=2, slot=5} and
            // {deck=3, slot=1} become the flat list [2, 5, 3, 1]. A missing field is read as null,
            // which Convert.ToInt32 turns into 0.
            foreach(var v in locationTable.Values) {
                locations.Add(Convert.ToInt32(((LuaTable)v)["deck"]));
                locations.Add(Convert.ToInt32(((LuaTable)v)["slot"]));
            }
            locationTable.Dispose();
            // Since every row adds two entries, this check only fires for an empty table; rows
            // with missing fields still pass as zeros.
            if(locations.Count == 0) {
                var errorList = new ErrorList {
                    Error.NewError("H034", "No locations specified to vendlocation.", 
                        "The vendlocation command requires locations on the stack to vend.")
                };
                return CreateResultTable(null, errorList);
            }
            string jobId;
            var errors = service.VendLocations(eventHandler, statusChangeHandler, locations, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwareresetlocations")]
        internal static LuaTable HardwareResetLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, LuaTable locationTable) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var locations = new List<int>();
            // This builds the same flat deck, slot pairs as HardwareVendLocations, and
            // ResetLocations receives them in that order.
            foreach(var v in locationTable.Values) {
                locations.Add(Convert.ToInt32(((LuaTable)v)["deck"]));
                locations.Add(Convert.ToInt32(((LuaTable)v)["slot"]));
            }
            locationTable.Dispose();
            if(locations.Count == 0) {
                var errorList = new ErrorList {
                    Error.NewError("H034", "No locations specified to resetlocation.", "The resetlocation command requires locations on the stack to vend.")
                };
                return CreateResultTable(null, errorList);
            }
            string jobId;
            var errors = service.ResetLocations(eventHandler, statusChangeHandler, locations, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarevendunknown")]
        internal static LuaTable HardwareVendUnknown(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, int deck, int slot) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            // A zero deck or slot is treated as not given and rejected with H034 before the
            // service runs; negative values are not checked here.
            if(deck == 0 || slot == 0) {
                var errorList = new ErrorList {
                    Error.NewError("H034", "No locations specified to vendunknown.", "The vendunknown command requires locations on the stack to vend.")
                };
                return CreateResultTable(null, errorList);
            }
            string jobId;
            var errors = service.VendUnknown(eventHandler, statusChangeHandler, deck, slot, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarereturn")]
        internal static LuaTable HardwareReturn(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // Return takes no item or location arguments from Lua; everything it needs comes from
            // the service side.
            var errors = service.Return(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarereturnunknown")]
        internal static LuaTable HardwareReturnUnknown(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string returnTime) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // returnTime is passed through as the raw string Lua supplied, with no parsing or
            // validation here.
            var errors = service.ReturnUnknown(eventHandler, statusChangeHandler, returnTime, out jobId);
            return CreateResultTable(jobId, errors);
        }

        #region Hardware is busy

        [KernelFunction(Name = "kernel.hardwareisbusy")]
        internal static LuaTable HardwareIsBusy() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string jobId;
            // GetSchedulerStatus reports a scheduler status string, not a job id, yet it is stored
            // in job_id. Lua callers read the status from that field.
            var errors = service.GetSchedulerStatus(out jobId);
            return CreateResultTable(jobId, errors);
        }

        #endregion

        #region Hardware Notify Idle

        [KernelFunction(Name = "kernel.hardwarenotifyidle")]
        internal static void HardwareNotifyIdle(string jobid, HardwareNotifyIdleHandler idleHandler) {
            var timerService = ServiceLocator.Instance.GetService<ITimerService>();
            if (timerService == null) return;
            // The timer is keyed by jobid and created with the arguments 1500 and -1. Each tick
            // reads the scheduler status and stops once the read reports an error, the status
            // equals jobid, or the status is "Idle". If the service cannot be found on a tick, the
            // callback returns without removing the timer, so polling continues.
            var timer = timerService.CreateTimer(jobid, 1500, -1, (param) => {
                var service = ServiceLocator.Instance.GetService<IHardwareService>();
                if (service == null) return;
                string status;
                var errors = service.GetSchedulerStatus(out status);
                if (errors.ContainsError() || status == jobid || status=="Idle") {
                    // The timer is removed before idleHandler runs, so the handler is not reached
                    // again from this timer even if it throws or takes a long time.
                    timerService.RemoveTimer(jobid);
                    idleHandler(status);
                }
            });
            // CreateTimer only builds the timer; no status is polled until Start is called.
            timer.Start();
        }

        #endregion

        [KernelFunction(Name = "kernel.hardwarenotifymaintmodestate")]
        internal static LuaTable HardwareNotifyMaintModeState(bool goingIntoMM) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            var errors = service.NotifyMaintModeState(goingIntoMM);
            // Only the error list comes back from NotifyMaintModeState, so job_id is set to an
            // empty string.
            return CreateResultTable(string.Empty, errors);
        }

        [KernelFunction(Name = "kernel.hardwaresoftsync")]
        internal static LuaTable HardwareSoftSync(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string jobId;
            // The job id returned for a soft sync can be used with the job-control and query
            // functions below that take a jobId.
            var errors = service.SoftSync(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwaregetmachineinfo")]
        internal static LuaTable HardwareGetMachineInfo(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            var errors = service.GetMachineInfo(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwaregethardwarestatus")]
        internal static LuaTable HardwareGetHardwareStatus(LuaTable startTime, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // startTime is a Lua table converted with ToDateTime and disposed only after the
            // service call, so the conversion must happen while the table is still live.
            var errors = service.GetHardwareStatus(startTime.ToDateTime(), eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwaresync")]
        internal static LuaTable HardwareSync(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime, int startDeck, int startSlot, int endDeck, int endSlot) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // The start and end deck and slot are passed through as given, without any ordering or
            // range checks here.
            var errors = service.Sync(eventHandler, statusChangeHandler, label, startTime.ToDateTime(),
                startDeck, startSlot, endDeck, endSlot, out jobId);
            startTime.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwaresynclocations")]
        internal static LuaTable HardwareSyncLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label,
            LuaTable startTime, LuaTable locationTable) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var locations = new List<int>();
            foreach(var v in locationTable.Values) {
                // Pairs here are appended slot first, then deck, which is the reverse of
                // HardwareVendLocations and HardwareResetLocations. Rows {deck=2, slot=5} give [5,
                // 2]. There is no empty check, so an empty table reaches SyncLocations as an empty
                // list.
                locations.Add(Convert.ToInt32(((LuaTable)v)["slot"]));
                locations.Add(Convert.ToInt32(((LuaTable)v)["deck"]));
            }
            string jobId;
            var errors = service.SyncLocations(eventHandler, statusChangeHandler, label, startTime.ToDateTime(), locations, out jobId);
            startTime.Dispose();
            locationTable.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwareqlmunload")]
        internal static LuaTable QlmUnload(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            string jobId;
            // QlmUnload receives the label and start time first and the handlers after them, the
            // reverse of the argument order in the Sync calls above.
            var errors = service.QlmUnload(label, startTime.ToDateTime(), eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwareqlmthin")]
        internal static LuaTable QlmThin(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime, LuaTable inventory) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            var barcodes = new List<string>();
            foreach (var o in inventory.Values) {
                // Inventory rows are reduced to distinct barcodes, keeping the first occurrence,
                // in the same way as ClearMerchStatus.
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!barcodes.Contains(barcode)) {
                    barcodes.Add(barcode);
                }
            }
            string jobId;
            var errors = service.QlmThin(label, startTime.ToDateTime(), barcodes.ToArray(), eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            inventory.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarevmzthin")]
        internal static LuaTable VmzThin(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime, LuaTable barcodesToBin, LuaTable barcodesToVmz) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            var addToBin = new List<string>();
            // The bin and VMZ lists are de-duplicated separately, so one barcode can appear in
            // both arrays sent to VmzThin.
            foreach (var o in barcodesToBin.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!addToBin.Contains(barcode)) {
                    addToBin.Add(barcode);
                }
            }
            var addToVmz = new List<string>();
            foreach (var o in barcodesToVmz.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!addToVmz.Contains(barcode)) {
                    addToVmz.Add(barcode);
                }
            }
            string jobId;
            // This calls the VmzThin overload with two barcode arrays; VmzThin2 below calls the
            // overload that also takes a rebalance array.
            var errors = service.VmzThin(label, startTime.ToDateTime(), addToBin.ToArray(), addToVmz.ToArray(), 
                eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            barcodesToBin.Dispose();
            barcodesToVmz.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwarevmzthin2")]
        internal static LuaTable VmzThin2(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime, LuaTable barcodesToBin, LuaTable barcodesToRebalance, LuaTable barcodesToVmz) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            var addToBin = new List<string>();
            foreach (var o in barcodesToBin.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!addToBin.Contains(barcode)) {
                    addToBin.Add(barcode);
                }
            }
            // The rebalance list is built the same way as the other two and is de-duplicated only
            // within itself.
            var rebalance = new List<string>();
            foreach (var o in barcodesToRebalance.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!rebalance.Contains(barcode)) {
                    rebalance.Add(barcode);
                }
            }
            var addToVmz = new List<string>();
            foreach (var o in barcodesToVmz.Values) {
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!addToVmz.Contains(barcode)) {
                    addToVmz.Add(barcode);
                }
            }
            string jobId;
            // The arrays are passed in bin, rebalance, VMZ order; swapping them would send
            // barcodes to the wrong destination list without any error here.
            var errors = service.VmzThin(label, startTime.ToDateTime(), addToBin.ToArray(), rebalance.ToArray(), addToVmz.ToArray(), 
                eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            barcodesToBin.Dispose();
            barcodesToRebalance.Dispose();
            barcodesToVmz.Dispose();
            return CreateResultTable(jobId, errors);
        }


        [KernelFunction(Name = "kernel.hardwareqlmunloadandthin")]
        internal static LuaTable QlmUnloadAndThin(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string label, 
            LuaTable startTime, LuaTable inventory) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            var barcodes = new List<string>();
            foreach (var o in inventory.Values) {
                // QlmUnloadAndThin reads its inventory rows exactly as QlmThin does; the
                // difference lies only in which service method receives the barcodes.
                var barcode = (string)((LuaTable)o)["barcode"];
                if (!barcodes.Contains(barcode)) {
                    barcodes.Add(barcode);
                }
            }
            string jobId;
            var errors = service.QlmUnloadAndThin(label, startTime.ToDateTime(), barcodes.ToArray(), eventHandler, statusChangeHandler, out jobId);
            startTime.Dispose();
            inventory.Dispose();
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.prepforredeploy")]
        internal static LuaTable PrepForRedeploy(LuaTable decksToChange, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            var newDeckList = new List<string>();
            foreach(var v in decksToChange.Values) {
                // Deck values must be Lua strings; a numeric deck fails the string cast with
                // InvalidCastException. Nil, empty and repeated decks are skipped, so "A", "",
                // "A", "B" yields ["A", "B"].
                var newDeck = (string)((LuaTable)v)["deck"];
                if(!string.IsNullOrEmpty(newDeck) && !newDeckList.Contains(newDeck)) {
                    newDeckList.Add(newDeck);
                }
            }
            string jobId;
            // decksToChange is disposed only after the service call, although its values have
            // already been copied into newDeckList.
            var errors = service.PrepForRedeploy(newDeckList.ToArray(), eventHandler, statusChangeHandler, out jobId);
            decksToChange.Dispose();
            return CreateResultTable(jobId, errors);
        }
        /// <summary>
        /// Schedules the job.
        /// </summary>
        /// <param name="scriptName">Name of the script.</param>
        /// <param name="label">The label.</param>
        /// <param name="enableDebugging">if set to <c>true</c> [enable debugging].</param>
        /// <param name="priority">The priority.</param>
        /// <param name="startTimeString">The start time string.</param>
        /// <param name="stack">The stack.</param>
        /// <param name="eventHandler">The event handler.</param>
        /// <param name="statusChangeHandler">The status change handler.</param>
        /// <param name="allowMultiple">Whether more than one instance of the job may be scheduled.</param>
        /// <returns>The result table.</returns>
        [KernelFunction(Name = "kernel.hardwareschedulejob")]
        internal static LuaTable ScheduleJob(string scriptName, string label, bool enableDebugging, string priority, string startTimeString, object stack,
                                            HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, bool allowMultiple) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if(service == null) return null;
            //Allow for LuaTables to be passed.
            var tmpStack = new List<object>();
            // A stack argument that is not a LuaTable, including nil, leaves the stack empty. A
            // table is read by index from 1 to its key count, so only a contiguous array-style
            // table is copied fully. Lua numbers arrive as doubles and are converted to int, so
            // {"x", 4.0} becomes ["x", 4].
            var table = stack as LuaTable;
            if (table != null) {
                for(var i = 1; i <= table.Keys.Count; i++) {
                    var entry = table[i];
                    if (entry is double) {
                        // Convert.ToInt32 rounds rather than truncates, so a stack value of 2.7
                        // reaches the job as 3 and fractional values are lost.
                        entry = Convert.ToInt32(entry);
                    }
                    tmpStack.Add(entry);
                }
            }
            string jobId;
            // The job receives a read-only wrapper over tmpStack, so the scheduled script cannot
            // add to or remove from the list through it.
            var errors = service.ScheduleJob(scriptName, label, enableDebugging, priority, startTimeString, tmpStack.AsReadOnly(),
                                    eventHandler, statusChangeHandler, allowMultiple, out jobId);
            return CreateResultTable(jobId, errors);
        }

        [KernelFunction(Name = "kernel.hardwaresuspendjob")]
        internal static LuaTable HardwareSuspendJob(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            // The jobId Lua passed is echoed back as job_id; only the error list comes from the
            // service.
            return CreateResultTable(jobId, service.Suspend(jobId));
        }

        [KernelFunction(Name = "kernel.hardwareresumejob")]
        internal static LuaTable HardwareResumeJob(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            return CreateResultTable(jobId, service.Resume(jobId));
        }

        [KernelFunction(Name = "kernel.hardwaretrashjob")]
        internal static LuaTable HardwareTrashJob(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            return CreateResultTable(jobId, service.Trash(jobId));
        }

        [KernelFunction(Name = "kernel.hardwareterminatejob")]
        internal static LuaTable HardwareTerminateJob(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            return CreateResultTable(jobId, service.Terminate(jobId));
        }

        [KernelFunction(Name = "kernel.hardwareresumealljobs")]
        internal static LuaTable HardwareResumeAllJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            // Bulk operations act on no single job, so job_id is an empty string.
            return CreateResultTable(string.Empty, service.ResumeAll());
        }

        [KernelFunction(Name = "kernel.hardwaresuspendalljobs")]
        internal static LuaTable HardwareSuspendAllJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            return CreateResultTable(string.Empty, service.SuspendAll());
        }

        [KernelFunction(Name = "kernel.hardwaremaintenancemodesuspendjobs")]
        internal static LuaTable HardwareMaintenanceModeSuspendJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            // This suspend path is separate from SuspendAll; HardwareMaintenanceModeResumeJobs and
            // HardwareGetSuspendedMaintenanceModeJobs go with it.
            return CreateResultTable(string.Empty, service.SuspendAllJobsForMaintenance());
        }

        [KernelFunction(Name = "kernel.hardwaremaintenancemoderesumejobs")]
        internal static LuaTable HardwareMaintenanceModeResumeJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            return CreateResultTable(string.Empty, service.ResumeAllMaintenanceSuspendedJobs());
        }

        [KernelFunction(Name = "kernel.hardwareexecuteimmediate")]
        internal static LuaTable HardwareExecuteImmediate(string command, HardwareImmediateExecutionHandler eventHandler, bool clearStack) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            // Immediate commands return no job id; any output is delivered through the
            // HardwareImmediateExecutionHandler, and clearStack is passed through unchanged.
            return CreateResultTable(string.Empty, service.ExecuteImmediate(command, eventHandler, clearStack));
        }

        [KernelFunction(Name = "kernel.hardwaregetprogramresults")]
        internal static LuaTable HardwareGetProgramResults(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            ReadOnlyCollection<IHardwareResult> results;
            // results is read only after the service call, and its rows are added to the same
            // table that carries the call's success and errors.
            var errors = service.GetProgramResults(jobId, out results);
            LuaTable table = CreateResultTable(jobId, errors);
            var kernel = ServiceLocator.Instance.GetService<IKernelService>();
            // Rows are stored at integer keys starting at 1, so Lua can walk them as an ordinary
            // array with ipairs.
            var rows = (LuaTable)kernel.NewTable();
            table["results"] = rows;
            var count = 1;
            foreach (var r in results) {
                var row = (LuaTable)kernel.NewTable();
                row["id"] = r.ID;
                row["code"] = r.Code;
                row["deck"] = r.Deck;
                row["slot"] = r.Slot;
                row["item_id"] = r.ItemID;
                row["message"] = r.Message;
                row["meta_data"] = r.MetaData;
                // Timestamp is parsed with DateTime.Parse under the current culture and throws
                // FormatException if unparsable. It is then formatted twice: "hh" gives a 12-hour
                // clock with no AM/PM marker, "HH" a 24-hour one, so a 14:30 time ends in "0230"
                // in time_stamp and "1430" in time_stamp24.
                var dt = DateTime.Parse(r.Timestamp);
                row["time_stamp"] = dt.ToString("yyyyMMddhhmm");
                row["time_stamp24"] = dt.ToString("yyyyMMddHHmm");
                row["previous_item"] = r.PreviousItem;
                row["return_time"] = r.ReturnTime;
                rows[count++] = row;
            }
            return table;
        }

        [KernelFunction(Name = "kernel.hardwaregetjoberrors")]
        internal static LuaTable HardwareGetJobErrors(string jobId) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            ErrorList list;
            // Two error lists are involved here. errors describes whether the lookup call itself
            // succeeded and drives "success", while list holds the job's recorded errors, which
            // become the result rows.
            var errors = service.GetJobErrors(jobId, out list);
            LuaTable table = CreateResultTable(jobId, errors);
            var kernel = ServiceLocator.Instance.GetService<IKernelService>();
            var rows = (LuaTable)kernel.NewTable();
            table["results"] = rows;
            var count = 1;
            foreach (var e in list) {
                var row = (LuaTable)kernel.NewTable();
                row["code"] = e.Code;
                row["details"] = e.Details;
                // is_warning is copied per row so Lua can separate warnings from real errors in a
                // job's history.
                row["is_warning"] = e.IsWarning;
                row["description"] = e.Description;
                rows[count++] = row;
            }
            return table;
        }

        [KernelFunction(Name = "kernel.hardwaregetjobs")]
        internal static LuaTable HardwareGetJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            ReadOnlyCollection<IHardwareJob> jobs;
            // Each job row exposes the same seven fields that
            // HardwareGetSuspendedMaintenanceModeJobs writes, so Lua can handle both result sets
            // with the same code.
            var errors = service.GetHardwareJobs(out jobs);
            LuaTable table = CreateResultTable(string.Empty, errors);
            var kernel = ServiceLocator.Instance.GetService<IKernelService>();
            var rows = (LuaTable)kernel.NewTable();
            table["results"] = rows;
            var count = 1;
            foreach (var j in jobs) {
                var row = (LuaTable)kernel.NewTable();
                row["id"] = j.ID;
                row["status"] = j.Status;
                row["label"] = j.Label;
                row["program"] = j.ProgramName;
                row["starttime"] = j.StartTime;
                row["executiontime"] = j.ExecutionTime;
                row["priority"] = j.Priority;
                rows[count++] = row;
            }
            return table;
        }

        [KernelFunction(Name = "kernel.hardwaregetsuspendedmaintenancemodejobs")]
        internal static LuaTable HardwareGetSuspendedMaintenanceModeJobs() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            ReadOnlyCollection<IHardwareJob> jobs;
            // Only jobs held by the maintenance-mode suspend path are listed, in the same row
            // format as HardwareGetJobs.
            var errors = service.GetSuspendedMaintenanceModeJobs(out jobs);
            LuaTable table = CreateResultTable(string.Empty, errors);
            var kernel = ServiceLocator.Instance.GetService<IKernelService>();
            var rows = (LuaTable)kernel.NewTable();
            table["results"] = rows;
            var count = 1;
            foreach (var j in jobs) {
                var row = (LuaTable)kernel.NewTable();
                row["id"] = j.ID;
                row["status"] = j.Status;
                row["label"] = j.Label;
                row["program"] = j.ProgramName;
                row["starttime"] = j.StartTime;
                row["executiontime"] = j.ExecutionTime;
                row["priority"] = j.Priority;
                rows[count++] = row;
            }
            return table;
        }

        [KernelFunction(Name = "kernel.hardwareexecuteservicecommand")]
        internal static LuaTable HardwareExecuteServiceCommand(string command) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            // The command string is passed to the service unchanged, and only the error list comes
            // back.
            return CreateResultTable(string.Empty, service.ExecuteServiceCommand(command));
        }

        [KernelFunction(Name = "kernel.hardwaregetinitstatus")]
        internal static LuaTable HardwareGetInitStatus() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string status;
            var errors = service.GetInitStatus(out status);
            var table = CreateResultTable(string.Empty, errors);
            // status is added as an extra top-level field alongside success, job_id and errors
            // rather than inside "results".
            table["status"] = status;
            return table;
        }

        [KernelFunction(Name = "kernel.hardwaregetquickreturnstatus")]
        internal static LuaTable HardwareGetQuickReturnStatus() {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string status;
            var errors = service.GetQuickReturnStatus(out status);
            var table = CreateResultTable(string.Empty, errors);
            // This follows the same pattern as HardwareGetInitStatus, with the quick-return status
            // string stored under "status".
            table["status"] = status;
            return table;
        }

        [KernelFunction(Name = "kernel.hardwarereadfrauddisc")]
        internal static LuaTable HardwareReadFraudDisc(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler) {
            var service = ServiceLocator.Instance.GetService<IHardwareService>();
            if (service == null) return null;
            string jobId;
            // Reading the fraud disc is scheduled like any other hardware job and reports back
            // through the supplied handlers.
            var errors = service.ReadFraudDisc(eventHandler, statusChangeHandler, out jobId);
            return CreateResultTable(jobId, errors);
        }

        /// <summary>
        /// Builds the standard reply {success, job_id, errors} that almost every function above
        /// returns or extends. success is the negation of errors.ContainsError(), and errors must
        /// not be null because it is both queried and enumerated. Every entry is copied into the
        /// errors table, whether or not it affected success.
        /// </summary>
        static LuaTable CreateResultTable(string jobId, ErrorList errors) {
            var kernel = ServiceLocator.Instance.GetService<IKernelService>();
            var table = (LuaTable)kernel.NewTable();
            table["success"] = !errors.ContainsError();
            table["job_id"] = jobId;
            var errorList = (LuaTable)kernel.NewTable();
            foreach(var e in errors) {
                // Errors are keyed by code, so two entries with the same code, such as two H034
                // errors, collapse into one key holding the later description.
                errorList[e.Code] = e.Description;
            }
            table["errors"] = errorList;
            return table;
        }

    }
}
