/*
 * One token of a compiled expression: an operation code, a numeric value used by number entries,
 * and the referenced Expression for variable entries. ToString prints the code and the value, plus
 * the referenced expression when there is one.
 */
using Ralvidor.Essentials;
using System.Text;

namespace Ralvidor.CommonData
{
    public class ExpressionEntry
    {
        public ExpressionEntry(OperationCode Code, double fValue = 0, Expression Exp = null)
        {
            this.Code = Code;
            this.fValue = fValue;
            this.Exp = Exp;
        }

        public OperationCode Code;
        public double fValue;
        public Expression Exp;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( Code.ToString() );
            sb.Append( " "+ fValue.ToString() );
            if (Exp != null)
            {
                sb.Append(" as ");
                sb.Append(Exp.ToString());
            }
            return sb.ToString();
        }
    }
}
