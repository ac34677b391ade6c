/*
 * Uploads a local file as a chain of SendFilePartRequest posts, driven through NextRequest. The
 * first call opens the file; each later call confirms the previous chunk, reports progress and
 * builds the next one. Chunks start at 512 KiB and are resized according to how long each round
 * trip took. The query gives each chunk's byte range and flags the last one with T=True, and the
 * file stream stays open after the final chunk until Dispose.
 */
using System;
using System.IO;
using System.Web;
using System.Diagnostics;

namespace Garlatix.Renrenia.Core
{
    /// <summary>
    /// 書込コマンド実行を表現するクラス
    /// </summary>
    internal class SendFileRequest : SxftcMultiRequest, IDisposable
    {
        /// <summary>
        /// 通信間隔の目安となる時間(ms)
        /// </summary>
        private const long TimerThreshold = 3 * 60 * 1000;

        /// <summary>
        /// データ転送する最小単位(二分割[BlockSize >= MinimumTransferBlockLength / 2]されると通信間隔が短くなる場合でも)
        /// </summary>
        private const long MinimumTransferBlockLength = 64 << 10;

        /// <summary>
        /// データ転送する最大単位(二倍の場合にでも[BlockSize <= MaximumTransferBlockLength * 2])
        /// Elsewhere than Windows (Mono) 8 MiB: Mono's HttpClient over TLS takes time that grows
        /// with the square of a body's size before it sends any of it.
        /// </summary>
        private static readonly long MaximumTransferBlockLength = Environment.OSVersion.Platform == PlatformID.Win32NT ? 128 << 20 : 8 << 20;

        /// <summary>
        /// データ転送する既定の単位
        /// </summary>
        private const long DefaultTransferBlockLength = 512 << 10;

        private readonly string _path;

        private readonly string _target;

        private long _totalLength;

        private FileStream _stream;

        private long _blockSize;

        private long _proceedLength;

        private Stopwatch _observer;

        private NotifyFileSizeSentDelegate _notifyDelegate;

        public SendFileRequest(string ipAddress, string password, string filePath, string destPath, NotifyFileSizeSentDelegate notify)
            :base(ipAddress, password)
        {
            _path = filePath;
            _target = destPath;
            _notifyDelegate = notify;
        }

        public void Dispose()
        {
            _stream?.Close();
        }

        /// <summary>
        /// ストリームの初期化を行います。
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Initialize runs only on the first NextRequest call, so _observer is still null
                // before then, which is why NextRequest stops it with ?.
                var fileInfo = new FileInfo(_path);
                // FileShare.Read lets other readers, but not writers, open the file during the
                // upload.
                _stream = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.Read);
                _totalLength = fileInfo.Length;
                _proceedLength = 0;
                _blockSize = DefaultTransferBlockLength;
                _observer = new Stopwatch();
            }
            catch (FileNotFoundException)
            {
                DebugLog.Output(LogLevel.Error, _path + " Not Found.");
                throw new SxftcException(SxftcResultCode.FileNotFound);
            }
            catch (Exception ex)
            {
                DebugLog.Output(LogLevel.Error, "PrepareRequest Error : " + ex.Message);
                throw new SxftcException(SxftcResultCode.InternalError);
            }
        }

        private long AdajustBlockSize(long blockSize)
        {
            var milli = TimerThreshold;
            // Decides from the current _blockSize field; the argument is only returned when the
            // size stays the same. Below 45 s the block doubles up to its limit, above 90
            // s it halves down to 64 KiB.
            if (_observer.ElapsedMilliseconds < (milli >> 2) &&
                _blockSize < MaximumTransferBlockLength)
            {
                // とても短い場合
                return (_blockSize << 1);
            }
            else if (_observer.ElapsedMilliseconds > (milli >> 1) &&
                     _blockSize > MinimumTransferBlockLength)
            {
                // けっこう長い場合
                return (_blockSize >> 1);
            }
            return blockSize;
        }

        private string GetUrlParameter(int length)
        {
            var urlEncode = HttpUtility.UrlEncode(_target);

            // A file sent in one piece gets no range. For a 1000000-byte file, a chunk of 475712
            // at offset 524288 reaches the end and gives "R=524288-1000000&T=True". An empty file
            // also lands in the first branch, since 0 equals a length of 0.
            if (_totalLength == length)
            {
                return $"F={urlEncode}&T=True";
            }
            else if ((_proceedLength + length) >= _totalLength)
            {
                return $"F={urlEncode}&R={_proceedLength}-{_proceedLength + length}&T=True";
            }
            else
            {
                return $"F={urlEncode}&R={_proceedLength}-{_proceedLength + length}";
            }
        }

        private SendFilePartRequest CreateRequest()
        {
            // The chunk is the smaller of the remaining bytes and the block size, for example
            // min(475712, 1048576) = 475712. The block limits of at most 128 MiB fit in an int.
            int totalLength = (int)Math.Min(_totalLength - _proceedLength, _blockSize);

            // Zero remaining bytes give a null body rather than an empty array.
            var data = (totalLength > 0) ? new byte[totalLength] : null;
            if (data != null)
            {
                try
                {
                    _stream.Read(data, 0, totalLength);
                }
                catch (Exception ex)
                {
                    DebugLog.Output(LogLevel.Error, $"CreateRequest Error: {ex.Message} : {_totalLength} / {_proceedLength} / {totalLength}");
                    throw new SxftcException(SxftcResultCode.DataBodyMissing);
                }
            }
            return new SendFilePartRequest(IpAddress, Password, GetUrlParameter(totalLength), data);
        }

        public override SxftcRequest NextRequest(SxftcResponse lastResponse)
        {
            _observer?.Stop();
            if (lastResponse == null)
            {
                Initialize();
            }
            else
            {
                if (!lastResponse.IsSuccess)
                {
                    return null;
                }

                // Uses the same block size as the CreateRequest call that built the chunk, so it
                // equals the chunk just sent.
                int totalLength = (int)Math.Min(_totalLength - _proceedLength, _blockSize);
                try
                {
                    // Reports the bytes sent so far and the file total; exceptions from the
                    // callback are swallowed so that the handler cannot stop the upload.
                    _notifyDelegate?.Invoke(_proceedLength + totalLength, _totalLength);
                }
                catch
                {
                }

                // Advances by the whole block even when the last chunk was shorter, which only
                // overshoots the total, and the check below treats that as done. The block size
                // must be adjusted after this line because both the advance and the progress value
                // depend on the size the chunk was sent with.
                _proceedLength += _blockSize;
                _blockSize = AdajustBlockSize(_blockSize);
                if (_proceedLength >= _totalLength)
                {
                    return null;
                }
            }

            // The stopwatch is reset before and started after CreateRequest, so the file read is
            // excluded and the measured time covers only the send and the reply.
            _observer.Reset();
            var request = CreateRequest();
            _observer.Start();

            return request;
        }
    }
}
