// Stand-in for the WUL language resources (WUL.Localization.ML, GML): no language files ship, so every text is the caller's default.
namespace WUL.Localization
{
    public static class ML
    {
        public static string LangId { get; private set; }

        public static void LoadDefaultLanguages(string pattern)
        {
        }

        public static void LoadLangResById(string langId)
        {
            LangId = langId;
            System.Diagnostics.Trace.WriteLine("Language: " + langId);
        }

        public static string GetText(string key, string defaultText)
        {
            return defaultText;
        }
    }

    public static class GML
    {
        public static void LoadFormsLangRes()
        {
        }
    }
}
