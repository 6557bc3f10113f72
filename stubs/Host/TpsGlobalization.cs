// Stand-in for the pendant framework's language settings (Tps.Globalization): the pendant runs in English.
namespace DRAVEVIO.Robotics.Tps.Globalization
{
    public static class TpsCultureInfo
    {
        /// <summary>The pendant's user-interface language.</summary>
        public static string GetLanguage()
        {
            return "en";
        }
    }
}
