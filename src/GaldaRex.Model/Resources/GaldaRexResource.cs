using System;
using System.Resources;

namespace GaldaRex.Model.Resources
{
    /// <summary>Texts from the library's string table (GaldaRexResource.resx); a key without text gives the key itself.</summary>
    public static class GaldaRexResource
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager(typeof(GaldaRexResource));

        public static string Resource(string key)
        {
            return _resourceManager.GetString(key) ?? key;
        }

        public static string Resource(Enum value)
        {
            return Resource(value.ToString());
        }
    }
}
