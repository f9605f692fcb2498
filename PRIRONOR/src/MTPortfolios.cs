/*
 * Keeps a string-keyed configuration dictionary of portfolios and wires it up after loading,
 * unless the config is opened only for storing. It shares the config lock with the dictionary,
 * points each loaded portfolio back at it, and replaces every streamer id with its validated form.
 */
using PRIRONOR.Config;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using System.Collections.Generic;

namespace PRIRONOR
{
    public class MTPortfolios : MTConfigBase
    {
        public MTConfigDictionary<string, PortfolioBase> Portfolios = new MTConfigDictionary<string, PortfolioBase>();

        protected override void PostOpen(bool forStoreOnly)
        {
            // When opened only for storing, none of this wiring runs and no change handler is
            // attached.
            if (!forStoreOnly)
            {
                Portfolios.ConfigLock = ConfigLock;

                // update parent pointer for deserialization
                foreach (KeyValuePair<string, PortfolioBase> portfolio in Portfolios)
                {
                    portfolio.Value.ParentDictionary = Portfolios;
                }

                // check if all the streamer id is valid
                foreach (PortfolioBase p in Portfolios.Values)
                {
                    p.StreamerID = StreamerSystem.ValidateStreamerID(p.StreamerID, false);
                }

                // Subscribed only after existing entries are fixed up, so the handler covers
                // entries changed later.
                Portfolios.ValueChanged += Portfolios_ValueChanged;
            }
        }

        private void Portfolios_ValueChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // Only value changes re-point the parent; other change types are ignored.
            if (e.ChangeType == ValueChangeType.Value)
            {
                // keep parent pointer updated
                Portfolios[e.ChangedValue].ParentDictionary = Portfolios;
            }
        }
    }
}
