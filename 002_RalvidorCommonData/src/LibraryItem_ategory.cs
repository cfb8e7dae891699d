/*
 * Holds named, categorised library entries with an expanded flag, grouped in a set whose Clone
 * gives the copy its own list of cloned categories.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Ralvidor.CommonData
{
    public class LibraryItemСategorySet : ICloneable
    {
        /// <summary>
        /// Each category is written as its own repeated element named after this field, with no
        /// wrapping list element.
        /// </summary>
        [XmlElement]
        public List<LibraryItemСategory> CategoryList;

        public object Clone()
        {
            LibraryItemСategorySet obj = this.MemberwiseClone() as LibraryItemСategorySet;
            if (CategoryList != null)
            {
                obj.CategoryList = new List<LibraryItemСategory>();
                foreach (var t in CategoryList)
                {
                    obj.CategoryList.Add(t.Clone() as LibraryItemСategory);
                }
            }
            else
                obj.CategoryList = null;
            return obj;
        }
    }

    public class LibraryItemСategory : ICloneable
    {
        [XmlAttribute(AttributeName = "Category")]
        public string CategoryName;

        [XmlAttribute(AttributeName = "Name")]
        public string Name;

        /// <summary>
        /// A category read without this attribute stays expanded.
        /// </summary>
        [XmlAttribute(AttributeName = "Expanded")]
        public bool Expanded = true;

        public override string ToString()
        {
            return Name + " " + CategoryName + " " + Expanded.ToString();
        }

        #region ICloneable Members
        /// <summary>
        /// All fields are strings or a bool, so the member-wise copy is independent. It is virtual,
        /// so a derived class's override is the one the set's Clone calls.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
