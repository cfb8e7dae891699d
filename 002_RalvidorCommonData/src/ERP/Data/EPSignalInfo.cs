/*
 * Serializable bag of signal metadata: signal lengths, first ticks, delays, high and low
 * thresholds per modality, and the machine and version strings. Apart from the computed
 * VisualFirst flag, every member is a plain auto-property.
 */
namespace Ralvidor.CommonData.ERP.Data
{
  using System;

  [Serializable]
  public class EPSignalInfo
  {
    public long AudioSignalLength
    {
      get;
      set;
    }

    public int CalibrationDelay
    {
      get;
      set;
    }

    public string ERPSettings
    {
      get;
      set;
    }

    public long FirstTick
    {
      get;
      set;
    }

    public long FirstTickReal
    {
      get;
      set;
    }

    public string PresentedTrials
    {
      get;
      set;
    }

    public int PreviousDelay
    {
      get;
      set;
    }

    /// <summary>
    /// Computed and never stored: it is true whenever any audio signal length is recorded, whatever
    /// VisualSignalLength holds.
    /// </summary>
    public bool VisualFirst
    {
      get { return this.AudioSignalLength > 0; }
    }

    public long VisualSignalLength
    {
      get;
      set;
    }

    public string MachineName
    {
      get;
      set;
    }

    public string Version
    {
      get;
      set;
    }

    public float AudioHighTrashHold
    {
      get;
      set;
    }

    public float VisualHighTrashHold
    {
      get;
      set;
    }

    public float AudioLowTrashHold
    {
      get;
      set;
    }

    public float VisualLowTrashHold
    {
      get;
      set;
    }

    public EPSignalInfo()
    {
    }
  }
}
