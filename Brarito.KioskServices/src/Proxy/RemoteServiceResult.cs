/*
 * Carries the outcome of one remote call: a Success flag, an error list, a string-keyed property
 * bag, the elapsed time and provider instructions. Each collection is created once per instance
 * and exposed through a getter only, so the proxies fill it in place. Instructions are added
 * through the internal InnerInstructions list, while outside code sees only a read-only wrapper.
 */
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;
using Brarito.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Brarito.KioskServices.Proxy
{
    internal class RemoteServiceResult : IRemoteServiceResult
    {
        private readonly Brarito.KioskEngine.ComponentModel.ErrorList m_errors = new Brarito.KioskEngine.ComponentModel.ErrorList();
        private readonly IDictionary<string, object> m_properties = new Dictionary<string, object>();
        private readonly List<IRemoteServiceProviderInstruction> m_instructions = new List<IRemoteServiceProviderInstruction>();

        /// <summary>
        /// Returns the ToJson text of the whole result; the proxies log this string after each
        /// call.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(this.ToJson());
            return stringBuilder.ToString();
        }

        public bool Success
        {
            get;
            set;
        }

        public Brarito.KioskEngine.ComponentModel.ErrorList Errors
        {
            get
            {
                return this.m_errors;
            }
        }

        /// <summary>
        /// Set inside the assembly, from the ExecutionTimer in the proxies' finally blocks.
        /// </summary>
        public TimeSpan ExecutionTime
        {
            get;
            internal set;
        }

        public IDictionary<string, object> Properties
        {
            get
            {
                return this.m_properties;
            }
        }

        /// <summary>
        /// AsReadOnly wraps the live list rather than copying it, so instructions added later also
        /// show up through a wrapper already handed out.
        /// </summary>
        public ReadOnlyCollection<IRemoteServiceProviderInstruction> Instructions
        {
            get
            {
                return this.InnerInstructions.AsReadOnly();
            }
        }

        internal List<IRemoteServiceProviderInstruction> InnerInstructions
        {
            get
            {
                return this.m_instructions;
            }
        }
    }
}
