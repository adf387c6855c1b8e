namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// This enumeration defines types of instructions sent to the controller with each service call.
    /// </summary>
    internal enum InstructionType : byte
    {
        /// <summary>
        /// Instruction defining start of controller.
        /// </summary>
        Start = 0x1,

        /// <summary>
        /// Instruction defining shutdown of controller.
        /// </summary>
        Shutdown,

        /// <summary>
        /// Instruction defining wait time in absolute milliseconds.
        /// </summary>
        WaitAbsolute,

        /// <summary>
        /// Instruction defining requests per second to send to the service.
        /// </summary>
        SetRequestsPerSecond,

        /// <summary>
        /// Instruction defining waiting for a successful ping of the service.
        /// </summary>
        WaitForSuccessfulPing
    }
}
