/*
 * Holds the saved layout of an alert editor window, built empty or copied from an existing layout
 * through CopyTo. The splitter position is serialized, while the initial alert ID and symbol are
 * kept out of XML and JSON output.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PRIRONOR
{
    [Serializable]
    public class MTLayoutAlertEditor : Config.MTLayoutBase
    {
        public MTLayoutAlertEditor() : base() { }

        public MTLayoutAlertEditor(Config.MTLayoutBase baseParams)
            : base()
        {
            baseParams.CopyTo(this);
        }

        public double SplitPosition = 0.0;

        [System.Xml.Serialization.XmlIgnore, JsonIgnore]
        public string InitialAlertID = null;
        [System.Xml.Serialization.XmlIgnore, JsonIgnore]
        public string InitialSymbol = null;

        public override string WindowDescription()
        {
            return "";
        }
    }
}
