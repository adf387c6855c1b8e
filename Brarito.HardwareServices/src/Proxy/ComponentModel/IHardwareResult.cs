namespace Brarito.HardwareServices.Proxy.ComponentModel
{
    /// <summary>
    /// One result of a HAL program, for one item at a deck and slot.
    /// </summary>
    public interface IHardwareResult
    {
        int Deck { get; }
        int Slot { get; }
        string ID { get; }
        string Code { get; }
        string ItemID { get; }
        string Message { get; }
        string MetaData { get; }
        string Timestamp { get; }
        string PreviousItem { get; }
        string ReturnTime { get; }
    }
}
