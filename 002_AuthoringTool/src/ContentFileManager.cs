using System;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    public class ContentFileManager {

        private Layer _layer;
        public event EventHandler<EventArgs> ContentFilesNumChanged;

        private ContentFileCollection ContentFiles {
            get { return _layer.ContentFiles; }
        }

        /// <summary>
        /// ContentFileManager constructor
        /// </summary>
        /// <param name="layer">The layer to manage content files in</param>
        public ContentFileManager(Layer layer)
        {
            _layer = layer;
        }

        /// <summary>
        /// Returns the content files of the managed layer as enumerable
        /// </summary>
        public IEnumerable<ContentFile> GetAllContentFiles() {
            // Returns a separate list, so callers cannot change the layer's order through it.
            return ContentFiles.Collection.ToList();
        }

        public bool Contains(ContentFile cf) {
            return ContentFiles.Contains(cf);
        }

        public bool AddNewContentFile(ContentFile cf) {
            ContentFiles.Add(cf);
            ThrowContentFilesNumChangedEvent();
            return true;
        }

        public bool RemoveContentFile(ContentFile cf) {
            // Lookup and removal here go by Id.
            if (!ContentFiles.Contains(cf.Id)) {
                return false;
            }
            ContentFiles.Remove(cf.Id);
            ThrowContentFilesNumChangedEvent();
            return true;
        }

        public void RemoveContentFile(long sourceFileId) {
            IEnumerable<ContentFile> cfs = ContentFiles.Collection.Where(cf => cf.SourceFileID == sourceFileId);
            if (cfs != null && cfs.Any()) {
                // Snapshot the matches first, because each removal changes the collection that the
                // lazy query reads. The event fires once for every item removed.
                foreach (ContentFile cf in cfs.ToArray()) {
                    RemoveContentFile(cf);
                }
            }
        }

        /// <summary>
        /// Returns false for an item not in the layer or already last. Reordering keeps the count,
        /// so no event is raised.
        /// </summary>
        public bool SetNext(ContentFile file) {
            ContentFileCollection cfs = ContentFiles;
            if (!cfs.Contains(file)) {
                return false;
            }
            int index = cfs.IndexOf(file);
            if (index == cfs.Count - 1) {
                return false;
            }
            // Moving down swaps with the following item. For example, [A,B,C] with A at 0 becomes
            // [B,C] and then [B,A,C].
            cfs.RemoveAt(index);
            cfs.Insert(index + 1, file);
            return true;
        }

        public bool CanSetNext(ContentFile file) {
            ContentFileCollection cfs = ContentFiles;
            if (!cfs.Contains(file)) {
                return false;
            }
            if (cfs.IndexOf(file) != cfs.Count - 1) {
                return true;
            }
            return false;
        }

        public bool SetPrev(ContentFile file) {
            ContentFileCollection cfs = ContentFiles;
            if (!cfs.Contains(file)) {
                return false;
            }
            int index = cfs.IndexOf(file);
            if (index == 0) {
                return false;
            }
            // Moving up works the same way. B at 1 in [A,B,C] becomes [B,A,C].
            cfs.RemoveAt(index);
            cfs.Insert(index - 1, file);
            return true;
        }

        public bool CanSetPrev(ContentFile file) {
            ContentFileCollection cfs = ContentFiles;
            if (!cfs.Contains(file)) {
                return false;
            }
            if (cfs.IndexOf(file) != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty layer gives 0.
        /// </summary>
        public int GetTotalPlayTime() {
            int ret = 0;
            foreach (ContentFile cf in ContentFiles) {
                ret += cf.PlayTime;
            }
            return ret;
        }

        public bool VideFileIsExists() {
            return ContentFiles.Collection.Where(cf => cf.ContentType == ContentType.Video).Count() > 0;
        }

        private void ThrowContentFilesNumChangedEvent() {
            // With no subscribers the event is null and is skipped.
            if (ContentFilesNumChanged != null) {
                ContentFilesNumChanged(this, new EventArgs());
            }
        }
    }
}
