/*
 * Holds the outcome of one remote service call: a success flag, an error list, free-form
 * properties, the time taken and a list of provider instructions. Its collections are created once
 * per instance and exposed without setters, so producers fill them in place. Instructions are
 * added through the internal list, and other code reads them through a read-only view. ToString
 * renders the whole object as JSON.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.KioskServices.Proxy.ComponentModel;

namespace Brarito.KioskServices.Proxy
{
    /// <summary>
    /// Represents a RemoteService response.
    /// </summary>
    internal class RemoteServiceResult : IRemoteServiceResult
    {
        public override string ToString()
        {
            var builder = new StringBuilder();

            builder.Append(this.ToJson());

            return builder.ToString();
        }
        /// <summary>
        /// Determines whether the system has executed this request successfully or not.
        /// </summary>
        public bool Success
        {
            get;
            set;
        }

        /// <summary>
        /// Represents a list of Errors for this operation.
        /// </summary>
        public ErrorList Errors
        {
            get
            {
                return m_errors;
            }
        }

        public TimeSpan ExecutionTime
        {
            get;
            internal set;
        }

        public System.Collections.Generic.IDictionary<string, object> Properties
        {
            get 
            { 
                return m_properties;
            }
        }

        public ReadOnlyCollection<IRemoteServiceProviderInstruction> Instructions
        {
            get
            {
                // AsReadOnly wraps the live list rather than copying it, so items added later
                // through InnerInstructions appear in a view already handed out.
                return InnerInstructions.AsReadOnly();
            }
        }

        internal List<IRemoteServiceProviderInstruction> InnerInstructions
        {
            get
            {
                return m_instructions;
            }
        }

        private readonly ErrorList m_errors = new ErrorList();
        private readonly IDictionary<string, object> m_properties = new Dictionary<string, object>();
        private readonly List<IRemoteServiceProviderInstruction> m_instructions = new List<IRemoteServiceProviderInstruction>();
    } 
}
