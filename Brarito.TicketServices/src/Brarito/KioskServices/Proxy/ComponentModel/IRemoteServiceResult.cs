using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brarito.KioskEngine.ComponentModel;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// This represents a <see cref="IRemoteServiceProvider"/> callback.
    /// </summary>
    internal interface IRemoteServiceResult
    {
        /// <summary>
        /// Gets whether or not the service call was successful.
        /// </summary>
        bool Success { get; }

        /// <summary>
        /// Gets an <see cref="ErrorList"/> containing the result errors.
        /// </summary>
        ErrorList Errors { get; }

        /// <summary>
        /// Gets the execution time for the service.
        /// </summary>
        TimeSpan ExecutionTime { get; }

        /// <summary>
        /// Gets a <see cref="IDictionary{TKey,TValue}"/> of property references for the remote service
        /// result.
        /// </summary>
        IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Gets a <see cref="ReadOnlyCollection{TProperty}"/> of <see cref="IRemoteServiceProviderInstruction"/> result
        /// instructions.
        /// </summary>
        ReadOnlyCollection<IRemoteServiceProviderInstruction> Instructions { get; }
    }
}
