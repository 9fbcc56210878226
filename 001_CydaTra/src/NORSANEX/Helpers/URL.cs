namespace NORSANEX.Helpers
{
    public static class URL
    {
        /// <summary>
        /// Opens a web address in the default browser.
        /// </summary>
        public static void OpenInBrowser(string url)
        {
            DevKit.URL.Open(url);
        }
    }
}
