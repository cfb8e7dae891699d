/*
 * Tests the expression engine: evaluating arithmetic text, resolving named variables inside an
 * ExpressionArray, and the error codes set for syntax, naming and reference problems. A biotest
 * formula turns into a band set whose enabled items become variables V0, V1 and so on, plus an EX
 * expression. That set feeds ExpressionArray.Create, and the fixed values assigned to the
 * variables drive EX's result. Band filtering by enabled state and mode, and building a trend band
 * set, are checked on the same Band and BandSet types.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ralvidor.CommonData;
using Xunit;

namespace CommonData.Tests
{
	public class ExpressionTests
	{
		/// <summary>
		/// Looks a variable up by name and discards the duplicate flag that the lookup reports
		/// through ref.
		/// </summary>
		static Expression Var(ExpressionArray arr, string name)
		{
			bool duplicate = false;
			return arr.GetExpression_ByVariableName(name, ref duplicate);
		}

		static BioTestFormulaItem Item(float from, float to, FormulaItemRole role, int enabled = 1)
		{
			// Every item uses constructor argument 1; enabled defaults to 1, and 0 switches the
			// item off.
			return new BioTestFormulaItem(1) { RangeFrom = from, RangeTo = to, Role = role, EnabledState = enabled };
		}

		[Fact]
		public void BioTestFormula_BandSetAndExpressionArray_GiveTheFeedbackRatio()
		{
			var formula = new BioTestFormula
			{
				Items = new List<BioTestFormulaItem>
				{
					Item(8, 12, FormulaItemRole.RangeTop),
					Item(4, 8, FormulaItemRole.RangeBottom),
					Item(1, 3, FormulaItemRole.RangeTop, 0),
					Item(13, 30, FormulaItemRole.RangeTop),
				}
			};
			BandSet bands = formula.GetBandSet();
			// The disabled 1-3 item gets no variable, so the three enabled items become V0 to V2,
			// and the combining expression is appended as EX.
			Assert.Equal(new[] { "V0", "V1", "V2", "EX" }, bands.Entries.Select(b => b.VariableID));
			// Top ranges are summed over the bottom range, with the exact spacing shown.
			Assert.Equal("(V0  +  V2) / (V1)", bands.GetBand("EX").FullExpressionStr);
			Assert.Equal(Color.Red.ToArgb(), bands.GetBand("V0").Color.ToColor().ToArgb());

			ExpressionArray arr = ExpressionArray.Create(bands, ColumnEnabledState.Anywhere, ExpressionArrayDescriptionMode.Formulae);
			Assert.Equal("[8-12]+[13-30]  /  [4-8]", arr.Description);
			// With V0 = 6, V2 = 2 and V1 = 4, EX gives (6 + 2) / 4 = 2.
			Var(arr, "V0").AssignFixedValue(6);
			Var(arr, "V1").AssignFixedValue(4);
			Var(arr, "V2").AssignFixedValue(2);
			Expression ex = Var(arr, "EX");
			Assert.Equal(2.0, ex.Calculate());
			Assert.Equal(ExpressionCoreErrorCode.OK, ex.ErrorCode);

			// A formula with no top or bottom item yields no band set at all.
			Assert.Null(new BioTestFormula { Items = new List<BioTestFormulaItem> { Item(1, 2, FormulaItemRole.Undetermined) } }.GetBandSet());
		}

		[Fact]
		public void Expression_HonoursPrecedenceSignsBracketsAndNamedVariables()
		{
			// Multiplication binds tighter than addition, subtraction runs left to right (8-2-1 =
			// 5), a minus at the start or after an operator is unary, and a leading point reads as
			// 0.5.
			Assert.Equal(14, new Expression("2+3*4").Calculate());
			Assert.Equal(5, new Expression("8-2-1").Calculate());
			Assert.Equal(-3, new Expression("-5+2").Calculate());
			Assert.Equal(-6, new Expression("2*-3").Calculate());
			Assert.Equal(9, new Expression("(1+2)*3").Calculate());
			Assert.Equal(2.5, new Expression("10/4").Calculate());
			Assert.Equal(2, new Expression(".5*4").Calculate());

			var arr = new ExpressionArray();
			// Semicolons separate assignments, and z resolves y and x through the array: y = 2*3+1
			// = 7, z = (7-2)/2 = 2.5.
			arr.Add("x = 2; y = x*3+1; z = (y-x)/2");
			Expression z = Var(arr, "z");
			Assert.Equal(2.5, z.Calculate());
			// The description inlines variables: x shows as its value in brackets, y is spelled
			// out as its formula, and parentheses are dropped.
			Assert.Equal("[2] * 3+1 - [2]  /  2", z.GetDescription());
		}

		[Fact]
		public void Expression_ReportsSyntaxNamingAndReferenceErrors()
		{
			// Every faulty expression must calculate to 0 and leave its code in ErrorCode.
			ExpressionCoreErrorCode Error(string text)
			{
				var e = new Expression(text);
				Assert.Equal(0, e.Calculate());
				return e.ErrorCode;
			}
			Assert.Equal(ExpressionCoreErrorCode.Br_NotClosed, Error("(1+2"));
			Assert.Equal(ExpressionCoreErrorCode.Br_NotOpened, Error("1+2)"));
			Assert.Equal(ExpressionCoreErrorCode.Nmb_MultipleDecimal, Error("1.2.3"));
			Assert.Equal(ExpressionCoreErrorCode.Ident_Invalid, Error("2x"));
			Assert.Equal(ExpressionCoreErrorCode.Char_Invalid, Error("1 # 2"));
			Assert.Equal(ExpressionCoreErrorCode.Ident_NotFound, Error("foo+1"));
			Assert.Equal(ExpressionCoreErrorCode.Nmb_NoFirstOp, Error("*2"));
			// A nonzero number over zero sets a non-fatal code, while 0/0 has a code of its own.
			Assert.False(Error("1/0").IsFatal());
			Assert.Equal(ExpressionCoreErrorCode.Nmb_DivZeroByZero, Error("0/0"));

			var arr = new ExpressionArray();
			// s refers to itself, d is assigned twice, and 1x starts with a digit; each problem is
			// reported on that variable's own ErrorCode after Calculate.
			arr.Add("s=s+1;d=1;d=2;1x=3");
			Assert.Equal(0, Var(arr, "s").Calculate());
			Assert.Equal(ExpressionCoreErrorCode.Var_SelfRef, Var(arr, "s").ErrorCode);
			Var(arr, "d").Calculate();
			Assert.Equal(ExpressionCoreErrorCode.Var_Duplicate, Var(arr, "d").ErrorCode);
			Var(arr, "1x").Calculate();
			Assert.Equal(ExpressionCoreErrorCode.Var_WrongNaming, Var(arr, "1x").ErrorCode);
		}

		[Fact]
		public void Expression_IndirectCycleIsReportedInsteadOfRecursing()
		{
			var arr = new ExpressionArray();
			arr.Add("a=b+1;b=c*2;c=a-1");
			Var(arr, "a").Compile();
			Var(arr, "b").Compile();
			Var(arr, "c").Compile();
			// a expands through b and c, and c's reference back to a prints as [???]: c = a-1
			// gives "[???] - 1", b appends "* 2" and a appends "+1".
			Assert.Equal("[???] - 1 * 2+1", Var(arr, "a").GetDescription());

			// Calculating a reports the cycle as Var_CrossRef with result 0, and b, on the same
			// cycle, also carries a fatal code.
			Assert.Equal(0, Var(arr, "a").Calculate());
			Assert.Equal(ExpressionCoreErrorCode.Var_CrossRef, Var(arr, "a").ErrorCode);
			Assert.True(Var(arr, "b").ErrorCode.IsFatal());
		}

		[Fact]
		public void BandSet_FiltersByModeAndState_AndPadsASingleTrendBand()
		{
			var set = new BandSet();
			set.Entries.Add(new Band(8, 12, "A", Color.Red, ColumnEnabledState.TrendEnabled));
			set.Entries.Add(new Band(4, 8, "B", Color.Blue, ColumnEnabledState.MapsEnabled));
			set.Entries.Add(BandSet.CreateDefaultExpressionBand());

			// BandSetForBank keeps only ranges in the requested state, BandSetForFiller with
			// Anywhere takes every range, ExpressionForBank keeps only the expression band, and
			// None returns nothing.
			Assert.Equal(new[] { "A" }, set.GetFilteredEntries(ColumnEnabledState.TrendEnabled, RequiredBandsMode.BandSetForBank).Select(b => b.VariableID));
			Assert.Equal(new[] { "A", "B" }, set.GetFilteredEntries(ColumnEnabledState.Anywhere, RequiredBandsMode.BandSetForFiller).Select(b => b.VariableID));
			Assert.Equal(new[] { "R000" }, set.GetFilteredEntries(ColumnEnabledState.Main, RequiredBandsMode.ExpressionForBank).Select(b => b.VariableID));
			Assert.Empty(set.GetFilteredEntries(ColumnEnabledState.Anywhere, RequiredBandsMode.None));

			BandSet trend = set.CreateBandsForTrend(ColumnEnabledState.TrendEnabled, RequiredBandsMode.BandSetForBank, true);
			// Although only A passes the filter, the result holds all three bands in reverse order
			// behind a leading entry with no variable ID, ServiceMode 2 and upper edge 10000; A is
			// a new instance.
			Assert.Equal(new[] { null, "R000", "B", "A" }, trend.Entries.Select(b => b.VariableID));
			Assert.Equal(2, trend.Entries[0].ServiceMode);
			Assert.Equal(10000, trend.Entries[0].To);
			Assert.NotSame(set.Entries[0], trend.Entries[3]);
			// With Anywhere the result has three entries instead of four.
			Assert.Equal(3, set.CreateBandsForTrend(ColumnEnabledState.Anywhere, RequiredBandsMode.BandSetForBank, true).Entries.Count);
		}
	}
}
