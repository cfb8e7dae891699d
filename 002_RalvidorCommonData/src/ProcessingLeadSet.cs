namespace Ralvidor.CommonData
{
    // Instead Hardware Layout type
    public enum ProcessingLeadSet : uint			
    {
        /// <summary>
        /// EEG_BIO equals EEG | BIO. ANY has every bit set.
        /// </summary>
        EEG                = 0x00000001,								// true EEG
		BIO                = 0x00000002,
		EEG_BIO			   = 0x00000003,
		PULSE              = 0x00000004,
		ANY		    	   = 0xFFFFFFFF,
    }
}
