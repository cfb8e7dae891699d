/*
 * Holds a list of lead groups in which ID 0 is the master and every other group starts as a copy
 * of the master's settings. GetGroup finds a group by ID and can create it, first creating the
 * master when needed. The lookups by settings use LeadGroup.IsEqual with or without the ID.
 * IncorporateGroup either adds a group or raises the RefCount of an identical one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ralvidor.Essentials;


namespace Ralvidor.CommonData.Composite
{
    [Serializable]
    public class LeadGroupManager : ICloneable
    {
        /// <summary>
        /// Linear search by ID. With CreateIfAbsent, ID 0 gets default settings and any other ID
        /// copies the master. On an empty list, GetGroup(5) first adds master 0 and then group 5,
        /// giving [0, 5].
        /// </summary>
        public LeadGroup GetGroup(int ID, bool CreateIfAbsent = true)
        {
            foreach (LeadGroup _group in this.Groups)
            {
                if (_group.ID == ID) return _group;
            }

            LeadGroup group = null;
            if (CreateIfAbsent)
            {
                if (ID == 0) group = new LeadGroup();
                else group = new LeadGroup(GetMasterGroup());
                
                group.ID = ID;
                Groups.Add(group);
            }
            return group;
        }


        /// <summary>
        /// The match includes ID, gain and sensitivity lock; -1 means none.
        /// </summary>
        public int GetGroupIndex(LeadGroup _Group)
        {
            int _sz = Groups.Count;
            for (int _index = 0; _index < _sz; _index++)
            {
                if (Groups[_index].IsEqual(_Group, true, true)) return _index;
            }

            return -1;
        }

        /// <summary>
        /// Ignores ID, so this returns the ID of the first group with equal settings, or -1.
        /// </summary>
        public int GetGroupID(LeadGroup _Group)
        {
            int _sz = Groups.Count;
            for (int _index = 0; _index < _sz; _index++)
            {
                LeadGroup _currgroup = Groups[_index];
                if (_currgroup.IsEqual(_Group, false, true)) return _currgroup.ID;
            }

            return -1;
        }


        /// <summary>
        /// Returns false when an identical group, ID included, already exists; that group's
        /// RefCount goes up and the argument is not stored.
        /// </summary>
        public bool IncorporateGroup(LeadGroup Group)
        {
            int _index;
            if ((_index = GetGroupIndex(Group)) != -1)
            {
                this.Groups[_index].RefCount++;
                return false;
            }

            // The argument itself is stored, not a copy, and its RefCount is left as given.
            Groups.Add(Group);

            return true;
        }

        /// <summary>
        /// Compares settings without the ID, like GetGroupID.
        /// </summary>
        public bool IsGroupExists(LeadGroup _Group)
        {
            int _sz = Groups.Count;
            for (int _index = 0; _index < _sz; _index++)
            {
                if (Groups[_index].IsEqual(_Group, false, true)) return true;
            }
            return false;
        }

        /// <summary>
        /// Формирует "безопасный" идентификатор для конкретной индивидуальной группы
        /// отведения
        /// </summary>
        /// <returns></returns>
        public int GenerateIndividualID()
        {
            // GetGroup is called without creation, so probing IDs never adds groups. A generated 0
            // matches the master if it exists and is retried.
            int ID = 0;
            do
            {
                ID = GroupCommon.GenerateID(GroupCommonType.Individual);
            } while (GetGroup(ID, false) != null);

            return ID;
        }


        /// <summary>
        /// Вспомогательная функция. Возвращает мастер-группу отведения (все остальные
        /// строятся на ее основе). Можно было бы и не делать функцию для таких простых вещей, но
        /// идея такова, что если понадобится, то можно будет тривиально заменить вызов на различный
        /// код GetGroup(0) в разных редакторах
        /// </summary>
        /// <returns></returns>
        public LeadGroup GetMasterGroup()
        {
            // Creates the master on demand, so this never returns null.
            return GetGroup(0, true);
        }

        [System.Xml.Serialization.XmlElement(ElementName = "Group")]
        public List<Composite.LeadGroup> Groups = new List<LeadGroup>();

        /// <summary>
        /// The parameterless constructor leaves the list empty; a master appears only on the first
        /// GetGroup or GetMasterGroup call.
        /// </summary>
        public LeadGroupManager()
        {
            Groups.Clear();
        }

       public LeadGroupManager(bool AddMasterGroup)
        {
            Groups.Clear();
            // LeadGroup's constructor resets the new group, so the master gets ID 0 and default
            // settings.
            if (AddMasterGroup) Groups.Add(new Composite.LeadGroup());
        }

        /// <summary>
        /// Выполняет копирование объекта
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The list is rebuilt from per-group clones, so the copy can be edited without
            // touching this manager's groups.
            LeadGroupManager obj = (LeadGroupManager)this.MemberwiseClone();
            obj.Groups = new List<LeadGroup>();
            foreach (LeadGroup group in this.Groups)
            {
                obj.Groups.Add((LeadGroup)group.Clone());
            }
            return obj;
        }

        public void UpdateMasterGroup(Composite.LeadGroup TargetMasterGroup)
        {
           // A null target resets the master to defaults; otherwise its ID stays 0 because Assign
           // skips the ID.
           GetGroup(0).Assign(TargetMasterGroup);
        }

        public void UpdateGroup(int ID, Composite.LeadGroup TargetGroup)
        {
            // GetGroup creates by default, so an unknown ID is first created from the master and
            // then overwritten, and the null check never fails.
            LeadGroup group = GetGroup(ID);
            if (group != null) group.Assign(TargetGroup);
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            str.AppendLine(String.Format(" Hash = {0}", GetHashCode()));

            foreach (LeadGroup item in Groups)
            {
                str.AppendLine(item.ToString());
            }

            return str.ToString();
        }
    }
}
