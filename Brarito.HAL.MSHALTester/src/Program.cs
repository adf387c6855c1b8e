using System;
using System.Configuration;
using System.Windows.Forms;
using Brarito.HAL.Client;
using Brarito.HAL.Common.GUI.Functions;
using Brarito.IPC.Framework;

namespace Brarito.HAL.MSHALTester
{
    static class Program
    {
        /// <summary>
        /// Opens the engineering form on the HAL named by the first argument, else by the HardwareServiceURL setting.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["HardwareServiceURL"];
            Application.Run(new EngineeringForm(new ClientHelper(), new HardwareService(IPCProtocol.Parse(url)), new ButtonAspectsManager()));
        }
    }
}
