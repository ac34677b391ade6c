/*
 * Holds the authoring tool's programs and program groups in memory and converts them to and from
 * the ProgramsXml tag model. The private constructor is the only place where tags become objects.
 * Create, Create(byte[]) and ImportAsync all feed it, and GetProgramXml is the reverse path used
 * by SaveAsync and GetProgramEncData. Programs and groups live in auto-incrementing keyed
 * collections and are looked up by Id or by exact name; the add and update methods reject a name
 * that is already in use. A group's membership is a list of program Ids, so removing a program
 * also strips its Id from every group.
 */
using AuthoringTool.Data;
using AuthoringTool.Service;
using Garlatix;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    public class ProgramManager
    {
        /// <summary>
        /// A single pseudo-group shared by all managers and labelled with the localized ShowAll
        /// text. This class never adds it to _groupCollection or writes it to XML.
        /// </summary>
        public static ProgramGroup ShowAllGroup = new ProgramGroup(Resources.ShowAll);

        private ProgramCollection _collection;
        private ProgramGroupCollection _groupCollection;
        /// <summary>
        /// The one instance that GetProgram(long) returns for PassThrough.PassThroughID. It is not
        /// put into _collection, so it is never listed or saved.
        /// </summary>
        private PassThrough _passThrough; // 一定存在

        /// <summary>
        /// Shortcuts to the keyed collections inside the wrappers, used by the name lookups and the
        /// list snapshots.
        /// </summary>
        private KeyedCollection<long, Program> Programs { get { return _collection.Collection; } }
        private KeyedCollection<long, ProgramGroup> ProgramGroups { get { return _groupCollection.Collection; } }

        /// <summary>
        /// xml is null when called from Create(), which leaves both collections empty with their
        /// default NextId.
        /// </summary>
        private ProgramManager(ProgramsXml xml)
        {
            _collection = new ProgramCollection();
            _groupCollection = new ProgramGroupCollection();
            _passThrough = new PassThrough();

            // pg一
            if (xml?.ProgramList?.Count > 0)
            {
                // NextId is the larger of the stored counter and one past the highest stored Id,
                // so a stale counter cannot hand out an Id that is already used. For example,
                // NextProgramId 5 with Ids 3 and 7 gives 8.
                _collection.NextId = Math.Max(xml.NextProgramId, xml.ProgramList.Max(p => p.Id) + 1);
                
                foreach (var pgXml in xml.ProgramList)
                {
                    var newProgram = new Program()
                    {
                        Id = pgXml.Id,
                        Name = pgXml.Name,
                        LastUpdated = pgXml.LastUpdated,
                        Direction = (LayoutDirection)Enum.ToObject(typeof(LayoutDirection), pgXml.DirectionType),
                        Resolution = Define.GetResolutionKey(pgXml.MonitorWidth, pgXml.MonitorHegiht),
                        Type = (ProgramType)Enum.ToObject(typeof(ProgramType), pgXml.Type),
                    };
                    
                    // layer
                    if (pgXml.LayerList?.Count > 0)
                    {
                        // Layer ids continue after the highest loaded one, so layers 0 and 4 make
                        // the next layer 5. Each layer keeps its stored Id through
                        // CreateLayerFromXmlTag.
                        newProgram.Layers.NextId = (pgXml.LayerList.Max(l => l.Id)) + 1;
                        pgXml.LayerList.ForEach(l => newProgram.Layers.Add(CreateLayerFromXmlTag(l)));

                        // A program stored as single-layer but loaded with more than one layer
                        // gets the MultiLayer flag ORed into its type, so that the type matches
                        // its layer count.
                        if (ProgramTypeHelper.IsSingleLayer(newProgram.Type))
                        {
                            if (newProgram.Layers.Count > 1)
                            {
                                newProgram.Type |= ProgramType.MultiLayer;
                            }
                        }
                    }

                    // Audio
                    if (pgXml.AudioLayer != null)
                    {
                        // The audio layer goes through the same converter but is kept apart from
                        // Layers, so it does not count toward the multi-layer check above.
                        newProgram.AudioLayer = CreateLayerFromXmlTag(pgXml.AudioLayer);
                    }

                    // multi display
                    if (ProgramTypeHelper.IsMultiDisplay(newProgram.Type))
                    {
                        // Multi-display programs need MultiInfo in their tag. Its cell size
                        // becomes a resolution key in the same way as the program's monitor size.
                        var info = pgXml.MultiInfo;
                        newProgram.MultiDisplayInfo = new MultiDisplayInfo
                        {
                            Rows = info.Rows,
                            Columns = info.Columns,
                            MonitorDirection = (LayoutDirection)Enum.ToObject(typeof(LayoutDirection), info.DirectionType),
                            MonitorResolution = Define.GetResolutionKey(info.CellWidth, info.CellHeight),
                        };
                    }
                    _collection.Add(newProgram);
                }
            }

            // pg二
            if (xml?.ProgramGroupList?.Count > 0)
            {
                // Groups use the same counter rule as programs. Each group takes the tag's
                // ProgramList of program Ids as its membership list.
                _groupCollection.NextId = Math.Max(xml.NextProgramGroupId, xml.ProgramGroupList.Max(g => g.Id) + 1);

                xml.ProgramGroupList.ForEach(groupXml =>
                {
                    _groupCollection.Add(new ProgramGroup()
                    {
                        Id = groupXml.Id,
                        Name = groupXml.Name,
                        GroupList = groupXml.ProgramList,
                    });
                });
            }
            
        }

        /// <summary>
        /// Returns a manager with no programs or groups.
        /// </summary>
        public static ProgramManager Create()
        {
            return new ProgramManager(null);
        }

        /// <summary>
        /// Returns null rather than an empty manager when the bytes do not deserialize, so callers
        /// can tell unreadable data apart from an empty project.
        /// </summary>
        public static ProgramManager Create(byte[] xmlData)
        {
            var programsXml = XmlHelper.Deserialize<ProgramsXml>(xmlData);
            if (programsXml == null)
            {
                return null;
            }
            return new ProgramManager(programsXml);
        }

        /// <summary>
        /// The result has three states: true when saved, false when serialization or the save
        /// fails, and null on a communication error or any other result code. The tag tree is built
        /// on the calling thread before Task.Run, so the program and group lists are captured
        /// before the background work starts.
        /// </summary>
        public Task<bool?> SaveAsync()
        {
            var meditator = ServiceMediator.Mediator;
            var xmlData = GetProgramXml();
            return Task.Run<bool?>(() =>
            {
                byte[] data;

                if (!XmlHelper.Serialize(xmlData, out data))
                {
                    return false;
                }
                // Blocks the worker thread on .Result until the mediator's save completes. Because
                // this runs inside Task.Run, the caller's thread is not held.
                var result = meditator.SaveProjectAsync(ProjectFileType.ProgramsXml, data).Result;
                switch (result)
                {
                    case ServiceMediator.PipeResultCode.Success:
                        return true;
                    case ServiceMediator.PipeResultCode.Failed:
                        return false;
                    case ServiceMediator.PipeResultCode.CommunicationError:
                        return null;
                    default:
                        return null;
                }
                
            });
        }

        /// <summary>
        /// Returns a new list on each call, so callers can enumerate it while programs are added or
        /// removed. The Program objects themselves are shared, not copied.
        /// </summary>
        public IEnumerable<Program> GetAllPrograms()
        {
            return Programs.ToList();
        }

        /// <summary>
        /// A program whose Name is already taken is rejected, and nothing is added.
        /// </summary>
        public bool AddProgram(Program newProgram)
        {
            if (GetProgram(newProgram.Name) != null)
            {
                return false;
            }
            _collection.Add(newProgram);
            return true;
        }

        /// <summary>
        /// Replaces the program named oldProgramName with newProgram and stamps LastUpdated.
        /// Keeping the old name passes the clash check because GetProgramEx skips matches equal to
        /// the old name. Renaming "B" to an existing "A" returns false.
        /// </summary>
        public bool UpdateProgram(Program newProgram, string oldProgramName)
        {
            if (string.IsNullOrEmpty(oldProgramName) || newProgram == null)
            {
                return false;
            }

            if (GetProgramEx(newProgram.Name, oldProgramName) != null)
            {
                return false;
            }

            var oldProgram = GetProgram(oldProgramName);
            if (oldProgram == null)
            {
                return false;
            }

            // Removing and then inserting at the saved index keeps the program's place in the
            // order used by GetAllPrograms and the XML.
            int index = _collection.IndexOf(oldProgram);
            _collection.Remove(oldProgram);

            newProgram.LastUpdated = DateTime.Now;
            _collection.Insert(index, newProgram);
            
            return true;
        }
        
        /// <summary>
        /// Removes the program by name and drops its Id from every group's GroupList, so no group
        /// keeps the Id of a deleted program. Schedules are not touched here.
        /// </summary>
        public bool RemoveProgram(string name)
        {
            var remove = GetProgram(name);
            if (remove == null)
            {
                return false;
            }
            _collection.Remove(remove);
            
            foreach(var group in _groupCollection)
            {
                if (group.GroupList.Contains(remove.Id))
                {
                    group.GroupList.Remove(remove.Id);
                }
            }
            return true;
        }

        /// <summary>
        /// Uses an exact, case-sensitive, culture-aware string.Compare and returns null when
        /// nothing matches.
        /// </summary>
        public Program GetProgram(string name)
        {
            return Programs.FirstOrDefault(sf => string.Compare(sf.Name, name) == 0);
        }

        /// <summary>
        /// Returns a fresh PassThrough on each call, unlike GetProgram(long), which returns the
        /// shared _passThrough.
        /// </summary>
        public Program GetPassThroughProgram()
        {
            return new PassThrough();
        }

        /// <summary>
        /// The pass-through Id is checked first because that program is not stored in _collection.
        /// </summary>
        public Program GetProgram(long id)
        {
            if (id == PassThrough.PassThroughID)
            {
                return _passThrough;
            }
            return _collection.TryGet(id);
        }

        /// <summary>
        /// Finds a program called name unless that name equals exName, so the result is always null
        /// when name == exName. The update methods rely on this to let an item keep its old name.
        /// </summary>
        public Program GetProgramEx(string name, string exName)
        {
            return Programs.FirstOrDefault(p => string.Compare(p.Name, name) == 0 && string.Compare(p.Name, exName) != 0);
        }
        
        /// <summary>
        /// Returns every program whose CheckUsingSourceFile reports that it uses sf, or an empty
        /// array when none do.
        /// </summary>
        public Program[] GetParent(SourceFile sf)
        {
            var query = Programs.Where(pg => pg.CheckUsingSourceFile(sf));
            return query?.ToArray();
        }

        /// <summary>
        /// Builds the serializable tag tree from the current collections and is the reverse of the
        /// constructor.
        /// </summary>
        public ProgramsXml GetProgramXml()
        {
            var programsXml = new ProgramsXml();

            programsXml.NextProgramId = _collection.NextId;
            programsXml.ProgramList = _collection.Collection.Select(program => 
            {
                // Resolution is a key into Define.ResolutionList. The tag stores the resolved
                // pixel size, which the constructor turns back into a key with
                // Define.GetResolutionKey.
                LayoutResolution res = Define.ResolutionList[program.Resolution];
                var newxmlProgram = new ProgramTag()
                {
                    Id = program.Id,
                    Name = program.Name,
                    Type = (int) program.Type,
                    MonitorWidth = (decimal) res.Size.Width,
                    MonitorHegiht = (decimal) res.Size.Height,
                    DirectionType = (int) program.Direction,
                    LastUpdated = program.LastUpdated,
                    LayerList = program.Layers.Collection.Select(layer => CreateXmlLayer(layer)).ToList(),
                    AudioLayer = program.AudioLayer != null ? CreateXmlLayer(program.AudioLayer) : null
                };

                // 多屏顯示時
                if (ProgramTypeHelper.IsMultiDisplay(program.Type))
                {
                    // MultiInfo is written only for multi-display types, matching the constructor,
                    // which reads it only for those types.
                    var cellresolution = Define.GetResolution(program.MultiDisplayInfo.MonitorResolution);
                    var multiDisplayInfo = new MultiDisplayInfoTag()
                    {
                        Rows = program.MultiDisplayInfo.Rows,
                        Columns = program.MultiDisplayInfo.Columns,
                        DirectionType = (int)program.MultiDisplayInfo.MonitorDirection,
                        CellWidth = (decimal)cellresolution.Width,
                        CellHeight = (decimal)cellresolution.Height,
                    };
                    newxmlProgram.MultiInfo = multiDisplayInfo;
                }

                return newxmlProgram;
            }).ToList();

            programsXml.NextProgramGroupId = _groupCollection.NextId;
            // Membership is written as the same Id list, so Ids that RemoveProgram dropped do not
            // come back after a reload.
            programsXml.ProgramGroupList = _groupCollection.Collection.Select(group => new ProgramGroupTag()
            {
                    Id = group.Id,
                    Name = group.Name,
                    ProgramList = group.GroupList
            }).ToList();

            return programsXml;
        }

        /// <summary>
        /// Serializes the current tags and runs the bytes through the helper's Encrypt step.
        /// Returns null if serialization fails. ImportAsync reads this format back.
        /// </summary>
        public byte[] GetProgramEncData()
        {
            byte[] programsData = null;
            byte[] data;
            if (XmlHelper.Serialize(GetProgramXml(), out data))
            {
                programsData = ByteArrayObfuscationHelper.Encrypt(data);
            }            
            return programsData;
        }

        /// <summary>
        /// Reads the whole file into memory, runs it through Decrypt and deserializes the result.
        /// The task completes with null when the XML does not deserialize; file errors come back as
        /// a faulted task.
        /// </summary>
        public static Task<ProgramManager> ImportAsync(string path)
        {
            return Task.Run(() =>
            {
                // 讀檔
                byte[] decData = null;
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    decData = new byte[stream.Length];
                    stream.Read(decData, 0, decData.Length);
                    stream.Close();
                }

                // 解密
                var xmlData = ByteArrayObfuscationHelper.Decrypt(decData);
                var xml = XmlHelper.Deserialize<ProgramsXml>(xmlData);
                if (xml != null)
                {
                    return new ProgramManager(xml);
                }
                return null;
            });
        }
        
        /// <summary>
        /// Keeps content file names in step with a renamed source file. Every content file in any
        /// program's Layers whose SourceFileID equals sourcefile.Id takes the new name. SaveAsync
        /// starts only if at least one file matched, and its task is not awaited.
        /// </summary>
        public void UpdateContentFile(SourceFile sourcefile)
        {
            bool isModify = false;
            foreach (var file in _collection.Collection.SelectMany(pg => 
                pg.Layers.Collection.SelectMany(layer => 
                    layer.ContentFiles.Collection.Where(cf => cf.SourceFileID == sourcefile.Id))))
            {
                file.Name = sourcefile.Name;
                isModify = true;
            }

            if (isModify)
            {
                SaveAsync();
            }

        }

        #region program group
        /// <summary>
        /// Returns a snapshot list, in the same way as GetAllPrograms.
        /// </summary>
        public IEnumerable<ProgramGroup> GetAllProgramGroups()
        {
            return ProgramGroups.ToList();
        }

        /// <summary>
        /// Returns false, and adds nothing, when a group with this name already exists.
        /// </summary>
        public bool AddProgramGroup(string groupName)
        {
            // 新建group
            if (GetProgramGroup(groupName) != null)
            {
                return false;
            }
            _groupCollection.Add(new ProgramGroup(groupName));
            return true;
        }

        /// <summary>
        /// Applies the same replace-in-place and name-clash rules as UpdateProgram, but to groups.
        /// </summary>
        public bool UpdateProgramGroup(ProgramGroup newProgramGroup, string oldProgramGroupName)
        {
            if (string.IsNullOrEmpty(oldProgramGroupName) || newProgramGroup == null)
            {
                return false;
            }

            if (GetProgramGroupEx(newProgramGroup.Name, oldProgramGroupName) != null)
            {
                return false;
            }

            var oldPG = GetProgramGroup(oldProgramGroupName);
            if (oldPG == null)
            {
                return false;
            }

            int index = _groupCollection.IndexOf(oldPG);
            _groupCollection.Remove(oldPG);

            newProgramGroup.LastUpdated = DateTime.Now;
            _groupCollection.Insert(index, newProgramGroup);

            return true;
        }

        /// <summary>
        /// Removes only the group; the programs it listed stay in the manager.
        /// </summary>
        public bool RemoveProgramGroup(string name)
        {
            var removePG = GetProgramGroup(name);
            if (removePG == null)
            {
                return false;
            }
            _groupCollection.Remove(removePG);
            return true;
        }

        public ProgramGroup GetProgramGroup(string name)
        {
            return ProgramGroups.FirstOrDefault(sf => string.Compare(sf.Name, name) == 0);
        }

        public ProgramGroup GetProgramGroupEx(string name, string exName)
        {
            return ProgramGroups.FirstOrDefault(p => string.Compare(p.Name, name) == 0 && string.Compare(p.Name, exName) != 0);
        }
        #endregion

        /// <summary>
        /// Converts a layer tag, keeping its stored Id and mapping ScaleType to ContentScalling
        /// through Enum.ToObject. It is used for both ordinary and audio layers.
        /// </summary>
        internal static Layer CreateLayerFromXmlTag(LayerTag layerXml)
        {
            var layer = new Layer()
            {
                Id = layerXml.Id,
                PosX = layerXml.PosX,
                PosY = layerXml.PosY,
                Width = layerXml.Width,
                Height = layerXml.Height,
                Scalling = (ContentScalling)Enum.ToObject(typeof(ContentScalling), layerXml.ScaleType)
            };

            // content
            if (layerXml.ContentList?.Count > 0)
            {
                // Content ids continue after the highest loaded one, so contents 2 and 9 make the
                // next one 10.
                layer.ContentFiles.NextId = layerXml.ContentList.Max(c => c.Id) + 1;
                layerXml.ContentList.ForEach(contentXml => 
                {
                    layer.ContentFiles.Add(new ContentFile()
                    {
                        Id = contentXml.Id,
                        Name = contentXml.Name,
                        SourceFileID = contentXml.SourceId,
                        ContentType = (ContentType)Enum.ToObject(typeof(ContentType), contentXml.ContentType),
                        PlayTime = contentXml.PlayTime,
                    });
                });
            }
            return layer;
        }

        private void CreateProgramGroupFromXmlTag(ProgramGroupTag groupXml)
        {
            _groupCollection.Add(new ProgramGroup()
            {
                Id = groupXml.Id,
                Name = groupXml.Name,
                GroupList = groupXml.ProgramList,
            });
        }

        /// <summary>
        /// Reverses CreateLayerFromXmlTag: enum values are stored as ints, and each content file
        /// keeps its Id and SourceFileID.
        /// </summary>
        internal static LayerTag CreateXmlLayer(Layer layer)
        {
            return new LayerTag()
            {
                Id = layer.Id,
                PosX = layer.PosX,
                PosY = layer.PosY,
                Width = layer.Width,
                Height = layer.Height,
                ScaleType = (int)layer.Scalling,
                ContentList = layer.ContentFiles.Collection.Select(
                content => new ContentTag()
                {
                    Id = content.Id,
                    Name = content.Name,
                    SourceId = content.SourceFileID,
                    ContentType = (int)content.ContentType,
                    PlayTime = content.PlayTime
                }).ToList(),
            };
        }
    }

}
