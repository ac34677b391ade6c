/*
 * Entry point that builds the concrete service and runs it either as a console program or under
 * the Windows service controller, and routes unhandled and XML-helper errors to the console and
 * system log. The same file defines ServiceConfiguration, the XML shape of the stored search
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Garlatix.AuthoringService.Log;

namespace Garlatix.AuthoringService
{
    static class Program
    {
        static void Main(string[] args)
        {
            // Created before the handlers are attached, so an exception thrown while constructing
            // the service is not reported by UnhandledException.
            var service = ServiceCore.CreateService();
            AppDomain.CurrentDomain.UnhandledException += UnhandledException;
            XmlHelper.Logger = (message, p) =>
            {
                SystemLogManager.WriteError(message, p);
            };

            // Interactive sessions run the service inline and stop it once Console.Read returns on
            // input.
            if(Environment.UserInteractive)
            {
                service.OnStartConsole(args);
                Console.WriteLine("Press any key to stop program");
                Console.Read();
                service.OnStopConsole();
            }
            else
            {
                System.ServiceProcess.ServiceBase.Run(service);
            }
        }

        private static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                Console.WriteLine($"{DateTime.Now} {ex.Message}");
                Console.WriteLine(ex.StackTrace);
                if (ex.InnerException != null)
                {
                    Console.WriteLine($"{DateTime.Now} {ex.InnerException.Message}");
                    Console.WriteLine(ex.InnerException.StackTrace);
                }
                SystemLogManager.WriteError(ex.Message);
                SystemLogManager.WriteError(ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// The default empty list means a stored document without address items still gives a non-null
    /// SpecificAddressList.
    /// </summary>
    [XmlRootAttribute("config")]
    public class ServiceConfiguration
    {
        [XmlElement("broadcast")]
        public bool UseBroadCastAddress { get; set; }

        [XmlElement("specific")]
        public bool UseSpecificAddress { get; set; }

        [XmlArray]
        [XmlArrayItem("address")]
        public List<string> SpecificAddressList { get; set; } = new List<string>();
    }
}
