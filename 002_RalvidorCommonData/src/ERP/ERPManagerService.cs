namespace Ralvidor.CommonData.ERP
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using Ralvidor.CommonData.Lan;

    /// <summary>
    /// There is one shared instance, and calls can run at the same time. TryStart and
    /// KillERPProcess can therefore overlap.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ERPManagerService : IERPManagerService
    {
        private PCData pcdata;

        private readonly object startLock = new object();

        public ERPManagerService()
        {
            pcdata = new PCData { MachineName = Environment.MachineName, OS = LanComputersInfo.GetPCFriendlyName() };
        }

        #region Implementation of IERPManagerService

        /// <summary>
        /// Gets or sets the ERP path.
        /// </summary>
        /// <value>The ERP path.</value>
        public string ERPPath { get; set; }

        /// <summary>
        ///  Профиль Erp может быть только один
        /// </summary>
        public bool TryStart()
        {
            lock (startLock)
            {
                // Only one ERP process is allowed. If one already runs, nothing starts and the result
                // is false.
                if (Process.GetProcessesByName("ERP").Any())
                {
                    return false;
                }
                try
                {
                    Process started = Process.Start(ERPPath);
                    // The started program counts as the ERP process whatever its name. Once it has
                    // ended with no ERP process running, the result is false; otherwise it gets
                    // 500 ms to come up.
                    if (started.HasExited && !Process.GetProcesses().Any(x => x.ProcessName == "ERP"))
                        return false;
                    Thread.Sleep(500);
                }
                catch (Exception)
                {
                    return false;
                }

                // Returns false when Process.Start threw or the program ended; true means the ERP
                // process was started.
                return true;
            }
        }

        public void CheckError() {}

        /// <summary>
        /// Gets the information.
        /// </summary>
        /// <returns>Information about PC.</returns>
        public PCData GetInfo() { return pcdata; }

        /// <summary>
        /// Kill all ERP processes.
        /// </summary>
        public void KillERPProcess()
        {
            var processes = Process.GetProcessesByName("ERP");
            foreach (var process in processes)
            {
                try
                {
                    // Processes that already exited or cannot be killed are skipped, so the rest
                    // are still attempted.
                    process.Kill();
                }
                catch (Exception)
                {
                    continue;
                }
            }
        }
        #endregion
    }
}
