/*
 * Runs the module's startup sequence as a singleton created on first access. Start sets the
 * culture, checks for audio output devices, starts a Stopwatch and hosts ManagerService. It then
 * loads the test and runs an XnaWindow; once the window run returns, the service host is closed.
 * With no command-line arguments the module runs in separate-PC mode: it listens over TCP and
 * blocks until the service reports a loaded test. With arguments it uses the embedded binding,
 * parses session parameters from the first argument and starts a watchdog that exits the window
 * after 30 seconds. Failures are recorded through ErpErrorManager into ExceptionList rather than
 * thrown to the caller.
 */
namespace Ralvidor.ERP
{
    using Ralvidor.CommonData;
    using Ralvidor.CommonData.ERP;
    using Ralvidor.CommonData.ERP.Data;
    using Ralvidor.CommonData.Lan;
    using Ralvidor.CommonData.Logging;
    using Ralvidor.ERP.Data;
    using Ralvidor.ERP.Data.Commands;
    using Ralvidor.ERP.ErrorHandling;
    using Ralvidor.ERP.Properties;
    using Ralvidor.ERP.Services;
    using Ralvidor.Win32API;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.ServiceModel.Dispatcher;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using System.Threading;
    using Test = Ralvidor.ERP.Data.Test;

    /// <summary>
    /// Holds the session state shared by the service, the window and error handling; ManagerService
    /// receives this instance through SetController, and ErpErrorManager reaches ExceptionList
    /// through Instance.
    /// </summary>
    internal sealed class ErpModuleController
    {
        public ManagerService ManagerService;
        public ERPSessionParameters Params;
        private static ErpModuleController instance;
        public string[] args;
        public bool InReporting;
        private bool DebugEnabled = false;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();
        /// <summary>
        /// Created on the first access and the same object returned afterwards.
        /// </summary>
        public static ErpModuleController Instance { get { return instance ?? (instance = new ErpModuleController()); } }
        /// <summary>
        /// True exactly when Start received an empty argument list.
        /// </summary>
        public bool SeparatePC { get; private set; }
        public State State { get; private set; }
        public Test RealTest { get; set; }
        public Test Test { get; private set; }
        /// <summary>
        /// Started before the service is hosted, so in separate-PC mode its reading includes the
        /// time spent waiting for the test to load; the watchdog compares it against 30000 ms.
        /// </summary>
        public Stopwatch Timer { get; private set; }
        public StringBuilderLogger DelayInfo = new StringBuilderLogger(new System.Text.StringBuilder());
        /// <summary>
        /// Filled by ErpErrorManager as failures occur during startup and the window run.
        /// </summary>
        public List<FaultException> ExceptionList = new List<FaultException>();
        public StringBuilderLogger TimerAccuracyInfo = new StringBuilderLogger(new System.Text.StringBuilder());
        public XnaWindow Window { get; private set; }

        public ReportCollector reportCollector = new ReportCollector();

        public Test СalibrationTest { get; set; }

        public void Start(string[] _args)
        {
            #region Debug stuff
            // AllocConsole gives the process a console window so the Console.WriteLine traces
            // below become visible.
            if (DebugEnabled)
            {
                AllocConsole();
            }
            #endregion

            this.args = _args;
            // For example, starting with one argument gives SeparatePC false, the embedded service
            // binding, parsed parameters and the 30-second watchdog.
            this.SeparatePC = this.args.Length == 0;

            if (this.DebugEnabled)
            {
                Console.WriteLine("SetCultureForReporting()");
            }
            // Sets the culture on the calling thread only, before any other startup step runs on
            // it.
            this.SetCultureForReporting();
            try
            {
                if (this.DebugEnabled)
                {
                    Console.WriteLine("CheckPreConditions()");
                }
                // A missing audio output device has already been recorded as an error, so Start
                // returns without hosting the service or opening a window.
                if (!CheckPreConditions())
                {
                    return; 
                }

                this.State = new State { ERPState = ERPState.None };
                this.Timer = new Stopwatch();

                if (this.DebugEnabled)
                {
                    Console.WriteLine("Timer.Start()");
                }
                this.Timer.Start();

                if (this.DebugEnabled)
                {
                    Console.WriteLine("StartService()");
                }
                // In separate-PC mode this call blocks until the manager service reports
                // TestLoaded.
                var serviceHost = this.StartService();
                // A null host means no listen address was found, and the user has already been
                // shown a message box.
                if (serviceHost == null)
                {
                    Application.Exit();
                    return;
                }

                if (this.DebugEnabled)
                {
                    Console.WriteLine("FillInfo()");
                }
                // Runs on its own thread, so computer and process information may still be
                // collecting while the window starts.
                this.FillInfo();

                if (this.args.Length > 0)
                {
                    // Only the first argument is parsed; any further arguments are ignored.
                    this.Params = ERPSessionParameters.Parse(this.args[0]);                    
                }               
                else 
                {
                    if (!this.SeparatePC)
                    {
                        this.Params = new ERPSessionParameters();
                    }
                }

                // Without parameters or a file name, the test is parsed from the embedded
                // Calibration resource instead of loaded from a file.
                if (this.Params != null && this.Params.FileName != null && this.Params.FileName != string.Empty)
                {
                    this.Test = Test.Load(this.Params.FileName);
                }
                else
                {
                    this.Test = Test.Parse(Resource.Calibration);
                }

                if (!this.SeparatePC)
                {
                    if (this.DebugEnabled)
                    {
                        Console.WriteLine("StartResponseWaiting()");
                    }
                    // Only the embedded mode gets the 30-second limit on the window.
                    this.StartResponseWaiting();
                }

                try
                {
                    if (this.DebugEnabled)
                    {
                        Console.WriteLine("ComputerInformation.PreInit()");
                    }
                    ComputerInformation.PreInit();
                    this.Window = new XnaWindow();                   

                    if (this.DebugEnabled)
                    {
                        Console.WriteLine("Window.Run");
                    }
                    // The inner catch records window failures so that the service host below is
                    // still closed.
                    this.Window.Run();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
                }

                if (this.DebugEnabled)
                {
                    Console.WriteLine("serviceHost.Close");
                }
                serviceHost.Close();
                if (this.DebugEnabled)
                {
                    Console.WriteLine("Application.Exit();");
                }
                Application.Exit();
            }
            catch (Exception e)
            {
                // A failure thrown outside the inner try, for example while loading the test,
                // skips closing the host and is only printed and recorded.
                Console.WriteLine(e);
                ErpErrorManager.ProcessUnknownError(e.Message, e.StackTrace);
            }
        }

        private void FillInfo()
        {
            // Unlike the watchdog this is a foreground thread; it stores the computer description
            // and the process list in reportCollector when both calls finish.
            new Thread(() =>
            {
                this.reportCollector.ComputerInformation = new ComputerInformation().ToString();
                this.reportCollector.StartProcessesInfo = ComputerInformation.GetProcessesInfo();
            }).Start();
        }
        private static bool CheckPreConditions()
        {
            bool result = true;

            // waveOutGetNumDevs returns the number of waveform audio output devices; zero records
            // NoAudioDevices and fails the check.
            if (Win32.waveOutGetNumDevs() == 0)
            {
                ErpErrorManager.ProcessError(ErpErrorCode.NoAudioDevices);
                result = false;
            }

            return result;
        }
        private void SetCultureForReporting()
        {
            // Fixes number and date formatting to German conventions, such as a comma decimal
            // separator, for work done on this thread.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        }
        private void SetTestData(out string[] args)
        {
            args = new string[2];
            args[0] = Resources.Test;
            args[1] = "";
        }
        private void StartResponseWaiting()
        {
            // Polls every 100 ms for the life of the process; once the timer passes 30000 ms and a
            // window exists, it calls Window.Exit on each later poll, since the loop never ends.
            // IsBackground keeps this thread from holding the process open.
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(100);
                    if (this.Timer.ElapsedMilliseconds > 30000 && this.Window != null)
                    {
                        this.Window.Exit();
                    }
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Starts one TCP host per physical address in separate-PC mode, or one embedded host
        /// otherwise; ManagerService ends up holding the instance from the last host started.
        /// </summary>
        private IEnumerable<ServiceHost> ___StartService()
        {
            List<ServiceHost> serviceHostArr = null;
            if (this.SeparatePC)
            {
                var ipAdresses = IpAdressHelper.GetPhysicalIPAdresses();
                if (ipAdresses == null || ipAdresses.Length <= 0)
                {
                    MessageBox.Show("Error", "Network card not found", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return null;
                }

                serviceHostArr = new List<ServiceHost>();

                foreach (var ipAdress in ipAdresses)
                {
                    var serviceHost = Ralvidor.CommonData.ERP.ServiceControl.StartService<ManagerService, IManagerService>(ServiceControl.BindingType.Tcp, out this.ManagerService, ipAdress);
                    serviceHostArr.Add(serviceHost);
                }
            }
            else
            {
                serviceHostArr = new List<ServiceHost>();
                var serviceHost = Ralvidor.CommonData.ERP.ServiceControl.StartService<ManagerService, IManagerService>(ServiceControl.BindingType.Embedded, out this.ManagerService);
                serviceHostArr.Add(serviceHost);
            }
            return serviceHostArr;
        }

        /// <summary>
        /// In separate-PC mode the service listens over TCP on the ListenAddress setting, or on the
        /// physical network address where it is empty; otherwise it uses the embedded binding. A
        /// null return means no address was found.
        /// </summary>
        private ServiceHost StartService()
        {
            ServiceHost serviceHost;

            if (this.SeparatePC)
            {
                var ipAdress = System.Configuration.ConfigurationManager.AppSettings["ListenAddress"];
                if (string.IsNullOrEmpty(ipAdress))
                    ipAdress = IpAdressHelper.GetPhysicalIPAdress();
                if (string.IsNullOrEmpty(ipAdress))
                {
                    MessageBox.Show("Error", "Network card not found", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return null;
                }
                serviceHost = Ralvidor.CommonData.ERP.ServiceControl.StartService<ManagerService, IManagerService>(ServiceControl.BindingType.Tcp, out this.ManagerService, ipAdress);
                // SetController must follow StartService, because only then does the out parameter
                // hold the service instance.
                this.ManagerService.SetController(this);

                // Blocks the caller, polling every 100 ms with no time limit, until the service's
                // TestLoaded flag turns true.
                WaitTestLoaded(this.ManagerService);
            }
            else
            {
                serviceHost = Ralvidor.CommonData.ERP.ServiceControl.StartService<ManagerService, IManagerService>(ServiceControl.BindingType.Embedded, out this.ManagerService);
                this.ManagerService.SetController(this);
            }
            return serviceHost;
        }

        private void WaitTestLoaded(ManagerService managerService)
        {
            while (!managerService.TestLoaded)
            {
                Thread.Sleep(100);
            }
        }
    }
}
