using Garlatix;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// The editable view of a Program (an edit copy made by the program window): its layers as
    /// LayerModels, the layer selection, resolution and direction. Changes of a layer are passed
    /// on as PropertyChanged under the layer's name for them, so listeners of the program see the
    /// changes of every layer.
    /// </summary>
    public class ProgramModel : ViewModel
    {
        /// <summary>A layer's position, size or scaling changed.</summary>
        public const string LayerProperty = "Layer";

        /// <summary>A layer was added or removed.</summary>
        public const string LayersProperty = "Layers";

        /// <summary>Another layer was selected.</summary>
        public const string LayerSelectionProperty = "LayerSelection";

        private readonly List<LayerModel> _layers = new List<LayerModel>();
        private readonly LayerModel _audioLayer;

        public Program Program { get; private set; }

        public long Id => Program.Id;

        public string Name
        {
            get { return Program.Name; }
            set { if (Program.Name != value) { Program.Name = value; OnPropertyChanged(); } }
        }

        public ResolutionKey Resolution
        {
            get { return Program.Resolution; }
            set { if (Program.Resolution != value) { Program.Resolution = value; OnPropertyChanged(); } }
        }

        public LayoutDirection Direction
        {
            get { return Program.Direction; }
            set { if (Program.Direction != value) { Program.Direction = value; OnPropertyChanged(); } }
        }

        public TimeSpan PlayTime => Program.MaxPlayTime;

        /// <summary>Some visual layers overlap; such a program cannot be saved or previewed.</summary>
        public bool OverlapLayerExist => _layers.Any(layer => layer.IsOverlap);

        public ProgramModel(Program program)
        {
            Program = program;
            foreach (var layer in program.GetLayerManager().GetAllLayers())
            {
                _layers.Add(Subscribe(new LayerModel(layer)));
            }
            _audioLayer = Subscribe(new LayerModel(program.AudioLayer));
            UpdateOverlap();
        }

        public LayerModel GetLayerModel(long layerId)
        {
            return layerId == _audioLayer.Id ? _audioLayer : _layers.FirstOrDefault(layer => layer.Id == layerId);
        }

        /// <summary>The visual layers (the audio layer is GetAudioLayer).</summary>
        public List<LayerModel> GetLayerModels()
        {
            return _layers.ToList();
        }

        public LayerModel GetAudioLayer()
        {
            return _audioLayer;
        }

        public LayerModel GetSelectedLayer()
        {
            return _layers.FirstOrDefault(layer => layer.IsSelected) ?? (_audioLayer.IsSelected ? _audioLayer : null);
        }

        /// <summary>Selects the layer with the id alone; -1 clears the selection.</summary>
        public void ChangeSelectionLayer(long layerId)
        {
            foreach (var layer in _layers.Concat(new[] { _audioLayer }))
            {
                layer.IsSelected = layer.Id == layerId;
            }
        }

        /// <summary>Adds a visual layer (at most LayerManager.LAYER_MAX); null when all are taken.</summary>
        public LayerModel AddLayer()
        {
            var manager = Program.GetLayerManager();
            var id = manager.AddNewLayer();
            if (id <= 0)
            {
                return null;
            }
            var model = Subscribe(new LayerModel(manager.GetLayer(id)));
            _layers.Add(model);
            UpdateOverlap();
            OnPropertyChanged(LayersProperty);
            return model;
        }

        public bool RemoveLayer(long layerId)
        {
            var model = _layers.FirstOrDefault(layer => layer.Id == layerId);
            if (model == null || !Program.GetLayerManager().RemoveLayer(layerId))
            {
                return false;
            }
            model.PropertyChanged -= LayerModel_PropertyChanged;
            _layers.Remove(model);
            UpdateOverlap();
            OnPropertyChanged(LayersProperty);
            return true;
        }

        /// <summary>
        /// Adds the files to the end of the layer. The caller has already left out the files that
        /// break a layer rule and collected their errors.
        /// </summary>
        public void AddContents(long layerId, SourceFile[] files, ref AddContentStatusCollection statusCollection)
        {
            var layer = GetLayerModel(layerId);
            if (layer == null || files == null || files.Length == 0)
            {
                return;
            }
            layer.AddContents(files);
        }

        /// <summary>The visual layer that holds a video, or null.</summary>
        public LayerModel GetVideoUsingLayer()
        {
            return _layers.FirstOrDefault(layer => layer.ContentFileModelList.Any(cf => cf.ContentType == ContentType.Video));
        }

        /// <summary>The visual layers that hold a web content (HTML or URL).</summary>
        public LayerModel[] GetHtmlUsingLayer()
        {
            return _layers.Where(layer => layer.ContentFileModelList.Any(cf => cf.ContentType == ContentType.Html || cf.ContentType == ContentType.Url)).ToArray();
        }

        public bool CheckUsingSourceFile(SourceFile sourceFile)
        {
            return Program.CheckUsingSourceFile(sourceFile);
        }

        /// <summary>Some content of the program is 4K.</summary>
        public bool CheckUsingFourkContent()
        {
            var manager = ProjectManager.GetSourceFileManager();
            return _layers.Concat(new[] { _audioLayer })
                .SelectMany(layer => layer.ContentFileModelList)
                .Select(cf => manager?.GetSourceFile(cf.ContentFile.SourceFileID))
                .Any(sf => sf != null && SourceFileHelper.IsFourkContent(sf));
        }

        /// <summary>
        /// The files the layer accepts: checked files only; audio on the audio layer alone; on a
        /// visual layer of a multi-display program only split contents made for its wall, and on
        /// other programs no split contents.
        /// </summary>
        public SourceFile[] GetAvailableFiles(long layerId, IEnumerable<SourceFile> files)
        {
            if (files == null || GetLayerModel(layerId) == null)
            {
                return new SourceFile[0];
            }
            var info = Program.MultiDisplayInfo;
            bool isMultiDisplay = ProgramTypeHelper.IsMultiDisplay(Program.Type) && info != null;
            return files.Where(file =>
            {
                if (file.Status != SourceFileStatus.None || file.ContentType == ContentType.Unknown)
                {
                    return false;
                }
                if (layerId == _audioLayer.Id || file.ContentType == ContentType.Audio)
                {
                    return layerId == _audioLayer.Id && file.ContentType == ContentType.Audio;
                }
                bool isSplit = file.ContentType == ContentType.MultiPicture || file.ContentType == ContentType.MultiVideo;
                if (!isMultiDisplay)
                {
                    return !isSplit;
                }
                var cropped = file.CroppedInfo;
                return isSplit && cropped != null
                    && cropped.Rows == info.Rows && cropped.Columns == info.Columns
                    && cropped.MonitorResolution == info.MonitorResolution && cropped.MonitorDirection == info.MonitorDirection;
            }).ToArray();
        }

        /// <summary>Shows the new name of a renamed source file in its contents.</summary>
        public void ReloadContenFileName(SourceFile sourceFile)
        {
            foreach (var cf in _layers.Concat(new[] { _audioLayer }).SelectMany(layer => layer.ContentFileModelList))
            {
                if (cf.ContentFile.SourceFileID == sourceFile.Id)
                {
                    cf.NameUpdated(sourceFile.Name);
                }
            }
        }

        public void AfterSourceFileRemoved(long sourceFileId)
        {
            foreach (var layer in _layers.Concat(new[] { _audioLayer }).ToList())
            {
                layer.RemoveSourceFile(sourceFileId);
            }
        }

        private LayerModel Subscribe(LayerModel model)
        {
            model.PropertyChanged += LayerModel_PropertyChanged;
            return model;
        }

        /// <summary>
        /// Two visual layers overlap when their rectangles share an area; layers that only touch
        /// along an edge do not.
        /// </summary>
        private void UpdateOverlap()
        {
            foreach (var layer in _layers)
            {
                layer.IsOverlap = _layers.Any(other => other != layer
                    && layer.PosX < other.PosX + other.Width && other.PosX < layer.PosX + layer.Width
                    && layer.PosY < other.PosY + other.Height && other.PosY < layer.PosY + layer.Height);
            }
        }

        private void LayerModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LayerModel.IsSelected):
                    OnPropertyChanged(LayerSelectionProperty);
                    break;
                case nameof(LayerModel.PosX):
                case nameof(LayerModel.PosY):
                case nameof(LayerModel.Width):
                case nameof(LayerModel.Height):
                    UpdateOverlap();
                    OnPropertyChanged(LayerProperty);
                    break;
                case nameof(LayerModel.Scalling):
                    OnPropertyChanged(LayerProperty);
                    break;
                case LayerModel.ContentNumProperty:
                case LayerModel.ContentOrderProperty:
                case LayerModel.ContentPlayTimeProperty:
                    OnPropertyChanged(e.PropertyName);
                    OnPropertyChanged(nameof(PlayTime));
                    break;
            }
        }
    }
}
