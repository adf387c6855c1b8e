namespace Brarito.HardwareServices.Proxy.ComponentModel
{
    /// <summary>
    /// A HAL job as the scripts see it, its values kept as strings.
    /// </summary>
    public interface IHardwareJob
    {
        string ID { get; }
        string Status { get; }
        string Label { get; }
        string Priority { get; }
        string ProgramName { get; }
        string StartTime { get; }
        string ExecutionTime { get; }
    }
}
