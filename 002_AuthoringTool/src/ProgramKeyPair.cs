using System;
using System.Xml.Serialization;

namespace AuthoringTool
{
    [Serializable, XmlRoot("ProgramKeyPair")]
    public class ProgramKeyPair
    {
        public int KeyCode { get; set; }

        public Int64 ProgramId { get; set; }

        /// <summary>
        /// XmlSerializer uses this constructor, and -1 marks both fields as unset.
        /// </summary>
        public ProgramKeyPair()
        {
            KeyCode = -1;
            ProgramId = -1;
        }

        public ProgramKeyPair(int code, Int64 id)
        {
            KeyCode = code;
            ProgramId = id;
        }

        /// <summary>
        /// Equality and the hash use only KeyCode, so pairs with the same key but different
        /// programs compare equal, and List.Remove and Contains match by key.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            if (this.KeyCode == ((ProgramKeyPair)obj).KeyCode)
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.KeyCode.GetHashCode();
        }
    }
}
