using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace PRIRONOR.Util
{
    /// <summary>
    /// The ResourceManager of a part whose art is not shipped: a resource the assembly lacks comes
    /// back as a blank placeholder of the type its property on the Resources class returns (a
    /// transparent bitmap or icon, an empty string), sized by the optional size rule, else 16 x 16;
    /// a name the Resources class has no property for comes back null.
    /// </summary>
    public class PlaceholderResourceManager : ResourceManager
    {
        private readonly Type _resourcesType;
        private readonly Func<string, Size> _sizeOf;

        public PlaceholderResourceManager(string baseName, Type resourcesType, Func<string, Size> sizeOf = null)
            : base(baseName, resourcesType.Assembly)
        {
            _resourcesType = resourcesType;
            _sizeOf = sizeOf;
        }

        public override object GetObject(string name, CultureInfo culture)
        {
            try
            {
                object obj = base.GetObject(name, culture);
                if (obj != null) return obj;
            }
            catch (MissingManifestResourceException) { }
            Type type = _resourcesType.GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.PropertyType;
            if (type == null) return null;      // a name the Resources class does not have, as the real manager answers it
            Size size = _sizeOf?.Invoke(name) ?? new Size(16, 16);
            if (type == typeof(Icon))
                using (Bitmap bmp = new Bitmap(size.Width, size.Height)) return Icon.FromHandle(bmp.GetHicon());
            if (type == typeof(string)) return "";
            if (type == typeof(byte[])) return new byte[0];
            return new Bitmap(size.Width, size.Height);
        }

        public override string GetString(string name, CultureInfo culture)
        {
            try { return base.GetString(name, culture) ?? ""; }
            catch (MissingManifestResourceException) { return ""; }
        }
    }
}
