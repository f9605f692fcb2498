/*
 * Describes a file as an XML-serialisable list of sections, each giving its start offset, length,
 * compression flag, encryption kind and whether its clear and encrypted forms are binary or text;
 * GetXML and GetInstance convert the list to and from XML through Serializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIRONOR.Util;

namespace PRIRONOR.Shared {
    [Serializable]
    public class MTFileHeader {
        public string GetXML() {
            return Serializer.Serialize(this);
        }

        public static MTFileHeader GetInstance(String XML) {
            return Serializer.Deserialize<MTFileHeader>(XML);
        }
        public List<MTFileHeaderSection> Items = new List<MTFileHeaderSection>();
    }

    [Serializable]
    public class MTFileHeaderSection {
        private string _cryptType;
        private string _typeClear;
        private string _typeCrypt;

        public int StartOffset;
        public int Length;
        public bool Compressed = false;
        /// <summary>
        /// These setters coerce any value outside the allowed set to a default ("NONE" here, "BIN"
        /// for both type fields) instead of throwing.
        /// </summary>
        public string CryptType { get => _cryptType;
            set => _cryptType = (value == "AES" || value == "RSA-PUBLIC" || value == "RSA-PRIVATE" || value == "NONE") ? value : "NONE";
        }
        public String TypeClear { get => _typeClear;
            set => _typeClear = (value== "BIN" || value == "STR") ? value : "BIN"; }
        public String TypeCrypt { get => _typeCrypt;
            set => _typeCrypt= (value == "BIN" || value == "STR") ? value : "BIN"; }
        public String Hash;
        public String CryptKey;
    }
}
