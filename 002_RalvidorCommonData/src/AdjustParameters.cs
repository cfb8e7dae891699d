/*
 * Groups adjustment parameters by integer ID for XML settings. AdjustParameter supplies the ID
 * attribute and a shallow clone. TrendAdjustGroup keeps a list of one parameter type, in which
 * entries are found by ID or created on demand.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
    public abstract class AdjustParameter : ICloneable
    {
        [XmlAttribute(AttributeName = "ID")]
        public int ID;
        public AdjustParameter() { }

        public virtual object Clone()
        {
            return MemberwiseClone();
        }
    }

    public class TrendAdjustGroup<T> where T : AdjustParameter,ICloneable,new()
    {
        [XmlElement(ElementName = "Item")]
        public List<T> list = null;

        /// <summary>
        /// Returns the first item with a matching ID and sets Created to false. Otherwise it
        /// creates the list if it is null, appends a new T with that ID and sets Created to true,
        /// so a repeated call with the same ID returns the same instance.
        /// </summary>
        public T GetGroupedParameter(int ID,ref bool Created)
        {
            Created = false;
            if (list != null)
            {
                foreach (T x in list)
                {
                    if (x.ID == ID)
                    {
                        return x;
                    }
                }
            }
            else
            {
                list = new List<T>();
            }
            T tOut = new T();
            tOut.ID = ID;
            list.Add(tOut);
            Created = true;
            return tOut;
        }




        /// <summary>
        /// MemberwiseClone runs first, then a fresh list of per-item clones replaces the shared
        /// list, so editing the copy's items leaves the source's items untouched; a null list stays
        /// null.
        /// </summary>
        public object Clone()
        {
            TrendAdjustGroup<T> grOut = MemberwiseClone()  as TrendAdjustGroup<T>;
            
            if (list != null)
            {
                grOut.list = new List<T>();
                foreach(T item in list)
                {
                    grOut.list.Add(((AdjustParameter)item).Clone() as T);
                }
            }
            else
            {
                grOut.list = null;
            }
            return grOut;
        }

    }


}
