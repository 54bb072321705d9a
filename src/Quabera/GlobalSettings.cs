namespace Quabera
{
    /// <summary>
    /// Connection settings an application keeps between runs (UiUtil.LoadGlobalSettings and
    /// SaveGlobalSettings).
    /// </summary>
    public class GlobalSettings
    {
        public InitStrategy initStrategy = InitStrategy.FindFastest;
        public int Baudrate = 9600;
        public bool DiscoverSerial = true;
    }
}
