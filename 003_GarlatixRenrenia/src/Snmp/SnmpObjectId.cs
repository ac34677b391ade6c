/*
 * Standard MIB-II OIDs for the system description, object ID, contact and name, and for the
 * interface physical address column.
 */
namespace Garlatix.Renrenia.Snmp
{
    internal static class SnmpObjectId
    {
        public const string OID_SYS_DESCR = "1.3.6.1.2.1.1.1";

        public const string OID_SYS_OBJECTID = "1.3.6.1.2.1.1.2";

        public const string OID_SYS_CONTACT = "1.3.6.1.2.1.1.4";
        public const string OID_SYS_NAME = "1.3.6.1.2.1.1.5";

        public const string OID_IF_PHYSADDRESS = "1.3.6.1.2.1.2.2.1.6";

        public static string OID_IF_PHYSADDRESS_VALUE(int index)
        {
            // Appends the interface index as the last arc; for example, 2 gives
            // "1.3.6.1.2.1.2.2.1.6.2".
            return string.Format("{0}.{1}", OID_IF_PHYSADDRESS, index);
        }
    }
}
