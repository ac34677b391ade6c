namespace Garlatix.Renrenia.Snmp
{
  /// <summary>
  /// SNMPのコンスタント
  /// </summary>
  static class SnmpConstant
  {
    /// <summary>
    /// ASN.1データ型
    /// </summary>
    /// <summary>SNMPデータタイプ不明</summary>
    public const byte SNMP_TAG_UNKNOWN = 0;
    /// <summary>SNMPデータタイプINT型</summary>
    public const byte SNMP_TAG_INT = 2;
    /// <summary>SNMPデータタイプオクテッド型</summary>
    public const byte SNMP_TAG_OCTSTR = 4;
    /// <summary>SNMPデータタイプオブジェクト型</summary>
    public const byte SNMP_TAG_OID = 6;
    /// <summary>SNMPデータタイプNULL型</summary>
    public const byte SNMP_TAG_NULL = 5;
    /// <summary>SNMPデータタイプシーケンス型</summary>
    public const byte SNMP_TAG_SEQ = 48;

    /// <summary>
    /// PDU（プロトコルデータユニット）のデータ型
    /// </summary>
    /// <summary>SNMPデータタイプ：GET PDU</summary>
    public const byte SNMP_TAG_GETREQ = 160;
    /// <summary>SNMPデータタイプ :GETNEXT</summary>
    public const byte SNMP_TAG_GETNEXT = 161;
    /// <summary>SNMPデータタイプ：GETRESPONSE PDU</summary>
    public const byte SNMP_TAG_GETRES = 162;

    /// <summary>SNMPのバージョン</summary>
    public const int SNMP_VERSION_V1 = 0;
    /// <summary>SNMPのデファルトステイト</summary>
    public const int SNMP_STATUS_DEFAULT = 0;
    /// <summary>SNMPのデファルトインデックス</summary>
    public const int SNMP_INDEX_DEFAULT = 0;
    /// <summary>SNMPのデファルトポート番号</summary>
    public const int SNMP_UDP_PORT = 161;
  }
}
