/*
 * Declares the calls that kernel functions make on the hardware service. Most scheduling calls
 * take an event handler and a status-change handler for the job they start, and hand the job's ID
 * back through an out parameter. That ID is what Trash, Resume, Suspend, Terminate,
 * GetProgramResults and GetJobErrors take later. Every call returns an ErrorList for the errors it
 * met. Queries such as GetSchedulerStatus or GetHardwareJobs also give their answer through an out
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.HardwareServices.Proxy.ComponentModel
{
    /// <summary>
    /// The hardware service as the kernel functions see it: each call schedules or controls a HAL job
    /// and returns the errors it met.
    /// </summary>
    public interface IHardwareService
    {
        ErrorList Initialize();
        ErrorList Compile(String path, String name);
        /// <summary>
        /// Init gives its job ID through an out parameter placed before the two handlers, while
        /// most other scheduling calls put it last.
        /// </summary>
        ErrorList Init(out String jobId, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler);
        /// <summary>
        /// ScheduleJob runs a named script. Its startTimeString is text, unlike the DateTime? start
        /// times of the other calls, stackValues is passed as a read-only list, and out jobId comes
        /// last, after allowMultiple.
        /// </summary>
        ErrorList ScheduleJob(String scriptName, String label, Boolean enableDebugging, String priority, String startTimeString,
                              ReadOnlyCollection<Object> stackValues, HardwareEventHandler eventHandler,
                              HardwareStatusChangeHandler statusChangeHandler, Boolean allowMultiple, out String jobId);
        /// <summary>
        /// The prepositioned deck and slot are nullable, so a vend can be scheduled without them.
        /// </summary>
        ErrorList Vend(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, String[] barcodes,
                       int? prepositionedDeck, int? prepositionedSlot, out String jobId);
        ErrorList PreposVend(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, string[] barcodes, out String jobId);
        ErrorList CheckPicker(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList VendLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, IList<int> locations, out String jobId);
        ErrorList ResetLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, IList<int> locations, out String jobId);
        ErrorList VendUnknown(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, int deck, int slot, out String jobId);
        ErrorList Return(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList ReturnUnknown(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, String returnTime, out String jobId);
        /// <summary>
        /// Sync takes a range from a start deck and slot to an end deck and slot, while
        /// SyncLocations takes a list of location numbers.
        /// </summary>
        ErrorList Sync(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, String label, DateTime? startTime,
                       int startDeck, int startSlot, int endDeck, int endSlot, out String jobId);
        ErrorList SyncLocations(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, String label, DateTime? startTime,
                                IList<int> locations, out String jobId);
        ErrorList GetMachineInfo(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        /// <summary>
        /// Handler position varies. Here, and in QlmUnload, QlmThin, both VmzThin overloads,
        /// QlmUnloadAndThin, ClearMerchStatus, GetBarcodeVMZPosition and PrepForRedeploy, other
        /// arguments come before the two handlers.
        /// </summary>
        ErrorList GetHardwareStatus(DateTime? startTime, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList SoftSync(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList QlmUnload(String label, DateTime? startTime, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList QlmThin(String label, DateTime? startTime, string[] ids, HardwareEventHandler eventHandler,
                          HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        /// <summary>
        /// The two VmzThin overloads differ only by the barcodesToRebalance array between the bin
        /// list and the VMZ list.
        /// </summary>
        ErrorList VmzThin(String label, DateTime? startTime, string[] barcodesToBin, string[] barcodesToVmz, HardwareEventHandler eventHandler,
                          HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList VmzThin(String label, DateTime? startTime, string[] barcodesToBin, string[] barcodesToRebalance, string[] barcodesToVmz,
                          HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList QlmUnloadAndThin(string label, DateTime? startTime, string[] ids, HardwareEventHandler eventHandler,
                                   HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList GetBarcodesInBin(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList VMZRemovedThins(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList GetNonThinsInVMZ(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList VMZMerchSummary(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList FileMarkerDisk(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, int markerDeck, int markerSlot, out String jobId);
        ErrorList ClearMerchStatus(string[] ids, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList GetBarcodeVMZPosition(string[] ids, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList Trash(String jobId);
        ErrorList Resume(String jobId);
        ErrorList Suspend(String jobId);
        ErrorList Terminate(String jobId);
        ErrorList ResumeAll();
        ErrorList SuspendAll();
        /// <summary>
        /// GetProgramResults and GetJobErrors read back what a job produced, using the ID its
        /// scheduling call returned. GetJobErrors has two error lists: the one returned and the one
        /// passed out through errors.
        /// </summary>
        ErrorList GetProgramResults(String jobId, out ReadOnlyCollection<IHardwareResult> hardwareResults);
        ErrorList GetJobErrors(String jobId, out ErrorList errors);
        /// <summary>
        /// ExecuteImmediate takes no job handlers and gives no job ID. Its
        /// HardwareImmediateExecutionHandler receives the command, a success flag, the stack and
        /// the errors.
        /// </summary>
        ErrorList ExecuteImmediate(String command, HardwareImmediateExecutionHandler eventHandler, Boolean clearStack);
        ErrorList ExecuteServiceCommand(String command);
        ErrorList GetSchedulerStatus(out String status);
        ErrorList GetHardwareJobs(out ReadOnlyCollection<IHardwareJob> hardwareJobs);
        /// <summary>
        /// The maintenance calls form a group: suspend all jobs for maintenance, list the jobs so
        /// suspended, and resume them, plus NotifyMaintModeState with whether maintenance mode is
        /// being entered.
        /// </summary>
        ErrorList SuspendAllJobsForMaintenance();
        ErrorList GetSuspendedMaintenanceModeJobs(out ReadOnlyCollection<IHardwareJob> suspendedJobs);
        ErrorList ResumeAllMaintenanceSuspendedJobs();
        ErrorList GetInitStatus(out String status);
        ErrorList GetQuickReturnStatus(out String status);
        ErrorList NotifyMaintModeState(Boolean goingIntoMM);
        ErrorList ReadFraudDisc(HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
        ErrorList PrepForRedeploy(string[] decksToChange, HardwareEventHandler eventHandler, HardwareStatusChangeHandler statusChangeHandler, out String jobId);
    }
}
