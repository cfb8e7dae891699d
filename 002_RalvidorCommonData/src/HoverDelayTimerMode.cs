/*
 * Sequential values from 0: None, the default, followed by one member for each gallery its name
 * gives.
 */
namespace Ralvidor.CommonData
{
    public enum HoverDelayTimerMode
    {
        None,
        BandSetsGallery,
        PairSetsGallery,
        MontageGallery,
        FilterLowPassGallery,
        FilterHighPassGallery,
        FilterNotchGallery,
        SensGallery,
        GradientScaleGallery,
        PlotAppearanceGallery,
        MapAppearanceGallery
    }
}
