/*
 * Bit-flag helpers for LeadJointType that test a value against problem masks or split it into flag
 * names or a list of single flags.
 */
using System.Collections.Generic;
using System.Text;

namespace Ralvidor.CommonData
{
    public static class JointTypeExtentions
    {
		public static bool IsValid(this LeadJointType type)
		{
			return ((type & LeadJointType.Unknown) == 0) && (type != LeadJointType.Unknown);
		}

		public static bool IsPrimaryProblem(this LeadJointType type)
		{
			return ((type & LeadJointType.PrimaryProblemMask) != 0);
		}

		public static bool IsSecondaryProblem(this LeadJointType type)
		{
			return ((type & LeadJointType.SecondaryProblemMask) != 0);
		}

		public static bool IsReferentProblem(this LeadJointType type)
		{
			return ((type & LeadJointType.ReferentProblemMask) != 0);
		}

		public static bool IsCommonProblem(this LeadJointType type)
		{
			return ((type & LeadJointType.CommonProblemMask) != 0);
		}

		/// <summary>
		/// Walks all 32 bits from low to high and appends the name of each set flag followed by a
		/// space. With ErrorOnly, only bits 8 to 31 count, so a value with bits 0 and 9 set yields
		/// just the name for bit 9. A bit with no enum member prints as its number.
		/// </summary>
		public static string Describe(this LeadJointType type, bool ErrorOnly = true)
		{
			uint values = (uint)type;
			StringBuilder b = new StringBuilder();

			for (int n=0; n< 32; n++)
			{
				uint v = (uint)(1u << n);

				if ((values & v) != 0)
				{
					if (((v & (uint)0xffffff00) == v) || (!ErrorOnly))
					{ 
						b.Append(((LeadJointType)v).ToString()); b.Append(" ");
					}
				}
			}

			return b.ToString();
		}

		/// <summary>
		/// Returns null, not an empty list, for 0; otherwise it returns one single-bit value per
		/// set bit, lowest bit first.
		/// </summary>
		public static List<LeadJointType> ToList(this LeadJointType type)
		{
			uint values = (uint)type;
			if (values == (uint)0)
				return null;

			List<LeadJointType> list = null;

			for (int n = 0; n < 32; n++)
			{
				uint v = (uint)(1u << n);

				if ((values & v) != 0)
				{
					if (list == null)
						list = new List<LeadJointType>();

					list.Add(((LeadJointType)v));
				}
			}

			return list;
		}
	}
}
