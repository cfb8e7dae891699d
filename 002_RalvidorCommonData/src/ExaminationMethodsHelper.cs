/*
 * Builds a one-time map from the Description attribute text of each ExaminationMethodId member to
 * that member, and answers name-to-id and id-to-name lookups from it. The static constructor fills
 * the map before any method runs. Members with no description or an empty one are left out. When
 * two members share a text, only the first one met is kept.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

    namespace Ralvidor.CommonData
    {
        public static class ExaminationMethodsHelper
        {
            private static readonly Dictionary<string, ExaminationMethodId> dict;
            static ExaminationMethodsHelper()
            {
                dict = new Dictionary<string, ExaminationMethodId>();

                var type = typeof(ExaminationMethodId);
                foreach (ExaminationMethodId id in System.Enum.GetValues(type))
                {
                    var member = type.GetMember(type.GetEnumName(id));
                    var attr = (member[0].GetCustomAttributes(typeof (DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute);
                    if (attr != null)
                    {
                        var s = attr.Description;
                        // The ContainsKey check keeps the first member for a repeated text, so Add
                        // never throws on a duplicate key.
                        if (string.IsNullOrEmpty(s) == false && !dict.ContainsKey(s))
                            dict.Add(s, id);
                    }
                }
            }

            public static ExaminationMethodId GetIdFromName(string code)
            {
                // Null, empty or unknown codes all give None, so callers cannot tell a missing
                // code from one that maps to None.
                var result = ExaminationMethodId.None;
                if (string.IsNullOrEmpty(code) == false)
                {
                    if (dict.ContainsKey(code))
                        result = dict[code];
                }
                return result;
            }

            public static string GetNameFromId(ExaminationMethodId methodId)
            {
                string result = "";

                if (methodId != ExaminationMethodId.None)
                    result = dict.FirstOrDefault(d => d.Value == methodId).Key;

                return result;
            }

            public static bool Valid(ExaminationMethodId methodId)
            {
                // This is true only when some description maps to the id. None counts as valid
                // only if it carries a description of its own.
                return (dict.FirstOrDefault(d => d.Value == methodId).Key != null);
            }
        }
    }
