/*
 * Drives the program window's view models directly, with no window shown. The tests cover adding,
 * moving and removing layers against the layer limit, which source files each layer offers,
 * content order and play time through the layer and image models, the preview script written for a
 * program, and the window's filtered program and source lists. Once a ProgramModel is assigned to
 * a window, edits made through the model set the window's IsUpdated, but selecting a layer does
 * not.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AuthoringTool;
using Xunit;

namespace Garlatix.Tests
{
    /// <summary>
    /// The program window's models (nothing is started): layers and their overlap, the files a
    /// layer accepts, contents in a layer, and the window's program and source-file lists.
    /// </summary>
    public class ToolProgramEditTests
    {
        /// <summary>
        /// Builds a source named and pathed "f" plus its id, with a 10-second play time, so a
        /// content's file name and length are known.
        /// </summary>
        private static SourceFile File(long id, ContentType type, SourceFileStatus status = SourceFileStatus.None)
        {
            return new SourceFile { Id = id, Name = "f" + id, FilePath = "f" + id, ContentType = type, PlayTime = 10, Status = status };
        }

        [Fact]
        public void LayersAreAddedUpToEightAndOverlapIsAnEditThatBlocksTheProgram()
        {
            var window = new ProgramWindowModel();
            var model = new ProgramModel(new Program("p") { Type = ProgramType.MultiLayer });
            // From here on, edits made through the model mark the window as updated.
            window.ProgramModel = model;

            // New layers start in the same place, so the second one overlaps the first.
            var first = model.AddLayer();
            var second = model.AddLayer();
            Assert.True(window.IsUpdated);
            Assert.True(model.OverlapLayerExist);

            // Moving the second layer right by exactly the first one's width leaves their edges
            // touching, and that no longer counts as overlap.
            second.PosX = first.Width;
            Assert.False(model.OverlapLayerExist);
            Assert.False(first.IsOverlap);

            // Two layers exist already, so this fills the program up to LAYER_MAX; one more add
            // returns null.
            for (int i = 2; i < LayerManager.LAYER_MAX; i++)
            {
                Assert.NotNull(model.AddLayer());
            }
            Assert.Null(model.AddLayer());

            // Removing a layer shortens both the model's list and the program's own layers.
            Assert.True(model.RemoveLayer(first.Id));
            Assert.Equal(LayerManager.LAYER_MAX - 1, model.GetLayerModels().Count);
            Assert.Equal(LayerManager.LAYER_MAX - 1, model.Program.Layers.Count);
        }

        [Fact]
        public void SelectingALayerIsNoEdit()
        {
            var window = new ProgramWindowModel();
            var program = new Program("p");
            program.InitializeSingleLayer();
            var model = new ProgramModel(program);
            window.ProgramModel = model;

            // Selecting layer 1 is not an edit; selecting -1 clears the selection.
            model.ChangeSelectionLayer(1);
            Assert.Same(model.GetLayerModel(1), model.GetSelectedLayer());
            Assert.False(window.IsUpdated);
            model.ChangeSelectionLayer(-1);
            Assert.Null(model.GetSelectedLayer());
        }

        [Fact]
        public void LayersAcceptAudioOnTheAudioLayerAndSplitContentsOnlyOnTheirWall()
        {
            var single = new Program("s");
            single.InitializeSingleLayer();
            var singleModel = new ProgramModel(single);
            var files = new[]
            {
                File(1, ContentType.Video), File(2, ContentType.Audio), File(3, ContentType.MultiVideo),
                File(4, ContentType.Picture, SourceFileStatus.NotFound),
            };
            files[2].CroppedInfo = new CroppedContent { Rows = 2, Columns = 2, MonitorResolution = ResolutionKey.FullHD, MonitorDirection = LayoutDirection.Horizontal };

            // Layer 1 of a single-layer program offers only the video: the audio, the split video
            // and the picture whose file is NotFound are all left out.
            Assert.Equal(new long[] { 1 }, singleModel.GetAvailableFiles(1, files).Select(f => f.Id));
            // The audio layer offers only the audio file.
            Assert.Equal(new long[] { 2 }, singleModel.GetAvailableFiles(LayerManager.AUDIOLAYER_ID, files).Select(f => f.Id));
            // Layer 7 does not exist in this program, so nothing is offered.
            Assert.Empty(singleModel.GetAvailableFiles(7, files));

            var wall = new MultiDisplayInfo(2, 2) { MonitorResolution = ResolutionKey.FullHD, MonitorDirection = LayoutDirection.Horizontal };
            var multi = new ProgramModel(new Program("m", wall));
            // The wall offers the split video whose cropped rows, columns, resolution and
            // direction match its own.
            Assert.Equal(new long[] { 3 }, multi.GetAvailableFiles(1, files).Select(f => f.Id));
            // The model sees this change to the same wall object, and the crop no longer matches.
            wall.MonitorDirection = LayoutDirection.Vertical;
            Assert.Empty(multi.GetAvailableFiles(1, files));
        }

        [Fact]
        public void ContentsAreAddedMovedTimedAndRemovedThroughTheLayerModel()
        {
            var program = new Program("p");
            program.InitializeSingleLayer();
            var model = new ProgramModel(program);
            var names = new List<string>();
            // Records each property name the model raises.
            model.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            var statuses = new AddContentStatusCollection();

            // Adds a picture and a video to layer 1; statuses is passed by ref.
            model.AddContents(1, new[] { File(1, ContentType.Picture), File(2, ContentType.Video) }, ref statuses);
            var layer = model.GetLayerModel(1);
            Assert.Contains(LayerModel.ContentNumProperty, names);
            Assert.Same(layer, model.GetVideoUsingLayer());
            // Two 10-second contents add up to 20 seconds.
            Assert.Equal(20, (int)model.PlayTime.TotalSeconds);

            var second = layer.ContentFileModelList[1];
            // Moves the second content ahead of the first, both in the program's collection and in
            // the model list.
            layer.SetPrev(second.Id);
            Assert.Equal(new long[] { 2, 1 }, program.Layers[1L].ContentFiles.Collection.Select(cf => cf.SourceFileID));
            Assert.Same(second, layer.ContentFileModelList[0]);

            var image = new ContentsFileImageModel(second, 6);
            // A canvas height of 6 × 25 + 3 = 153 sets a play time of 25, so the leftover 3 is
            // dropped rather than rounded up.
            image.CanvasHeight = 6 * 25 + 3;
            Assert.Equal(25, program.Layers[1L].ContentFiles.Collection.First().PlayTime);
            Assert.Contains(LayerModel.ContentPlayTimeProperty, names);

            // Removing source 2 removes its content, and no layer uses a video any longer.
            model.AfterSourceFileRemoved(2);
            Assert.Equal(new long[] { 1 }, layer.ContentFileModelList.Select(cf => cf.ContentFile.SourceFileID));
            Assert.Null(model.GetVideoUsingLayer());
        }

        [Fact]
        public void PreviewScriptNamesEachLayerByItsIdQuotesFileNamesAndWrapsToTheFirstFile()
        {
            // Id 3 names the script 0003.js.
            var program = new Program("p") { Id = 3 };
            program.InitializeSingleLayer();
            var layer = program.GetLayerManager().GetAllLayers().First();
            var clip = File(1, ContentType.Video);
            clip.Name = "my clip-1.mp4";
            layer.GetContentFileManager().AddNewContentFile(new ContentFile(clip));
            var dir = Path.Combine(Path.GetTempPath(), "garlatix-preview-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                Assert.Equal(HtmlManager.HtmlFileError.Complete, new HtmlManager().Create(dir, new List<Program> { program }));

                var script = System.IO.File.ReadAllLines(Path.Combine(dir, "0003.js"));
                // Each layer gets an object named after its id that maps the quoted file name,
                // spaces and dash included, to its play time, followed by a trailing comma.
                Assert.Contains($"Program{layer.Id} = {{\"my clip-1.mp4\":10,}};", script);
                // Once the files run out, the script goes back to the first key and resets the
                // index to 0.
                var wrap = System.Array.IndexOf(script, "nextPlayFile = firstKey;");
                Assert.Equal("nextPlayNum = 0;", script[wrap + 1]);
            }
            finally
            {
                // The preview folder is removed even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void WindowListsTheSelectedGroupsProgramsAndFiltersSourceFilesByType()
        {
            var window = new ProgramWindowModel();
            var a = new Program("a") { Id = 1 };
            var b = new Program("b") { Id = 2 };
            var group = new ProgramGroup("g");
            // The group lists program ids, here only program b.
            group.GroupList.Add(2);
            window.ProgramListBase = new List<Program> { a, b };
            Assert.Equal(2, window.ProgramList.Count);
            // Selecting the group narrows ProgramList to its members.
            window.SelectedProgramGroup = group;
            Assert.Equal(new[] { b }, window.ProgramList);
            // The index refers to the filtered list, so 0 selects b.
            window.ProgramSelectedIndex = 0;
            Assert.Same(b, window.SelectedProgram);

            window.BaseSourceFiles = new[] { File(1, ContentType.Html), File(2, ContentType.Url), File(3, ContentType.Picture) }
                .Select(f => new SourceFileModel(f)).ToList();
            // With the Html filter selected, both the Html and the Url sources are listed, and the
            // picture is not.
            window.SourceFileFilterIndex = window.SourceFileFilters.FindIndex(pair => pair.Key == ContentType.Html);
            Assert.Equal(new long[] { 1, 2 }, window.SourceFiles.Select(f => f.SourceFile.Id));
        }
    }
}
