/*
 * Reads and writes device lists as three-column CSV text: name, MAC address and IP address.
 * Import_DeviceList sends each line through ConvertToDevice and quietly drops rows that fail its
 * checks. Export_DeviceList writes a comment header and then the devices sorted by MAC address.
 * GetCSVFilterString supplies the matching file-dialog filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garlatix;

namespace AuthoringTool
{
   public class CSVControl
   {
      private const int DEVICE_CSV_COLUMNS_NUM = 3;

      /// <summary>
      /// Returns null for an empty path or a missing file; otherwise returns a list that may be
      /// empty. Reading stops at end of file or at the first empty line, so rows after a blank line
      /// are never read.
      /// </summary>
      public static List<Device> Import_DeviceList (string fileFullPath)
      {
         if (string.IsNullOrEmpty(fileFullPath)) {
            return null;
         }

         if (!File.Exists(fileFullPath)) {
            return null;
         }

         var deviceList = new List<Device>();
         // Encoding.Default is only the fallback; byte-order-mark detection is on, so a UTF-8 file
         // written by Export_DeviceList is read as UTF-8.
         using (var sr = new StreamReader(fileFullPath, Encoding.Default, true)) {
            string line;
            while (!string.IsNullOrEmpty(line = sr.ReadLine())) {
               var device = ConvertToDevice(line);
               if (device != null) {
                  deviceList.Add(device);
               }
            }
         }
         return deviceList;
      }

      public static bool Export_DeviceList (List<Device> deviceList, string fileFullPath)
      {
         using (var sw = new StreamWriter(fileFullPath, false, Encoding.UTF8)) {
            sw.WriteLine("# Nickname, MAC Address, IP Address");

            foreach (var device in deviceList.OrderBy(dev => dev.MACAddress).ToArray()) {
               sw.WriteLine(device.Name + "," + device.MACAddress + "," + device.IPAddress);
            }
         }
         return true;
      }

      private static Device ConvertToDevice (string str)
      {
         // A plain split with no quoting: a name that contains a comma gives four fields, and the
         // whole line is rejected.
         var parts = str.Split(',');

         // 3 items per line
         if (parts.Count() != DEVICE_CSV_COLUMNS_NUM) {
            return null;
         }

         string name = parts[0];
         string mac = parts[1];
         string ip = parts[2];

         // device name is not empty.
         if (string.IsNullOrEmpty(name)) {
            return null;
         }

         // MAC address
         if (!Utilities.CheckMACAddrStringFormat(mac)) {
            return null;
         }

         // IP address
         if (string.IsNullOrEmpty(Utilities.ConvertIPAddressString(ip))) {
            return null;
         }

         // The IP text is stored as written; the converted form served only as a validity check.
         return new Device() {
            Name = name,
            MACAddress = mac,
            IPAddress = ip
         };
      }

      public static string GetCSVFilterString ()
      {
         return Properties.Resources.FileFilter_CSV + "|*.csv";
      }
   }
}
