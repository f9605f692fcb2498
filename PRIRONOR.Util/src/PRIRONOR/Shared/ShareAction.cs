/*
 * Holds the settings for one share operation, where ShareType picks clipboard, file, email, SMS or
 * a social target, and the other properties carry addresses, subject, file location and format
 * options. Flags is a bit set that the IsSet* properties read and change one bit at a time, and
 * GetFileExtension and the size checks depend on those bits. Validate looks only at the properties
 * that matter for the current ShareType and returns a ValidationFlags mask, which GetValidateDesc
 * turns into readable lines. Properties marked XmlIgnore and JsonIgnore hold per-run state such as
 * the password and the final SharedText; they are left out of serialization, Copy and IsSameAs.
 */
using PRIRONOR.Util;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Runtime;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR.Shared
{
    /// <summary>
    /// The debugger display shows TextMessage but not FileLocation or FileName, while LogDesc shows
    /// those two and not TextMessage.
    /// </summary>
    [Serializable, DebuggerDisplay("ShareType={ShareType} | Flags={Flags} | ImageIncludeChrome={ImageIncludeChrome} | TextDelimiter={TextDelimiter} | TextSubject={TextSubject}  | AddressTO={AddressTO}  | SendAccount={SendAccount}  | FileNameFormatting={FileNameFormatting} | TextMessage={TextMessage}")]

    public class ShareAction
    {
        /// <summary>
        /// Upper limit on recipients in AddressTO; Validate sets TooManyAddresses when the split
        /// count is greater than this, so five addresses pass and six fail.
        /// </summary>
        public const int MAX_Email_Addresses = 5;

        /// <summary>
        /// Limit IsValidateSize uses when SendAccount is set; it is compared with the dataSize
        /// passed in, which Validate takes from SharedText.Length, a character count.
        /// </summary>
        public const int MAX_DATA_UserEmail = 8000000;

        /// <summary>
        /// Smaller limit IsValidateSize uses when SendAccount is blank.
        /// </summary>
        public const int MAX_DATA_HostEmail = 1000000;

        /// <summary>
        /// Each IsSet* property below reads and writes one bit of this field, and IsSameAs compares
        /// the whole value, so a difference in any single bit makes two actions unequal.
        /// </summary>
        public ShareFlags Flags;

        public bool ImageIncludeChrome { get; set; }

        public string TextDelimiter { get; set; }

        public string TextSubject { get; set; }

        public string TextMessage { get; set; }

        public string AddressTO { get; set; }

        public string AddressTOSMS { get; set; }

        public string AddressTOSMSRaw { get; set; }

        public string SMSProvider { get; set; }

        public string SendAccount { get; set; }

        public string FileNameFormatting { get; set; }

        public string FileLocation { get; set; }

        public string FileName { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int Sentiment { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool _initProcessing { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNewAccount { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool LoginOnly { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool ThrottleChecked { get; set; }

        //This is the final formatted text to be shared, either file, clipboard or email
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string SharedText { get; set; }

        /// <summary>
        /// Unlike SharedText, this is serialized, copied and compared.
        /// </summary>
        public bool SharedTextHTML { get; set; }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public object SharedObject { get; set; }


        public bool OmitImageMarks { get; set; }

        /// <summary>
        /// Because it is not serialized, it must be supplied again after loading; Validate reports
        /// MissingEmailPassword for Email and SMS when SendAccount is set and this is blank.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string EmailPassword { get; set; } //THIS VALUE IS NEVER SERIALIZED


        /// <summary>
        /// Image takes precedence over text: an image share yields .jpg for SMS and .png for any
        /// other type, and only without the Image bit does the TextDelimiter bit choose .csv over
        /// .txt. Example: an Email share with both Image and TextDelimiter set gives .png.
        /// </summary>
        public string GetFileExtension()
        {
            string rc = null;

            if (IsSetImage)
            {
                if (ShareType == ShareTypes.SMS)
                    rc = ".jpg";
                else
                    rc = ".png";
            }
            else
            if (Flags.HasFlag(ShareFlags.TextDelimiter))
                rc = ".csv";
            else
                rc = ".txt";

            return rc;
        }
        /// <summary>
        /// One-line summary for logs; EmailPassword, TextMessage and SharedText are not part of it.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string LogDesc
        {
            get
            {
                return String.Format("ShareType={0} | Flags={1} | ImageIncludeChrome={2} | TextDelimiter={3} | TextSubject={4} ",
                 ShareType, Flags, ImageIncludeChrome, TextDelimiter, TextSubject) +
                 "| AddressTO=" + AddressTO + "  | SendAccount=" + SendAccount +
                 "  | FileNameFormatting=" + FileNameFormatting +
                 " | FileLocation=" + FileLocation + " | FileName=" + FileName;
            }
        }


        /// <summary>
        /// Builds a new action by copying the persisted settings one by one; FileName and every
        /// XmlIgnore/JsonIgnore property are not copied and keep their defaults in the result.
        /// </summary>
        public ShareAction Copy()
        {
            ShareAction rc = new ShareAction();
            rc.ShareType = this.ShareType;
            rc.Flags = this.Flags;
            rc.ImageIncludeChrome = this.ImageIncludeChrome;
            rc.TextDelimiter = this.TextDelimiter;
            rc.TextSubject = this.TextSubject;
            rc.TextMessage = this.TextMessage;
            rc.AddressTO = this.AddressTO;
            rc.AddressTOSMSRaw = this.AddressTOSMSRaw;
            rc.AddressTOSMS = this.AddressTOSMS;
            rc.SMSProvider = this.SMSProvider;
            rc.SendAccount = this.SendAccount;
            rc.FileNameFormatting = this.FileNameFormatting;
            rc.FileLocation = this.FileLocation;
            rc.OmitImageMarks = this.OmitImageMarks;
            rc.SharedTextHTML = this.SharedTextHTML;

            return rc;
        }

            /// <summary>
            /// The getter tests the Image bit; the setter sets or clears only that bit and leaves
            /// the others as they are. The IsSet* properties below follow the same pattern for
            /// their own bits.
            /// </summary>
            [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetImage
        {
            get { return (Flags & ShareFlags.Image) == ShareFlags.Image; }
            set
            {
                if (value)
                    Flags |= ShareFlags.Image;
                else
                    Flags &= ~ShareFlags.Image;
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetText
        {
            get { return (Flags & ShareFlags.Text) == ShareFlags.Text; }
            set
            {
                if (value)
                    Flags |= ShareFlags.Text;
                else
                    Flags &= ~ShareFlags.Text;
            }
        }

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetTextHeaders
        {
            get { return (Flags & ShareFlags.TextHeaders) == ShareFlags.TextHeaders; }
            set
            {
                if (value)
                    Flags |= ShareFlags.TextHeaders;
                else
                    Flags &= ~ShareFlags.TextHeaders;
            }
        }


        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetSelectedText
        {
            get { return (Flags & ShareFlags.SelectedText) == ShareFlags.SelectedText; }
            set
            {
                if (value)
                    Flags |= ShareFlags.SelectedText;
                else
                    Flags &= ~ShareFlags.SelectedText;
            }
        }
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetShortText
        {
            get { return (Flags & ShareFlags.ShortText) == ShareFlags.ShortText; }
            set
            {
                if (value)
                    Flags |= ShareFlags.ShortText;
                else
                    Flags &= ~ShareFlags.ShortText;
            }
        }

        /// <summary>
        /// This is also the bit GetFileExtension checks to choose .csv when no image is shared.
        /// </summary>
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsSetTextDelimiter
        {
            get { return (Flags & ShareFlags.TextDelimiter) == ShareFlags.TextDelimiter; }
            set
            {
                if (value)
                    Flags |= ShareFlags.TextDelimiter;
                else
                    Flags &= ~ShareFlags.TextDelimiter;
            }
        }

        public int GetShareCount()
        {
            switch (ShareType)
            {
                case ShareTypes.Email:
                    string[] addresses;
                    addresses = AddressTO.Split(new string[] { ",", ";", "\r", "\n", " " }, StringSplitOptions.RemoveEmptyEntries);
                    return addresses.Length;
            }
            return 1;
        }

        /// <summary>
        /// Each problem has its own bit, so Validate can report several at once by OR-ing them; OK
        /// (0) means no bit is set.
        /// </summary>
        [Flags]
        public enum ValidationFlags
        {
            OK = 0,
            InvalidFileLocation = 1,
            InvalidFileName = 2,
            InvalidAddress = 4,
            MissingEmailPassword = 8,
            MissingSMSProvider = 16,
            TooManyAddresses = 32,
            InvalidSubject = 64,
            TooLarge = 128,
            UserLoginUnverified = 512,
        }

        /// <summary>
        /// Collects one flag for each problem it finds and does not stop at the first; Clipboard,
        /// Twitter, StockTwits and Facebook have no checks here and return OK. The File check calls
        /// Directory.Exists, so the result can change when the folder is created or removed.
        /// </summary>
        public ShareAction.ValidationFlags Validate()
        {

            ShareAction.ValidationFlags rc = ValidationFlags.OK;
            switch (ShareType)
            {
                case ShareTypes.File:
                    // The blank test comes first, so Directory.Exists is not called for an empty
                    // location.
                    if (String.IsNullOrWhiteSpace(FileLocation) || !Directory.Exists(FileLocation))
                        rc |= ValidationFlags.InvalidFileLocation;
                    // A name with any character from Path.GetInvalidFileNameChars, such as a path
                    // separator, is rejected; the name is checked alone and is not combined with
                    // FileLocation here.
                    if (String.IsNullOrWhiteSpace(FileName) || FileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        rc |= ValidationFlags.InvalidFileName;

                    break;
                case ShareTypes.Clipboard:
                    break;
                case ShareTypes.Email:
                    if (String.IsNullOrWhiteSpace(TextSubject))
                        rc |= ValidationFlags.InvalidSubject;
                    if (String.IsNullOrWhiteSpace(AddressTO))
                        rc |= ValidationFlags.InvalidAddress;
                    // A password is required only when a sending account is named; with
                    // SendAccount blank, no password is needed.
                    if (!String.IsNullOrWhiteSpace(SendAccount) && String.IsNullOrWhiteSpace(EmailPassword))
                        rc |= ValidationFlags.MissingEmailPassword;
                    string[] addresses;
                    // Null becomes an empty string so Split cannot throw; a blank AddressTO then
                    // sets InvalidAddress a second time, which leaves the bit mask unchanged.
                    addresses = (AddressTO ?? String.Empty).Split(new string[] { ",", ";", "\r", "\n", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (addresses.Length == 0)
                        rc |= ValidationFlags.InvalidAddress;
                    else
                    {
                        // Stops at the first bad address, since the flag is the same however many
                        // fail.
                        foreach (string address in addresses)
                        {
                            if (!IsValidEmail(address))
                            {
                                rc |= ValidationFlags.InvalidAddress;
                                break;
                            }
                        }
                        // The count check runs even when an address was invalid, so both flags can
                        // be set together; six valid addresses give only TooManyAddresses.
                        if (addresses.Length > MAX_Email_Addresses)
                            rc |= ValidationFlags.TooManyAddresses;
                    }

                    // Size is checked only when the Text bit is set; a null SharedText counts as
                    // length 0 and passes.
                    if (IsSetText)
                    {
                        int dataSize = (SharedText != null) ? SharedText.Length : 0;
                        if (!IsValidateSize(dataSize, true))
                            rc |= ValidationFlags.TooLarge;
                    }
                    break;
                case ShareTypes.SMS:
                    if (String.IsNullOrWhiteSpace(AddressTOSMS))
                        rc |= ValidationFlags.InvalidAddress;
                    // The raw address is checked only when a provider is given; with no provider,
                    // MissingSMSProvider is reported and AddressTOSMSRaw is not examined.
                    if (String.IsNullOrWhiteSpace(SMSProvider))
                        rc |= ValidationFlags.MissingSMSProvider;
                    else
                    if (String.IsNullOrWhiteSpace(AddressTOSMSRaw))
                        rc |= ValidationFlags.InvalidAddress;
                    if (!String.IsNullOrWhiteSpace(SendAccount) && String.IsNullOrWhiteSpace(EmailPassword))
                        rc |= ValidationFlags.MissingEmailPassword;

                    if (IsSetText)
                    {
                        int dataSize = (SharedText != null) ? SharedText.Length : 0;
                        if (!IsValidateSize(dataSize, true))
                            rc |= ValidationFlags.TooLarge;
                    }

                    break;
                case ShareTypes.Twitter:
                    break;
                case ShareTypes.StockTwits:
                    break;
                case ShareTypes.Facebook:
                    break; ;
            }
            return rc;

        }


        /// <summary>
        /// Picks the limit from SendAccount, 1,000,000 when it is blank and 8,000,000 otherwise;
        /// with textZip true the size is first divided by 8 using integer division. Example:
        /// 9,000,000 characters with no SendAccount become 1,125,000, which is over 1,000,000 and
        /// returns false; with a SendAccount the same text passes. A size exactly at the limit
        /// passes.
        /// </summary>
        public bool IsValidateSize(int dataSize, bool textZip)
        {
            int maxSize = (String.IsNullOrWhiteSpace(SendAccount)) ? MAX_DATA_HostEmail : MAX_DATA_UserEmail;
            if (textZip)
                dataSize = dataSize / 8;
            if (dataSize > maxSize)
                return false;
            return true;
        }

        public static bool IsValidEmail(string value)
        {
            if (String.IsNullOrWhiteSpace(value))
                return false;

            string[] parts = value.Split(new string[] { "@" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                return false;

            string[] parts2 = parts[1].Split(new string[] { "." }, StringSplitOptions.None);
            if (parts2.Length < 2)
                return false;

            foreach (string part in parts2)
            {
                if (String.IsNullOrWhiteSpace(part))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Walks every defined ValidationFlags value in ascending numeric order and adds one line
        /// for each bit set in value. OK is 0, so it always passes the mask test and falls into its
        /// empty case. Example: 36 (InvalidAddress | TooManyAddresses) yields an address line, then
        /// a count line. The messages read the current properties, so they show the action's state
        /// at the time of this call.
        /// </summary>
        public string GetValidateDesc(ValidationFlags value)
        {
            StringBuilder sb = new StringBuilder();
            var values = Enum.GetValues(typeof(ValidationFlags));
            foreach (ValidationFlags item in values)
            {
                if ((value & item) != item)
                {
                    continue;
                }
                switch (item)
                {
                    case ValidationFlags.OK:
                        break;
                    case ValidationFlags.InvalidFileLocation:
                        sb.AppendLine("Invalid File Location: " + FileLocation);
                        break;
                    case ValidationFlags.InvalidFileName:
                        sb.AppendLine("Invalid File Name: " + FileName);
                        break;
                    case ValidationFlags.InvalidAddress:
                        // SMS validation checks AddressTOSMS, so for SMS the message shows that
                        // value in place of AddressTO.
                        switch (ShareType)
                        {
                            case ShareTypes.SMS:
                                sb.AppendLine("Invalid TO Address: " + AddressTOSMS);
                                break;
                            default:
                                sb.AppendLine("Invalid TO Address: " + AddressTO);
                                break;
                        };
                        break;

                    case ValidationFlags.TooManyAddresses:
                        // Recounts with GetShareCount, which splits AddressTO on the same
                        // separators as Validate.
                        sb.AppendLine(String.Format("Too many Addresses specified: {0}", GetShareCount()));
                        break;

                    case ValidationFlags.InvalidSubject:
                        sb.AppendLine("Invalid Subject: " + TextSubject);
                        break;

                    case ValidationFlags.TooLarge:
                        switch (ShareType)
                        {
                            case ShareTypes.Email:
                            case ShareTypes.SMS:
                                sb.AppendLine("The text content you are trying to send is too long. Try selecting less.");
                                break;
                            case ShareTypes.Twitter:
                                sb.AppendLine("The tweet is too large.");
                                break;


                            default:
                                sb.AppendLine("Shared data is too large.");
                                break;
                        }
                        break;

                    case ValidationFlags.MissingEmailPassword:
                        sb.AppendLine("Email provider password not specified");
                        break;
                    case ValidationFlags.MissingSMSProvider:
                        sb.AppendLine("SMS provider/carrier not specified");
                        break;
                    case ValidationFlags.UserLoginUnverified:
                        sb.AppendLine("User email account has not been successfully verified");
                        break;
                }
            }

            return sb.ToString();

        }

        /// <summary>
        /// Compares the persisted settings one by one, FileName included, using ordinal string
        /// equality in which null equals only null; runtime-only properties such as SharedText,
        /// EmailPassword and Sentiment are not compared. A null source returns false.
        /// </summary>
        public bool IsSameAs(ShareAction source)
        {

            if (source == null ||
                ShareType != source.ShareType ||
                Flags != source.Flags ||
                ImageIncludeChrome != source.ImageIncludeChrome ||
                TextDelimiter != source.TextDelimiter ||
                TextSubject != source.TextSubject ||
                TextMessage != source.TextMessage ||
                AddressTO != source.AddressTO ||
                AddressTOSMSRaw != source.AddressTOSMSRaw ||
                AddressTOSMS != source.AddressTOSMS ||
                SMSProvider != source.SMSProvider ||
                SendAccount != source.SendAccount ||
                FileNameFormatting != source.FileNameFormatting ||
                FileLocation != source.FileLocation ||
                OmitImageMarks != source.OmitImageMarks ||
                SharedTextHTML != source.SharedTextHTML ||
                FileName != source.FileName)
                return false;

            return true;
        }



        /// <summary>
        /// Defaults to Clipboard, a type with no validation checks, so a new action validates as
        /// OK.
        /// </summary>
        public ShareTypes ShareType { get; set; } = ShareTypes.Clipboard;

        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool StreamerStarted { get; set; } = false;

    }
}
