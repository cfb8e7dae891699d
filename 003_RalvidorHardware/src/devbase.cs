using Ralvidor.Essentials;
using Ralvidor.Hardware.Protocol;

namespace Ralvidor.Hardware
{
   #region Auxiliary types and members
   // Firmware updating stage
   public delegate void UpdateFirmwareCallBack(UpdateFirmwareStage Stage, int Parameter = 0);
   /// <summary>
   /// Stages reported through UpdateFirmwareCallBack; the meaning of Parameter depends on the
   /// stage.
   /// </summary>
   public enum UpdateFirmwareStage
   {
      None,                     // no update is currently going on
      Initialize,               // pre-updating stage, where e.g. parameter is element count
      BlockCountDetect,         // device passed validation and block count is read off
      WrittingBlock,            // after writing block parameter is set to index of written block
      WrittingComplete          // after all writing is complete
   }
   #endregion // End of Auxiliary types and members
}
