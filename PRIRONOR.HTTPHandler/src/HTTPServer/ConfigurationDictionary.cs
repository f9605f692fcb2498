using System;
using System.Collections.Generic;

namespace PRIRONOR.HTTPServer
{
    /// <summary>
    /// The name=value settings handed to an IConfigurationTrait; names are matched without regard
    /// to case.
    /// </summary>
    public class ConfigurationDictionary : Dictionary<string, string>
    {
        public ConfigurationDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}
