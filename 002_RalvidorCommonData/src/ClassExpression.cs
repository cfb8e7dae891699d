/*
 * Parses and evaluates simple arithmetic formulas that may refer to one another by variable name.
 * Set_ loads an Expression. Compile turns the text into a list of ExpressionEntry items that ends
 * with CODE_END. Calculate runs the recursive Solve over that list, which does * and / before +
 * and - and also handles brackets and unary signs. ExpressionArray holds the expressions that can
 * name each other: Compile looks names up there, and Calculate recurses into the expressions it
 * references, using State_ flags to detect cycles. ExpressionArray.Create builds such a set from a
 * BandSet and composes a text description.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Drawing;

namespace Ralvidor.CommonData
{
    //================================
    //  EXPRESSION = SINGLE EQUATION
    //================================
    public class Expression
    {
        /// <summary>
        /// Bit flags. Loaded, Compiling, Compiled, Solved, Fixed and CrossReferenced are set and
        /// cleared below. Set_ starts again from Empty, which drops Compiled, so the next Calculate
        /// compiles again.
        /// </summary>
        public ExpressionState State_ = ExpressionState.Empty;

        /// <summary>
        /// Name that other expressions use to refer to this one. When it is null or empty, Compile
        /// skips the naming checks.
        /// </summary>
        public String VariableStr = null;
        
        /// <summary>
        /// Text kept for display. GetDescription falls back to it when this expression was never
        /// tokenized.
        /// </summary>
        public String OriginalExpressionStr = null;
        /// <summary>
        /// Text that Compile tokenizes; Set_ has already trimmed the spaces around it.
        /// </summary>
        public String ExpressionStr = null;
        /// <summary>
        /// Set of expressions used for name lookups and for the number format. When it is null,
        /// every identifier stays IDENT and cannot be resolved.
        /// </summary>
        private ExpressionArray ParentExpressionArray = null;
        public Color Color;

        //-------------------------------
        //  CREATE and CLEAR EXPRESSION
        //-------------------------------
        public Expression()
        {
            // Leaves all strings null and State_ at Empty, so Compile on this instance reports
            // NotLoaded.
            Clear();
        }

        public Expression(String ExpressionStr)
        {
            // A plain formula with no name and no parent. Any identifier in it compiles to IDENT,
            // and Calculate then reports Ident_NotFound.
            Set_(ExpressionStr, ExpressionStr, null);
        }

        public Expression(String ExpressionStr, String OriginalExpressionStr, String VariableStr, ExpressionArray ParentExpressionArray)
        {
            Set_(ExpressionStr, OriginalExpressionStr, VariableStr, ParentExpressionArray);
        }

        /// <summary>
        /// Clear runs first, so Compiled and Fixed are dropped. Reset then clears any earlier
        /// error. Only Loaded is set, which leaves the compiling to Compile or to the first
        /// Calculate.
        /// </summary>
        public void Set_(String ExpressionStr, String OriginalExpressionStr, String VariableStr, ExpressionArray ParentExpressionArray = null)
        {
            Clear();

            // Only space characters are trimmed. A tab stays in the text and later makes Compile
            // report Char_Invalid.
            ExpressionStr = ExpressionStr.Trim(' ');

            this.OriginalExpressionStr = OriginalExpressionStr;
            this.ExpressionStr = ExpressionStr;
            this.VariableStr = VariableStr;
            this.ParentExpressionArray = ParentExpressionArray;

            Reset();

            State_ |= ExpressionState.Loaded;
        }

        /// <summary>
        /// Leaves the parent, the entry list and the color as they are; Set_ assigns the parent
        /// again after calling this.
        /// </summary>
        public void Clear()
        {
            OriginalExpressionStr = null;
            ExpressionStr = null;
            VariableStr = null;

            State_ = ExpressionState.Empty;
        }

        /// <summary>
        /// Clears the error and Solve's bracket depth and token cursor.
        /// </summary>
        public void Reset()
        {
            internal_ErrorCode = ExpressionCoreErrorCode.OK;
            iBracketDepth = 0;
            eindex = 0;
            fLastResult = 0;
        }

        //----------------------
        //  STATIC UTILS
        //----------------------
        static char DecimalSeparator = '.';

        /// <summary>
        /// Accepts the ASCII digits 0-9 only. With SeparatorEnabled it also accepts the static
        /// DecimalSeparator. Each Compile overwrites that separator from its number format, so the
        /// latest compile of any Expression decides it for all instances.
        /// </summary>
        public static bool IsNumberChar(char c, bool SeparatorEnabled)
        {
            if (c >= '0' && c <= '9')
                return true;
            if (SeparatorEnabled)
            {
                if (c == DecimalSeparator)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts ASCII letters only, so names with underscores or non-ASCII letters are rejected:
        /// Var_WrongNaming for a variable name, Char_Invalid inside a formula.
        /// </summary>
        public static bool IsLetterChar(char c)
        {
            if (c >= 'a' && c <= 'z')
                return true;
            if (c >= 'A' && c <= 'Z')
                return true;
            return false;
        }

        //------------------------------------
        //  EXPRESSION -> EXPRESSIONENTRYLIST
        //------------------------------------
        private List<ExpressionEntry> Elist;

        /// <summary>
        /// Returns the live list from the last Compile that reached tokenizing, not a copy. It is
        /// null before that.
        /// </summary>
        public List<ExpressionEntry> GetExpressionEntryList()
        {
            return Elist;
        }

        /// <summary>
        /// Attemption to run Compilation
        /// </summary>
        public void Compile()
        {
            //----------------------------------
            //  PREPARE EXPRESSION ENTRY LIST
            //----------------------------------
            if ((State_ & ExpressionState.Loaded) == 0)
            {
                // Set_ has not run, or Clear ran after it, so there is no text to tokenize.
                SetErrorCode(ExpressionCoreErrorCode.NotLoaded);
                return;
            }
            // Compiling stays set while tokenizing and is cleared at the end, when Compiled is
            // set.
            State_ |= ExpressionState.Compiling;

            //---------------------------------------------
            //  DECIMAL SYMBOL SUPPORT
            //---------------------------------------------
            if (ParentExpressionArray!=null)
            {
                // Double.Parse below uses this same format, so the tokenizer and the parser agree
                // on the separator.
                numberformat = this.ParentExpressionArray.NumberFormat;
            }
            else
            {
                // A new NumberFormatInfo is culture-independent and uses '.' as its separator.
                numberformat = new NumberFormatInfo();
            }
            // Only the first character of the separator is used.
            DecimalSeparator = numberformat.NumberDecimalSeparator[0];

            //---------------------------
            //  VARIABLE NAMING CHECKING
            //---------------------------
            if ((ParentExpressionArray != null) && !string.IsNullOrEmpty(VariableStr))
            {
                // MUST BEGIN WITH LETTER
                if (IsLetterChar(VariableStr[0]))
                {
                    // LETTERS/DIGITS ONLY
                    for (int i = 1; i < VariableStr.Length; i++)
                    {
                        // Example: 'X01' passes, '1X' fails at its first character, and 'a-b'
                        // fails here.
                        if (!IsLetterChar(VariableStr[i]) && !IsNumberChar(VariableStr[i], false))
                        {
                            SetErrorCode(ExpressionCoreErrorCode.Var_WrongNaming);
                            return;
                        }
                    }

                    //-------------------
                    //  DUPLICATE NAMES
                    //-------------------
                    bool Duplicate = false;
                    // Duplicate is true when two or more expressions in the parent carry this
                    // name. In Create this instance is already in the array, so it is one of them.
                    this.ParentExpressionArray.GetExpression_ByVariableName(VariableStr, ref Duplicate);
                    if (Duplicate)
                    {
                        SetErrorCode(ExpressionCoreErrorCode.Var_Duplicate);
                        return;
                    }
                }
                else
                {
                    SetErrorCode(ExpressionCoreErrorCode.Var_WrongNaming);
                    return;
                }
            }

            //------------
            //  COMPILE
            //------------
            internal_ErrorCode = ExpressionCoreErrorCode.OK;
            // A fresh list each time, so a recompile never appends to old entries. The early
            // returns above leave the previous list in place.
            Elist = new List<ExpressionEntry>();

            //---------------
            //  TOKENIZE
            //---------------
            String buffer = "";
            // NumberMode and WordMode tell which kind of token buffer is collecting; at most one
            // of them is set at a time.
            bool NumberMode = false;
            bool NumberSeparatorUsed = false;
            bool WordMode = false;
            for (int i = 0; ; )
            {
                // Past the end a space is fed in, so a number or word that runs to the end still
                // gets flushed; i stops advancing there.
                char PendingChar = (i < ExpressionStr.Length) ? ExpressionStr[i++] : (char)' ';
                
                //---------------------
                //  PONDER NEXT
                //---------------------
                if (!NumberMode && !WordMode)
                {
                    // A token starts only between tokens. A separator can start a number, so '.5'
                    // is read as 0.5.
                    if (IsNumberChar(PendingChar, true))
                    {
                        NumberMode = true;
                        NumberSeparatorUsed = false;
                        buffer = "";
                    }
                    if (IsLetterChar(PendingChar))
                    {
                        WordMode = true;
                        buffer = "";
                    }
                }

                //-------------
                //  NUMBERS
                //-------------
                if (NumberMode)
                {
                    // The first character that is neither a digit nor a separator ends the number.
                    // That character then goes on to the operator switch below.
                    if (!IsNumberChar(PendingChar, true))
                    {
                        if (IsLetterChar(PendingChar))
                        {
                            // A letter glued to a number, as in '2x', is an error rather than an
                            // implied multiplication.
                            SetErrorCode(ExpressionCoreErrorCode.Ident_Invalid);
                            break;
                        }
                        else
                        {
                            // GET IT!
                            double d = 0;
                            try
                            {
                                // numberformat (decimal point & etc) sources from the parent (if any)
                                d = Double.Parse(buffer, numberformat);
                                // Values above 9.99999999999999E+14 are refused; for example
                                // '1000000000000000' gives Nmb_TooBig.
                                if (d > NumberMax || d < -NumberMax)
                                {
                                    throw new OverflowException();
                                }
                            }
                            catch (OverflowException e)
                            {
                                // Both the range check above and an overflow from Double.Parse end
                                // up here.
                                SetErrorCode(ExpressionCoreErrorCode.Nmb_TooBig);
                                break;
                            }
                            catch (Exception e)
                            {
                                // Any other parse failure, such as a lone '.', gives Nmb_Invalid.
                                SetErrorCode(ExpressionCoreErrorCode.Nmb_Invalid);
                                break;
                            }

                            Elist.Add(new ExpressionEntry(OperationCode.CODE_NUMBER, d));
                            NumberMode = false;
                        }
                    }
                    else
                    {
                        // Example: in '1.2.3' the first '.' sets NumberSeparatorUsed, and the
                        // second stops the tokenizer with Nmb_MultipleDecimal.
                        if (PendingChar == DecimalSeparator)
                        {
                            if (NumberSeparatorUsed)
                            {
                                SetErrorCode(ExpressionCoreErrorCode.Nmb_MultipleDecimal);
                                break;
                            }
                            else
                            {
                                NumberSeparatorUsed = true;
                            }
                        }

                        buffer += PendingChar.ToString();
                        // continue skips the operator switch, since this character belongs to the
                        // number.
                        continue;
                    }
                }

                //---------------
                //  WORD MODE
                //---------------
                if (WordMode)
                {
                    // Digits may follow the first letter, so 'X01' is read as one word.
                    if (!IsLetterChar(PendingChar) && !IsNumberChar(PendingChar, false))
                    {
                        // Without a parent, or when no expression has this name, the word stays
                        // IDENT with no target. Solve reports Ident_NotFound when it reaches it.
                        OperationCode oc = OperationCode.IDENT;
                        Expression Exp = null;
                        if (this.ParentExpressionArray != null)
                        {
                            bool Duplicate = false;
                            Exp = this.ParentExpressionArray.GetExpression_ByVariableName(buffer, ref Duplicate);
                            if (Duplicate)
                            {
                                // Two expressions with the same name make the reference ambiguous,
                                // and compiling stops here at once.
                                SetErrorCode(ExpressionCoreErrorCode.Var_Ambiguity);
                                return;
                            }
                            else
                            {
                                if (Exp != null)
                                {
                                    oc = OperationCode.VAR;
                                }
                            }
                        }
                        // add entry into compiled representation
                        Elist.Add( new ExpressionEntry(oc, 0, Exp ) );

                        WordMode = false;
                    }
                    else
                    {
                        buffer += PendingChar.ToString();
                        continue;
                    }
                }

                //---------------
                //  CHARES
                //---------------
                switch(PendingChar)
                {
                    // The character code itself is cast to OperationCode, so these six operators
                    // rely on the enum values matching their characters.
                    case '(':
                    case ')':
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                        {
                            // add entry into compiled representation
                            Elist.Add(new ExpressionEntry((OperationCode)PendingChar));
                            break;
                        }
                    case ';':
                        {
                            // ';' and '=' belong to the 'name=formula;...' syntax of
                            // ExpressionArray.Add and are not allowed inside a single formula.
                            SetErrorCode(ExpressionCoreErrorCode.Ctl_Misplaced_Semi);
                            break;
                        }
                    case '=':
                        {
                            SetErrorCode(ExpressionCoreErrorCode.Ctl_Misplaced_Equal);
                            break;
                        }
                    // Spaces only separate tokens. '1 2' still gives two number entries, which
                    // Solve rejects with Nmb_Misplaced.
                    case ' ':
                        break;
                    default:
                        {
                            // Any other character, for example '?', '^' or a tab, gives
                            // Char_Invalid.
                            SetErrorCode(ExpressionCoreErrorCode.Char_Invalid);
                            break;
                        }
                }

                //-----------------
                //  EXIT ON ERROR
                //-----------------
                if (i >= ExpressionStr.Length)
                {
                    // Ends after the last real character. When that character belonged to a number
                    // or word, the continue above has already taken the loop to the padding space.
                    break;
                }
                // The first error ends tokenizing, and the entries gathered so far are kept.
                if (internal_ErrorCode != ExpressionCoreErrorCode.OK)
                {
                    break;
                }
            }

            // ADDITIONAL END ENTRY - MORE TEST
            Elist.Add(new ExpressionEntry(OperationCode.CODE_END));

            // Compiled is set even when tokenizing hit an error. The error code stays set, so
            // Solve returns 0 at once on Calculate.
            State_ &= ~ExpressionState.Compiling;
            State_ |= ExpressionState.Compiled;
        }

        //------------
        //  CALCULATE
        //------------
        public void SetErrorCode(ExpressionCoreErrorCode ErrorCode)
        {
            // The first error wins. A new code replaces the current one only when the current one
            // is OK, or when the new one is OK, which clears it. ErrorExpression then points at
            // this instance.
            if (internal_ErrorCode == ExpressionCoreErrorCode.OK || ErrorCode == ExpressionCoreErrorCode.OK)
            {
                internal_ErrorCode = ErrorCode;
                ErrorExpression = this;
            }
        }

        public void InheritErrorCode(Expression Exp)
        {
            // Copies the error of a referenced expression and marks that expression as the source,
            // but only when this one has no error yet.
            if (internal_ErrorCode == ExpressionCoreErrorCode.OK && Exp != null)
            {
                internal_ErrorCode = Exp.ErrorCode;
                ErrorExpression = Exp;
            }
        }

        /// <summary>
        /// Count of '(' entered and not yet closed during Solve. At CODE_END it must be 0, and at
        /// ')' it must be above 0.
        /// </summary>
        private int iBracketDepth = 0;
        private ExpressionCoreErrorCode internal_ErrorCode;
        /// <summary>
        /// Index of the next entry Solve reads. All recursive Solve calls share this cursor and
        /// advance it.
        /// </summary>
        private int eindex = 0;

        public ExpressionCoreErrorCode ErrorCode
        {
            get
            {
                return internal_ErrorCode;
            }
        }

        /// <summary>
        /// The expression where the current error arose: this instance, or a referenced one whose
        /// error was inherited.
        /// </summary>
        public Expression ErrorExpression = null;

        /// <summary>
        /// Precedence climbing over Elist, starting at eindex. iDepth 0 sums terms, 1 returns one
        /// product term, and 2 returns one operand. Example '2+3*4': Solve(0) reads 2 and meets +,
        /// so it calls Solve(1). Solve(1) reads 3 and meets *, so it calls Solve(2), which returns
        /// 4. Solve(1) gets 12 and stops at CODE_END. Solve(0) adds it and returns 14.
        /// </summary>
        private double Solve(int iDepth)
        {
            const double zero = 0;

            if (internal_ErrorCode != ExpressionCoreErrorCode.OK)
                return zero;

            double _value = zero;
            bool bFirstArgPresent = false;

            OperationCode Code = Elist[eindex].Code;

            //-------------------
            //  FIRST ARGUMENT
            //-------------------
            if (Code == OperationCode.CODE_NUMBER)
            {
                _value = Elist[eindex].fValue;
                bFirstArgPresent = true;
                eindex++;
            }
            if (Code == OperationCode.VAR)
            {
                Expression Exp = Elist[eindex].Exp;

                // A formula that names its own variable, for example 'a' defined as 'a+1', is
                // caught here before Calculate would recurse.
                if (Exp == this)
                {
                    // SELF-REFERENCE
                    SetErrorCode(ExpressionCoreErrorCode.Var_SelfRef);
                    return zero;
                }

                // Calculate on the referenced expression compiles it if needed. A longer cycle
                // such as a->b->a is caught there through the CrossReferenced flag.
                _value = Exp.Calculate();

                if (Exp.ErrorCode != ExpressionCoreErrorCode.OK)
                {
                    InheritErrorCode(Exp);
                    return zero;
                }
                
                bFirstArgPresent = true;
                eindex++;
            }            
            // A bracketed group is solved as a full sum by Solve(0). The inner loop stops at ')'
            // because iBracketDepth is above 0, and eindex then steps over the ')'.
            if (Code == OperationCode.BR_OPEN)
            {
                iBracketDepth++;
                eindex++;
                _value = Solve(0);
                bFirstArgPresent = true;
                eindex++;
                iBracketDepth--;
            }
            if (Code == OperationCode.BR_CLOSE)
            {
                // A ')' where an operand is expected, as in ')' or '1+)'.
                SetErrorCode(ExpressionCoreErrorCode.Br_MisplacedClose);
                return zero;
            }
            if (Code == OperationCode.CODE_END)
            {
                // An empty formula compiles to CODE_END alone and ends here.
                SetErrorCode(ExpressionCoreErrorCode.Unexpected_End);
                return zero;
            }
            if (Code == OperationCode.IDENT)
            {
                SetErrorCode(ExpressionCoreErrorCode.Ident_NotFound);
                return zero;
            }

            //---------------------
            //  NEXTS
            //---------------------
            while (true)
            {
                // Reached only after eindex has moved past CODE_END. For '(1' the inner Solve
                // stops at CODE_END with Br_NotClosed, the bracket step moves past it, and 0 is
                // returned here.
                if (eindex >= Elist.Count)
                    return zero;

                Code = Elist[eindex].Code;

                //-------------------
                //  ILLEGAL
                //-------------------
                if (Code == OperationCode.CODE_END)
                {
                    // CODE_END ends every level; inside an unclosed bracket it also records
                    // Br_NotClosed.
                    if (iBracketDepth != 0)
                        SetErrorCode(ExpressionCoreErrorCode.Br_NotClosed);
                    break;
                }
                if (Code == OperationCode.BR_CLOSE)
                {
                    // A ')' ends each level inside a bracket, and the BR_OPEN step consumes it. At
                    // depth 0, as in '1)', it is an error.
                    if (iBracketDepth == 0)
                        SetErrorCode(ExpressionCoreErrorCode.Br_NotOpened);
                    break;
                }

                //----------------
                //  NOT ALLOWED
                //----------------
                if (Code == OperationCode.BR_OPEN)
                {
                    // A '(' right after an operand, as in '2(3)', is rejected.
                    SetErrorCode(ExpressionCoreErrorCode.Br_MisplacedOpen);
                    return zero;
                }
                if (Code == OperationCode.CODE_NUMBER)
                {
                    // A number right after an operand, as in '1 2'.
                    SetErrorCode(ExpressionCoreErrorCode.Nmb_Misplaced);
                    return zero;
                }
                if (Code == OperationCode.VAR)
                {
                    // A name right after an operand, as in '2 a'.
                    SetErrorCode(ExpressionCoreErrorCode.Ident_Misplaced);
                    return zero;
                }
                if (Code == OperationCode.IDENT)
                {
                    SetErrorCode(ExpressionCoreErrorCode.Ident_Misplaced);
                    return zero;
                }

                //------------------
                //  LOW PRIORITY
                //------------------
                if (Code == OperationCode.OP_ADD || Code == OperationCode.OP_SUB)
                {
                    // At depth 1 or more, a + or - after an operand ends the term and is left for
                    // the caller. Without a first operand it is a unary sign, so '-5' gives 0 - 5
                    // = -5.
                    if (bFirstArgPresent && iDepth >= 1)
                        break;
                    eindex++;
                    // The right side of + or - is read as one product term, or at depth 2 as one
                    // operand; this keeps '2*-3' at -6. At depth 0 the loop goes on, so '10-2-3'
                    // is (10-2)-3 = 5.
                    int iNextDepth = (iDepth > 1) ? (iDepth) : 1;
                    double d = Solve(iNextDepth);
                    if (Code == OperationCode.OP_ADD)
                    {
                        _value += d;
                    }
                    if (Code == OperationCode.OP_SUB)
                    {
                        _value -= d;
                    }
                    // A unary sign inside a term applies to that term only, so the call returns
                    // instead of going on to sum.
                    if (iDepth >= 1)
                        break;
                }

                //------------------
                //  HIGH PRIORITY
                //------------------
                if (Code == OperationCode.OP_MUL || Code == OperationCode.OP_DIV)
                {
                    // At depth 2 only one operand is wanted, so the operator is left for the
                    // caller.
                    if (bFirstArgPresent && iDepth >= 2)
                        break;
                    if (!bFirstArgPresent)
                    {
                        // A leading * or /, as in '*2', has no left operand.
                        SetErrorCode(ExpressionCoreErrorCode.Nmb_NoFirstOp);
                        return zero;
                    }
                    eindex++;
                    // The right operand is read at depth 2, so '8/2/2' is (8/2)/2 = 2 within the
                    // same loop.
                    int iNextDepth = (iDepth > 2) ? iDepth : 2;
                    double d = Solve(iNextDepth);
                    if (Code == OperationCode.OP_MUL)
                    {
                        _value *= d;
                    }
                    if (Code == OperationCode.OP_DIV)
                    {
                        // Division by zero returns 0 with one of two codes, one for 0/0 and one
                        // for n/0; IsFatal treats both as non-fatal.
                        if (d == zero)
                        {
                            if (_value == zero)
                            {
                                SetErrorCode(ExpressionCoreErrorCode.Nmb_DivZeroByZero);
                            }
                            else
                            {
                                SetErrorCode(ExpressionCoreErrorCode.Nmb_DivNumberByZero);
                            }
                            return zero;
                        }
                        _value /= d;
                    }
                    if (iDepth >= 2)
                        break;
                }

                //----------------
                //  UNEXPECTED
                //----------------
                if (internal_ErrorCode != ExpressionCoreErrorCode.OK)
                {
                    // Stops the loop once an inner Solve has recorded an error, instead of going
                    // on with a partial value.
                    return zero;
                }
            }

            // Solve(0) returns only after CODE_END. Deeper levels also return when a lower-ranked
            // operator or a ')' ends them.
            return _value;
        }

        /// <summary>
        /// Result of the last Calculate, or the value from AssignFixedValue. While Fixed is set,
        /// Calculate returns it unchanged.
        /// </summary>
        private double fLastResult = 0;

        /// <summary>
        /// An error that is already recorded is not cleared here, and compiling happens only when
        /// Compiled is not set. So after an error, later calls return 0 until Set_ or Compile runs
        /// again.
        /// </summary>
        public double Calculate()
        {
            if ((State_ & ExpressionState.Fixed)>0)
                return fLastResult;

            if ((State_ & ExpressionState.CrossReferenced)>0)
            {
                // CrossReferenced stays set for the whole evaluation. Reaching this expression
                // again through its references, as in a->b->a, therefore stops with Var_CrossRef
                // instead of recursing forever.
                SetErrorCode(ExpressionCoreErrorCode.Var_CrossRef);
                return 0;                
            }

            if ((State_ & ExpressionState.Compiled) == 0)
            {
                Compile();
            }

            //--------------
            //  SOLVE
            //--------------
            State_ |= ExpressionState.Solving | ExpressionState.CrossReferenced;

            // The cursor and depth are reset before every evaluation because Solve advances them.
            iBracketDepth = 0;
            eindex = 0;
            if (Elist != null)
            {
                //------------------
                //  REMOVE CODE_NOP
                //------------------
                while (eindex < Elist.Count && (Elist[eindex].Code == OperationCode.CODE_NOP))
                    eindex++;

                fLastResult = Solve(0);
            }
            else
            {
                // Elist is null when the first Compile stopped at the naming checks, before
                // tokenizing.
                fLastResult = 0;
            }

            // Cleared on the way out, so a later, separate Calculate of this expression is
            // allowed.
            State_ &= ~ExpressionState.CrossReferenced;
            State_ |= ExpressionState.Solved;

            return fLastResult;
        }

        public void ResetState()
        {
            // Clears only the Restored and CheckingCrossReference flags; the compile, solve and
            // fixed flags are kept.
            State_ &= ~ExpressionState.Restored;
            State_ &= ~ExpressionState.CheckingCrossReference;
        }

        public void AssignFixedValue(double fResult)
        {
            // From now on Calculate returns fResult without compiling or solving, until Set_ or
            // Clear resets State_.
            fLastResult = fResult;

            State_ &= ~ExpressionState.CrossReferenced;
            State_ |= ExpressionState.Solved;
            State_ |= ExpressionState.Fixed;
        }

        //-------------------------------
        //  DIFFERENT HELPERS
        //-------------------------------
        const double NumberMax = 9.99999999999999E+14;
        /// <summary>
        /// Taken from the parent in Compile and used by Double.Parse for each number.
        /// </summary>
        private NumberFormatInfo numberformat;    

        //------------------------------------
        //  VIEW TRANSPARANT DESCRIPTION  (!)
        //------------------------------------
        public string GetDescription()
        {
            // CrossReferenced also serves as a guard here. A cycle of references returns null,
            // which the caller shows as '[???]'. The same happens while this expression is being
            // calculated.
            if ((State_ & ExpressionState.CrossReferenced) != 0)
                return null;
            State_ |= ExpressionState.CrossReferenced;
            StringBuilder sb = new StringBuilder();
            // Example: a formula 'X00*2', where X00 is a band without a formula, shows as '[<band
            // description>] * 2'. X00 was never tokenized, so it describes itself by its original
            // text.
            if (this.ErrorCode == ExpressionCoreErrorCode.OK)
            {
                if (Elist != null)
                {
                    foreach (ExpressionEntry entry in Elist)
                    {
                        switch (entry.Code)
                        {
                            case OperationCode.BR_CLOSE:
                            case OperationCode.BR_OPEN:
                                break;
                            case OperationCode.OP_ADD:
                                // Plus gets no spaces, while the other operators are spaced.
                                // Brackets are dropped, so '(1+2)*3' shows as '1+2 * 3'.
                                sb.Append("+");
                                break;
                            case OperationCode.OP_MUL:
                                sb.Append(" * ");
                                break;
                            case OperationCode.OP_SUB:
                                sb.Append(" - ");
                                break;
                            case OperationCode.OP_DIV:
                                sb.Append("  /  ");
                                break;
                            case OperationCode.CODE_FUNCTION:
                                break;
                            case OperationCode.CODE_NUMBER:
                                // Uses the default double formatting, so the current culture's
                                // separator appears here.
                                sb.Append(entry.fValue.ToString());
                                break;
                            case OperationCode.IDENT:
                            case OperationCode.VAR:
                                // This recurses into the referenced expression; one already
                                // being described closes a cycle and shows as "[???]".
                                if (entry.Exp != null)
                                {
                                    string BracketedIdent = entry.Exp.GetDescription();
                                    if (BracketedIdent != null)
                                    {
                                        // A nested description that is already in brackets is not
                                        // wrapped again.
                                        if (BracketedIdent.StartsWith("["))
                                        {
                                            sb.Append(BracketedIdent);
                                        }
                                        else
                                        {
                                            sb.AppendFormat("[{0}]", BracketedIdent);
                                        }
                                    }
                                    else
                                    {
                                        sb.Append("[???]");
                                    }
                                }
                                else
                                {
                                    // An IDENT entry has no target, so an unknown name also shows
                                    // as '[???]'.
                                    sb.Append("[???]");
                                }
                                break;
                            case OperationCode.COMMA:
                                break;
                            default:
                                break;
                        }
                    }
                }
                else
                {
                    // SOURCE EXPRESSION UNCOMPILED
                    sb.Append(this.OriginalExpressionStr);
                }
            }
            else
            {
                // An error shows the trimmed text followed by the code name in brackets, for
                // example '2/0 [Nmb_DivNumberByZero]'.
                sb.AppendFormat("{0} [{1}]", ExpressionStr, ErrorCode);
            }
            State_ &= ~ExpressionState.CrossReferenced;
            return sb.ToString();
        }

        public override String ToString()
        {
            // Produces 'name = text == original'. ExpressionArray.ToString prints one such line
            // per expression.
            System.Text.StringBuilder s1 = new System.Text.StringBuilder();
            s1.Append(VariableStr + " = " + ExpressionStr);
            s1.Append(" == " + OriginalExpressionStr);
            return s1.ToString();
        }

    }

    //===============================
    //  EXPRESSION DICTIONARY
    //===============================
    public class ExpressionArray
    {
        /// <summary>
        /// Expressions in insertion order; name lookups return the first match in this order.
        /// </summary>
        private List<Expression> ExpList;

        public Expression GetExpression(int index)
        {
            // An index out of range gives null instead of throwing.
            if (ExpList != null && index >= 0 && index < ExpList.Count)
                return ExpList[index];
            return null;
        }


        /// <summary>
        /// True when at least one band in Create had an expression assigned.
        /// </summary>
        public bool ExpressionsPresent { get; private set; } = false;
        
        /// <summary>
        /// Text built by Create according to the description mode. It is empty when the mode is 0.
        /// </summary>
        public string Description { get; private set; }

        public bool AllBaseUnits { get; private set; }


        /// <summary>
        /// Per-band record that Create keeps next to the array: whether the band has a formula,
        /// whether its column is displayed, and whether its text is worth compiling.
        /// </summary>
        class FastExpressionDescription
        {
            public Expression expession;
            public bool Valid { get; private set; }
            public bool Displayed;
            public bool Formula;
            /// <summary>
            /// Valid is false for empty text and for the '?' placeholder given to bands without a
            /// formula. Such entries are neither compiled nor described from tokens.
            /// </summary>
            public FastExpressionDescription(Expression expession, bool Formula, bool Displayed)
            {
                this.expession = expession;
                this.Formula = Formula;
                this.Displayed = Displayed;
                // EXPRESSION SENSITIVE TEST
                Valid = !string.IsNullOrEmpty(expession.ExpressionStr) && expession.ExpressionStr != "?";
            }
        }

        /// <summary>
        /// Builds one expression per band, in band order, naming each by its VariableID or by an
        /// automatic X-number, then optionally composes Description. Returns null when Bands is
        /// null. It also sets Bands.AllBaseUnits from the displayed bands.
        /// </summary>
        public static ExpressionArray Create(BandSet Bands, ColumnEnabledState ColumnMask, ExpressionArrayDescriptionMode DescMode)
        {
            if (Bands == null)
                return null;

            List<FastExpressionDescription> Fast = new List<FastExpressionDescription>();
            ExpressionArray Exparr = new ExpressionArray();
            Exparr.ExpressionsPresent = false;
            Bands.AllBaseUnits = true;
            int channels = 0;
            int VariableSeqId = 0;

            // AUTO VARIABLE ID
            bool Duplicate = false;
            foreach (Band pBandParams in Bands.Entries)
            {
                string VariableId = pBandParams.VariableID;
                if (string.IsNullOrEmpty(VariableId))
                {
                    // The automatic name starts from the band's position and moves up past names
                    // already used by earlier bands only. If band 0 is named 'X01', an unnamed
                    // band 1 skips 'X01' and gets 'X02'.
                    while (true)
                    {
                        // D2 pads to two digits: 5 becomes 'X05', and 123 stays 'X123'.
                        VariableId = String.Format("X{0:D2}", VariableSeqId);
                        Duplicate = false;
                        if (Exparr.GetExpression_ByVariableName(VariableId, ref Duplicate) == null)
                            break;
                        VariableSeqId++;
                    }
                }

                // A band counts as displayed when its enabled state shares a bit with ColumnMask.
                bool Displayed = (pBandParams.EnabledState & ColumnMask) != 0;

                if (pBandParams.ExpressionAssigned)
                {
                    Exparr.ExpressionsPresent = true;
                    // Formula bands are compiled against this array, so their text may name the
                    // variables of other bands.
                    Expression pNewExpression = new Expression(pBandParams.FullExpressionStr, pBandParams.FullExpressionStr, VariableId, Exparr);
                    Fast.Add(new FastExpressionDescription(pNewExpression, true, Displayed));
                    Exparr.Add(pNewExpression);
                }
                else
                {
                    String Description = pBandParams.GetDescription(false);
                    // Bands without a formula get the text '?' and keep their description as the
                    // original text for display. Calculating one before AssignFixedValue gives
                    // Char_Invalid, because '?' is not a valid character.
                    Expression pNewExpression = new Expression("?", Description, VariableId, Exparr);
                    pNewExpression.Color = pBandParams.Color.ToColor();
                    Fast.Add(new FastExpressionDescription(pNewExpression, false, Displayed));
                    Exparr.Add(pNewExpression);
                }
                // Base units
                if (Displayed)
                {
                    // Only displayed bands affect AllBaseUnits; a single displayed band that is
                    // not in base units makes it false.
                    if (pBandParams.IsBaseUnits == false)
                        Bands.AllBaseUnits = false;
                    channels++;
                }
                VariableSeqId++;
            }

            //-------------------
            // MULTILINE DESCRITION
            //-------------------
            Exparr.Description = null;
            if (DescMode != 0)
            {
                StringBuilder sb = new StringBuilder();

                //-----------------
                //  PREFIX TITLE
                //-----------------
                if ((DescMode & ExpressionArrayDescriptionMode.PrefixTitle) > 0)
                {
                    // When names or formulae follow, the title gets ': ' after it and is skipped
                    // if it is blank. On its own, the title is appended as it is.
                    if ((DescMode & (ExpressionArrayDescriptionMode.Formulae | ExpressionArrayDescriptionMode.Names)) > 0)
                    {
                        if (!string.IsNullOrWhiteSpace(Bands.Parameters.Name))
                        {
                            sb.AppendFormat("{0}: ", Bands.Parameters.Name);
                        }
                    }
                    else
                    {
                        sb.Append(Bands.Parameters.Name);
                    }
                }

                //---------------------
                //  COMPLEX EXPRESSION 
                //---------------------
                if ((DescMode & (ExpressionArrayDescriptionMode.Formulae | ExpressionArrayDescriptionMode.Names)) > 0)
                {
                    if (Exparr.ExpressionsPresent)
                    {
                        //-------------------
                        //  COMIPLE SOURCE
                        //-------------------
                        foreach (FastExpressionDescription fed in Fast)
                        {
                            // Every valid formula is compiled before any is described. A formula
                            // that refers to another formula then shows that formula's tokens
                            // rather than its raw text.
                            if (fed.Valid)
                            {
                                fed.expession.Compile();
                            }
                        }

                        int idx = 0;
                        foreach (FastExpressionDescription fed in Fast)
                        {
                            if (fed.Displayed)
                            {
                                bool Mode = false;
                                // Formula bands need the Formulae flag to appear, and plain bands
                                // need the Names flag.
                                if(fed.Formula)
                                {
                                    Mode = ((DescMode & ExpressionArrayDescriptionMode.Formulae) > 0);
                                }
                                else
                                {
                                    Mode = ((DescMode & ExpressionArrayDescriptionMode.Names) > 0);
                                }

                                if (Mode)
                                {
                                    string Bracketed = null;
                                    if (fed.Valid)
                                    {
                                        Bracketed = fed.expession.GetDescription();
                                    }
                                    else
                                    {
                                        // Placeholder bands show their description in brackets.
                                        Bracketed = string.Format("[{0}]", fed.expession.OriginalExpressionStr);
                                    }

                                    // Null comes from a reference cycle in GetDescription, and
                                    // such a band is left out. '; ' separates the rest.
                                    if (Bracketed != null)
                                    {
                                        if (idx > 0)
                                            sb.Append("; ");
                                        sb.Append(Bracketed);
                                        idx++;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // No band has a formula, so only the Names flag lists the descriptions of
                        // the displayed bands.
                        int idx = 0;
                        foreach (FastExpressionDescription fed in Fast)
                        {
                            if (fed.Displayed)
                            {
                                if ((DescMode & ExpressionArrayDescriptionMode.Names) > 0)
                                {
                                    string Bracketed = string.Format("[{0}]", fed.expession.OriginalExpressionStr);
                                    if (Bracketed != null)
                                    {
                                        if (idx > 0)
                                            sb.Append("; ");
                                        sb.Append(Bracketed);
                                        idx++;
                                    }
                                }
                            }
                        }
                    }
                }
                Exparr.Description = sb.ToString();
            }
            else
            {
                // SIMPLE BRIEF
                Exparr.Description = "";
            }


            return Exparr;
        }

        /// <summary>
        /// Public and mutable. Each member Expression reads it when it compiles, so a change
        /// affects only later compiles.
        /// </summary>
        public NumberFormatInfo NumberFormat = new NumberFormatInfo();

        //------------------------
        //  ADD & ATTACH ADD
        //------------------------
        public ExpressionArray()
        {
            ExpList = new List<Expression>();

            // The separator defaults to '.', the same as the static default in Expression.
            NumberFormat.NumberDecimalSeparator = ".";
        }

        public void Add(String ExpressionStr, String VariableNameOverride = null)
        {
            // Splits the text at ';' into 'name=formula' pieces and adds one expression per piece,
            // so 'a=1+2;b=a*3' gives a and b. A piece without '=' gets an empty name.
            // VariableNameOverride replaces the name of every piece. A trailing ';' adds an
            // expression with empty text.
            int idx = 0;
            int semi = 0;
            do
            {
                semi = ExpressionStr.IndexOf(';', idx);
                int end = semi;
                if (end == -1)
                {
                    end = ExpressionStr.Length;
                }

                String sub = ExpressionStr.Substring(idx, end - idx);
                // Only the first '=' splits. A second '=' stays in the formula, and Compile
                // reports Ctl_Misplaced_Equal.
                int equals = sub.IndexOf('=', 0);

                String Variable = "";
                if (equals != -1)
                {
                    Variable = sub.Substring(0, equals);
                    sub = sub.Substring(equals + 1, sub.Length - (equals + 1));
                }
                if (!string.IsNullOrEmpty(VariableNameOverride))
                {
                    Variable = VariableNameOverride;
                }

                // The name is trimmed here and the formula in Set_, so 'a = 1' works.
                Expression expression = new Expression(sub, sub, Variable.Trim(), this);
                ExpList.Add(expression);

                idx = end + 1;

            } while (semi != -1);
        }

        public void Add(Expression Expr)
        {
            // Adds the expression as it is; it keeps whatever parent it was created with.
            ExpList.Add(Expr);
        }

        //--------------------
        //  SOLVE
        //--------------------
        public Expression GetExpression_ByVariableName(String VariableName, ref bool Duplicate)
        {
            // Returns the first expression whose name matches exactly, case included, or null.
            // Duplicate tells whether a later expression has the same name. Compile uses this both
            // to check its own name and to resolve identifiers.
            Duplicate = false;
            for (int i = 0; i < ExpList.Count; i++)
            {
                Expression Exp = ExpList[i];
                if (Exp.VariableStr == VariableName)
                {
                    // Additional search for dups
                    for (int j = i + 1; j < ExpList.Count; j++)
                    {
                        if (ExpList[j].VariableStr == VariableName)
                        {
                            Duplicate = true;
                            break;
                        }
                    }
                    return Exp;
                }
            }
            return null;
        }

        //--------------
        //  TO STRING
        //--------------
        public override String ToString()
        {
            System.Text.StringBuilder s1 = new System.Text.StringBuilder();
            foreach (Expression s in ExpList)
            {
                s1.AppendLine(s.ToString());
            }
            return s1.ToString();
        }
    }
    public static class ExpressionErrorCodeExtentions
    {
        public static bool IsFatal(this ExpressionCoreErrorCode ErrorCode)
        {
            // OK and the two division-by-zero codes are the only non-fatal codes; every other code
            // counts as fatal.
            switch (ErrorCode)
            {
                case ExpressionCoreErrorCode.OK:
                case ExpressionCoreErrorCode.Nmb_DivZeroByZero:
                case ExpressionCoreErrorCode.Nmb_DivNumberByZero:
                    return false;
                default:
                    return true;
            }
        }
    }
}
