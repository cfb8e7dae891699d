/*
 * Records failures for the controller by appending FaultException<ErpErrorCode> entries to the
 * singleton ErpModuleController's ExceptionList. ProcessError also writes the code to the default
 * console log. ProcessUnknownError stores UnknownError with all given messages joined by new lines
 * as the fault reason.
 */
namespace Ralvidor.ERP.ErrorHandling
{
    using Ralvidor.CommonData.ERP;
    using Ralvidor.CommonData.Logging;
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Windows.Forms;

    /// <summary>
    /// Класс добавляет коды ошибок в список исключений
    /// </summary>
    internal static class ErpErrorManager
    {
        public static void ProcessError(ErpErrorCode errorCode)
        {
            ConsoleLog.Default.WriteLine("errorCode {0}", errorCode);
            ErpModuleController.Instance.ExceptionList.Add(new FaultException<ErpErrorCode>(errorCode));
        }
        public static void ProcessUnknownError(params string[] messages)
        {
            ErpModuleController.Instance.ExceptionList.Add(new FaultException<ErpErrorCode>(ErpErrorCode.UnknownError, string.Join(Environment.NewLine, messages)));
        }
    }
}
