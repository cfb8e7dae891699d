/*
 * Describes one chunk and its position among Count chunks, and formats short labels for display.
 * Clone is a shallow copy, which here gives an independent copy because every field is a value
 * type or an immutable string.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Xml.Serialization;

    public class ChunkParameters : ICloneable
    {
        public string Name = "-";
        public float Seconds = 0f;
        public bool Enabled = false;
        public int Index = 0;
        public long ExpandedChunkStart = 0;
        public int Count = 0;
        public const string NoChunks_Text = "[../..]";
        public long Length = 0;
        public bool IncompleteEnabled = true;
        public bool SelectionEnabled = true;
        public bool ArtifactAviodEnabled = false;

        public ChunkParameters()
        {
        }

        public ChunkParameters(bool Enabled, int Index, long Length)
        {
            this.Enabled = Enabled;
            this.Index = Index;
            this.Length = Length;
        }

        public object Clone()
        {
            return base.MemberwiseClone();
        }

        /// <summary>
        /// Shows a one-based position, e.g. Index 0 of Count 5 gives "[1/5]"; with Count 0 it
        /// returns NoChunks_Text.
        /// </summary>
        public string GetDescription()
        {
            if (this.Count == 0)
            {
                return NoChunks_Text;
            }
            return string.Format("[{0}/{1}]", this.Index + 1, this.Count);
        }

        /// <summary>
        /// A negative Seconds gives "-"; otherwise the seconds value is followed by the
        /// CommonStrings.Sec unit text.
        /// </summary>
        public string GetName()
        {
            if (this.Seconds >= 0f)
            {
                return (this.Seconds.ToString() + " " + CommonStrings.Sec);
            }
            return "-";
        }

        public override string ToString()
        {
            return this.Length.ToString();
        }
    }
}
