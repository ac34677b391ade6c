using Garlatix;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// A layer of the program being edited: position and size, scaling, selection and its
    /// contents, kept in the wrapped Layer. Changes to the contents are announced under the
    /// Content*Property names, which ProgramModel passes on.
    /// </summary>
    public class LayerModel : ViewModel
    {
        /// <summary>Contents were added or removed.</summary>
        public const string ContentNumProperty = "ContentNum";

        /// <summary>The contents changed order.</summary>
        public const string ContentOrderProperty = "ContentOrder";

        /// <summary>The play time of a content changed.</summary>
        public const string ContentPlayTimeProperty = "ContentPlayTime";

        private bool _isSelected;
        private bool _isOverlap;

        public Layer Layer { get; private set; }

        public long Id => Layer.Id;

        public decimal PosX
        {
            get { return Layer.PosX; }
            set { if (Layer.PosX != value) { Layer.PosX = value; OnPropertyChanged(); } }
        }

        public decimal PosY
        {
            get { return Layer.PosY; }
            set { if (Layer.PosY != value) { Layer.PosY = value; OnPropertyChanged(); } }
        }

        public decimal Width
        {
            get { return Layer.Width; }
            set { if (Layer.Width != value) { Layer.Width = value; OnPropertyChanged(); } }
        }

        public decimal Height
        {
            get { return Layer.Height; }
            set { if (Layer.Height != value) { Layer.Height = value; OnPropertyChanged(); } }
        }

        public ContentScalling Scalling
        {
            get { return Layer.Scalling; }
            set { if (Layer.Scalling != value) { Layer.Scalling = value; OnPropertyChanged(); } }
        }

        /// <summary>The position of Scalling in Define.ScallingTextDic, for the scaling combo.</summary>
        public int ScallingIndex
        {
            get { return Define.ScallingTextDic.Keys.ToList().IndexOf(Scalling); }
            set
            {
                if (value >= 0 && value < Define.ScallingTextDic.Count)
                {
                    Scalling = Define.ScallingTextDic.Keys.ElementAt(value);
                    OnPropertyChanged();
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        /// <summary>The layer overlaps another layer of the program (set by ProgramModel).</summary>
        public bool IsOverlap
        {
            get { return _isOverlap; }
            set { SetValue(ref _isOverlap, value); }
        }

        /// <summary>The contents in play order.</summary>
        public List<ContentFileModel> ContentFileModelList { get; private set; }

        public LayerModel(Layer layer)
        {
            Layer = layer;
            ContentFileModelList = new List<ContentFileModel>();
            foreach (var cf in layer.GetContentFileManager().GetAllContentFiles())
            {
                ContentFileModelList.Add(CreateContentFileModel(cf));
            }
        }

        public ContentFileModel[] GetSelectedContents()
        {
            return ContentFileModelList.Where(cf => cf.IsSelected).ToArray();
        }

        /// <summary>Selects the content with the id alone; -1 clears the selection.</summary>
        public void ContentSelectionChange(long contentId)
        {
            foreach (var cf in ContentFileModelList)
            {
                cf.IsSelected = cf.Id == contentId;
            }
        }

        /// <summary>
        /// Adds the files at the end of the layer. A telop plays at least one lap across the
        /// layer's width.
        /// </summary>
        public void AddContents(IEnumerable<SourceFile> files)
        {
            var manager = Layer.GetContentFileManager();
            foreach (var file in files)
            {
                var cf = new ContentFile(file);
                if (file.ContentType == ContentType.Telop)
                {
                    var telop = Telop.LoadFromFile(file.FilePath);
                    if (telop != null)
                    {
                        cf.PlayTime = Telop.GetTelopDefaultPlayTime(telop, (double)Width);
                    }
                }
                manager.AddNewContentFile(cf);
                ContentFileModelList.Add(CreateContentFileModel(cf));
            }
            OnPropertyChanged(ContentNumProperty);
        }

        public void RemoveContents(ContentFileModel[] contents)
        {
            var manager = Layer.GetContentFileManager();
            foreach (var model in contents)
            {
                if (manager.RemoveContentFile(model.ContentFile))
                {
                    model.PropertyChanged -= ContentFileModel_PropertyChanged;
                    ContentFileModelList.Remove(model);
                }
            }
            OnPropertyChanged(ContentNumProperty);
        }

        /// <summary>Removes the contents made from the source file.</summary>
        public void RemoveSourceFile(long sourceFileId)
        {
            var removed = ContentFileModelList.Where(cf => cf.ContentFile.SourceFileID == sourceFileId).ToArray();
            if (removed.Length > 0)
            {
                RemoveContents(removed);
            }
        }

        /// <summary>Moves the content one place later.</summary>
        public void SetNext(long id)
        {
            Move(id, true);
        }

        /// <summary>Moves the content one place earlier.</summary>
        public void SetPrev(long id)
        {
            Move(id, false);
        }

        private void Move(long id, bool next)
        {
            var model = ContentFileModelList.FirstOrDefault(cf => cf.Id == id);
            if (model == null)
            {
                return;
            }
            var manager = Layer.GetContentFileManager();
            if (next ? manager.SetNext(model.ContentFile) : manager.SetPrev(model.ContentFile))
            {
                var index = ContentFileModelList.IndexOf(model);
                ContentFileModelList.RemoveAt(index);
                ContentFileModelList.Insert(next ? index + 1 : index - 1, model);
                OnPropertyChanged(ContentOrderProperty);
            }
        }

        private ContentFileModel CreateContentFileModel(ContentFile cf)
        {
            var model = new ContentFileModel(cf);
            model.PropertyChanged += ContentFileModel_PropertyChanged;
            return model;
        }

        private void ContentFileModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ContentFileModel.PlayTime))
            {
                OnPropertyChanged(ContentPlayTimeProperty);
            }
        }
    }
}
