/*
 * Holds electrode groups and the manager for a document's list of them. Each group is a record of
 * an ID, a glyph letter and pattern, a name and two colours. The manager draws new IDs from
 * GroupCommon's electrode-related range and retries until no group in its list has that ID. AddNew
 * and SetGroups store clones, not the groups passed in. AddToDepository works through
 * GroupDepoLink: it moves or copies groups to the front of the linked pool, then cuts the pool to
 * DepositoryLength entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;

namespace Ralvidor.CommonData.Composite
{
    /// <summary>
    /// XmlSerializer writes State, ID, Pattern, Glyph and Name as attributes and the two colours as
    /// child elements. Index and Created are not saved, so after loading they keep their defaults.
    /// </summary>
    public class ElectrodeGroup : ICloneable
    {
        [System.Xml.Serialization.XmlAttribute(AttributeName = "State")]
        public int State;//0 - absent 1 - present

        [System.Xml.Serialization.XmlAttribute(AttributeName = "ID")]
        public int ID;

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Pattern")]
        public byte GlyphPattern;

        /// <summary>
        /// A colour counts as assigned only when the top byte of its stored value is nonzero. The
        /// field initialisers and the ID constructor both use values with that byte set.
        /// </summary>
        public bool GlyphColorAssigned { get { return (GlyphColor.ToUint() & 0xff000000) != 0; } }
        public bool LineColorAssigned { get { return (LineColor.ToUint() & 0xff000000) != 0; } }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Glyph")]
        public string GlyphLetter = "A";

        [System.Xml.Serialization.XmlAttribute(AttributeName = "Name")]
        public string BaseName = "Nail";//Base Name

        public ColorStorage GlyphColor = new ColorStorage(0xff808080);

        public ColorStorage LineColor = new ColorStorage(0xff808080);

        [System.Xml.Serialization.XmlIgnore]
        public int Index;

        [System.Xml.Serialization.XmlIgnore]
        public bool Created = false;

        public ElectrodeGroup() { }

        /// <summary>
        /// Marks the group present and gives it the placeholder glyph "!" with the same value for
        /// glyph and line colour. BaseName keeps its field default.
        /// </summary>
        public ElectrodeGroup(int ID)
        {
            State = 1;
            this.ID = ID;
            this.GlyphLetter = "!";
            this.GlyphPattern = 0;
            GlyphColor.Set(0xffff33ff);
            LineColor.Set(0xffff33ff);
        }

        /// <summary>
        /// Both colours take the single colour argument, so glyph and line start out alike.
        /// </summary>
        public ElectrodeGroup(int ID, string GlyphLetter, Color color)
        {
            this.State = 1;
            this.ID = ID;
            this.GlyphLetter = GlyphLetter;
            GlyphPattern = 0;
            GlyphColor.Set(color);
            LineColor.Set(color);
        }


        /// <summary>
        /// A null argument resets ID to 0. A non-null group's settings are copied, the colours
        /// by value.
        /// </summary>
        public void Assign(ElectrodeGroup group)
        {
            if (group == null) { Reset(); return; }
            this.State = group.State;
            this.ID = group.ID;
            this.GlyphPattern = group.GlyphPattern;
            this.GlyphLetter = group.GlyphLetter;
            this.BaseName = group.BaseName;
            GlyphColor.Set(group.GlyphColor.ToUint());
            LineColor.Set(group.LineColor.ToUint());
        }

        public ElectrodeGroup(ElectrodeGroup group)
        {
            Assign(group);
        }

        public void Reset()
        {
            this.ID = 0;
        }

        /// <summary>
        /// BaseName, State, Index and Created are not compared, so two groups that differ only in
        /// name or state count as the same. A null argument gives false.
        /// </summary>
        public bool TheSame(ElectrodeGroup Group)
        {
            if (Group == null) return false;

            if (this.ID == Group.ID && this.GlyphLetter == Group.GlyphLetter &&
                this.GlyphPattern == Group.GlyphPattern && this.GlyphColor == Group.GlyphColor &&
                this.LineColor == Group.LineColor) 
                return true;

            return false;
        }


        /// <summary>
        /// MemberwiseClone copies the fields, and the clone then gets its own ColorStorage objects
        /// holding the same colour values.
        /// </summary>
        public object Clone()
        {
            ElectrodeGroup copy = this.MemberwiseClone() as ElectrodeGroup;
            if (GlyphColor != null) copy.GlyphColor = new ColorStorage(GlyphColor.ToUint());
            if (LineColor != null) copy.LineColor = new ColorStorage(LineColor.ToUint());
            return copy;
        }


        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.Append("ID= " + ID.ToString());
            str.Append(" L= " + (GlyphLetter ?? "NULL"));
            str.Append(" Name " + (BaseName ?? "NULL"));
            str.Append(" State " + State.ToString());
            str.Append(" Created " + Created.ToString());

            return str.ToString();
        }
    }

    public class ElectrodeGroupManager : ICloneable
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Group")]
        public List<Composite.ElectrodeGroup> Groups;

        /// <summary>
        /// Почти как грязный хак :)
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ElectrodeGroupManager GroupDepoLink = null;

        /// <summary>
        /// Длина "безопасного" пула групп в памяти (для каждого документа свой пул)
        /// он практически равен максимальному кол-ву групп, которые выставляются
        /// пользователем на инструменте в окне свойств документа
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        const int DepositoryLength = 20;

        public ElectrodeGroupManager()
        {
            this.Groups = new List<ElectrodeGroup>();
        }

        /// <summary>
        /// Keeps generating electrode-related IDs until no group in Groups has one. A generated 0
        /// is accepted at once, because GetExistingGroup returns null for ID 0.
        /// </summary>
        public int GetUnusedID()
        {
            int ID = -1;
            do 
            {
                ID = GroupCommon.GenerateID(GroupCommonType.ElectrodeRelated);
            } while (GetExistingGroup(ID, false, -1) != null);

            return ID;
        }


        /// <summary>
        /// The new group is added to Groups before it is returned, so the caller edits the stored
        /// object.
        /// </summary>
        public ElectrodeGroup CreateNew(string Name)
        {
            int newID = GetUnusedID();

            Composite.ElectrodeGroup group = new Composite.ElectrodeGroup(newID);
            // A null letter marks the group as unfinished; RemoveUnfinishedGroups later drops
            // every group still in that state.
            group.GlyphLetter = null;
            group.BaseName = Name;
            group.Created = true;
            group.GlyphColor.Set(Color.Gray);
            group.LineColor.Set(System.Drawing.Color.Transparent);
            // The pattern is the ID's low byte. Generated IDs have their low four bits clear, so
            // for ID 0x2A60 the pattern is 0x60, always a multiple of 16.
            group.GlyphPattern = (byte)(newID & 0xff); ;
            this.Groups.Add(group);
            return group;
        }

        /// <summary>
        /// Returns null for a null argument or when the ID is already taken. Otherwise it stores
        /// and returns a clone, so later changes to the argument do not reach the list.
        /// </summary>
        public ElectrodeGroup AddNew(ElectrodeGroup Group)
        {
            if (Group == null) return null;

            ElectrodeGroup groupExisting = GetExistingGroup(Group.ID, false, -1);
            if (groupExisting != null) return null;

            ElectrodeGroup group = Group.Clone() as ElectrodeGroup;
            this.Groups.Add(group);
            return group;
        }

        public bool IsGroupWithNameExists(string BaseName, int RequiredState)
        {
            return GetExistingGroup(BaseName, RequiredState) != null;
        }

        /// <summary>
        /// Only the first group with a matching name is checked. If its State differs from
        /// RequiredState the result is null, even when a later group with that name has the right
        /// state; -1 accepts any state.
        /// </summary>
        public ElectrodeGroup GetExistingGroup(string BaseName, int RequiredState)
        {
            foreach (ElectrodeGroup _group in this.Groups)
            {
                if ((_group.BaseName == BaseName))
                {
                    if (RequiredState != -1 && _group.State != RequiredState) return null;
                    return _group;
                }
            }
            return null;
        }

        /// <summary>
        /// ID 0 is never looked up and never created. A found group whose State differs from
        /// RequiredState (when that isn't -1) also gives null.
        /// </summary>
        public ElectrodeGroup GetExistingGroup(int ID, bool CreateIfAbsent, int RequiredState)
        {
            if (ID == 0) return null;

            foreach (ElectrodeGroup _group in this.Groups)
            {
                if (_group.ID == ID)
                {
                    if (RequiredState != -1 && _group.State != RequiredState) return null;
                    return _group;
                }
            }
            ElectrodeGroup group=null;
            // The created group gets a fresh unused ID from CreateNew, not the requested one, and
            // the name "?".
            if (CreateIfAbsent) group = CreateNew("?");
            return group;
        }

        /// <summary>
        /// Each group is cloned into a new list, so the caller's list and groups stay independent.
        /// A null argument leaves Groups null.
        /// </summary>
        public void SetGroups(List<ElectrodeGroup> _Groups)
        {
            if (_Groups != null)
            {
                this.Groups = new List<ElectrodeGroup>();
                foreach (ElectrodeGroup _group in _Groups)
                {
                    this.Groups.Add(_group.Clone() as ElectrodeGroup);
                }
            }
            else this.Groups = null;
        }

        /// <summary>
        /// Index is not serialised and is only cleared here; numbering itself is assigned
        /// elsewhere.
        /// </summary>
        public void ResetNumeration()
        {
            if (this.Groups != null)
            {
                foreach (ElectrodeGroup _group in this.Groups)
                {
                    _group.Index = 0;
                }
            }
        }

        /// <summary>
        /// Unfinished groups are collected first and removed afterwards, because removing from
        /// Groups inside the foreach would break the enumeration. Returns whether anything was
        /// removed.
        /// </summary>
        public bool RemoveUnfinishedGroups()
        {
            List<ElectrodeGroup> removeList = new List<ElectrodeGroup>();
            foreach (ElectrodeGroup group in Groups)
            {
                if (group.GlyphLetter == null)
                    removeList.Add(group);
            }
            Groups.RemoveAll(delegate(ElectrodeGroup x) { return removeList.Contains(x); });
            return removeList.Count > 0;
        }

        /// <summary>
        /// данная функция перепроверяет все ID у групп и если какой-то не
        /// соответствует ожиданиям - меняет его на случайный
        /// </summary>
        public void Validate()
        {
            if (this.Groups != null)
            {
                foreach (ElectrodeGroup _group in this.Groups)
                {
                    // An ID with no bit in the electrode-related range is replaced. For example,
                    // standard ID 3 or individual ID 0x100000 gives 0 under mask 0x000ffff0 and
                    // gets a new random ID.
                    if(!GroupCommon.IsElectrodeRelated(_group.ID))
                    {
                        _group.ID = GroupCommon.GenerateID(GroupCommonType.ElectrodeRelated);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a single group in a list so both overloads share one path.
        /// </summary>
        public void AddToDepository(ElectrodeGroup group)
        {
            List<ElectrodeGroup> groupList = new List<ElectrodeGroup>();
            groupList.Add(group);
            AddToDepository(groupList);
        }

        /// <summary>
        /// Does nothing for a null or empty list, or when GroupDepoLink is null.
        /// </summary>
        public void AddToDepository(List<ElectrodeGroup> groupList)
        {
            if (groupList == null)
                return;
            if (groupList.Count == 0)
                return;

            if (GroupDepoLink != null)
            {
                // The pool is validated first so its IDs are in the electrode-related range before
                // they are matched against the incoming groups.
                GroupDepoLink.Validate();

                List<ElectrodeGroup> existid = null;

                foreach (ElectrodeGroup item in groupList)
                {
                    int id = item.ID;
                    //если групп с таким ID нет
                    ElectrodeGroup linkGroup = GroupDepoLink.GetExistingGroup(id, false, -1);
                    // A pool group that already has the ID is only remembered for reordering; its
                    // settings are not overwritten by the incoming group.
                    if (linkGroup != null)
                    {
                        if (existid == null) existid = new List<ElectrodeGroup>();
                        existid.Add(linkGroup);
                    }
                    else
                    {
                        ElectrodeGroup newGroup = item.Clone() as ElectrodeGroup;
                        // A new copy keeps the source ID, which is unused in the pool; only an ID
                        // that is not electrode-related is replaced with an unused one.
                        if (!GroupCommon.IsElectrodeRelated(id))
                            newGroup.ID = GroupDepoLink.GetUnusedID();
                        GroupDepoLink.Groups.Insert(0, newGroup);
                    }
                }

                // Existing matches are moved to the front after all new copies are inserted, so
                // they end up ahead of the new ones. Input [A new, B existing] gives a pool
                // starting B, A.
                if (existid != null)
                {
                    for (int i = 0; i < existid.Count; i++)
                    {
                        ElectrodeGroup g = existid[i];
                        GroupDepoLink.Groups.Remove(g);
                        GroupDepoLink.Groups.Insert(0, g);
                    }
                }

                // Trimming drops entries from the tail, the least recently touched ones. A pool of
                // 20 that gains one group loses the entry at index 20.
                if (GroupDepoLink.Groups.Count > DepositoryLength)
                    GroupDepoLink.Groups.RemoveRange(DepositoryLength, GroupDepoLink.Groups.Count - DepositoryLength);
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies the GroupDepoLink reference, so the clone feeds the same
            // pool, while Groups is rebuilt from group clones.
            ElectrodeGroupManager obj = this.MemberwiseClone() as ElectrodeGroupManager;
            if (this.Groups != null)
            {
                obj.Groups = new List<ElectrodeGroup>();
                foreach (ElectrodeGroup group in this.Groups)
                {
                    obj.Groups.Add(group.Clone() as ElectrodeGroup);
                }

            }
            else obj.Groups = null;
            return obj;
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            foreach (ElectrodeGroup group in Groups)
            {
                // Prints one line per group using ElectrodeGroup.ToString.
                str.AppendLine(group.ToString());
            }
            return str.ToString();
        }
    }
}
