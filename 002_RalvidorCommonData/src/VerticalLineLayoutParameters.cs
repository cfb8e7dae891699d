/*
 * Vertical-axis layout settings that add nothing to the base: Validate only ensures the shared
 * virtual bounds exist, and Clone relies on the base copy of those bounds.
 */
namespace Ralvidor.CommonData
{
    using Ralvidor.CommonData.DrawingToolbox;
    using System.Xml.Serialization;

    public class VerticalLineLayoutParameters : LineLayoutParameters
    {
        public override void Validate()
        {
            this.ValidateVirtualBounds();        
        }

        public override object Clone()
        {
            VerticalLineLayoutParameters RV =
                base.Clone() as VerticalLineLayoutParameters;
       
            return RV;
        }
    }
}
