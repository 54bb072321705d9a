using Quabera;

namespace SMan
{
    /// <summary>
    /// Forwards global settings load and save to UiUtil, always passing the fixed application name
    /// "SMan" so callers supply only settings or init options.
    /// </summary>
    class util : UiUtil
    {
        private static readonly string APP_NAME = "SMan";

        public static void saveGlobalSettings(GlobalSettings gs)
        {
            UiUtil.SaveGlobalSettings(gs, APP_NAME);
        }

        public static GlobalSettings loadGlobalSettings(InitStrategy _initStrategy, bool _discover_Serial)
        {
            return UiUtil.LoadGlobalSettings(APP_NAME, _initStrategy, _discover_Serial);
        }

    }

}
