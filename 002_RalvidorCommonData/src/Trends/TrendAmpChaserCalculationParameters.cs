/*
 * Trend parameters for the amplitude chaser, serialised under the XML type name TrendAmpChaser.
 * SetDefaults applies the base defaults, then an empty channel list and a retention of 1000 ms;
 * Validate only ensures Channels exists and validates it, without calling the base Validate.
 */
namespace Ralvidor.CommonData.Trends
{
    [System.Xml.Serialization.XmlType("TrendAmpChaser")]
    public class TrendAmpChaserCalculationParameters : TrendCalculationParameters
    {
        public AmpChaseChannelList Channels;

        public TrendAmpChaserCalculationParameters()
        {
        }

        public TrendAmpChaserCalculationParameters(TrendKind Kind)
            : base(Kind)
        {
        }

        public override void SetDefaults()
        {
            base.SetDefaults();
            Channels = new AmpChaseChannelList();
            Channels.SetDefaults();
            RetentionMilliseconds = 1000;
        }

        public override void Validate()
        {
            if (Channels == null)
            {
                Channels = new AmpChaseChannelList();
            }
            Channels.Validate();
        }

        public override void SetMandatory()
        {
 
        }

        
    }
}
