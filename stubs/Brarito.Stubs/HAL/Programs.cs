// Stand-in for the HAL's programs: the named operations of the simulated machine and the small
// language its programs are compiled from (see HAL/machine.txt for the instructions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Brarito.HAL.Core;

namespace Brarito.HAL.Client
{
    /// <summary>One job running on the machine: its stack, the robot's moves, results and errors.</summary>
    internal class Run
    {
        public readonly SimMachine M;
        public readonly SimJob Job;

        public Run(SimMachine machine, SimJob job)
        {
            M = machine;
            Job = job;
        }

        #region Stack

        public string Pop()
        {
            lock (M.Lock)
            {
                if (Job.Stack.Count == 0) throw new HardwareFault("The job's stack is empty.");
                return Job.Stack.Pop();
            }
        }

        public int PopInt()
        {
            return Number(Pop());
        }

        public static int Number(string value)
        {
            int i;
            if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                throw new HardwareFault(string.Format("'{0}' is not a number.", value));
            return i;
        }

        /// <summary>Pops a count, then that many values; gives them in the order they were pushed.</summary>
        public List<string> PopList()
        {
            var n = PopInt();
            var list = new List<string>();
            for (int i = 0; i < n; i++) list.Insert(0, Pop());
            return list;
        }

        /// <summary>Pops a count, then that many locations, each a deck then a slot.</summary>
        public List<int[]> PopLocations()
        {
            var n = PopInt();
            var list = new List<int[]>();
            for (int i = 0; i < n; i++) list.Insert(0, new[] { PopInt(), PopInt() });
            return list;
        }

        public void Push(string value)
        {
            lock (M.Lock) Job.Stack.Push(value);
        }

        #endregion

        #region Robot

        private void Step()
        {
            Thread.Sleep(M.StepMs);
            M.Wait(Job);
        }

        public Slot At(int[] at)
        {
            if (at[0] < 1 || at[0] > M.Decks || at[1] < 1 || at[1] > M.Slots)
                throw new HardwareFault(string.Format("Deck {0} slot {1} does not exist.", at[0], at[1]));
            return M.Inventory[at[0], at[1]];
        }

        public void Move(int[] at)
        {
            At(at);
            Step();
            lock (M.Lock)
            {
                M.PickerDeck = at[0];
                M.PickerSlot = at[1];
            }
        }

        public void Get(int[] at)
        {
            Move(at);
            lock (M.Lock)
            {
                var slot = At(at);
                if (M.Picker != null) throw new HardwareFault("The picker already holds a disc.");
                if (slot.Disc == null) throw new HardwareFault(string.Format("Deck {0} slot {1} is empty.", at[0], at[1]));
                M.Picker = slot.Disc;
                slot.Disc = null;
                slot.Unknown = false;
            }
        }

        public void Put(int[] at, bool known = true)
        {
            Move(at);
            lock (M.Lock)
            {
                var slot = At(at);
                if (M.Picker == null) throw new HardwareFault("The picker holds no disc.");
                if (slot.Disc != null) throw new HardwareFault(string.Format("Deck {0} slot {1} is occupied.", at[0], at[1]));
                slot.Disc = M.Picker;
                slot.Unknown = !known;
                M.Picker = null;
            }
        }

        public void Take()
        {
            Step();
            lock (M.Lock)
            {
                if (M.Door == null) throw new HardwareFault("No disc at the door.");
                if (M.Picker != null) throw new HardwareFault("The picker already holds a disc.");
                M.Picker = M.Door;
                M.Door = null;
            }
        }

        /// <summary>Hands the picker's disc out at the door; a disc still there was taken by the customer.</summary>
        public void Give()
        {
            Step();
            lock (M.Lock)
            {
                if (M.Picker == null) throw new HardwareFault("The picker holds no disc.");
                M.Door = M.Picker;
                M.Picker = null;
            }
        }

        public string Scan()
        {
            Step();
            lock (M.Lock) return Name(M.Picker);
        }

        public void Sleep(int ms)
        {
            Thread.Sleep(ms);
            M.Wait(Job);
        }

        public static string Name(string disc)
        {
            return disc == null ? "EMPTY" : disc == "?" ? "UNKNOWN" : disc;
        }

        #endregion

        #region Inventory

        public static string Recorded(Slot slot)
        {
            return slot.Unknown ? "UNKNOWN" : Name(slot.Disc);
        }

        public IEnumerable<int[]> Locations(Func<int, bool> deck)
        {
            for (int d = 1; d <= M.Decks; d++)
                if (deck(d))
                    for (int s = 1; s <= M.Slots; s++)
                        yield return new[] { d, s };
        }

        public bool IsRegular(int deck)
        {
            return deck != M.QlmDeck && deck != M.VmzDeck;
        }

        public int[] Find(string barcode, Func<int, bool> deck = null)
        {
            lock (M.Lock)
                return Locations(deck ?? (d => true)).FirstOrDefault(at => !At(at).Unknown && At(at).Disc == barcode);
        }

        public int[] FirstEmpty(Func<int, bool> deck)
        {
            lock (M.Lock)
                return Locations(deck).FirstOrDefault(at => At(at).Disc == null && !At(at).Unknown);
        }

        /// <summary>Files a disc left in the picker into the first empty slot of a regular deck.</summary>
        public void ClearPicker()
        {
            if (M.Picker == null) return;
            var to = FirstEmpty(IsRegular);
            if (to == null) throw new HardwareFault("No empty slot for the disc in the picker.");
            Put(to);
        }

        #endregion

        #region Results

        public void Result(string code, string message, string item, int[] at = null, string previous = null, DateTime? returnTime = null)
        {
            lock (M.Lock)
                Job.Results.Add(new ProgramResult
                {
                    ID = M.NextResultId(),
                    Code = code,
                    Message = message,
                    ItemID = item == null ? null : new ItemIdentifier(item),
                    PreviousItem = previous == null ? null : new ItemIdentifier(previous),
                    Deck = at == null ? M.PickerDeck : at[0],
                    Slot = at == null ? M.PickerSlot : at[1],
                    TimeStamp = DateTime.Now,
                    ReturnTime = returnTime
                });
        }

        public void Error(string code, string description)
        {
            lock (M.Lock) Job.Errors.Add(Core.Error.NewError(code, description, string.Format("Program '{0}', job {1}.", Job.Program, Job.Id)));
        }

        public void Failure(string code, string message, string item = null, int[] at = null)
        {
            Result(code, message, item, at);
            Error(code, message);
        }

        public void NotFound(string barcode)
        {
            Failure("ItemNotFound", string.Format("Barcode {0} is not in the inventory.", barcode), barcode);
        }

        public void Event(string message)
        {
            Job.RaiseEvent(message);
        }

        #endregion
    }

    internal static class Programs
    {
        public static void AddBuiltins(IDictionary<string, Action<Run>> p)
        {
            p["init"] = Init;
            p["check-picker"] = r => { var item = r.Scan(); r.Result(item == "EMPTY" ? "PickerEmpty" : "PickerFull", null, item); };
            p["vend"] = Vend;
            p["vend-locations"] = r => r.PopLocations().ForEach(at => VendAt(r, at));
            p["vend-unknown"] = r => VendAt(r, new[] { r.PopInt(), r.PopInt() });
            p["preposvend"] = PreposVend;
            p["reset-locations"] = r => r.PopLocations().ForEach(at =>
            {
                string previous;
                lock (r.M.Lock)
                {
                    previous = Run.Recorded(r.At(at));
                    r.At(at).Unknown = true;
                }
                r.Result("LocationReset", null, "UNKNOWN", at, previous);
            });
            p["return"] = r => Return(r, false);
            p["return-unknown"] = r => Return(r, true);
            p["soft-sync"] = r => r.Locations(d => true).ToList().ForEach(at => r.Result("Inventory", null, Run.Recorded(r.At(at)), at));
            p["hard-sync"] = r =>
            {
                int startDeck = r.PopInt(), endDeck = r.PopInt(), startSlot = r.PopInt(), endSlot = r.PopInt();
                for (int d = startDeck; d <= endDeck; d++)
                    for (int s = startSlot; s <= endSlot; s++)
                        SyncAt(r, new[] { d, s });
            };
            p["sync-locations"] = r => r.PopLocations().ForEach(at => SyncAt(r, at));
            p["get-machine-info"] = r => r.Result("MachineInfo", string.Format("model={0} decks={1} slots={2} qlm={3} vmz={4}",
                                                                             r.M.Model, r.M.Decks, r.M.Slots, r.M.QlmDeck, r.M.VmzDeck), null);
            p["get-hardware-status"] = r =>
            {
                r.Result("PickerStatus", string.Format("at deck {0} slot {1}", r.M.PickerDeck, r.M.PickerSlot), Run.Name(r.M.Picker));
                r.Result("DoorStatus", r.M.Door == null ? "empty" : "disc at door", Run.Name(r.M.Door));
                r.Result("InitStatus", r.M.InitStatus, null);
                r.Result("MaintenanceMode", r.M.MaintenanceMode ? "on" : "off", null);
            };
            p["qlm-unload"] = QlmUnload;
            p["thin"] = r => r.PopList().ForEach(b => MoveBarcode(r, b, d => d == r.M.QlmDeck, "ItemThinned"));
            p["qlm-unload-and-thin"] = r =>
            {
                var barcodes = r.PopList();
                QlmUnload(r);
                barcodes.ForEach(b => MoveBarcode(r, b, d => d == r.M.QlmDeck, "ItemThinned"));
            };
            p["thin-vmz"] = ThinVmz;
            p["get-barcodes-in-bin"] = r => r.M.Bin.ToList().ForEach(b => r.Result("BinItem", null, b, new[] { 0, 0 }));
            p["vmz-removed-thins"] = r => r.M.Merch.Where(b => r.Find(b, d => d == r.M.VmzDeck) == null).ToList()
                                          .ForEach(b => r.Result("RemovedThin", "in the merch list, not in the VMZ", b, new[] { 0, 0 }));
            p["get-nonthins-in-vmz"] = r => r.Locations(d => d == r.M.VmzDeck).Where(at => r.At(at).Disc != null && !r.M.Merch.Contains(r.At(at).Disc)).ToList()
                                            .ForEach(at => r.Result("NonThin", null, Run.Recorded(r.At(at)), at));
            p["vmz-merch-summary"] = r => r.Locations(d => d == r.M.VmzDeck).ToList().ForEach(at =>
            {
                var disc = r.At(at).Disc;
                r.Result("MerchSummary", disc == null ? "empty" : r.M.Merch.Contains(disc) ? "merch" : "non-merch", Run.Recorded(r.At(at)), at);
            });
            p["clear-merch-status"] = r => r.PopList().ForEach(b =>
            {
                bool cleared;
                lock (r.M.Lock) cleared = r.M.Merch.Remove(b);
                r.Result(cleared ? "MerchStatusCleared" : "NotMerch", null, b, new[] { 0, 0 });
            });
            p["get-barcode-vmz-position"] = r => r.PopList().ForEach(b =>
            {
                var at = r.Find(b, d => d == r.M.VmzDeck);
                r.Result(at == null ? "NotInVMZ" : "VMZPosition", null, b, at ?? new[] { 0, 0 });
            });
            p["file-marker-disk"] = FileMarkerDisk;
            p["read-fraud-disc"] = r =>
            {
                if (!AtDoor(r)) return;
                r.ClearPicker();
                r.Take();
                var item = r.Scan();
                r.Give();
                r.Result("FraudDiscRead", null, item);
            };
            p["prep-for-redeploy"] = PrepForRedeploy;
            p["ms-take-disk-at-door"] = r =>
            {
                if (r.M.Picker != null) throw new HardwareFault("The picker already holds a disc.");
                if (!AtDoor(r)) return;
                r.Take();
                r.Result("ItemReceived", null, Run.Name(r.M.Picker));
            };
            p["ms-vend-disk-in-picker"] = r =>
            {
                var item = Run.Name(r.M.Picker);
                r.Give();
                r.Result("ItemVended", null, item);
            };
        }

        private static void Init(Run r)
        {
            r.M.InitStatus = "Initializing";
            try
            {
                // home the picker through every deck, then put away a disc left in it
                for (int d = 1; d <= r.M.Decks; d++) r.Move(new[] { d, 1 });
                if (r.M.Picker != null)
                {
                    var item = Run.Name(r.M.Picker);
                    r.ClearPicker();
                    r.Result("PickerCleared", null, item);
                }
                r.M.InitStatus = "Initialized";
                r.Result("InitComplete", r.M.Model, null);
            }
            catch (Exception)
            {
                r.M.InitStatus = "Failed";
                throw;
            }
        }

        /// <summary>
        /// Stack: the barcodes, then their count; or the barcodes, slot, deck, count and PREPOSITION-PICKER when
        /// the picker was prepositioned at that slot.
        /// </summary>
        private static void Vend(Run r)
        {
            var top = r.Pop();
            var prepositioned = top == "PREPOSITION-PICKER";
            var count = prepositioned ? r.PopInt() : Run.Number(top);
            var from = prepositioned ? new[] { r.PopInt(), r.PopInt() } : null;
            var barcodes = new List<string>();
            for (int i = 0; i < count; i++) barcodes.Insert(0, r.Pop());
            foreach (var barcode in barcodes)
            {
                var at = r.M.Picker == barcode && from != null && r.M.PickerDeck == from[0] && r.M.PickerSlot == from[1] ? from : null;
                if (at == null)
                {
                    at = r.Find(barcode);
                    if (at == null)
                    {
                        r.NotFound(barcode);
                        continue;
                    }
                    r.ClearPicker();
                    r.Get(at);
                }
                r.Give();
                r.Result("ItemVended", null, barcode, at);
            }
        }

        private static void VendAt(Run r, int[] at)
        {
            if (r.At(at).Disc == null)
            {
                r.Failure("SlotEmpty", string.Format("Deck {0} slot {1} is empty.", at[0], at[1]), "EMPTY", at);
                return;
            }
            r.ClearPicker();
            r.Get(at);
            var item = r.Scan();
            r.Give();
            r.Result("ItemVended", null, item, at);
        }

        private static void PreposVend(Run r)
        {
            var barcodes = r.PopList();
            foreach (var barcode in barcodes)
            {
                var at = r.Find(barcode);
                if (at == null) continue;
                r.ClearPicker();
                r.Get(at);
                r.Result("ItemPrepositioned", null, barcode, at);
                return;
            }
            barcodes.ForEach(r.NotFound);
        }

        private static bool AtDoor(Run r)
        {
            if (r.M.Door != null) return true;
            r.Failure("ReceiveFailure", "No disc was placed at the door.");
            return false;
        }

        private static void Return(Run r, bool unknown)
        {
            DateTime returnTime;
            if (!unknown || !DateTime.TryParse(r.Pop(), out returnTime)) returnTime = DateTime.Now;
            if (!AtDoor(r)) return;
            r.ClearPicker();
            r.Take();
            r.Event("DisableCancel");
            var item = unknown ? "UNKNOWN" : r.Scan();
            var to = r.FirstEmpty(r.IsRegular);
            if (to == null) throw new HardwareFault("No empty slot to file the returned disc.");
            r.Put(to, !unknown);
            r.Result("ItemReturned", null, item, to, null, returnTime);
            r.Event("ReturnEnd");
        }

        private static void SyncAt(Run r, int[] at)
        {
            var previous = Run.Recorded(r.At(at));
            r.Move(at);
            string item;
            lock (r.M.Lock)
            {
                r.At(at).Unknown = false;
                item = Run.Recorded(r.At(at));
            }
            r.Result("SyncResult", null, item, at, previous);
        }

        private static void QlmUnload(Run r)
        {
            foreach (var from in r.Locations(d => d == r.M.QlmDeck).ToList())
            {
                if (r.At(from).Disc == null) continue;
                var to = r.FirstEmpty(r.IsRegular);
                if (to == null)
                {
                    r.Failure("NoEmptySlot", "No empty slot left to unload the QLM into.", null, from);
                    return;
                }
                r.ClearPicker();
                r.Get(from);
                var item = r.Scan();
                r.Put(to);
                r.Result("ItemUnloaded", string.Format("from deck {0} slot {1}", from[0], from[1]), item, to);
            }
        }

        private static bool MoveBarcode(Run r, string barcode, Func<int, bool> toDeck, string code)
        {
            var from = r.Find(barcode);
            if (from == null)
            {
                r.NotFound(barcode);
                return false;
            }
            var to = r.FirstEmpty(toDeck);
            if (to == null)
            {
                r.Failure("NoEmptySlot", string.Format("No empty slot to move {0} to.", barcode), barcode, from);
                return false;
            }
            r.ClearPicker();
            r.Get(from);
            r.Put(to);
            r.Result(code, string.Format("from deck {0} slot {1}", from[0], from[1]), barcode, to);
            return true;
        }

        /// <summary>Stack: the barcodes for the bin, to rebalance out of the VMZ and for the VMZ, each list followed by its count.</summary>
        private static void ThinVmz(Run r)
        {
            var toVmz = r.PopList();
            var rebalance = r.PopList();
            var toBin = r.PopList();
            foreach (var barcode in toBin)
            {
                var from = r.Find(barcode);
                if (from == null)
                {
                    r.NotFound(barcode);
                    continue;
                }
                r.ClearPicker();
                r.Get(from);
                lock (r.M.Lock)
                {
                    r.M.Bin.Add(r.M.Picker);
                    r.M.Merch.Remove(r.M.Picker);
                    r.M.Picker = null;
                }
                r.Result("ItemBinned", null, barcode, from);
            }
            foreach (var barcode in rebalance)
                if (MoveBarcode(r, barcode, r.IsRegular, "ItemRebalanced"))
                    lock (r.M.Lock) r.M.Merch.Remove(barcode);
            foreach (var barcode in toVmz)
                if (MoveBarcode(r, barcode, d => d == r.M.VmzDeck, "ItemMerchandised"))
                    lock (r.M.Lock) r.M.Merch.Add(barcode);
        }

        /// <summary>Stack: slot, then deck on top; a deck or slot of -1 files the marker in the first empty regular slot.</summary>
        private static void FileMarkerDisk(Run r)
        {
            var at = new[] { r.PopInt(), r.PopInt() };
            if (!AtDoor(r)) return;
            if (at[0] == -1 || at[1] == -1) at = r.FirstEmpty(r.IsRegular);
            if (at == null) throw new HardwareFault("No empty slot for the marker disc.");
            r.ClearPicker();
            r.Take();
            var item = r.Scan();
            r.Put(at);
            r.Result("MarkerFiled", null, item, at);
        }

        /// <summary>Empties the listed decks into the bin.</summary>
        private static void PrepForRedeploy(Run r)
        {
            foreach (var deck in r.PopList().Select(Run.Number))
                foreach (var at in r.Locations(d => d == deck).ToList())
                {
                    if (r.At(at).Disc == null) continue;
                    r.ClearPicker();
                    r.Get(at);
                    string item;
                    lock (r.M.Lock)
                    {
                        item = Run.Name(r.M.Picker);
                        r.M.Bin.Add(item);
                        r.M.Picker = null;
                    }
                    r.Result("ItemRemoved", null, item, at);
                }
        }

        #region Compiled programs

        private static readonly Dictionary<string, int> s_arguments = new Dictionary<string, int>
        {
            { "POP", 1 }, { "PUSH", 1 }, { "LOOP", 1 }, { "END", 0 }, { "MOVE", 2 }, { "GET", 2 }, { "PUT", 2 },
            { "TAKE", 0 }, { "GIVE", 0 }, { "SCAN", 0 }, { "RESULT", -1 }, { "EVENT", -1 }, { "WAIT", 1 }
        };

        /// <summary>Compiles program text: one instruction a line, # starts a comment.</summary>
        public static List<string[]> Compile(string text, ErrorList errors)
        {
            var program = new List<string[]>();
            int depth = 0, line = 0;
            foreach (var raw in text.Split('\n'))
            {
                line++;
                var t = raw.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0 || t[0].StartsWith("#")) continue;
                t[0] = t[0].ToUpperInvariant();
                int count;
                if (!s_arguments.TryGetValue(t[0], out count))
                    errors.Add(CompileError(line, string.Format("unknown instruction '{0}'", t[0])));
                else if (count >= 0 ? t.Length - 1 != count : t.Length < 2)
                    errors.Add(CompileError(line, string.Format("{0} takes {1} argument(s)", t[0], count >= 0 ? count.ToString() : "one or more")));
                else if (t[0] == "END" && depth == 0)
                    errors.Add(CompileError(line, "END without LOOP"));
                else
                {
                    depth += t[0] == "LOOP" ? 1 : t[0] == "END" ? -1 : 0;
                    program.Add(t);
                }
            }
            if (depth > 0) errors.Add(CompileError(line, "LOOP without END"));
            return program;
        }

        private static Error CompileError(int line, string message)
        {
            return Error.NewError("P003", string.Format("Line {0}: {1}.", line, message), "Correct the program and compile it again.");
        }

        public static void Interpret(List<string[]> program, Run r)
        {
            var vars = new Dictionary<string, string> { { "decks", r.M.Decks.ToString() }, { "slots", r.M.Slots.ToString() } };
            Func<string, string> value = v =>
            {
                if (!v.StartsWith("$")) return v;
                string s;
                if (!vars.TryGetValue(v.Substring(1), out s)) throw new HardwareFault(string.Format("'{0}' is not set.", v));
                return s;
            };
            Func<string, int> number = v => Run.Number(value(v));
            var loops = new Stack<int[]>();
            for (int pc = 0; pc < program.Count; pc++)
            {
                var t = program[pc];
                switch (t[0])
                {
                    case "POP": vars[t[1]] = r.Pop(); break;
                    case "PUSH": r.Push(value(t[1])); break;
                    case "LOOP":
                        var n = number(t[1]);
                        if (n > 0)
                            loops.Push(new[] { pc, n });
                        else
                            for (int depth = 1; depth > 0; ) depth += program[++pc][0] == "LOOP" ? 1 : program[pc][0] == "END" ? -1 : 0;
                        break;
                    case "END":
                        if (--loops.Peek()[1] > 0) pc = loops.Peek()[0]; else loops.Pop();
                        break;
                    case "MOVE": r.Move(new[] { number(t[1]), number(t[2]) }); break;
                    case "GET": r.Get(new[] { number(t[1]), number(t[2]) }); break;
                    case "PUT": r.Put(new[] { number(t[1]), number(t[2]) }); break;
                    case "TAKE": r.Take(); break;
                    case "GIVE": r.Give(); break;
                    case "SCAN": r.Push(r.Scan()); break;
                    case "RESULT": r.Result(t[1], string.Join(" ", t.Skip(2).Select(value)), Run.Name(r.M.Picker)); break;
                    case "EVENT": r.Event(string.Join(" ", t.Skip(1).Select(value))); break;
                    case "WAIT": r.Sleep(number(t[1])); break;
                }
            }
        }

        #endregion
    }
}
