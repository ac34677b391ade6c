/*
 * Saves and loads file lists through XmlHelper using the FileListXml shape. LoadFileList turns
 * each directory entry into one entry per contained file and checks that every source exists. The
 * first failing path is reported through errorFile and null is returned.
 */
using Garlatix.AuthoringService.Log;
using System;
using System.Collections.Generic;
using System.IO;

namespace Garlatix.AuthoringService.Schedule
{
    /// <summary>
    /// ファイルリストXMLの編集、取得を行うヘルパークラス
    /// </summary>
    public static class FileListHelper
    {

        #region Save

        /// <summary>
        /// ファイルリストを保存する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileList"></param>
        /// <returns></returns>
        public static Boolean SaveFileList(String path, List<FileTag> fileList)
        {
            // Wraps the caller's list as is and returns XmlHelper's success flag.
            var xml = new FileListXml() { FileList = fileList };
            return XmlHelper.Serialize(xml, path);
        }
        #endregion

        #region Load

        /// <summary>
        /// 削除対象のファイルリストを取得する。ファイルの存在確認は行わない。
        /// </summary>
        /// <param name="path">ロード対象のパス</param>
        /// <returns>失敗の場合はnull</returns>
        public static List<FileTag> LoadDeleteList(String path)
        {
            // Unlike LoadFileList, directory entries are left as single entries and not expanded.
            if (String.IsNullOrEmpty(path))
                return null;

            var xml = XmlHelper.Deserialize<FileListXml>(path);
            var list = (xml as FileListXml)?.FileList;

            return list;
        }


        /// <summary>
        /// ファイルリストを取得する
        /// </summary>
        /// <param name="path"></param>
        /// <param name="errorFile">ファイル取得失敗時のエラーファイル</param>
        /// <returns>ファイルリスト。失敗した場合はnull</returns>
        public static List<FileTag> LoadFileList(String path, out String errorFile)
        {
            // errorFile stays null on success, so a caller can use it to tell a load failure from
            // a missing-source failure.
            errorFile = null;

            if (String.IsNullOrEmpty(path))
            {
                // For a null or empty path, errorFile is set to that same null or empty value.
                errorFile = path;
                return null;
            }

            var xml = XmlHelper.Deserialize<FileListXml>(path);

            if (xml == null)
            {
                errorFile = path;
                return null;
            }

            // The list is changed while it is being walked. Each directory entry is replaced in
            // place by its files, and i is adjusted so that the loop does not visit them.
            for (int i = 0; i < xml.FileList.Count; i++)
            {
                var tag = xml.FileList[i];
                if (tag.IsDirectory)
                {
                    // ディレクトリの場合配下を再帰的に取得する
                    try
                    {
                        if (!Directory.Exists(tag.SourcePath))
                        {
                            errorFile = tag.SourcePath;
                            return null;

                        }
                        foreach (var file in Directory.EnumerateFiles(tag.SourcePath, "*", SearchOption.AllDirectories))
                        {
                            // Strips the directory prefix plus one separator. With SourcePath
                            // "C:\data\" trimmed to "C:\data" (7 characters), the file
                            // "C:\data\sub\a.txt" becomes "sub\a.txt".
                            var sourcePath = file.Substring(tag.SourcePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);
                            // With DestPath "img", this gives "img\sub\a.txt" and then
                            // "img/sub/a.txt". Destination paths always use forward slashes.
                            var destPath = Path.Combine(tag.DestPath, sourcePath).Replace('\\', '/');

                            var newTag = new FileTag() { IsDirectory = false, SourcePath = file, DestPath = destPath };
                            // Each file is inserted after the previous one, so the files keep
                            // their enumeration order. New entries get ForceUpdate false.
                            xml.FileList.Insert(i + 1, newTag);
                            i++;
                        }
                        // With the directory at index d and n files inserted, removing it shifts
                        // the files to d..d+n-1. The i-- then makes the next pass land on d+n, the
                        // entry that originally followed the directory. This also holds when n is
                        // 0.
                        xml.FileList.Remove(tag);
                        i--;
                    }
                    catch (Exception e)
                    {
                        // Any enumeration error, such as denied access, is logged. It is then
                        // reported the same way as a missing directory.
                        SystemLogManager.WriteError($"{tag.SourcePath} cannot get files : {e.Message}");
                        errorFile = tag.SourcePath;
                        return null;
                    }
                }
                else
                {
                    // ファイルの場合 ファイルが存在しない場合は終了
                    if (!File.Exists(tag.SourcePath))
                    {
                        errorFile = tag.SourcePath;
                        return null;
                    }
                }
            }
            // Only plain file entries remain, and every one of them was confirmed to exist or was
            // just enumerated from disk.
            return xml.FileList;
        }
        #endregion
    }
}
