/*
 * Adds no behaviour to ImpedanceModelBase; the constructor only passes both indexes on.
 */
using Ralvidor.Essentials;

namespace Ralvidor.Hardware
{
    public class ImpedanceModelTwoPoint : ImpedanceModelBase
    {
        public ImpedanceModelTwoPoint(int ModelIndex, int MethodIndex) : base(ModelIndex, MethodIndex)
        {

        }
    }
}
