/*
 * Looks up a localized string in reverse. Returns the key of the first Language resource entry,
 * for the current thread culture, whose value text equals the given value, or null if none
 * matches.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace ObreRo.Utils
{
    public class ResourceUtil
    {
        public static string GetResxNameByValue(string value)
        {
            if (string.IsNullOrEmpty(value)) return null;

            const string resourceFilePath = "ObreRo.Resources.Languages.Language";

            var resourceManager = new ResourceManager(resourceFilePath, Assembly.GetExecutingAssembly());
            // Passing true twice loads the resource set if it isn't loaded yet and falls back to
            // parent cultures.
            var resourceSet = resourceManager?.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true);

            var desiredPair =
                resourceSet?
                    .OfType<DictionaryEntry>()
                    .FirstOrDefault(e => e.Value.ToString() == value);

            return desiredPair?.Key?.ToString();
        }
    }
}
