/*
 * Data-contract trial holding images, sounds and texts as Stimulus lists, created empty in the
 * constructor, plus an exposition, label and ID. The sorting methods turn stimulus start times
 * into ascending TimeSpan lists.
 */
namespace Ralvidor.CommonData.ERP
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  using Ralvidor.CommonData.XmlSerialization;

  [Serializable]
  [DataContract]
  public class Trial
  {
    public Trial()
    {
      this.Images = new List<Stimulus>();
      this.Sounds = new List<Stimulus>();
      this.Texts = new List<Stimulus>();
    }

    [XmlAttribute]
    [DataMember]
    public int Exposition
    {
      get;
      set;
    }

    [XmlAttribute]
    [DataMember]
    public int Label
    {
      get;
      set;
    }

    [XmlAttribute]
    [DataMember]
    public string ID
    {
      get;
      set;
    }

    [DataMember]
    public List<Stimulus> Images
    {
      get;
      set;
    }

    [DataMember]
    public List<Stimulus> Sounds
    {
      get;
      set;
    }

    [DataMember]
    public List<Stimulus> Texts
    {
      get;
      set;
    }

    /// <summary>
    /// Merges image and text start times before sorting. For example, an image at 300 and a text at
    /// 100 give [100 ms, 300 ms]. Duplicate times are kept.
    /// </summary>
    public List<TimeSpan> GetSortedByTimeVisualStimulus()
    {
      var x1 = this.Images.Select(x => x.StartTime);
      var x2 = this.Texts.Select(x => x.StartTime);
      return x1.Concat(x2).OrderBy(x => x).Select(x => TimeSpan.FromMilliseconds(x)).ToList();
    }

    public List<TimeSpan> GetSortedByTimeAudialStimulus()
    {
      return this.Sounds.Select(x => x.StartTime).OrderBy(x => x).Select(x => TimeSpan.FromMilliseconds(x)).ToList();
    }

    /// <summary>
    /// Copies the trial through CloneService.Clone and returns whatever that method places in the
    /// out parameter.
    /// </summary>
    public Trial Clone()
    {
      Trial trial;
      CloneService.Clone(this, out trial);
      return trial;
    }
  }
}
