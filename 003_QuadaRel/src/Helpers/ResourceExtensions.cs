using Windows.ApplicationModel.Resources;

namespace QuadaRel.Helpers
{
    internal static class ResourceExtensions
    {
        /// <summary>
        /// The string of that key in Strings/&lt;language&gt;/Resources.resw.
        /// </summary>
        public static string GetLocalized(this string resourceKey)
        {
            return ResourceLoader.GetForCurrentView().GetString(resourceKey);
        }
    }
}
