// Stand-in for the ComponentOne WinForms controls, which no registry here serves.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1Themes
{
    /// <summary>
    /// Keeps the registered themes, the controller's theme and the theme name given to each object.
    /// "(none)" means no theme, "(default)" the controller's own theme. Drawing is left to the controls.
    /// </summary>
    public class C1ThemeController : Component, ISupportInitialize
    {
        static readonly Dictionary<string, C1Theme> registered = new Dictionary<string, C1Theme>();
        readonly Dictionary<object, string> objectThemes = new Dictionary<object, string>();

        public C1ThemeController() { }
        public C1ThemeController(IContainer container) : this() { container?.Add(this); }

        /// <summary>The controller's theme; setting a name that is not registered throws.</summary>
        public string Theme
        {
            get => theme;
            set
            {
                string v = string.IsNullOrEmpty(value) ? "(none)" : value;
                if (v != "(none)" && GetThemeByName(v, false) == null)
                    throw new ArgumentException("Theme '" + v + "' not found.");
                theme = v;
            }
        }
        string theme = "(none)";

        public void SetTheme(object obj, string themeName)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            lock (objectThemes) objectThemes[obj] = themeName ?? "(none)";
        }

        public string GetTheme(object obj)
        {
            lock (objectThemes) return obj != null && objectThemes.TryGetValue(obj, out string s) ? s : "(none)";
        }

        public static bool IsObjectThemeable(object obj) => obj is Control || obj is Component;

        /// <summary>Loads a theme file (see C1Theme) and returns the theme's name.</summary>
        public static string RegisterTheme(string fileName)
        {
            var t = C1Theme.Load(fileName);
            lock (registered) registered[t.Name] = t;
            return t.Name;
        }

        public static void RegisterTheme(C1Theme theme)
        {
            lock (registered) registered[theme.Name] = theme;
        }

        public static string[] GetThemes()
        {
            lock (registered) return registered.Keys.OrderBy(k => k).ToArray();
        }

        public static C1Theme GetThemeByName(string name, bool copy)
        {
            lock (registered) return name != null && registered.TryGetValue(name, out C1Theme t) ? t : null;
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
