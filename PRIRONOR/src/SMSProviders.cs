using System;
using System.Linq;
using PRIRONOR.Util;
using PRIRONOR.Config;
using System.Windows.Forms;
using PRIRONOR.Shared;
using System.Net.Mail;
using System.Xml.Serialization;

namespace PRIRONOR
{
    /// <summary>
    /// Collection of SMS gateway providers keyed by name; reads of Count go through the shared
    /// config read lock.
    /// </summary>
    public class SMSProviders : MTConfigBase
    {
        /// <summary>
        /// Gets the number of items in this collection
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count
        {
            get
            {
                // The lock is released in finally so an exception while reading Items cannot leave
                // the read lock held.
                ConfigLock.EnterReadLock();
                try
                {
                    return Items.Count;
                }
                finally
                {
                    ConfigLock.ExitReadLock();
                }
            }
        }

        public SerializableDictionary<string, SMSRec> Items = new SerializableDictionary<string, SMSRec>();
        private string Comment { get; set; }

        public SMSProviders()
        {
        }
    }

    /// <summary>
    /// One gateway entry; Email is a pattern in which each '#' is replaced by one digit of the
    /// phone number.
    /// </summary>
    public class SMSRec
    {
        public string Provider { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        [XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public string DisplayText { get { return Provider + " (" + Country + ")"; } }
        [XmlIgnore, Newtonsoft.Json.JsonIgnore]
        public string ID { get=>DisplayText; }

        #region make email address from inputs
        /// <summary>
        /// Converts a the raw phone number to a proper email address based on the email pattern for this SMS provider
        /// </summary>
        /// <param name="userValue"></param>
        /// <returns></returns>
        public string GetRawEmail(string userValue)
        {
            // users might enter any number of characters in the address so sanitize it
            string ret = Email;
            // Common separators are stripped first; any other non-digit character is skipped in
            // the loop below.
            userValue = userValue.ReplaceAll(" ","").ReplaceAll("(","").ReplaceAll(")","").ReplaceAll("-","").ReplaceAll(".","").ReplaceAll(",","");

            char[] cv = "0123456789".ToCharArray();

            foreach (char c in userValue)
            {
                if (!cv.Contains(c))
                    continue;
                // this is a number so find the next # char
                int orginalDex = ret.IndexOf('#');
                if (orginalDex >=0)
                    ret = ret.ReplaceAt((int)orginalDex, "#", c.ToString(), StringComparison.InvariantCultureIgnoreCase);
                else
                {   // too many digits for this pattern so bail now
                    // More digits than placeholders means the number does not fit this provider,
                    // so null is returned.
                    ret = null;
                    break;
                }
            }
            // Fewer digits than placeholders also yields null, so a non-null result always has
            // every '#' filled.
            if (ret != null && ret.Contains("#")) // remaining placeholder means we don't have enough digits
                ret = null;

            return ret;
        }

        #endregion //make email address from inputs
    }
}
