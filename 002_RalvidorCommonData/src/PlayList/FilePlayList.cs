/*
 * Keeps a list of files with a wait interval and sort column for XML storage, on top of
 * LibraryItem. Entries may be null after loading, so each list method either creates it or returns
 * early. Element IDs are random numbers from CommonProc, retried until unique within Entries. Only
 * checked entries with a file name count in GetFileNameList and GetDescription. Clone copies the
 * base item and then each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Ralvidor.CommonData.PlayList
{
    [Serializable]
    public class FilePlayList : LibraryItem, ICloneable
    {
        /// <summary>
        /// -1 means no interval is set. It isn't serialised directly but through the _Interval
        /// string attribute.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int WaitInterval = -1;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ListType")]
        public PlayListType ListType;

        public const int WaitIntervalMin = 1;
        public const int WaitIntervalMax = 3600;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Sort")]
        public string SortColumn;

        /// <summary>
        /// Serialised under its field name, with each element typed as "File" by
        /// FilePlayListElement's XmlType.
        /// </summary>
        public List<FilePlayListElement> Entries = new List<FilePlayListElement>();

        public FilePlayList(PlayListType ListType)
        {
            this.ListType = ListType;
        }

        public FilePlayList()
        {
        }

        /// <summary>
        /// Clamps to 1..3600: -1 becomes 1 and 5000 becomes 3600, so after validation the interval
        /// always counts as set.
        /// </summary>
        public void ValidateWaitInterval()
        {
            if (WaitInterval < 1) WaitInterval = 1;

            if (WaitInterval > WaitIntervalMax) WaitInterval = WaitIntervalMax;
        }

        /// <summary>
        /// A negative interval gives null and XmlSerializer then omits the Wait attribute. Text
        /// that doesn't parse reads back as -1.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "Wait")]
        public string _Interval
        {
            get
            {
                if (WaitInterval < 0) return null;
                return WaitInterval.ToString();
            }

            set
            {
                int _interval;
                if(int.TryParse(value, out _interval)) 
                {
                    WaitInterval = _interval;
                }
                else WaitInterval = -1;
            }
        }

        /// <summary>
        /// Linear search by ID; returns null when Entries is null or no element has the ID.
        /// </summary>
        private FilePlayListElement GetElement(int ID)
        {
            if (this.Entries != null)
            {
                foreach (FilePlayListElement element in Entries)
                {
                    if (element.ID == ID) return element;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws until GetElement finds no match, so the ID is unique only among the current
        /// Entries.
        /// </summary>
        public void CalculateID(FilePlayListElement elem)
        {
            int ID = -1;
            do
            {
                ID = CommonProc.GetRandom(0xffffff); //max 
            } while (GetElement(ID) != null);
            elem.ID = ID;
        }



        /// <summary>
        /// В даннный момент функция всегда возвращает FullPath, но в будущем ее функционал 
        /// может поменяться
        /// </summary>
        /// <returns></returns>
        public FilePlayListElement CreateNewElement_(string FullFileName)
        {
                // The element is neither added to Entries nor given an ID, so ID stays -1 until
                // CalculateID is called.
                FilePlayListElement element  = new FilePlayListElement();
                element.FullFileName = FullFileName;
                return element;
        }

        public FilePlayListElement CreateNewElement_(FilePlayListElement existingElem)
        {
                // Returns a MemberwiseClone of the element, not added to the list, and a null
                // argument throws.
                FilePlayListElement element = existingElem.Clone() as FilePlayListElement;
                return element;
        }

        /// <summary>
        /// Entries keep their list order; unchecked entries and those with a null or empty name are
        /// skipped.
        /// </summary>
        public List<string> GetFileNameList()
        {
            List<string> nameList = new List<string>();

            if (this.Entries != null)
            {
                int _cnt = Entries.Count;
                for (int k = 0; k < _cnt; k++)
                {
                    FilePlayListElement elem = Entries[k];
                    if (elem.Checked)
                        if (!string.IsNullOrEmpty(elem.FullFileName))
                        {
                            nameList.Add(elem.FullFileName);
                        }
                }
            }

            return nameList;
        }

        /// <summary>
        /// Joins the bare file names of the same entries that GetFileNameList returns. Full names
        /// "d/a.txt" and "d/b.txt" give "a.txt, b.txt", and a null Entries gives "".
        /// </summary>
        public string GetDescription()
        {
            if (Entries != null)
            {
                StringBuilder sb = new StringBuilder();

                int _cnt = Entries.Count;
                for (int k = 0; k < _cnt; k++)
                {
                    FilePlayListElement elem = Entries[k];
                    if (elem.Checked)
                        if (!string.IsNullOrEmpty(elem.FullFileName))
                        {
                            //определим имя файла
                            string name = Path.GetFileName(elem.FullFileName);
                            if (sb.Length > 0)
                                sb.AppendFormat(", {0}", name);
                            else 
                                sb.Append(name);
                        }
                }
                return sb.ToString();
             }
            return "";
        }

        /// <summary>
        /// The interval is clamped before the base class validates its own parameters.
        /// </summary>
        public override void ValidateParameters()
        {
            this.ValidateWaitInterval();
            base.ValidateParameters();
        }

        public void Add(FilePlayListElement elem)
        {
            // Entries is created on demand because XML loading or Clone can leave it null.
            if (Entries == null) Entries = new List<FilePlayListElement>();

            Entries.Add(elem);
        }

        public void Insert(int StartIndex, FilePlayListElement elem)
        {
            if (Entries == null) Entries = new List<FilePlayListElement>();

            Entries.Insert(StartIndex, elem);
        }

        public void AddRange(List<FilePlayListElement> elemlist)
        {
            if (Entries == null) Entries = new List<FilePlayListElement>();

            Entries.AddRange(elemlist);
        }

        public void InsertRange(int StartIndex, List<FilePlayListElement> elemlist)
        {
            if (Entries == null) Entries = new List<FilePlayListElement>();

            Entries.InsertRange(StartIndex, elemlist);
        }

        public void RemoveAt(int Index)
        {
            if (Entries == null) return;

            Entries.RemoveAt(Index);
        }

        public void RemoveRange(List<FilePlayListElement> list)
        {
            if (Entries == null) return;

            // FilePlayListElement does not override Equals, so Contains matches by reference;
            // removing an equal-looking copy has no effect.
            Entries.RemoveAll(delegate(FilePlayListElement x) { return list.Contains(x); });
        }

        public int IndexOf(FilePlayListElement elem)
        {
            if (Entries == null) return -1;

            return Entries.IndexOf(elem);
        }

        public void RemoveAll()
        {
            if (Entries == null) return;
            Entries.Clear();
        }

        /// <summary>
        /// Out-of-range indices leave the list unchanged and return false.
        /// </summary>
        public bool Swap(int index1, int index2)
        {
            if ((index1 >= 0) && (index1 < Entries.Count) &&
                (index2 >= 0) && (index2 < Entries.Count))
            {
                FilePlayListElement temp = Entries[index1];
                Entries[index1] = Entries[index2];
                Entries[index2] = temp;
                return true;
            }
            return false;
        }

        public override object Clone()
        {
            // Entries are rebuilt from element clones, so the copy's list can be reordered or
            // edited separately.
            FilePlayList obj = base.Clone() as FilePlayList;
            if (this.Entries != null)
            {
                obj.Entries = new List<FilePlayListElement>();
                foreach (FilePlayListElement element in this.Entries)
                {
                    obj.Entries.Add(element.Clone() as FilePlayListElement);
                }

            }
            else obj.Entries = null;
            return obj;
        }
    }


    [System.Xml.Serialization.XmlType("File")]
    public class FilePlayListElement : ICloneable
    {
        /// <summary>
        /// Maps Checked to 1 or 0 for XML. When read back, any nonzero byte means checked.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "State")]
        public byte __State
        {
            get
            {
                if (Checked) return 1;
                else return 0;
            }

            set
            {
                if (value == 0) Checked = false;
                else Checked = true;
            }
        }

        /// <summary>
        /// Only State and Name are saved. ID, position, volume, colour and error live in memory
        /// only, and ID starts at -1 until assigned.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ID = -1;
        [System.Xml.Serialization.XmlIgnore]
        public bool Checked = true;

        [System.Xml.Serialization.XmlIgnore]
        public string CompactFileName;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string FullFileName;

        [System.Xml.Serialization.XmlIgnore]
        public long Position;

        [System.Xml.Serialization.XmlIgnore]
        public long Total;

        [System.Xml.Serialization.XmlIgnore]
        public float Volume;

        [System.Xml.Serialization.XmlIgnore]
        public ColorStorage Color = new ColorStorage(0xff808080);

        [System.Xml.Serialization.XmlIgnore]
        public FilePlayListElementError Error;

        public FilePlayListElement()
        {
        }

        /// <summary>
        /// These constructors set ID to 0 rather than -1, so callers that need a unique ID still
        /// call CalculateID.
        /// </summary>
        public FilePlayListElement(string CompactFileName, string FullFileName)
        {
            this.CompactFileName = CompactFileName;
            this.FullFileName = FullFileName;
            this.ID = 0;
            this.Checked = true;
        }

        public FilePlayListElement(string FullFileName)
        {
            // The compact name is the file name part of the full path.
            this.CompactFileName = System.IO.Path.GetFileName(FullFileName);
            this.FullFileName = FullFileName;
            this.ID = 0;
            this.Checked = true;
        }

        public object Clone()
        {
            // A shallow copy: the clone holds the same references as the source, Color and Error
            // included.
            FilePlayListElement obj = this.MemberwiseClone() as FilePlayListElement;
            return obj;
        }

        public override string ToString()
        {
            return FullFileName;
        }
    }
}
