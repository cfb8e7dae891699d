/*
 * Keeps an ordered collection of emitter descriptions and looks them up by position or by UID.
 * Lookups that find nothing return a placeholder built with UID.NOP, or -1 for the hardware index,
 * rather than null, so callers can use the result directly. Enumeration is available only through
 * the non-generic IEnumerable interface.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;

    [Serializable]
    public class EmitterDescriptionList : IEnumerable
    {
        private List<EmitterDescription> list = new List<EmitterDescription>();
        public int DeviceIndex = 0;
        public ReferentOperationMode RefMode = ReferentOperationMode.Joined;

        public EmitterDescriptionList()
        {
            this.Clear();
        }

        public void Add(EmitterDescription em)
        {
            this.list.Add(em);
        }

        public void Clear()
        {
            this.list.Clear();
        }

        /// <summary>
        /// An Index outside 0..Count-1, including -1, yields a new EmitterDescription(UID.NOP) that
        /// is not stored in the list.
        /// </summary>
        public EmitterDescription GetEmitterDescription(int Index)
        {
            if ((Index >= 0) && (Index < this.list.Count))
            {
                return this.list[Index];
            }
            return new EmitterDescription(UID.NOP);
        }

        /// <summary>
        /// Finds the first entry with a matching UID; when none matches, num stays -1 and the index
        /// overload returns the UID.NOP placeholder.
        /// </summary>
        public EmitterDescription GetEmitterDescription(UID uid)
        {
            int num = -1;
            for (int i = 0; i < this.list.Count; i++)
            {
                if (this.list[i].UID == uid)
                {
                    num = i;
                    break;
                }
            }
            return this.GetEmitterDescription(num);
        }

        /// <summary>
        /// Returns the HardwareIndex of the first matching entry, or -1 when the UID is absent.
        /// </summary>
        public int GetHardwareIndex(UID uid)
        {
            for (int i = 0; i < this.list.Count; i++)
            {
                if (this.list[i].UID == uid)
                {
                    return this.list[i].HardwareIndex;
                }
            }
            return -1;
        }

        public bool IsUIDPresent(UID uid)
        {
            foreach (EmitterDescription description in this.list)
            {
                if (description.UID == uid)
                {
                    return true;
                }
            }
            return false;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            foreach (EmitterDescription description in this.list)
            {
                builder.AppendLine(description.ToString());
            }
            return builder.ToString();
        }

        public int Count
        {
            get
            {
                return this.list.Count;
            }
        }
    }
}
