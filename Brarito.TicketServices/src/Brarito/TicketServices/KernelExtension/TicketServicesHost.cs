/*
 * Hosts the ticket services kernel extension through lifecycle calls, most of which return an
 * ErrorList and write progress to the log. Load registers the ticket services proxy under
 * ITicketServices with the service locator, adds preference pages when a preference service
 * exists, and initializes the shared TicketDataService singleton. Activate starts that data
 * service and Deactivate stops it, so the same singleton is shared across those three calls. Reset
 * registers kernel functions from the assemblies of two function classes.
 */
using System;
using Brarito.Core;
using Brarito.KioskEngine.ComponentModel;
using Brarito.TicketServices.Kernel;
using Brarito.TicketServices.Proxy;
using Brarito.TicketServices.Proxy.ComponentModel;
using Error=Brarito.KioskEngine.ComponentModel.Error;

namespace Brarito.TicketServices.KernelExtension
{	
	public class TicketServicesHost : IKernelExtensionHost, IDisposable
    {		
		#region Object Model

		public void Dispose()
		{
		}

		/// <summary>
		/// Only the data service is stopped here; the proxy and preference pages added in Load stay
		/// registered.
		/// </summary>
		public ErrorList Deactivate()
		{
			var errors = new ErrorList();
			LogHelper.Instance.Log("Ticket Services Kernel Extension Deactivate:");
			errors.AddRange(TicketDataService.Instance.Stop());
			LogHelper.Instance.Log("...Deactivated.");
			return errors;
		}

		/// <summary>
		/// The crash is only logged; the exception is neither recorded nor rethrown.
		/// </summary>
		public void HandleHostCrash(Exception e)
		{
			LogHelper.Instance.Log("Ticket Services Kernel Extension Host Crash.");
		}

		/// <summary>
		/// Always allows the switch and hands back an empty error list.
		/// </summary>
		public bool CanSwitch(out ErrorList errors)
		{
			errors = new ErrorList();
			LogHelper.Instance.Log("TicketService CanSwitch: True");
			return true;
		}

		public IKernelExtension Extension { get; set; }

		public ErrorList PreLoad()
		{
			return new ErrorList();
		}

		public ErrorList Load()
		{
			var errors = new ErrorList();
			LogHelper.Instance.Log("Ticket Services Kernel Extension Load:");
			ServiceLocator.Instance.AddService(typeof (ITicketServices), TicketServiceProxy.Instance);
			var hostService = ServiceLocator.Instance.GetService<IPreferenceService>();
			// Without a preference service the five pages are skipped, but loading still goes on.
			if (hostService != null)
			{
				hostService.AddPreferencePage("TicketServices_General", "Remote Services\\Ticket Services", "Ticket Services/General", PreferencePageTarget.Generic, new GeneralPrefPage());
				hostService.AddPreferencePage("TicketServices_Email", "Remote Services\\Ticket Services", "Ticket Services/Email Messages", PreferencePageTarget.Generic, new EmailPrefPage());
				hostService.AddPreferencePage("TicketServices_Locking", "Remote Services\\Ticket Services", "Ticket Services/Locking", PreferencePageTarget.Generic, new LockingPrefPage());
				hostService.AddPreferencePage("TicketServices_PlaceOrder", "Remote Services\\Ticket Services", "Ticket Services/Place Order", PreferencePageTarget.Generic, new PlaceOrderPrefPage() );
				hostService.AddPreferencePage("TicketServices_GetTickets", "Remote Services\\Ticket Services", "Ticket Services/Get Tickets", PreferencePageTarget.Generic, new GetTicketsPrefPage());
			}
		    // Initialization errors are collected and returned instead of ending the load early.
		    errors.AddRange(TicketDataService.Instance.Initialize());
			LogHelper.Instance.Log("...Loaded.");
			return errors;
		}

		public ErrorList Activate()
		{
			var errors = new ErrorList();
			LogHelper.Instance.Log("Ticket Services Kernel Extension Activate:");
			errors.AddRange(TicketDataService.Instance.Start());
		    LogHelper.Instance.Log("...Activated.");
			return errors;
		}
		
		public ErrorList Reset()
		{
			var errors = new ErrorList();
			LogHelper.Instance.Log("Ticket Services Kernel Extension Reset:");
			// If the registry service is missing, nothing is registered and the returned list
			// stays empty, so the caller sees no error.
			var kernelFunctionService = ServiceLocator.Instance.GetService<IKernelFunctionRegistryService>();
			if (kernelFunctionService != null)
			{
				LogHelper.Instance.Log("...Register Ticket Services kernel functions.");
				// The assembly containing each function class is passed, each paired with its own
				// group label.
				kernelFunctionService.RegisterKernelFunctions(typeof (TicketServicesFunctions).Assembly,
				                                              "Ticket Services");
				LogHelper.Instance.Log("...Register Ticket Data Service kernel functions.");
				kernelFunctionService.RegisterKernelFunctions(typeof (TicketDataServiceFunctions).Assembly,
				                                              "Ticket Data Service");
			}
			return errors;
		}
		#endregion
    }
}
