using System.Globalization;

namespace MelsaVex.Provider.ActivationHelper
{
    public static class ActivationUtility
    {
        /// <summary>
        /// The language of the user interface, reported with the activation of all usages.
        /// </summary>
        public static string GetCurrentUILanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }
    }
}
