/*
 * Keeps per-index row and column layouts and answers lookups for them. The Add methods create
 * their list on first use; GetRowLayout and GetColLayout take an entry whose Index matches, else
 * an entry with Index -1, else a default created on first need and kept.
 */
using System;
using System.Collections.Generic;

namespace Ralvidor.CommonData.RtfExport
{
    public class TableLayoutDescription
    {
        private RowLayout DefaultRowLayout;
        private List<LineLayout> RowLayoutList;
        private ColLayout DefaultColLayout;
        private List<LineLayout> ColLayoutList;

        public TableLayoutDescription()
        {
        }


        /// <summary>
        /// Returns the first exact match; with none, the last Index -1 entry seen, e.g. indices
        /// [-1, 2, -1] give the third entry for index 5 and the second for index 2.
        /// </summary>
        private LineLayout GetLayout(List<LineLayout> Lines, int Index)
        {
            LineLayout DefaultLayout = null;
            if (Lines != null)
            {
                foreach (LineLayout line in Lines)
                {
                    if (line.Index == Index)
                        return line;
                    if (line.Index == -1)
                        DefaultLayout = line;
                }
            }
            return DefaultLayout;
        }

        public void AddRowLayout(RowLayout layout)
        {
            if (RowLayoutList == null)
            {
                RowLayoutList = new List<LineLayout>();
            }
            RowLayoutList.Add(layout);
        }

        public void AddColLayout(ColLayout layout)
        {
            if (ColLayoutList == null)
            {
                ColLayoutList = new List<LineLayout>();
            }
            ColLayoutList.Add(layout);
        }

        public RowLayout GetRowLayout(int Index)
        {
            RowLayout DefaultLayout = GetLayout(RowLayoutList, Index) as RowLayout;
            if (DefaultLayout == null)
            {
                if (DefaultRowLayout == null)
                {
                    // The same instance is returned on every fallback, so a caller changing it
                    // changes what later fallbacks return.
                    DefaultRowLayout = new RowLayout();
                }
                DefaultLayout = DefaultRowLayout;
            }
            return DefaultLayout;
        }

        public ColLayout GetColLayout(int Index)
        {
            ColLayout DefaultLayout = GetLayout(ColLayoutList, Index) as ColLayout;
            if (DefaultLayout == null)
            {
                if (DefaultColLayout == null)
                    DefaultColLayout = new ColLayout();
                DefaultLayout = DefaultColLayout;
            }
            return DefaultLayout;
        }
    }
}
