/*
 * Base Windows service that fixes the paths, port and event-log source from abstract members that
 * a subclass supplies, and ties the service lifecycle to CommunicationService. Start creates the
 * communication service, Stop disposes it and closes the system log, and power events do the same
 * on suspend and restart it on resume. IsActive records whether the service is meant to be
 * running, which the resume path checks before starting again.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Garlatix.AuthoringService.Log;

namespace Garlatix.AuthoringService
{
    public abstract class ServiceCore : ServiceBase
    {
        /// <summary>
        /// Read and written only under _lock through IsActive, so checks such as the one on resume
        /// see the latest value.
        /// </summary>
        private volatile bool _isActive = false;
        public bool IsActive
        {
            get
            {
                lock(_lock)
                {
                    return _isActive;
                }
            }
            set
            {
                lock(_lock)
                {
                    _isActive = value;
                }
            }
        }

        // Logger
        private EventLog eventLog;

        // Communication Service
        private CommunicationService _service;

        /// <summary>
        /// These static values are set by whichever ServiceCore instance is constructed and are
        /// read elsewhere, for example when locating the configuration file.
        /// </summary>
        public static string ProgramDataPath
        {
            get;
            private set;
        }
        public static string BackupDataPath
        {
            get;
            private set;
        }
        public static string ServicePipePath
        {
            get;
            private set;
        }

        public static int EventPortNumber
        {
            get;
            private set;
        }

        readonly object _lock = new object();

		/// <summary>
		/// The abstract getters are called from the base constructor, so a subclass override runs
		/// before the subclass's own constructor body and can rely only on field initializers.
		/// </summary>
		protected ServiceCore() : base()
        {
            ProgramDataPath = GetProgramDataPath();
            BackupDataPath = GetBackupDataPath();
            ServicePipePath = GetServicePipePath();
            EventPortNumber = GetEventPortNumber();
            InitializeComponent();
       }


        public static ServiceCore CreateService()
        {
            // The concrete subclass is fixed here, so every path, port and name comes from its
            // overrides.
            return new SXSignControlService();
        }

        // methods that should be implemented
        protected abstract string GetServicePipePath();
        protected abstract int GetEventPortNumber();
        protected abstract string GetProgramDataPath();
        protected abstract string GetBackupDataPath();
        protected abstract string GetSourceName();
        protected abstract string GetProductName();

        /// <summary>
        /// Sets the event-log source and enables power events, which are needed for OnPowerEvent to
        /// be called.
        /// </summary>
        private void InitializeComponent()
        {
            eventLog = new EventLog();
            ((System.ComponentModel.ISupportInitialize)(eventLog)).BeginInit();
            eventLog.Source = GetSourceName();
            this.CanHandlePowerEvent = true;
            ((System.ComponentModel.ISupportInitialize)(eventLog)).EndInit();
        }

        protected override void OnStart(string[] args)
        {
            // Logged before the service starts; if Start returns null, IsActive stays true with no
            // communication service.
            SystemLogManager.WriteInfo(GetProductName() + " Start");
            IsActive = true;
            _service = CommunicationService.Start();
        }

        /// <summary>
        /// Errors while disposing are only written to the console, so the service still ends up
        /// inactive with no reference held.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                SystemLogManager.WriteInfo(GetProductName() + " Stop");
                if (_service != null)
                {
                    _service.Dispose();
                    // Closed after Dispose so that log writes made during shutdown can still go
                    // out.
                    SystemLogManager.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{DateTime.Now} {ex.Message}");
                Console.WriteLine(ex.StackTrace);
            }
            IsActive = false;
            _service = null;
            Console.WriteLine($"{DateTime.Now} OnStop Finished");
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Console.WriteLine($"{DateTime.Now} OnPowerEvent {powerStatus}");
            // On suspend, the reference is cleared and IsActive set false before disposal, so the
            // resume branch sees an inactive service and starts a new one.
            if(powerStatus == PowerBroadcastStatus.Suspend)
            {
                if(_service != null)
                {
                    var suspendService = _service;
                    _service = null;
                    IsActive = false;
                    try
                    {
                        SystemLogManager.WriteInfo(GetProductName() + " Suspend");
                        SystemLogManager.Close();
                        // Dispose clears CommunicationService's static instance, which lets the
                        // Start on resume construct a fresh one.
                        suspendService.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"{DateTime.Now} {ex.Message}");
                        Console.WriteLine(ex.StackTrace);
                    }
                }
            }
            if (powerStatus == PowerBroadcastStatus.ResumeSuspend || powerStatus == PowerBroadcastStatus.ResumeAutomatic)
            {
                // A resume without a prior suspend finds IsActive true and keeps the running
                // service.
                if(!IsActive)
                {
                    IsActive = true;
                    SystemLogManager.WriteInfo(GetProductName() + " Re-Start with Resume");
                    _service = CommunicationService.Start();
                }
            }
            return base.OnPowerEvent(powerStatus);
        }

        /// <summary>
        /// Public wrappers let Program drive the protected lifecycle methods when running from a
        /// console.
        /// </summary>
        public void OnStartConsole(string[] args)
        {
            OnStart(args);
        }

        public void OnStopConsole()
        {
            OnStop();
        }
    }

}
