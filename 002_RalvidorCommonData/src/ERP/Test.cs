/*
 * Test definition holding trials, responses and delay data, round-tripped as XML through Parse and
 * ToString. The constructor creates empty lists so that a new or deserialized instance starts
 * non-null. The delay lists are excluded from XML but kept in the data contract, while TrialDelays
 * is in neither.
 */
namespace Ralvidor.CommonData.ERP
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  using Ralvidor.CommonData.ERP.Data;

  [Serializable]
  [DataContract]
  public class Test
  {
    public Test()
    {
      this.Name = "";
      this.Trials = new List<Trial>();
      this.Responses = new List<Response>();
      this.VisualDelays = new List<DelayTuple>();
      this.AudioDelays = new List<DelayTuple>();
      this.TrialDelays = new List<double>();
    }

    [XmlAttribute]
    [DataMember]
    public String Name
    {
      get;
      set;
    }

    [XmlAttribute]
    [DataMember]
    public String TestType
    {
      get;
      set;
    }

    [DataMember]
    public List<Response> Responses
    {
      get;
      set;
    }

    [XmlIgnore]
    [DataMember]
    public List<DelayTuple> VisualDelays
    {
      get;
      set;
    }

    [XmlIgnore]
    [DataMember]
    public List<DelayTuple> AudioDelays
    {
      get;
      set;
    }

    [XmlIgnore]
    public List<Double> TrialDelays
    {
      get;
      set;
    }

    [DataMember]
    public List<Trial> Trials
    {
      get;
      set;
    }

    /// <summary>
    /// XmlSerializer throws InvalidOperationException on malformed or mismatched XML, and this
    /// method lets that exception propagate.
    /// </summary>
    public static Test Parse(String xml)
    {
      Test test = null;
      using (StringReader resultReader = new StringReader(xml))
      {
        XmlSerializer deserializer = new XmlSerializer(typeof(Test));
        test = (Test)deserializer.Deserialize(resultReader);
      }
      return test;
    }

    /// <summary>
    /// Returns the first trial whose ID matches by ordinal string equality, or null when none
    /// matches.
    /// </summary>
    public Trial GetTrialType(String id)
    {
      foreach (var x in this.Trials)
      {
        if (x.ID == id)
        {
          return x;
        }
      }
      return null;
    }

    public bool HasSound()
    {
      return this.Trials.Any(x => x.Sounds.Count > 0);
    }

    /// <summary>
    /// A trial counts as visual when it has at least one image or text.
    /// </summary>
    public bool HasVisual()
    {
      return this.Trials.Any(x => x.Images.Count + x.Texts.Count > 0);
    }

    public override String ToString()
    {
      String xml = null;

      using (StringWriter resultWriter = new StringWriter())
      {
        XmlSerializer serializer = new XmlSerializer(typeof(Test));
        serializer.Serialize(resultWriter, this);
        xml = resultWriter.ToString();
      }
      return xml;
    }
  }
}
