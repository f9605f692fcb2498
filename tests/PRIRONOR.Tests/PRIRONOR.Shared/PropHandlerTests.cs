/*
 * Checks how MTPropHandler moves stored key/value text into an object's properties and compares it
 * back. Site has three properties tagged with MTProperty and one untagged property. Two of the
 * tagged ones carry a display type, a default text and a trailing 1, and the third has only a
 * name. This lets each test separate tagged from untagged handling and parsed values from
 * defaults.
 */
using System.Collections.Generic;
using PRIRONOR.Shared;
using Xunit;

namespace PRIRONOR.Tests.SharedPart
{
    public class PropHandlerTests
    {
        public class Site
        {
            [MTProperty("Port", PropDisplayType.NumSpinField, "8080", 1)] public int Port { get; set; }
            [MTProperty("On", PropDisplayType.CheckBox, "true", 1)] public bool On { get; set; }
            [MTProperty("Name")] public string Name { get; set; }
            public string Hidden { get; set; }
        }

        [Fact]
        public void StoredValuesFillTaggedPropertiesOnly()
        {
            var site = new Site();
            new MTPropHandler().SetPropertyValues(site, new List<KeyVal>
            {
                new KeyVal("Port", "99"), new KeyVal("On", "yes"), new KeyVal("Name", "x"),
                new KeyVal("Hidden", "h"), new KeyVal("Nope", "1"),
            });
            // "99" becomes the int 99, and "yes" still reads as true, so On changes from its
            // default false.
            Assert.Equal((99, true, "x"), (site.Port, site.On, site.Name));
            // Hidden has no MTProperty tag, so it stays null even though a value for it is stored.
            Assert.Null(site.Hidden);
        }

        [Fact]
        public void UnreadableNumberFallsBackToTheDefault()
        {
            var site = new Site { Port = 1 };
            new MTPropHandler().SetPropertyValues(site, new List<KeyVal> { new KeyVal("Port", "abc") });
            // Port starts at 1 and ends at 8080. So when "abc" cannot be parsed, the attribute's
            // default text is used instead of the old value being kept.
            Assert.Equal(8080, site.Port);
        }

        [Theory]
        [InlineData("Port", "99", true)]
        [InlineData("Port", "98", false)]
        [InlineData("Name", null, true)]
        [InlineData("Hidden", "", false)]
        public void ComparesStoredTextWithTheProperty(string name, string stored, bool same)
        {
            var site = new Site { Port = 99 };
            var list = new List<KeyVal> { new KeyVal(name, stored) };
            // With Port at 99, "99" compares equal and "98" does not. A null stored text equals
            // the unset Name, and the untagged Hidden compares unequal even to an empty string.
            Assert.Equal(same, new MTPropHandler().IsEqualPropertyValue(site, list, name));
        }
    }
}
