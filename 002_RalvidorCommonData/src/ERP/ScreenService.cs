/*
 * Groups all screens by refresh rate, width and height; one group means every screen matches, so a
 * single screen returns true.
 */
namespace Ralvidor.CommonData.ERP
{
    using System.Linq;
    using System.Windows.Forms;
    using Ralvidor.Win32API;

    public class ScreenService
    {
        public static bool AreResolutionsAndRefreshRateTheSameOnAllScreens()
        {
            var count = Screen.AllScreens.GroupBy(x => new {refreshRate = Win32.GetDisplayRefreshRate(x.DeviceName), width = x.Bounds.Width, height = x.Bounds.Height }).Count();
            return count == 1;
        }
    }
}
