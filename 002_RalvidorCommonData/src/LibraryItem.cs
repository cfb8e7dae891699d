/*
 * Holds one library entry: a version and parameters that are written to XML, plus a base folder
 * path that is not. Path helpers join that base folder with the relative file name stored in the
 * parameters, or strip the base folder back off a full name. Virtual hooks tidy the name before
 * saving and reset the status after loading. Clone copies the item and its parameters separately.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace Ralvidor.CommonData
{
    public class LibraryItem: ICloneable
    {
        [XmlAttribute(AttributeName = "Version")]
        public int Version;

        [XmlElement]
        public LibraryItemParameters Parameters = new LibraryItemParameters();

        /// <summary>
        /// Kept out of the XML. The path helpers below return null or fall back to it, so it must
        /// be set before they are used.
        /// </summary>
        [XmlIgnore]
        public string BaseLibraryPath;
        [XmlIgnore]
        public string XmlParseError;

        /// <summary>
        /// Does the reverse of GetFullFileName. For base "C:\Lib\", name "C:\Lib\a\b.xml" and ext
        /// ".xml", it returns "a\b". A name outside the base folder, or one with a different
        /// ending, gives null.
        /// </summary>
        public string ExtractLocalCompactFileName(string FullFileName, string Ext)
        {
            if (string.IsNullOrEmpty(FullFileName)) return null;
            if (string.IsNullOrEmpty(BaseLibraryPath)) return null;
            if (FullFileName.StartsWith(BaseLibraryPath) && FullFileName.EndsWith(Ext))
                return FullFileName.Substring(BaseLibraryPath.Length, FullFileName.Length - BaseLibraryPath.Length - Ext.Length);
            else return null;
        }

        /// <summary>
        /// Returns null unless both the base path and the relative name are set; the extension is
        /// appended exactly as given.
        /// </summary>
        public string GetFullFileName(string ext)
        {
            if (string.IsNullOrEmpty(BaseLibraryPath)) return null;
            if (string.IsNullOrEmpty(Parameters.CompactFileName)) return null;
            return string.Format("{0}{1}{2}", CommonProc.IncludeSeparator(BaseLibraryPath), Parameters.CompactFileName, ext);
        }

        /// <summary>
        /// Gives the folder that holds the item's file. It returns the base path alone when the
        /// relative name is missing or has no folder part.
        /// </summary>
        public string GetFullPath()
        {
            if (!string.IsNullOrEmpty(BaseLibraryPath) && !string.IsNullOrEmpty(Parameters.CompactFileName))
            {
                string filedir = CommonProc.ExtractPath(Parameters.CompactFileName, true);
                if (!string.IsNullOrEmpty(filedir)) return string.Format("{0}{1}", CommonProc.IncludeSeparator(BaseLibraryPath), filedir);
            }
            return BaseLibraryPath;
        }

        public virtual bool CheckBeforeSerialization()
        {
            if (Parameters != null)
            {
                Parameters.Name = CommonProc.ValidateString(Parameters.Name);
                Parameters.Thumbnail = CommonProc.ValidateString(Parameters.Thumbnail);
            }
            return true;
        }

        public virtual void CheckAfterDeserialization()
        {
            if (Parameters == null) Parameters = new LibraryItemParameters();
            // A loaded item starts as Unchanged. Only a missing name marks it Modified, and that
            // name is set to empty.
            if (Parameters.Status == LibraryItemStatus.Modified) Parameters.Status = LibraryItemStatus.Unchanged;
            if (Parameters.Name == null)
            {
                Parameters.Name = "";
                Parameters.Status = LibraryItemStatus.Modified;
            }
        }

        public virtual void ValidateParameters()
        {
        }

        public virtual bool IsAlive()
        {
            return true;
        }

        public virtual bool IsService
        {
            get { return Parameters != null && !string.IsNullOrEmpty(Parameters.ServiceID); }
        }

        public virtual void UpdateDependentFiles(List<string> FileList)
        {
        }

        public virtual void CloneDependentFiles(LibraryItem SourceItem)
        {
        }

        public virtual object Clone()
        {
            // MemberwiseClone shares the Parameters reference, so it is replaced with a separate
            // clone.
            LibraryItem li = (LibraryItem)this.MemberwiseClone();
            li.Parameters = (LibraryItemParameters)this.Parameters.Clone();
            return li;
        }

        public override string ToString()
        {
            return Parameters.ToString();
        }
    }
}
