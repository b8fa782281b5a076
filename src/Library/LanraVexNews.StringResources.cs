namespace EvriRen.Modules.LanraVexNews.StringResources
{
    /// <summary>
    /// The code's hidden strings. They are not decoded: each lookup gives the letter "s" followed by
    /// its number (for example "s864"), distinct for each number.
    /// </summary>
    public static class StringLookup
    {
        public static string GetString(int offset)
        {
            return "s" + offset;
        }

        public static string XTeXSOS9RL(int offset)
        {
            return "s" + offset;
        }
    }
}
