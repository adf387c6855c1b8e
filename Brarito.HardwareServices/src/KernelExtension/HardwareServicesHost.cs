using System;
using System.Reflection;
using System.Windows.Forms;
using Brarito.HardwareServices.Kernel;
using Brarito.HardwareServices.Proxy;
using Brarito.KioskEngine.ComponentModel;
using Brarito.Core;

namespace Brarito.HardwareServices.KernelExtension
{
    /// <summary>
    /// Kernel extension host for hardware services: Load initializes the service and adds settings
    /// pages, Reset re-registers functions and recompiles scripts, and CanSwitch vetoes bundle
    /// switches.
    /// </summary>
    public class HardwareServicesHost : IKernelExtensionHost
    {
        #region IKernelExtensionHost Members

        /// <summary>
        /// Gets or sets the Extension value.
        /// </summary>
        /// <value>The extension.</value>
        public IKernelExtension Extension
        {
            get;
            set;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns false with a single E246 error when the hardware service refuses to switch,
        /// which happens while a return is running; errors is always assigned, empty on success.
        /// </summary>
        public bool CanSwitch(out ErrorList errors)
        {
            errors = new ErrorList();
            bool result = HardwareService.Instance.CanSwitch();
            // The result is logged before the check so that refused switches leave a trace
            // alongside the E246 error.
            LogHelper.Instance.Log("HardwareService CanSwitch: {0}", result);
            if (!result)
            {
                errors.Add(Error.NewError("E246", "Bundle Switch Error",
                                          "Can not switch bundles while a return is running, try again after the return has finished."));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Occurs before the extension host is asked to load. Here we should store function references but no execution
        /// should take place because all services may not be registered.
        /// </summary>
        /// <returns></returns>
        public ErrorList PreLoad()
        {
            return new ErrorList();
        }

        /// <summary>
        /// Occurs when the extension host is asked to load.
        /// </summary>
        /// <returns></returns>
        public ErrorList Load()
        {
            LogHelper.Instance.Log("Hardware Services Kernel Extension Load:");
            ErrorList errors = new ErrorList();
            // Initialization errors are passed back to the caller, while the preference pages
            // below are still added whatever they contain.
            errors.AddRange(HardwareService.Instance.Initialize());

            // Add some preference pages
            IPreferenceService service = ServiceLocator.Instance.GetService<IPreferenceService>();
            // A missing preference service is not an error; the pages are simply not added.
            if (service != null)
            {
                service.AddPreferencePage("HardwareServices_General", @"Local Services\Hardware Services",
                                          "Hardware Services/General",
                                          PreferencePageTarget.ComponentModuleSettingsDialog,
                                          new GeneralPreferencePage());
                service.AddPreferencePage("HardwareServices_Mock", @"Local Services\Hardware Services",
                                          "Hardware Services/Mock Scripts",
                                          PreferencePageTarget.ComponentModuleSettingsDialog,
                                          new MockPreferencePage());
            }

            LogHelper.Instance.Log("...Loaded.");
            return errors;
        }

        /// <summary>
        /// Occurs when the extension host is asked to reset.
        /// </summary>
        /// <returns></returns>
        public ErrorList Reset()
        {
            LogHelper.Instance.Log("Hardware Services Kernel Extension Reset:");
            ErrorList errors = new ErrorList();

            // The service is reset before functions are registered and scripts recompiled, so the
            // steps below act on the reset state.
            HardwareService.Instance.Reset();

            // Wire in the new kernel functions
            IKernelFunctionRegistryService registry = ServiceLocator.Instance.GetService<IKernelFunctionRegistryService>();
            // A missing registry is skipped silently, so the hardware functions are then not
            // registered.
            if (registry != null)
            {
                // Reflect and register
                registry.RegisterKernelFunctions(typeof (HardwareFunctions).Assembly, "Hardware Services");
            }

            // Clean up my cached HAL scripts
            IFileCacheService cache = ServiceLocator.Instance.GetService<IFileCacheService>();
            if (cache != null)
            {
                // Cached .hs files are removed first so compilation below does not pick up stale
                // script output.
                cache.Remove("*.hs");
            }

            // Compile the resources
            ErrorList compileErrors = HardwareService.Instance.CompileScriptResources();
            // Compile errors are only shown in a non-modal form; they are not added to the
            // returned list, so Reset still reports success.
            if (compileErrors.ContainsError())
            {
                new ErrorForm
                    {
                        Errors = compileErrors,
                        Text = "HAL Script Compilation Errors",
                        Message = "One or more HAL Script resources failed to compile:"
                    }.Show();
            }

            return errors;
        }

        /// <summary>
        /// Occurs when the extension host is asked to activate.
        /// </summary>
        /// <returns></returns>
        public ErrorList Activate()
        {
            LogHelper.Instance.Log("Hardware Services Kernel Extension Activate:");
            return new ErrorList();
        }

        /// <summary>
        /// Occurs when the extension host is asked to deactivate.
        /// </summary>
        /// <returns></returns>
        public ErrorList Deactivate()
        {
            LogHelper.Instance.Log("Hardware Services Kernel Extension Deactivate:");
            return new ErrorList();
        }

        /// <summary>
        /// Occurs when the extension host crashes
        /// </summary>
        /// <param name="e">Exception details</param>
        public void HandleHostCrash(Exception e)
        {
            LogHelper.Instance.Log("Hardware Services Kernel Extension Host Crash.");
        }

        #endregion
    }
}
