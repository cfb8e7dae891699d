/*
 * Describes a test's formula as a list of items, each tying a channel ID to a value range, a top
 * or bottom role and a color, and turns it into a band set. GetBandSet names each enabled item V0,
 * V1 and so on, makes one band per item and adds an expression band that divides the sum of the
 * top variables by the sum of the bottom ones. AssignToBandSet copies that result into an existing
 * band set. Items must be non-null before GetBandSet, which Validate ensures.
 */
namespace Ralvidor.CommonData
{
    using System;
    using System.Drawing;
    using System.Text;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    

    [XmlType("Formula")]
    public class BioTestFormula : ICloneable
    {
        [XmlElement(ElementName = "Item")]
        public List<BioTestFormulaItem> Items;

        [XmlAttribute(AttributeName = "Sort")]
        public string SortColumn = "";

        public BioTestFormula() { }

        /// <summary>
        /// Starts with one enabled RangeTop item for the channel, which overrides the item
        /// constructor's RangeBottom role; a null config leaves Items empty but non-null.
        /// </summary>
        public BioTestFormula(BioTestChannelConfig channelConfig)
        {
            Items = new List<BioTestFormulaItem>();
            if (channelConfig == null)
                return;

            BioTestFormulaItem item = new BioTestFormulaItem(channelConfig.ID);
            item.Role = FormulaItemRole.RangeTop;
            Items.Add(item);
        }

        /// <summary>
        /// Entries are cloned, so the target never shares bands with the built set. Each clone is
        /// made visible anywhere, and a color with zero alpha becomes opaque black. If the source
        /// has no entry list, the target's entries are left as they were.
        /// </summary>
        public void AssignToBandSet(BandSet _bands)
        {
            BandSet src = GetBandSet();
            _bands.Parameters.Thumbnail = src.Parameters.Thumbnail;
            _bands.SetType = src.SetType;
            if (src.Entries != null)
            {
                _bands.Entries = new List<Band>();
                foreach (Band v in src.Entries)
                {
                    Band _band = v.Clone() as Band;
                    _band.EnabledState = ColumnEnabledState.Anywhere;
                    if (_band.Color.ToColor().A == 0)
                        _band.Color.Set(0xff000000);
                    _bands.Entries.Add(_band);
                }
            }
        }

        public bool ContainsRole(FormulaItemRole Role)
        {
            if (Items != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    // Disabled items never count, even when their role matches.
                    if (Items[i].EnabledState == 0)
                        continue;
                    if (Items[i].Role == Role)
                        return true;
                }
            }
            return false;
        }

        public BandSet GetBandSet()
        {
            BandSet tg = new BandSet();
            tg.Parameters.Thumbnail = "Band_BFB";
            tg.SetType = BandSetType.BothExpressionAndRanges;

            // VarIndex counts only enabled items, so the variable names stay consecutive: with
            // items 0 and 2 enabled and item 1 disabled, they become V0 and V1.
            int VarIndex = 0;
            StringBuilder sbTop = new StringBuilder();
            StringBuilder sbBottom = new StringBuilder();
            int ColorUsageCount = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                BioTestFormulaItem tbc = Items[i];
                if (tbc.EnabledState == 0)
                    continue;

                string varname = string.Format("V{0}", VarIndex);
                Color c = tbc.Color.ToColor();
                // A color whose bits are all zero counts as unset. It is replaced from a fixed
                // palette according to how many unset items came before, so the seventh and later
                // unset items all get gray; items that already have a color do not move the
                // palette on.
                if (c.ToArgb() == 0)
                {
                    switch (ColorUsageCount++)
                    {
                        case 0: c = Color.Red; break;
                        case 1: c = Color.Blue; break;
                        case 2: c = Color.Green; break;
                        case 3: c = Color.Fuchsia; break;
                        case 4: c = Color.Yellow; break;
                        case 5: c = Color.Cyan; break;
                        default: c = Color.Gray; break;
                    }
                }

                Band bnd = new Band((double)tbc.RangeFrom, (double)tbc.RangeTo, varname, c, ColumnEnabledState.Anywhere);
                // Items with any other role still get a band but take no part in the expression.
                if (tbc.Role == FormulaItemRole.RangeTop)
                {
                    if (sbTop.Length == 0)
                        sbTop.Append(varname);
                    else
                        sbTop.AppendFormat("  +  {0}", varname);
                }
                else if (tbc.Role == FormulaItemRole.RangeBottom)
                {
                    if (sbBottom.Length == 0)
                        sbBottom.Append(varname);
                    else
                        sbBottom.AppendFormat("  +  {0}", varname);
                }

                // The fallback name uses i, the position among all items, so it can differ from
                // the V number.
                if (string.IsNullOrEmpty(bnd.Name))
                {
                    if (!string.IsNullOrEmpty(bnd.VariableID))
                        bnd.Name = bnd.VariableID;
                    else
                        bnd.Name = string.Format("#{0}", i);
                }
                tg.Entries.Add(bnd);
                VarIndex++;
            }

            StringBuilder sbFormula = new StringBuilder();
            // For a top V0, a bottom V1 and a top V2 the expression is (V0  +  V2) / (V1). With
            // only bottom items the numerator becomes 1, giving (1) / (V1). With no enabled top or
            // bottom item the method returns null instead of a band set.
            if (sbTop.Length > 0 || sbBottom.Length > 0)
            {
                if (sbTop.Length == 0)
                    sbTop.Append("1");

                sbFormula.AppendFormat("({0})", sbTop);
                if (sbBottom.Length > 0)
                    sbFormula.AppendFormat(" / ({0})", sbBottom);

                Band expr = new Band(sbFormula.ToString(), "EX", 0, ColumnEnabledState.Anywhere);
                tg.Entries.Add(expr);
            }
            else
                tg = null;
            return tg;
        }

        /// <summary>
        /// If any item has a zero color, every item is recolored by position, even items that
        /// already had a color: red, blue, green, fuchsia, then a random color from the fifth item
        /// on.
        /// </summary>
        public void Validate()
        {
            if (Items == null)
                Items = new List<BioTestFormulaItem>();
            bool AutoColoring = false;
            foreach (var t in Items)
            {
                if (t.Color.ToUint() == 0)
                    AutoColoring = true;
            }
            if (AutoColoring)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    switch (i)
                    {
                        case 0: Items[i].Color.Set(Color.Red); break;
                        case 1: Items[i].Color.Set(Color.Blue); break;
                        case 2: Items[i].Color.Set(Color.Green); break;
                        case 3: Items[i].Color.Set(Color.Fuchsia); break;
                        default: Items[i].Color.Set(CommonProc.GetRandomColor(false)); break;
                    }
                }
            }
        }
        
        /// <summary>
        /// p must not be null. Items are compared pairwise in order, and SortColumn is not
        /// compared.
        /// </summary>
        public bool Compare(BioTestFormula p, ItemCompareRules rules)
        {
            CompareListDimentionsResult dimsms = CommonProc.CompareListDimentions(Items, p.Items);
            if (dimsms == CompareListDimentionsResult.OneNull || dimsms == CompareListDimentionsResult.CountMismatch)
                return false;
            if (dimsms == CompareListDimentionsResult.BothNull)
                return true;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Compare(p.Items[i], rules) == false)
                    return false;
            }
            return true;
        }

        #region ICloneable Members
        /// <summary>
        /// Items are cloned one by one into a new list; SortColumn is a string and is kept as is.
        /// </summary>
        public object Clone()
        {
            BioTestFormula obj = this.MemberwiseClone() as BioTestFormula;
            if (Items != null)
            {
                obj.Items = new List<BioTestFormulaItem>();
                foreach (var t in Items)
                {
                    obj.Items.Add(t.Clone() as BioTestFormulaItem);
                }
            }
            else
                obj.Items = null;
            return obj;
        }
        #endregion


        /// <summary>
        /// Each item's text is followed by a semicolon and a space, so a non-empty result ends with
        /// that separator.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Items != null)
            {
                foreach (var t in Items)
                {
                    sb.AppendFormat("{0}", t.ToString());
                    sb.AppendFormat("; ");
                }
            }
            return sb.ToString();
        }
    }

    public class BioTestFormulaItem : ICloneable
    {
        [XmlAttribute(AttributeName = "Enabled")]
        public int EnabledState;

        [XmlAttribute(AttributeName = "ChannelID")]
        public int ChannelID;

        [XmlAttribute(AttributeName = "Role")]
        public FormulaItemRole Role;

        /// <summary>
        /// A null string, or one StringToDoubleUniversal cannot parse, leaves RangeFrom at 0. The
        /// getter writes three decimals, so finer values are rounded on the next save.
        /// </summary>
        [XmlAttribute(AttributeName = "From")]
        public string __RangeFromStr
        {
            get { return RangeFrom.ToString("F3"); }
            set
            {
                RangeFrom = 0; // invalid
                if (value != null)
                {
                    Double? f = Ralvidor.Essentials.EssentialsConst.StringToDoubleUniversal(value);
                    if (f.HasValue)
                        RangeFrom = (float)f.Value;
                }
            }
        }

        /// <summary>
        /// Works like From, but an unreadable or null value leaves RangeTo at 1.
        /// </summary>
        [XmlAttribute(AttributeName = "To")]
        public string __RangeToStr
        {
            get { return RangeTo.ToString("F3"); }
            set
            {
                RangeTo = 1; // invalid
                if (value != null)
                {
                    Double? f = Ralvidor.Essentials.EssentialsConst.StringToDoubleUniversal(value);
                    if (f.HasValue)
                        RangeTo = (float)f.Value;
                }
            }
        }

        [XmlIgnore]
        public float RangeFrom;

        [XmlIgnore]
        public float RangeTo;

        public ColorStorage Color = new ColorStorage(0);

        public BioTestFormulaItem() { }

        /// <summary>
        /// Enabled, range 0 to 1, bottom role and a zero color, which Validate and GetBandSet treat
        /// as unset.
        /// </summary>
        public BioTestFormulaItem(int ChannelID)
        {
            EnabledState = 1;
            this.ChannelID = ChannelID;
            RangeFrom = 0;
            RangeTo = 1;
            Color = new ColorStorage(0);
            Role = FormulaItemRole.RangeBottom;
        }
        
        /// <summary>
        /// Ranges are compared as exact floats, so values that differ beyond the third decimal are
        /// unequal even though they would save the same.
        /// </summary>
        public bool Compare(BioTestFormulaItem item, ItemCompareRules rules)
        {
            if (EnabledState != item.EnabledState)
                return false;

            if (ChannelID != item.ChannelID)
                return false;

            if (RangeFrom != item.RangeFrom)
                return false;

            if (RangeTo != item.RangeTo)
                return false;

            if (Role != item.Role)
                return false;

            if (Color.ToUint() != item.Color.ToUint())
                return false;

            return true;
        }

        #region ICloneable Members
        /// <summary>
        /// After the member-wise copy, Color is replaced with its own clone, so Set on the copy's
        /// color does not touch the source's.
        /// </summary>
        public object Clone()
        {
            BioTestFormulaItem obj = this.MemberwiseClone() as BioTestFormulaItem;
            obj.Color = (ColorStorage)this.Color.Clone();
            return obj;
        }
        #endregion

        public override string ToString()
        {
            // Any role other than RangeTop is shown as DOWN.
            string Roleize = Role == FormulaItemRole.RangeTop ? "UP" : "DOWN";
            return " [" + RangeFrom.ToString() + "-" + RangeTo.ToString() + "] " + Roleize;
        }

    }
}
