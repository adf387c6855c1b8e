using System.Collections.Generic;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// This represents an instruction to the controller.
    /// </summary>
    internal interface IRemoteServiceProviderInstruction
    {
        /// <summary>
        /// Gets the <see cref="InstructionType"/>.
        /// </summary>
        InstructionType Type { get; }

        /// <summary>
        /// Gets parameters for the instruction.
        /// </summary>
        IDictionary<string, object> Parameters { get; }
    }
}
