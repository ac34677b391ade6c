/*
 * Downloads a remote file into a local file as a chain of GetFilePartRequest calls, driven from
 * outside through NextRequest. Each reply body holds a header line of tab-separated start, length
 * and total, ended by CRLF, followed by data that is appended to the local file. A Stopwatch times
 * each round trip, and the header's length is then doubled or halved to size the next range. The
 * local file is created on the first valid reply and stays open until Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Text;
using System.Web;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// ファイル取得コマンド実行を表現するクラス
    /// </summary>
    internal class GetFileRequest : SxftcMultiRequest, IDisposable
    {
        /// <summary>
        /// 通信間隔の目安となる時間(ms)
        /// </summary>
        private const long TimerThreshold = 3 * 60 * 1000;

        /// <summary>
        /// データ取得する最小単位(二分割[BlockSize >= MinimumTransferBlockLength / 2]されると通信間隔が短くなる場合でも)
        /// </summary>
        private const long MinimumTransferBlockLength = 64 << 10;

        /// <summary>
        /// データ取得する最大単位(二倍の場合にでも[BlockSize <= MaximumTransferBlockLength * 2])
        /// </summary>
        private const long MaximumTransferBlockLength = 32 << 20;

        private readonly string _filePath;

        private readonly string _storePath;

        private FileStream _stream;

        private long _receivedSize;

        private Stopwatch _observer;

        public GetFileRequest(string ipAddress, string password, string filePath, string storePath)
            : base(ipAddress, password)
        {
            _filePath = filePath;
            _storePath = storePath;
            _stream = null;
            _receivedSize = 0;
            _observer = new Stopwatch();
        }

        public void Dispose()
        {
            _stream?.Close();
            _stream = null;
        }

        /// <summary>
        /// ストリームの初期化を行います。
        /// </summary>
        private void Initialize()
        {
            try
            {
                // FileMode.Create replaces any existing file at the store path. Any failure other
                // than FileNotFoundException, such as a missing directory, becomes InternalError.
                _stream = new FileStream(_storePath, FileMode.Create, FileAccess.Write);
            }
            catch (FileNotFoundException)
            {
                throw new SxftcException(SxftcResultCode.FileNotFound);
            }
            catch
            {
                throw new SxftcException(SxftcResultCode.InternalError);
            }
        }

        /// <summary>
        /// 取得したデータのヘッダを解析し、取得サイズを調整し、データを保存します
        /// </summary>
        /// <param name="response"></param>
        /// <returns>次の取得サイズ(0以下の場合は取得終了)</returns>
        private long AnalyzeResponse(SxftcResponse response, out long totalSize)
        {
            totalSize = 0;
            var bodyArray = response.ResponseBodyArray;

            //
            // ヘッダとデータの分離
            //
            var splitter = new byte[] { 0x0D, 0x0A };
            // The first CRLF marks the end of the header; a body without one is rejected as
            // DataBodyError.
            var index = ArrayExtension.FindArray(bodyArray, splitter);
            if (index < 0)
            {
                throw new SxftcException(SxftcResultCode.DataBodyError);
            }

            var header = Encoding.ASCII.GetString(ArrayExtension.SubArray(bodyArray, 0, index).ToArray());
            var parameters = header.Split('\t');

            if (parameters == null || parameters.Length < 3)
            {
                DebugLog.Output(LogLevel.Error, "[GetFile] Invalid Parameters (Separators {0})", parameters?.Length);
                throw new SxftcException(SxftcResultCode.DataBodyError);
            }
            DebugLog.Output("[GetFile] Body : " + header);

            // The local file is opened lazily here, so nothing is created until a reply with a
            // valid header arrives.
            if (_stream == null)
            {
                Initialize();
            }

            try
            {
                var start = long.Parse(parameters[0]);
                var length = long.Parse(parameters[1]);
                totalSize = long.Parse(parameters[2]);

                // Everything after the CRLF is written as received, at the stream's current
                // position.
                var writeStream = ArrayExtension.SubArray(bodyArray, index + splitter.Length, bodyArray.Length - index - splitter.Length).ToArray();
                _stream.Write(writeStream, 0, writeStream.Length);
                _stream.Flush();
                DebugLog.Output(string.Format("[GetFile] Wrote {0} ", writeStream.Length));

                // Example: start 65536, length 34464 and total 100000 reach the end, so 0 is
                // returned. Otherwise the header's length, not the written byte count, becomes the
                // next size.
                if (((start + length) >= totalSize))     // 終了
                {
                    return 0;
                }
                return length;
            }
            catch (Exception ex)
            {
                DebugLog.Output(LogLevel.Error, ex.Message + " : " + ex.StackTrace);
                throw new SxftcException(SxftcResultCode.InternalError);
            }
        }

        private long AdajustBlockSize(long blockSize)
        {
            // With the three-minute threshold, a round trip under 45000 ms doubles the block
            // (below 32 MiB) and one over 90000 ms halves it (above 64 KiB); between the two it is
            // unchanged. For example, a 1 MiB block fetched in 10 s becomes 2 MiB.
            var milli = TimerThreshold;
            if (_observer.ElapsedMilliseconds < (milli >> 2) &&
                blockSize < MaximumTransferBlockLength)
            {
                // とても短い場合
                return (blockSize << 1);
            }
            else if (_observer.ElapsedMilliseconds > (milli >> 1) &&
                     blockSize > MinimumTransferBlockLength)
            {
                // けっこう長い場合
                return (blockSize >> 1);
            }
            return blockSize;
        }

        /// <summary>
        /// Called with null to start, then with each reply. It returns null after a failed reply or
        /// the final block, which ends the chain.
        /// </summary>
        public override SxftcRequest NextRequest(SxftcResponse lastResponse)
        {
            _observer?.Stop();
            DebugLog.Output("[GetFile] Call NextRequest : {0}", lastResponse?.ResultCode);

            long length = 0;
            long totalSize = 0;
            if (lastResponse != null)
            {
                if (!lastResponse.IsSuccess)
                {
                    return null;
                }
                var size = AnalyzeResponse(lastResponse, out totalSize);

                if (size <= 0)
                {
                    return null;
                }
                // _receivedSize grows by the header's length, so it is always the start of the
                // next range.
                _receivedSize += size;
                length = AdajustBlockSize(size);
            }

            _observer?.Reset();
            _observer?.Start();

            // On the first call start and end are both 0, so the range is omitted. Later, a
            // received size of 65536 plus a doubled length of 131072 against a total of 100000 is
            // clamped to an end of 100000.
            return new GetFilePartRequest(IpAddress, Password, _filePath, _receivedSize, Math.Min(_receivedSize + length, totalSize));
        }
    }
}
