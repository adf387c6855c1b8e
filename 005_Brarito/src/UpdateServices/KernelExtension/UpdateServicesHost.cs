using Brarito.IPC.Framework;
using Brarito.KioskEngine.ComponentModel;
using System;
using System.Threading;

namespace Brarito.UpdateServices.KernelExtension
{
  /// <summary>
  /// Marks this type as the handler for the "engine" command name in the IPC framework.
  /// </summary>
  [Brarito.IPC.Framework.Command("engine")]
  public class EngineCommand
  {
  }

  public class UpdateServicesHost : IKernelExtensionHost, IDisposable
  {
    private Thread _thread = null;
    private IPCServiceHost _listener = null;
    public void Dispose()
    {
    }
    public void HandleHostCrash(Exception e)
    {
    }
    public IKernelExtension Extension { get; set; }
  }
}
