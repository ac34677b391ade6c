/*
 * Result types returned by SxftcService, one per operation. The base constructor copies the HTTP
 * status and result code from the response. GetStatusResult also parses the text body as bracketed
 * sections of key=value lines, and GetFileListResult parses it as tab-separated file rows. The
 * remaining types carry only the base fields.
 */
using Garlatix.Renrenia.Core;
using System;
using System.Collections.Generic;
using System.Net;

namespace Garlatix.Renrenia
{
    public abstract class SxftcResult
    {
        #region Public Property
        public System.Net.HttpStatusCode StatusCode { get; internal set; }
        public SxftcResultCode ResultCode { get; internal set; }
        #endregion

        #region Constructor
        internal SxftcResult(SxftcResponse response)
        {
            this.StatusCode = response.StatusCode;
            this.ResultCode = response.ResultCode;
        }
        #endregion
    }

    public class GetStatusResult : SxftcResult
    {
        #region Public Propery
        public Dictionary<string, Dictionary<string, string>> StatusInfo { get; internal set; }
        #endregion

        #region Constructor
        internal GetStatusResult(SxftcResponse response)
            : base(response)
        {
            // A null or empty body leaves StatusInfo null rather than empty.
            var res = response.GetResponseBody();
            if (string.IsNullOrEmpty(res))
            {
                return;
            }

            this.StatusInfo = new Dictionary<string, Dictionary<string, string>>();

            // Lines are split on CRLF only, so a body using bare LF arrives as one line.
            var lines = res.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            string currentKey = null;
            foreach (var line in lines)
            {
                // A line starting with '[' opens a section named by the text between the brackets,
                // so "[Network]" gives "Network". The last character is dropped whatever it is.
                if (line.StartsWith("["))
                {
                    currentKey = line.Substring(1, line.Length - 2);
                    if (this.StatusInfo.ContainsKey(currentKey))
                    {
                        // A repeated section name clears currentKey, so that section's lines are
                        // skipped until the next header and the first section's values stay.
                        currentKey = null;
                        continue;
                    }
                    this.StatusInfo.Add(currentKey, new Dictionary<string, string>());
                    continue;
                }

                // Lines before the first header, and lines inside skipped sections, are ignored.
                if (string.IsNullOrEmpty(currentKey))
                {
                    continue;
                }

                // Only the first two parts are used, so "path=a=b" stores "a". Lines without '='
                // are skipped.
                var keyValue = line.Split('=');
                if(keyValue == null || keyValue.Length < 2)
                {
                    continue;
                }

                // Within a section, the first value for a key wins.
                if (this.StatusInfo[currentKey].ContainsKey(keyValue[0]))
                {
                    continue;
                }

                this.StatusInfo[currentKey].Add(keyValue[0], keyValue[1]);
            }
        }
        #endregion
    }

    public class GetFileListResult : SxftcResult
    {
        public class ListItem
        {
            public bool IsDirectory { get; internal set; }
            public string Name { get; internal set; }
            public long Size { get; internal set; }
            public DateTime UpdateTime { get; internal set; }
            public int Status { get; internal set; }
            /// <summary>
            /// Enum.ToObject does not check that Status is a defined SxftcFileStatus value.
            /// </summary>
            public SxftcFileStatus FileStatus => (SxftcFileStatus)Enum.ToObject(typeof(SxftcFileStatus), this.Status);
        }

        public List<ListItem> FileList { get; internal set; }

        internal GetFileListResult(SxftcResponse response)
            : base(response)
        {
            var body = response.GetResponseBody();
            // A null or empty body leaves FileList null.
            if (string.IsNullOrEmpty(body))
            {
                return;
            }

            this.FileList = new List<ListItem>();

            var items = body.Split(new string[] { "\r\n" }, StringSplitOptions.None);

            foreach (var item in items)
            {
                var values = item.Split('\t');

                // A row needs at least five tab-separated fields: kind, name, size, update time
                // and status. Shorter rows, such as a trailing empty line, are skipped.
                if (values == null || values.Length <= 4)
                {
                    continue;
                }

                // Field 0 equal to "D" marks a directory. The Parse calls use the current culture
                // and throw on a malformed size, time or status, which fails the whole result.
                this.FileList.Add(new ListItem()
                {
                    IsDirectory = values[0] == "D",
                    Name = values[1],
                    Size = long.Parse(values[2]),
                    UpdateTime = DateTime.Parse(values[3]),
                    Status = int.Parse(values[4])
                });
            }
        }
    }

    /// <summary>
    /// Like the other result types below, this carries only the status and result code copied by
    /// the base constructor.
    /// </summary>
    public class GetFileResult : SxftcResult
    {
        internal GetFileResult(SxftcResponse response)
            : base(response)
        {
            
        }
    }

    public class SendFileResult : SxftcResult
    {
        internal SendFileResult(SxftcResponse response)
            : base(response)
        {
            
        }
    }

    public class DeleteFileResult : SxftcResult
    {
        internal DeleteFileResult(SxftcResponse response)
            : base(response)
        {
            
        }
    }

    public class StartTransferResult : SxftcResult
    {
        internal StartTransferResult(SxftcResponse response)
            : base(response)
        {
            
        }
    }

    public class EndTransferResult : SxftcResult
    {
        internal EndTransferResult(SxftcResponse response)
            : base(response)
        {
            
        }
    }

    public class SetTimeResult : SxftcResult
    {
        internal SetTimeResult(SxftcResponse response)
            : base(response)
        {

        }
    }

    public class InitStorageResult : SxftcResult
    {
        internal InitStorageResult(SxftcResponse response)
            : base(response)
        {

        }
    }
}
