namespace Garlatix.Renrenia.Snmp
{
  /// <summary>
  /// SNMP受信イベントハンドラ
  /// </summary>
  /// <param name="snmpData">受信したSNMPデータ</param>
  internal delegate void SnmpReceivedEventHandler(SnmpData snmpData);
}
