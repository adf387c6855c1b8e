/*
 * Describes one instruction attached to a remote result. Type can be set only inside the assembly,
 * and Parameters is a single dictionary created with the object that callers fill in, as
 * SimulatedCall does with wait_time.
 */
using Brarito.KioskServices.Proxy.ComponentModel;
using System.Collections.Generic;

namespace Brarito.KioskServices.Proxy
{
    internal class RemoteServiceProviderInstruction : IRemoteServiceProviderInstruction
    {
        private readonly IDictionary<string, object> m_parameters = new Dictionary<string, object>();

        public InstructionType Type
        {
            get;
            internal set;
        }

        public IDictionary<string, object> Parameters
        {
            get
            {
                return this.m_parameters;
            }
        }
    }
}
