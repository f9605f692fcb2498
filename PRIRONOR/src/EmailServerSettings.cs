/*
 * Maps an email address to SMTP settings for a known provider in two steps.
 * GetEmailSettingsForAddress reduces the address to its upper-cased domain and picks a provider
 * ID. GetEmailSettings then builds a settings object for that ID, filling in the name, host, port
 * and SSL flag. Unknown domains and unknown IDs both give null rather than throwing, and each
 * successful call returns a new object.
 */
using Newtonsoft.Json.Linq;
using System;

namespace PRIRONOR
{
    /// <summary>
    /// Settings for an email server (gmail, outlook, etc)
    /// </summary>
    public class EmailServerSettings
    {
        /// <summary>
        /// ID (as in the localization tables)
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Display name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// SMTP Host
        /// </summary>
        public string Host { get; set; }
        /// <summary>
        /// SMTP Port
        /// </summary>
        public int Port { get; set; }
        /// <summary>
        /// Is SSL enabled within SMTP session
        /// </summary>
        public bool EnableSsl { get; set; }

        /// <summary>
        /// Provide the SMTP settings that would work for a particular email address based on its suffix
        /// </summary>
        public static EmailServerSettings GetEmailSettingsForAddress(string address)
        {
            // A null address returns null here, before ToUpper is called on it.
            if (address is null) return null;

            // What is the email host name?
            var suffix = address.ToUpper().SubstringAfter("@", StringComparison.CurrentCulture);
            // A blank domain part stops the lookup with null, so nothing empty reaches the switch.
            if (string.IsNullOrWhiteSpace(suffix)) return null;
            // The ID stays null when no case below matches; GetEmailSettings then hits its default
            // case and returns null.
            string id = null;

            switch (suffix)
            {
                // Both Google domains share one provider ID.
                case "GMAIL.COM":
                case "GOOGLEMAIL.COM":
                    id = "EMAIL_GMAIL";
                    break;
                case "OUTLOOK.COM":
                    id = "EMAIL_OUTLOOK";
                    break;
                case "ICLOUD.COM":
                    id = "EMAIL_ICLOUD";
                    break;
                case "MAIL.COM":
                    id = "EMAIL_MAIL.COM";
                    break;
                case "AOL.COM":
                    id = "EMAIL_AOL";
                    break;
                case "OPTONLINE.NET":
                    id = "EMAIL_OPTONLINE.NET";
                    break;
                default:
                    // Prefix checks accept any country domain, so "YAHOO.CO.UK" maps to
                    // EMAIL_YAHOO. The three ifs are separate, but their prefixes cannot overlap,
                    // so at most one of them sets the ID.
                    if (suffix.StartsWith("YAHOO.")) id = "EMAIL_YAHOO";
                    if (suffix.StartsWith("HOTMAIL.") || suffix.StartsWith("LIVE.")) id = "EMAIL_HOTMAIL";
                    if (suffix.StartsWith("YANDEX.")) id = "EMAIL_YANDEX";
                    break;
            }
            // Resolving the ID through GetEmailSettings keeps host, port and SSL values in one
            // place for both entry points.
            return GetEmailSettings(id);
        }

        /// <summary>
        /// Provide the SMTP settings for a particular email provider
        /// </summary>
        public static EmailServerSettings GetEmailSettings(string id)
        {
            // A new instance is built on every call, so changes a caller makes are not seen by
            // later callers.
            EmailServerSettings es = new EmailServerSettings();
            es.ID = id;

            // The ID is stored before the switch, but an unknown ID returns null from the default
            // case, so a half-filled object never escapes.
            switch (id)
            {
                case "EMAIL_GMAIL":
                    es.Name = "Gmail";
                    es.Host = "smtp.gmail.com";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_OUTLOOK":
                    es.Name = "Outlook";
                    es.Host = "smtp-mail.outlook.com";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_HOTMAIL":
                    es.Name = "MS Hotmail";
                    es.Host = "smtp.live.com";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_YAHOO":
                    es.Name = "Yahoo Mail";
                    es.Host = "smtp.mail.yahoo.com";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_ICLOUD":
                    es.Name = "iCloud";
                    es.Host = "smtp.mail.me.com";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_MAIL.COM":
                    es.Name = "Mail.com";
                    es.Host = "smtp.mail.com";
                    es.Port = 587;
                    es.EnableSsl = false;
                    break;

                case "EMAIL_AOL":
                    es.Name = "AOL";
                    es.Host = "smtp.aol.com";
                    // AOL and Yandex use port 465, while every other provider here uses 587.
                    es.Port = 465;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_YANDEX":
                    es.Name = "Yandex";
                    es.Host = "smtp.yandex.com";
                    es.Port = 465;
                    es.EnableSsl = true;
                    break;

                case "EMAIL_OPTONLINE.NET":
                    es.Name = "Optonline.net";
                    es.Host = "mail.optonline.net";
                    es.Port = 587;
                    es.EnableSsl = true;
                    break;

                default:
                    return null;
            }
            return es;
        }
    }  
}
