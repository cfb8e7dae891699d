/*
 * Splits the span between two dates into whole years, months and days the way written subtraction
 * does, borrowing a month's days and a year's months when needed, and keeps the total day count
 * alongside. The constructor does all the work once, and the properties only read the stored
 * results. The age-string methods turn these results into text. They choose among three year
 * suffixes by the last digits of the year count and fall back to months, weeks or days for young
 * ages, taking the suffixes from CommonStrings or from the caller.
 */
using System;

namespace Ralvidor.CommonData
{
    public class DateDiff
    {
        #region Variables
        private DateTime fromDate;
        private DateTime toDate;
        private int year;
        private int month;
        private int day;
        /// <summary>
        /// Month lengths from January to December; February is -1 and is resolved from the leap
        /// year of fromDate when a borrow happens.
        /// </summary>
        private int[] monthDay = new int[] { 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
        #endregion
        #region Constructor
        /// <summary>
        /// Time Difference Calculation Procedure
        /// </summary>
        /// <param name="d1">FirstTime</param>
        /// <param name="d2">LastTime</param>
        public DateDiff(DateTime d1, DateTime d2)
        {
            // The order of the arguments does not matter: the earlier date always becomes
            // fromDate, so years, months and days are never negative.
            if (d1 > d2)
            {
                fromDate = d2;
                toDate = d1;
            }
            else
            {
                fromDate = d1;
                toDate = d2;
            }

            int a = 0;
            // Borrow step: when the start day is larger, the days of the start month are added to
            // the end day and one month is carried into the month step. Jan 31 to Mar 1 gives day
            // 1 + 31 - 31 = 1, then month 3 - (1 + 1) = 1, and year 0.
            if (fromDate.Day > toDate.Day)
            {
                a = monthDay[fromDate.Month - 1];
            }
            // -1 marks February, whose length depends on the start year.
            if (a == -1)
            {
                if (DateTime.IsLeapYear(fromDate.Year))
                {
                    a = 29;
                }
                else
                {
                    a = 28;
                }
            }
            if (a != 0)
            {
                day = (toDate.Day + a) - fromDate.Day;
                a = 1;
            }
            else
            {
                day = toDate.Day - fromDate.Day;
            }
            // Same borrow for months: Feb 20 2023 to Jan 5 2024 borrows 28 days (day 13). Then 2 +
            // 1 > 1, so month is 1 + 12 - 3 = 10 and a year is carried, leaving year 0.
            if ((fromDate.Month + a) > toDate.Month)
            {
                month = (toDate.Month + 12) - (fromDate.Month + a);
                a = 1;
            }
            else
            {
                month = (toDate.Month) - (fromDate.Month + a);
                a = 0;
            }
            year = toDate.Year - (fromDate.Year + a);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Difference in Year int
        /// </summary>
        public int Years
        {
            get
            {
                return this.year;
            }
        }
        /// <summary>
        /// Difference in Month int
        /// </summary>
        public int Months
        {
            get
            {
                return this.month;
            }
        }
        /// <summary>
        /// Difference in Day int
        /// </summary>
        public int Days
        {
            get
            {
                return this.day;
            }
        }

        /// <summary>
        /// Uses the full time span truncated to whole days, so the time of day can make it one less
        /// than the calendar dates suggest; Years, Months and Days ignore the time of day.
        /// </summary>
        public int TotalDays
        {
            get
            {
                return (int)(this.toDate - this.fromDate).TotalDays;
            }
        }
        #endregion

        /// <summary>
        /// Uses the shared CommonStrings suffixes for years, months and weeks.
        /// </summary>
        public string GetAgeString()
        {
            return GetAgeString(CommonStrings.AgePostfix_GOD, CommonStrings.AgePostfix_GODA, CommonStrings.AgePostfix_LET, CommonStrings.AgePostfix_Mounths, CommonStrings.AgePostfix_Weeks);
        }

        /// <summary>
        /// From 3 years on, the suffix follows the last digits: 21 takes the GOD form, 22 to 24 the
        /// GODa form, and 11 to 14 and 25 the LET form. Below 3 years the age is given in weeks
        /// while under 60 weeks and in total months after that, so 2 years 3 months gives 27
        /// months.
        /// </summary>
        public string GetAgeString(string PostfixYearsGOD, string PostfixYearsGODa, string PostfixYearsLET, string PostfixMonths, string PostfixWeeks)
        {
            string result = string.Empty;
            int years = this.Years;
            int months = this.Months;
            if (years >= 3)
            {
                int lastDigit = years % 10;
                int lastTwoDigits = years % 100;
                if ((lastDigit == 1) && (lastTwoDigits != 11))
                {
                    result = string.Format("{0} {1}", years, PostfixYearsGOD);
                }
                else
                {
                    if (((lastDigit >= 2) && (lastDigit <= 4)) && ((lastTwoDigits < 10) || (lastTwoDigits >= 20))) result = string.Format("{0} {1}", years, PostfixYearsGODa);
                    else result = string.Format("{0} {1}", years, PostfixYearsLET);
                }
            }
            else
            {
                int totalMonths = (years * 12) + months;
                int weeks = this.TotalDays / 7;
                if (weeks >= 60)
                {
                    result = string.Format("{0} {1}", totalMonths, PostfixMonths);
                }
                else
                {
                    result = string.Format("{0} {1}", weeks, PostfixWeeks);
                }
            }
            return result;
        }


        /// <summary>
        /// The array must hold at least four suffixes, in the order GOD, GODA, LET, months. From 5
        /// years only the year count is printed. Two to four years add the GODA suffix and the
        /// month count, one year adds the GOD suffix and months, and under a year shows months
        /// only.
        /// </summary>
        public static string GetAgeString(DateDiff diff, string[] postfix)
        {
            string result = string.Empty;
            string postfix_GOD = postfix[0];
            string postfix_GODA = postfix[1];
            string postfix_LET = postfix[2];
            string postfix_Mounths = postfix[3];

            int years = diff.Years;
            int months = diff.Months;

            if (years >= 5)
            {
                int lastDigit = years % 10;
                int lastTwoDigits = years % 100;
                if ((lastDigit == 1) && (lastTwoDigits != 11))
                {
                    result = string.Format("{0} {2}", years, months, postfix_GOD);
                }
                else
                {
                    if (((lastDigit >= 2) && (lastDigit <= 4)) && ((lastTwoDigits < 10) || (lastTwoDigits >= 20)))
                    {
                        result = string.Format("{0} {2}", years, months, postfix_GODA);
                    }
                    else
                    {
                        result = string.Format("{0} {1}", years, postfix_LET);
                    }
                }
            }
            else if (years > 1 && years < 5)
            {
                result = string.Format("{0} {1} {2} {3}", years, postfix_GODA, months, postfix_Mounths);
            }
            else if (years == 1)
            {
                result = string.Format("{0} {1} {2} {3}", years, postfix_GOD, months, postfix_Mounths);
            }
            else if (years < 1)
            {
                result = string.Format("{0} {1}", months, postfix_Mounths);
            }
            return result;
        }


        /// <summary>
        /// fmtStr has the form low|high. Low picks the unit below one year (w, m or d), and a high
        /// of y shows 1 to 2 years as years; the defaults are w and m. fmtExStr has the same shape,
        /// is read after fmtStr and so overrides it, and its low part may end in .d to add leftover
        /// days, so w.d|y means weeks with days, and years with months. A string that does not
        /// split into exactly two parts is ignored.
        /// </summary>
        public string ToAgeString(string fmtStr = "", string fmtExStr = "")
        {
            string result = string.Empty;
            string format_low = "w";
            string format_hight = "m";
            if (!string.IsNullOrEmpty(fmtStr))
            {
                string[] formats = fmtStr.Split(new char[] { '|' });
                if (formats != null && formats.Length == 2)
                {
                    string format = formats[0];
                    if (!string.IsNullOrEmpty(format))
                    {
                        format_low = format.Trim().ToLower();
                    }
                    string format2 = formats[1];
                    if (!string.IsNullOrEmpty(format2))
                    {
                        format_hight = format2.Trim().ToLower();
                    }
                }
            }
            bool showDays = false;
            if(!string.IsNullOrEmpty(fmtExStr))
            {
                string[] formats = fmtExStr.Split(new char[] { '|' });
                if (formats != null && formats.Length == 2)
                {
                    string format = formats[0];
                    if (!string.IsNullOrEmpty(format))
                    {
                        format_low = format.Trim().ToLower();
                        string[] subformats = format_low.Split(new char[] { '.' });
                        if (subformats != null && subformats.Length == 2)
                        {
                            format_low = subformats[0].Trim().ToLower();
                            showDays = subformats[1].Trim().ToLower() == "d";
                        }
                    }
                    string format2 = formats[1];
                    if (!string.IsNullOrEmpty(format2))
                    {
                        format_hight = format2.Trim().ToLower();
                    }
                }
            }


            int dYears = this.Years;
            int dMonth = this.Months;
            // Three years and more use the same last-digit suffix choice as GetAgeString.
            if (dYears >= 3)
            {
                int lastDigit = dYears % 10;
                int lastTwoDigits = dYears % 100;
                string age_postfix_year = "";
                if ((lastDigit == 1) && (lastTwoDigits != 11))
                {
                    age_postfix_year = CommonStrings.AgePostfix_GOD;
                }
                else
                {
                    if (((lastDigit >= 2) && (lastDigit <= 4)) && ((lastTwoDigits < 10) || (lastTwoDigits >= 20))) age_postfix_year = CommonStrings.AgePostfix_GODA;
                    else age_postfix_year = CommonStrings.AgePostfix_LET;
                }
                result = dYears.ToString() + " " + age_postfix_year;
            }
            else if (dYears >= 1 && dYears < 3)
            {
                // Between 1 and 3 years the default is total months, so 1 year 5 months gives 17;
                // with the high format y it becomes years plus any extra months.
                int totalMonths = (dYears * 12) + Months;
                result = string.Format("{0} {1}", totalMonths, CommonStrings.AgePostfix_Mounths);
                if (format_hight == "y")
                {
                    if (dYears > 1)
                    {
                        result = string.Format("{0} {1}", dYears, CommonStrings.AgePostfix_GODA);
                        if (dMonth > 0)
                        {
                            result += string.Format(" {0} {1}", dMonth, CommonStrings.AgePostfix_Mounths);
                        }
                    }
                    else
                    {
                        result = string.Format("{0} {1}", dYears, CommonStrings.AgePostfix_GOD);
                        if (dMonth > 0)
                        {
                            result += string.Format(" {0} {1}", dMonth, CommonStrings.AgePostfix_Mounths);
                        }
                    }
                }
            }
            else if (dYears < 1)
            {
                // The day suffix is this literal, not a CommonStrings entry.
                string AgePostfix_Days_0 = "d.";
                int dt = this.TotalDays;
                // Under a year the text depends on the low format and stays empty when TotalDays
                // is 0; any low format other than m, w or d keeps the weeks text. Leftover days
                // are added only below 3 months and only when .d was given: 45 days with w.d gives
                // 6 weeks and 3 days.
                if (dt > 0)
                {
                    int dWeek = dt / 7;
                    int dDays = dt % 7;
                    result = dWeek.ToString() + " " + CommonStrings.AgePostfix_Weeks;
                    if (format_low == "m")
                    {
                        result = dMonth.ToString() + " " + CommonStrings.AgePostfix_Mounths;
                        if (dMonth < 3 & showDays)
                        {
                            if (this.month > 0)
                            {
                                result = string.Format("{0} {1}", this.month, CommonStrings.AgePostfix_Mounths);
                                if (this.day > 0)
                                {
                                    result += " " + string.Format("{0} {1}", this.day, AgePostfix_Days_0);
                                }
                            }
                            else
                            {
                                result = string.Format("{0} {1}", this.day, AgePostfix_Days_0);
                            }
                        }
                    }
                    else if (format_low == "w")
                    {
                        if (dMonth < 3 & showDays)
                        {
                            if (dWeek > 0)
                            {
                                if (dDays > 0)
                                {
                                    result += " " + string.Format("{0} {1}", dDays, AgePostfix_Days_0);
                                }
                            }
                            else
                            {
                                result = string.Format("{0} {1}", dDays, AgePostfix_Days_0);
                            }
                        }
                    }
                    else if (format_low == "d")
                    {
                        result = dt.ToString() + " " + AgePostfix_Days_0;
                    }
                }
            }
    

            return result;
        }
    }
}
