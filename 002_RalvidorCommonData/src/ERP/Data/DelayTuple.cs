/*
 * Data-contract record that pairs a trial number and a stimulus number with a delay. Test stores
 * lists of these for visual and audio delays.
 */
namespace Ralvidor.CommonData.ERP.Data
{
  using System;
  using System.Runtime.Serialization;

  [DataContract]
  public class DelayTuple
  {
    [DataMember]
    public Int32 TrialNum
    {
      get;
      set;
    }

    [DataMember]
    public Int32 StimulNum
    {
      get;
      set;
    }

    [DataMember]
    public Int32 Delay
    {
      get;
      set;
    }
  }
}
