using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PRIRONOR.Util
{
    public struct FixPair
    {
        private KeyValuePair<FixField, string> pair;

        public FixPair(FixField f, string v)
        {
            pair = new KeyValuePair<FixField, string>(f, v);
        }

        /// <summary>
        /// Correhponding FIX Field
        /// </summary>
        public FixField Key
        {
            get { return pair.Key; }
        }

        /// <summary>
        /// Field value
        /// </summary>
        public string Value
        {
            get { return pair.Value; }
        }
    };

    public class FixMessage : MBTFixMessage
    {
        /// <summary>
        /// The version is forced to ".4.4" whatever is passed, giving BeginString "FIX.4.4";
        /// messages end with SOH, not newline.
        /// </summary>
        public FixMessage(string _ver = ".4.4")
            : base(_ver)
        {
            this.Version = _ver;
            field = new Dictionary<FixField, string>();
            this.Version = ".4.4";
            this.FixTimeFormat = "yyyyMMdd-HH:mm:ss";
            this.MessageEnd = "\x01";
        }
    }
    public class MBTFixMessage
    {
        // Representa cada tag Fix
        protected Dictionary<FixField, string> field;

        /// <summary>
        /// Versão do protocolo
        /// </summary>
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }


        /// <summary>
        /// Separador do Fix - Vai ser utilizado o caracter \x01
        /// </summary>
        public string Separator { get; protected set; } = "\x01";

        /// <summary>
        /// Final da mensagem - \n
        /// </summary>
        public string MessageEnd { get; protected set; } = "\n";

        // Formato do timestamp
        private string _fixTimeFormat = "yyyyMMdd-HH:mm:ss.fff";
        public string FixTimeFormat
        {
            get { return _fixTimeFormat; }
            set { _fixTimeFormat = value; }
        }
        // Versão do protocolo FIX
        private string _version = "4.4";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_ver"></param>
        public MBTFixMessage(string _ver = "4.4")
        {
            this.Version = _ver;
            field = new Dictionary<FixField, string>();
        }

        /// <summary>
        /// Define um valor, como int
        /// </summary>
        public void SetField(FixField fld, int value)
        {
            // Invariant culture keeps decimal separators as dots, as FIX requires.
            field[fld] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Define um valor, como double
        /// </summary>
        public void SetField(FixField fld, double value)
        {
            field[fld] = value.ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Define um valor, como decimal
        /// </summary>
        public void SetField(FixField fld, decimal value)
        {
            field[fld] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Define um valor, como DateTime
        /// </summary>
        public void SetField(FixField fld, DateTime value)
        {
            field[fld] = value.ToString(FixTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Define um valor, como string
        /// </summary>
        public void SetField(FixField fld, string value)
        {
            field[fld] = value;
        }        

        public void AddToField(FixField fld, string value)
        {
            // Appends with a space, e.g. "A" then "B" gives "A B"; missing or blank values are
            // replaced.
            if (!field.ContainsKey(fld) || string.IsNullOrWhiteSpace(field[fld]))
                field[fld] = value;
            else
                field[fld] = field[fld] + " " + value;
        }

        /// <summary>
        /// Exclui um campo da mensagem
        /// </summary>
        public void RemoveField(FixField fld)
        {
            field.Remove(fld);
        }

        /// <summary>
        /// Gera uma representação em string da mensagem com formatação e os 
        /// separadores no estilo do FIX.
        /// </summary>
        public String ToStringPretty()
        {
            StringBuilder s = new StringBuilder();
            s.Append(String.Format("{0}=FIX{1}{2}", FixField.BeginString, _version, Separator));
            int bodyStart = s.Length;

            foreach (KeyValuePair<FixField, string> pair in field)
            {
                s.Append(String.Format("{0}={1}{2}", pair.Key, pair.Value,
                  Separator));
            }

            int bodyLength = s.Length - bodyStart;
            string bodyLengthString = string.Format("{0}={1}{2}", FixField.BodyLength,
              bodyLength.ToString(CultureInfo.InvariantCulture), Separator);
            // BodyLength counts from after BeginString up to the last separator, and is inserted
            // after measuring, so its own field is excluded.
            s.Insert(bodyStart, bodyLengthString);

            int sum = 0;
            // Checksum adds every character through the last body separator, modulo 256, written
            // as three digits, e.g. 7 becomes "007".
            for (int count = 0; count < s.Length; ++count) sum += s[count];
            int checkSum = sum % 256;
            s.Append(String.Format("{0}={1}{2}", FixField.Checksum, checkSum.ToString("000"), MessageEnd));

            return s.ToString();
        }

        /// <summary>
        /// Converts the Fix message to a string that contains the actual FIX values that will go over the wire.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Numeric tags come from the FixField enum values.
            sb.AppendFormat("{0}=FIX{1}{2}", ((int)FixField.BeginString).ToString(CultureInfo.InvariantCulture), _version, Separator);
            int bodyStart = sb.Length;

            foreach (KeyValuePair<FixField, string> pair in field)
            {
                sb.AppendFormat("{0}={1}{2}", ((int)pair.Key).ToString(CultureInfo.InvariantCulture), pair.Value, Separator);
            }

            int bodyLength = sb.Length - bodyStart;
            string bodyLengthString = string.Format("{0}={1}{2}", ((int)FixField.BodyLength).ToString(CultureInfo.InvariantCulture), bodyLength.ToString(CultureInfo.InvariantCulture), Separator);
            sb.Insert(bodyStart, bodyLengthString);

            int sum = 0;
            // Summing chars assumes single-byte text; any char above 255 adds more than its wire
            // byte.
            for (int count = 0; count < sb.Length; ++count) sum += sb[count];
            int checkSum = sum % 256;
            sb.AppendFormat("{0}={1}{2}", ((int)FixField.Checksum).ToString(CultureInfo.InvariantCulture), checkSum.ToString("000"), MessageEnd);

            return sb.ToString();
        }
    }
}
