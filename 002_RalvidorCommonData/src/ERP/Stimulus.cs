/*
 * Data-contract stimulus with an ID, a start time and an exposition. Trial reads StartTime as
 * milliseconds when it sorts stimuli.
 */
namespace Ralvidor.CommonData.ERP
{
  using System;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  [Serializable]
  [DataContract]
  public class Stimulus
  {
    [XmlAttribute]
    [DataMember]
    public Int32 StartTime
    {
      get;
      set;
    }

    [XmlAttribute]
    [DataMember]
    public Int32 Exposition
    {
      get;
      set;
    }

    [XmlAttribute]
    [DataMember]
    public String ID
    {
      get;
      set;
    }
  }
}
