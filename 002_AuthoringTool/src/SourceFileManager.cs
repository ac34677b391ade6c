/*
 * Keeps the project's list of content files in memory and converts it to and from SourcesXml. A
 * manager is built empty, from plain XML bytes, or from an encrypted file read by ImportAsync. In
 * each case the private constructor copies every stored entry into the shared _collection. The
 * AddSourceFile overloads validate a path, reject a path already listed (compared
 * case-insensitively), get play time and pixel size through ContentHelper, and add a new
 * SourceFile. SaveAsync, which sends the data to the project server, and GetSourceFilesEncData,
 * which encrypts it, both build their data through GetSourcesXml.
 */
using Garlatix;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AuthoringTool.Data;
using AuthoringTool.Service;

namespace AuthoringTool
{
    /// <summary>
    /// コンテンツ ファイルを管理するクラスです。
    /// </summary>
    public class SourceFileManager
    {
        #region プロパティ

        /// <summary>
        /// Read view over the collection inside _collection. Every query method filters this view,
        /// so lookups see the current contents rather than a copy.
        /// </summary>
        private KeyedCollection<long, SourceFile> SourceFiles
        {
            get { return _collection.Collection; }
        }

        /// <summary>
        /// コンテンツ一覧が更新された時に発生するイベント
        /// </summary>
        public event EventHandler<EventArgs> SourceFilesUpdated;

        #endregion


        #region フィールド

        /// <summary>
        /// Holds the files keyed by a long id. Its NextId is restored in the constructor and
        /// written back by GetSourcesXml, so the counter survives a save and reload.
        /// </summary>
        private SourceFileCollection _collection = new SourceFileCollection();

        /// <summary>
        /// 再生時間のデフォルト値
        /// </summary>
        public static TimeSpan DefaultPlayTime = new TimeSpan(0, 0, 10);

        /// <summary>
        /// ユーザHTMLの再生時間のデフォルト値
        /// </summary>
        public static TimeSpan HtmlDefaultPlayTime = new TimeSpan(0, 0, 120);

        #endregion


        #region コンストラクタ

        /// <summary>
        /// コンテンツファイルマネージャーのコンストラクタ
        /// </summary>
        /// <param name="xmlData">初期化を行う際に使用するXMLデータ</param>
        private SourceFileManager(SourcesXml xmlData)
        {
            // With null xmlData or a null SourceList, the lifted comparison 0 < null is false, so
            // the manager starts empty. An empty list is skipped the same way.
            if (0 < xmlData?.SourceList?.Count)
            {
                // The next id is the larger of the stored counter and the highest stored Id plus
                // one. For example, NextSourceId 5 with Ids 2 and 7 gives 8, so a counter lower
                // than the stored Ids is raised past them.
                _collection.NextId = Math.Max(xmlData.NextSourceId, xmlData.SourceList.Max(source => source.Id) + 1);
                xmlData.SourceList.ForEach(source =>
                {
                    // Each entry keeps its stored Id. The integer Type is turned back into
                    // ContentType with Enum.ToObject, which does not reject values outside the
                    // enum. TimeStamp is not part of SourcesXml, so it is not restored here.
                    _collection.Add(new SourceFile
                    {
                        Id = source.Id,
                        Guid = source.Guid,
                        Name = source.Name,
                        FilePath = source.FilePath,
                        FileSize = source.FileSize,
                        PlayTime = source.PlayTime,
                        Height = source.Height,
                        Width = source.Width,
                        RootDir = source.Root,
                        ContentType = (ContentType)Enum.ToObject(typeof(ContentType), source.Type),
                        CroppedInfo = source.CroppedInfo,
                        IsCroped = source.IsCroped
                    });
                });
            }
        }

        #endregion


        #region 入出力

        /// <summary>
        /// Passing null takes the empty path in the constructor, giving a manager with no files.
        /// </summary>
        public static SourceFileManager Create()
        {
            return new SourceFileManager(null);
        }

        /// <summary>
        /// 指定されたデータからマネージャーを初期化して返します。
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SourceFileManager Create(byte[] data)
        {
            SourcesXml xml = XmlHelper.Deserialize<SourcesXml>(data);
            // Returns null instead of a manager when XmlHelper.Deserialize gives null, so callers
            // must test the result.
            if (xml == null) { return null; }

            return new SourceFileManager(xml);
        }

        /// <summary>
        /// 現在の状態をプロジェクトサーバに保存します。
        /// </summary>
        /// <returns></returns>
        public Task<bool?> SaveAsync()
        {
            // The mediator and the XML snapshot are taken on the calling thread before Task.Run.
            // As a result, the worker only serializes data fixed at call time and does not read
            // the live collection.
            ServiceMediator meditator = ServiceMediator.Mediator;
            SourcesXml xmlData = GetSourcesXml();
            return Task.Run(() =>
            {
                byte[] buffer;
                // A serialization failure ends the task with false, the same answer as a
                // server-side Failed result.
                if (!XmlHelper.Serialize(xmlData, out buffer)) { return false; }


                // Result blocks the worker thread until the pipe call ends. Success maps to true,
                // Failed to false, and a communication error or any other code to null, so callers
                // see three outcomes.
                switch (meditator.SaveProjectAsync(ProjectFileType.Source, buffer).Result)
                {
                    case ServiceMediator.PipeResultCode.Success:
                        return true;

                    case ServiceMediator.PipeResultCode.Failed:
                        return false;

                    case ServiceMediator.PipeResultCode.CommunicationError:
                    default:
                        //いったんnullを返す
                        return (bool?)null;
                }
            });
        }

        #endregion


        #region メソッド

        public IEnumerable<SourceFile> GetAllFiles()
        {
            // ToList copies the current entries into a new list, so the caller can keep or
            // enumerate it while files are added or removed.
            return SourceFiles.ToList();
        }

        public IEnumerable<SourceFile> GetFilesWhere(Predicate<SourceFile> predicate)
        {
            // Unlike GetAllFiles, this is lazy: the predicate runs only when the result is
            // enumerated, against the collection as it is at that moment.
            return SourceFiles.Where(sf => predicate(sf));
        }

        /// <summary>
        /// 本コレクションに対象のファイルを追加する
        /// </summary>
        /// <param name="fileFullPath"></param>
        /// <returns></returns>
        public AddSourceStatus AddSourceFile(string fileFullPath)
        {
            // The display name starts as the file name including its extension, made unique by
            // GetSourceFileName. For example, a second "clip.mp4" becomes "clip.mp4 (1)". Entries
            // added this way are not marked as cropped.
            return AddSourceFile(fileFullPath, GetSourceFileName(Path.GetFileName(fileFullPath)), false);
        }

        public AddSourceStatus AddSourceFile(string fileFullPath, string contentName, bool isCroped)
        {
            // Checks run in a fixed order and the first failure decides the status: missing file,
            // rejected content, same path already listed, then the size limit for video and
            // pictures. None means the file was added. This overload does not raise
            // SourceFilesUpdated.
            if (!File.Exists(fileFullPath))
            {
                return AddSourceStatus.NotFound;
            }

            ContentType contentType;
            if (ContentHelper.ContentCheck(fileFullPath, out contentType) != ContentRegistStatus.Complete)
            {
                return AddSourceStatus.InvalidFile;
            }

            // 同じファイルパスだったら除外する
            if (GetSourceFile(fileFullPath) != null)
            {
                return AddSourceStatus.Duplicate;
            }

            // An empty play-time string means none could be read, so the 10 second default is
            // used. Otherwise the parsed TimeSpan is cut to whole seconds, for example 12.8 s
            // becomes 12.
            string strPlayTime = ContentHelper.GetPlayTimeString(fileFullPath);
            // Names passed in are made unique too. For the one-argument overload the name is
            // already unique, so this returns it unchanged.
            contentName = GetSourceFileName(contentName);
            int playTimeSec;
            if (string.IsNullOrEmpty(strPlayTime))
            {
                playTimeSec = (int)DefaultPlayTime.TotalSeconds;
            }
            else
            {
                playTimeSec = (int)ContentHelper.ConvertStringToPlaytime(strPlayTime).TotalSeconds;
            }

            // Only Video and Picture are checked against the size limit; other content types are
            // added whatever size ContentHelper reports.
            Size size = ContentHelper.GetContentSize(fileFullPath, contentType);
            if (contentType == ContentType.Video || contentType == ContentType.Picture)
            {
                // コンテンツサイズが上限を超える場合は除外する
                if (!ContentHelper.CheckContentSizeValidate(size.Width, size.Height))
                {
                    return AddSourceStatus.Over4K;
                }
            }

            // An empty Size from ContentHelper is stored as width and height 0 rather than taking
            // the Size's own values.
            SourceFile sourceFile = new SourceFile
            {
                Name = contentName,
                FilePath = fileFullPath,
                FileSize = new FileInfo(fileFullPath).Length,
                ContentType = contentType,
                TimeStamp = File.GetLastWriteTime(fileFullPath),
                PlayTime = playTimeSec,
                Width = size.IsEmpty ? 0 : (decimal)size.Width,
                Height = size.IsEmpty ? 0 : (decimal)size.Height,
                IsCroped = isCroped
            };

            _collection.Add(sourceFile);
            return AddSourceStatus.None;
        }

        /// <summary>
        /// クロップ素材を追加インポート
        /// </summary>
        /// <param name="job"></param>
        /// <returns></returns>
        public AddSourceStatus AddSourceFile(CropJob job)
        {
            // Imports the pieces of a crop job, then one parent entry for the original source.
            // Pieces are expected in the source's directory, named "{index}_{name}" with a
            // row-major index from 0. For example, Row 2 and Column 3 read indexes 0 to 5. The
            // name is CropJobManager's converted video or picture name.
            List<CroppedFileInfo> fileCollection = new List<CroppedFileInfo>();
            int fiileIndex = 0;
            string directoryPath = Path.GetDirectoryName(job.SourcePath);
            string propertyName = (job.ContentType == ContentType.Video) ? CropJobManager.ConvertVideoName : CropJobManager.ConvertPictureName;

            // クロップファイルをインポートしていく。
            for (int row = 0; row < job.Row; row++)
            {
                for (int column = 0; column < job.Column; column++)
                {
                    string cropedName = string.Format("{0}_{1}", fiileIndex, propertyName);
                    string filePath = Path.Combine(directoryPath, cropedName);
                    string fileName = string.Format("{0}_{1}", fiileIndex, job.SourceFileName);

                    // Each piece is added as cropped with display name "{index}_{SourceFileName}".
                    // Any status other than None, including Duplicate, stops the import with
                    // InvalidFile, and pieces added before that remain in the collection.
                    if (AddSourceFile(filePath, fileName, true) != AddSourceStatus.None)
                    {
                        return AddSourceStatus.InvalidFile;
                    }

                    // The piece is looked up again by path so that its stored FilePath is what the
                    // crop list records, together with its display position.
                    SourceFile sFile = GetSourceFile(filePath);
                    if (sFile == null)
                    {
                        return AddSourceStatus.InvalidFile;
                    }

                    CroppedFileInfo cFile = new CroppedFileInfo()
                    {
                        DisplayPosition = fiileIndex,
                        FilePath = sFile.FilePath,
                    };

                    fileCollection.Add(cFile);
                    fiileIndex++;
                }
            }

            // Play time and size of the parent come from the uncropped source, with the same 10
            // second fallback as single files.
            string strPlayTime = ContentHelper.GetPlayTimeString(job.SourcePath);
            int playTimeSec = string.IsNullOrEmpty(strPlayTime) ?
               (int)DefaultPlayTime.TotalSeconds :
               (int)ContentHelper.ConvertStringToPlaytime(strPlayTime).TotalSeconds;

            Size size = ContentHelper.GetContentSize(job.SourcePath, job.ContentType);
            string name = GetSourceFileName(job.SourceFileName);
            FileInfo info = new FileInfo(job.SourcePath);

            // The parent takes the Multi variant of the job's type (MultiVideo for video,
            // MultiPicture otherwise). It carries the grid, monitor settings and piece list in
            // CroppedInfo.
            SourceFile sf = new SourceFile
            {
                Name = name,
                FilePath = job.SourcePath,
                FileSize = info.Length,
                ContentType = (job.ContentType == ContentType.Video) ? ContentType.MultiVideo : ContentType.MultiPicture,
                TimeStamp = File.GetLastWriteTime(job.SourcePath),
                PlayTime = playTimeSec,
                Width = size.IsEmpty ? 0 : (decimal)size.Width,
                Height = size.IsEmpty ? 0 : (decimal)size.Height,
                CroppedInfo = new CroppedContent
                {
                    Rows = job.Row,
                    Columns = job.Column,
                    MonitorResolution = job.ResolutionKey,
                    MonitorDirection = job.Direction,
                    FileList = fileCollection,
                },
            };

            _collection.Add(sf);
            // Only this overload raises SourceFilesUpdated, and only after the parent entry has
            // been added.
            SourceFilesUpdated?.Invoke(this, new EventArgs());

            return AddSourceStatus.None;
        }


        /// <summary>
        /// ユーザHTMLを追加インポートする
        /// </summary>
        /// <param name="html"></param>
        /// <param name="directory"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public AddSourceStatus AddSourceFile(string html, string directory, string name)
        {
            // Both the HTML file and its folder must exist. The folder's total size becomes
            // FileSize, and the folder is kept as RootDir, which the constructor and GetSourcesXml
            // carry as Root.
            if (!File.Exists(html) || !Directory.Exists(directory))
            {
                return AddSourceStatus.NotFound;
            }

            ContentType contentType;
            if (ContentHelper.ContentCheck(html, out contentType) != ContentRegistStatus.Complete)
            {
                return AddSourceStatus.InvalidFile;
            }

            // 同じファイルパスだったら除外する
            if (GetSourceFile(html) != null)
            {
                return AddSourceStatus.Duplicate;
            }

            // HTML content always gets the 120 second default; no play time is read from the file.
            int playTimeSec = (int)HtmlDefaultPlayTime.TotalSeconds;

            Size size = ContentHelper.GetContentSize(html, contentType);

            SourceFile sourceFile = new SourceFile
            {
                Name = name,
                FilePath = html,
                FileSize = ContentHelper.GetSize(new DirectoryInfo(directory)),
                ContentType = contentType,
                TimeStamp = File.GetLastWriteTime(html),
                PlayTime = playTimeSec,
                Width = size.IsEmpty ? 0 : (decimal)size.Width,
                Height = size.IsEmpty ? 0 : (decimal)size.Height,
                RootDir = directory
            };

            _collection.Add(sourceFile);
            return AddSourceStatus.None;
        }

        /// <summary>
        /// 本コレクションに対象のファイルを追加する
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public AddSourceStatus AddSourceFile_Html(string url, string name)
        {
            // 同じファイルパスだったら除外する
            if (GetSourceFile(url) != null)
            {
                return AddSourceStatus.Duplicate;
            }

            // URLs are not checked for existence or content type; only the duplicate check
            // applies. FileSize is 0, the time stamp is the moment of adding, and no size is
            // stored.
            SourceFile sourceFile = new SourceFile
            {
                Name = name,
                FilePath = url,
                FileSize = 0,
                ContentType = ContentType.Url,
                TimeStamp = DateTime.Now,
                PlayTime = (int)HtmlDefaultPlayTime.TotalSeconds,
            };

            _collection.Add(sourceFile);
            return AddSourceStatus.None;
        }

        public bool RemoveSourceFile(SourceFile sf)
        {
            // Returns false without touching the collection when the file is not in it; otherwise
            // it returns the result of Remove.
            if (!_collection.Contains(sf)) { return false; }
            return _collection.Remove(sf);
        }

        public SourceFile GetSourceFile(string fileFullPath)
        {
            // Paths are compared after ToLower, so C:\A.mp4 and c:\a.mp4 count as the same file.
            // The first match is returned, or null when none matches.
            return SourceFiles.Where(sf => string.Compare(sf.FilePath.ToLower(), fileFullPath.ToLower()) == 0).FirstOrDefault();
        }

        public SourceFile GetSourceFile(long id)
        {
            // Looks the file up by id through the collection's TryGet, unlike the path overload,
            // which scans every entry.
            return _collection.TryGet(id);
        }

        public static string GetAddSourceStatusString(AddSourceStatus status, string fileName)
        {
            // Maps each failure status to its resource message with the file name filled in. None
            // and any other status give an empty string.
            switch (status)
            {
                case AddSourceStatus.NotFound: return string.Format(Properties.Resources.Status_NotFound, fileName);
                case AddSourceStatus.Duplicate: return string.Format(Properties.Resources.Status_Duplicate, fileName);
                case AddSourceStatus.InvalidFile: return string.Format(Properties.Resources.Status_InvalidFile, fileName);
                case AddSourceStatus.Over4K: return string.Format(Properties.Resources.Status_Over4k, fileName);
            }
            return string.Empty;
        }

        /// <summary>
        /// ファイル名が被らないように名前を作る
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string GetSourceFileName(string fileName)
        {
            string outName = fileName;
            int index = 1;

            // Tries the name as given, then "name (1)", "name (2)" and so on, always built from
            // the original name, until no entry matches case-insensitively. For example, with
            // "a.png" and "A.png (1)" present, the result is "a.png (2)".
            while (SourceFiles.Where(sf => string.Compare(sf.Name.ToLower(), outName.ToLower()) == 0).FirstOrDefault() != null)
            {
                outName = string.Format("{0} ({1})", fileName, index++);
            }

            return outName;
        }

        /// <summary>
        /// コンテントの名前を更新します。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public void UpdateSourceFileName(long id, string name)
        {
            // An unknown id is ignored. After renaming, SaveAsync is started without waiting for
            // its result.
            if (!_collection.Contains(id))
            {
                return;
            }
            _collection[id].Name = name;
            SaveAsync();
        }

        public SourcesXml GetSourcesXml()
        {
            // Copies every entry field by field into a SourceFileTag, storing ContentType as its
            // integer value, together with NextId. This is the inverse of the constructor's
            // loading.
            return new SourcesXml
            {
                NextSourceId = _collection.NextId,
                SourceList = _collection.Collection.Select(file => new SourceFileTag
                {
                    Id = file.Id,
                    Guid = file.Guid,
                    Name = file.Name,
                    FilePath = file.FilePath,
                    FileSize = file.FileSize,
                    PlayTime = file.PlayTime,
                    Height = file.Height,
                    Width = file.Width,
                    Root = file.RootDir,
                    Type = (int)file.ContentType,
                    CroppedInfo = file.CroppedInfo,
                    IsCroped = file.IsCroped,

                }).ToList()
            };
        }

        public byte[] GetSourceFilesEncData()
        {
            // Returns null when serialization fails; otherwise it returns the XML bytes encrypted,
            // the form ImportAsync decrypts.
            byte[] encryptData = null;
            byte[] credentialData;

            // XMLに保存した後に暗号化する
            if (XmlHelper.Serialize(GetSourcesXml(), out credentialData))
            {
                encryptData = ByteArrayObfuscationHelper.Encrypt(credentialData);
            }

            return encryptData;
        }

        #endregion


        #region 静的ユーティリティメソッド

        /// <summary>
        /// 指定されたファイルパスから読み込み、ファイルマネージャーを返します。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Task<SourceFileManager> ImportAsync(string path)
        {
            // Runs on a worker thread: reads the whole file, decrypts it, deserializes it and
            // builds a manager, or gives null when deserialization yields null. A missing file
            // makes FileStream throw, which faults the returned task.
            return Task.Run(() =>
            {
                byte[] data = null;
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    data = new byte[fs.Length];
                    fs.Read(data, 0, data.Length);
                    fs.Close();
                }

                SourcesXml xml = XmlHelper.Deserialize<SourcesXml>(ByteArrayObfuscationHelper.Decrypt(data));
                if (xml != null)
                {
                    return new SourceFileManager(xml);
                }

                return null;
            });
        }

        #endregion

    }
}
