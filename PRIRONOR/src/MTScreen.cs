using System;
using Newtonsoft.Json;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace PRIRONOR
{

    /// <summary>
    /// Workstation screen object, one per display, including multi-monitor.
    /// </summary>
    [Serializable]
    public class MTScreen
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MTScreen"/> class.
        /// </summary>
        public MTScreen ()
        {
        }
        /// <summary>
        /// Snapshots the current values of a Windows Forms screen so the record can be serialized
        /// and compared later without holding the live Screen object.
        /// </summary>
        public MTScreen (System.Windows.Forms.Screen systemScreen) : this()
        {
            DeviceName = systemScreen.DeviceName;
            WorkingArea = systemScreen.WorkingArea;
            Primary = systemScreen.Primary;
            Bounds = systemScreen.Bounds;
            BitsPerPixel = systemScreen.BitsPerPixel;
        }
        /// <summary>
        /// Gets the name of the device.
        /// </summary>
        /// <value>
        /// The name of the device.
        /// </value>
        public string DeviceName { get; set; }
        /// <summary>
        /// Gets the working area.
        /// </summary>
        /// <value>
        /// The working area.
        /// </value>
        public Rectangle WorkingArea { get; set; }
        /// <summary>
        /// Gets a value indicating whether this instance is primary.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is primary; otherwise, <c>false</c>.
        /// </value>
        public bool Primary { get; set; }
        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>
        /// The bounds.
        /// </value>
        public Rectangle Bounds { get; set; }
        /// <summary>
        /// Gets the bits per pixel.
        /// </summary>
        /// <value>
        /// The bits per pixel.
        /// </value>
        public int BitsPerPixel { get; set; }
        /// <summary>
        /// Runtime-only counter; excluded from both XML and JSON so saved layouts do not carry
        /// window counts.
        /// </summary>
        [XmlIgnore, JsonIgnore]
        public int numWindows = 0;
        /// <summary>
        /// Forms a string from this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Bounds and WorkingArea differ when a taskbar or docked bar takes space, so both are
            // logged.
            return String.Format(@"Screen Name: {0} Primary={1} Bounds={2} WorkingArea={3} BitsPerPixel={4}", DeviceName, Primary, Bounds, WorkingArea, BitsPerPixel);
        }

    }

    public static class MTScreenExtensions
    {
        /// <summary>
        /// The serializable record of a Windows Forms screen.
        /// </summary>
        public static MTScreen GetMTScreen(this System.Windows.Forms.Screen screen)
        {
            return new MTScreen(screen);
        }
    }
}
