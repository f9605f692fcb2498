/*
 * Declares combinable popup animation flags and a static holder for the lookup file folder.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using PRIRONOR.Shared;
using PRIRONOR.Streamer;
using PRIRONOR.Util;

namespace PRIRONOR.MTLookup
{
    [FlagsAttribute()]
    public enum PopupAnimations
    {
        None            = 0,
        LeftToRight     = 0x1,
        RightToLeft     = 0x2,
        TopToBottom     = 0x4,
        BottomToTop     = 0x8,
        Center          = 0x10,
        /// <summary>
        /// Effect bits sit far above the direction bits, so an effect can be ORed with a direction,
        /// e.g. Slide|LeftToRight = 0x40001.
        /// </summary>
        Slide           = 0x40000,
        Blend           = 0x80000,
        Roll            = 0x100000,
        /// <summary>
        /// Indicates that the system animation should be used.
        /// </summary>
        SystemDefault = 0x200000
    };
    
    public static class LookupSettings
    {
        public static string LookupFileFolder;
    }
}
