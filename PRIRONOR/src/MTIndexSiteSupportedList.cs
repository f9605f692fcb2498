using System;
using System.Collections;
using System.Collections.Generic;

namespace PRIRONOR
{
    /// <summary>
    /// The index symbols a data site supports: each global index symbol (as MTIndexGlobalList
    /// names them, e.g. "*DJI") with the symbol the site uses for it. A streamer script gives
    /// one; the index panel maps its symbols through it both ways.
    /// </summary>
    public class MTIndexSiteSupportedList : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _globalToSite = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _siteToGlobal = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public MTIndexSiteSupportedList()
        {
        }

        /// <param name="globalToSite">global index symbol to the site's symbol</param>
        public MTIndexSiteSupportedList(IEnumerable<KeyValuePair<string, string>> globalToSite)
        {
            if (globalToSite != null)
                foreach (var pair in globalToSite) Add(pair.Key, pair.Value);
        }

        public int Count { get { lock (_lock) return _globalToSite.Count; } }

        /// <summary>
        /// Adds (or replaces) the site symbol of a global index symbol.
        /// </summary>
        public void Add(string globalSymbol, string siteSymbol)
        {
            if (string.IsNullOrWhiteSpace(globalSymbol) || string.IsNullOrWhiteSpace(siteSymbol)) return;
            lock (_lock)
            {
                string oldSite;
                if (_globalToSite.TryGetValue(globalSymbol, out oldSite)) _siteToGlobal.Remove(oldSite);
                _globalToSite[globalSymbol] = siteSymbol;
                _siteToGlobal[siteSymbol] = globalSymbol;
            }
        }

        /// <summary>
        /// The site's symbol for a global index symbol; null when the site has none.
        /// </summary>
        public string GetSiteSymbol(string globalSymbol)
        {
            if (string.IsNullOrWhiteSpace(globalSymbol)) return null;
            lock (_lock)
            {
                string site;
                return _globalToSite.TryGetValue(globalSymbol.Trim(), out site) ? site : null;
            }
        }

        /// <summary>
        /// The global index symbol for a site symbol; null when it is not one of the site's
        /// indices.
        /// </summary>
        public string GetGlobalSymbol(string siteSymbol)
        {
            if (string.IsNullOrWhiteSpace(siteSymbol)) return null;
            lock (_lock)
            {
                string global;
                return _siteToGlobal.TryGetValue(siteSymbol.Trim(), out global) ? global : null;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            List<KeyValuePair<string, string>> copy;
            lock (_lock) copy = new List<KeyValuePair<string, string>>(_globalToSite);
            return copy.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
