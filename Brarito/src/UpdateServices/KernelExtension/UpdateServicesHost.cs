/*
 * Kernel-extension host for update services. Load registers the configuration service and the
 * update-manager proxy in the service locator, and Activate then fetches that configuration
 * service, so Load must run first. Activate starts configuration and launches an IPC listener on a
 * local rcp endpoint on a background thread. Deactivate stops both and clears the fields. A
 * non-null _thread marks that the listener has already been launched.
 */
using Brarito.Core;
using Brarito.IPC.Framework;
using Brarito.KioskEngine.ComponentModel;
using Brarito.UpdateServices.Proxy;
using Brarito.UpdateServices.Proxy.ComponentModel;
using System;
using System.Threading;

namespace Brarito.UpdateServices.KernelExtension
{
  /// <summary>
  /// Empty type passed to the IPC host as its command type; the attribute supplies the command
  /// name.
  /// </summary>
  [Brarito.IPC.Framework.Command("engine")]
  public class EngineCommand
  {
  }

  public class UpdateServicesHost : IKernelExtensionHost, IDisposable
  {
    private Thread _thread = null;
    private IPCServiceHost _listener = null;
    internal const string DefaultEngineUrl = "rcp://localhost:7005";
    public void Dispose()
    {
    }
    public bool CanSwitch(out ErrorList errors)
    {
      errors = new ErrorList();
      return true;
    }
    public ErrorList PreLoad()
    {
      return new ErrorList();
    }
    public ErrorList Load()
    {
      LogHelper.Instance.Log("Update Services Kernel Extension Load.");
      ServiceLocator.Instance.AddService(typeof (IConfigurationService), Singleton<ConfigurationService>.Instance);
      ServiceLocator.Instance.AddService(typeof (IUpdateManagerService), UpdateManagerServiceProxy.Instance);
      return new ErrorList();
    }
    public ErrorList Reset()
    {
      return new ErrorList();
    }
    /// <summary>
    /// Starts the configuration client and, on its own thread, the IPC listener that answers the
    /// update manager's "engine" command.
    /// </summary>
    public ErrorList Activate()
    {
      LogHelper.Instance.Log("Update Services Kernel Extension Activate:");
      var errors = new ErrorList();
      errors.AddRange(ServiceLocator.Instance.GetService<IConfigurationService>().Start());
      // A repeated Activate still restarts configuration but returns here, before a second
      // listener is created.
      if (_thread != null)
        return errors;
      _listener = new IPCServiceHost(IPCProtocol.Parse(DefaultEngineUrl), typeof (EngineCommand));
      _thread = new Thread(() =>
      {
        try
        {
          // Runs on the background thread; a failure here is only logged, so the errors Activate
          // returns never include it.
          _listener.Start();
        }
        catch (Exception ex)
        {
          LogHelper.Instance.Log("Unable to start the update services listener.", ex);
        }
      }) { IsBackground = true, Name = "Update Services IPC" };
      _thread.Start();
      return errors;
    }
    public ErrorList Deactivate()
    {
      LogHelper.Instance.Log("Update Services Kernel Extension Deactivate:");
      var errors = new ErrorList();
      var service = ServiceLocator.Instance.GetService<IConfigurationService>();
      // Guarded in case the locator returns no configuration service.
      if (service != null)
        errors.AddRange(service.Stop());
      if (_listener != null)
        _listener.Stop();
      // Clearing both fields lets the next Activate build a new listener and thread.
      _listener = null;
      _thread = null;
      return errors;
    }
    public void HandleHostCrash(Exception e)
    {
    }
    public IKernelExtension Extension { get; set; }
  }
}
