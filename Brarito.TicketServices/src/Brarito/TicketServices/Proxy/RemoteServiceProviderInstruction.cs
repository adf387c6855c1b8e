/*
 * Describes one provider instruction as a type plus a parameter dictionary. The type can be set
 * only inside this assembly, and the dictionary is created once per instance and filled in place
 * because Parameters has no setter.
 */
using System;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.TicketServices.Proxy
{
    /// <summary>
    /// Represents a single instance of a Brarito-defined <see cref="IRemoteServiceProviderInstruction" />.
    /// </summary>
    internal class RemoteServiceProviderInstruction : IRemoteServiceProviderInstruction
    {
        public InstructionType Type
        {
            get;
            internal set;
        }
        public System.Collections.Generic.IDictionary<string, object> Parameters { 
            get 
            {
                return m_parameters;
            } 
        }

        private readonly System.Collections.Generic.IDictionary<string, object> m_parameters = new System.Collections.Generic.Dictionary<string,object>();
    }

}
