/*
 * Holds one language's translation items as a config object. Its clear text is the indented JSON
 * of Items, and PostOpen sets the Wrap save format before the base class finishes opening.
 */
using PRIRONOR.Config;
using PRIRONOR.Threaded;
using PRIRONOR.Util;
using Newtonsoft.Json;

namespace PRIRONOR
{
    public class TranslateLanguage : MTConfigBase
    {
        public TDictionary<string, MTTranslateItem> Items = new TDictionary<string, MTTranslateItem>();

        public override string GetClear()
        {
            var sData = JsonConvert.SerializeObject(Items, Newtonsoft.Json.Formatting.Indented);
            return sData;
        }
        protected override void PostOpen(bool forStoreOnly)
        {
            SaveFormat = MTConfigBase.EncodingFormat.Wrap;
            base.PostOpen(forStoreOnly);
        }

    }
}
