/*
 * Loads two parameter files, FlowMap.pp and GrayMap.pp from the MapSetting folder under a
 * configured user folder, into separate ImagePPMsgImp objects at construction, and answers lookups
 * from a cache that merges both files' sections by name. CreateCache must run before any lookup
 * finds anything. Because the gray map is parsed second, its value wins when both files define the
 * same section and parameter. Writes update the chosen file's block lists and the cache together,
 * ClearSection rebuilds the whole cache, and SaveFile writes one file back. The Update methods
 * ignore their arguments.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Alsaren.ImagePPs.Process;
using Alsaren.Infrastructure;
using Alsaren.Infrastructure.Times;

namespace Alsaren.ImagePPs
{
    public class UserResourceMsgImpl : IResourceMsg
    {
        /// <summary>
        /// The leading slash joins it to the configured folder, so a folder without a trailing
        /// separator still works.
        /// </summary>
        private const string RootFolderName = "/MapSetting/";
        private const string FlowMapName = "FlowMap.pp";
        private const string GrayMapName = "GrayMap.pp";

        /// <summary>
        /// Each holds one file's sections as lists of parameter blocks; this in-memory data is what
        /// SaveFile writes.
        /// </summary>
        private readonly ImagePPMsgImp _flowMapMsgImp = new ImagePPMsgImp();
        private readonly ImagePPMsgImp _grayMapMsgImp = new ImagePPMsgImp();
        /// <summary>
        /// Keyed by section name as stored in the files, merging both files; it is cleared and
        /// rebuilt by CreateCache.
        /// </summary>
        private Dictionary<string, CachedSection> _cache = new Dictionary<string, CachedSection>();

        protected string ResourceRootDir
        {
            get
            {
                // Read on every access, so the path follows the current setting; with the default
                // it yields "d:/AlsarenUserDefined/MapSetting/", and adding FlowMapName gives
                // "d:/AlsarenUserDefined/MapSetting/FlowMap.pp".
                var folderPath = ResourceManager.GetValue("PathManager", "UserdefinedFolder", "d:/AlsarenUserDefined");
                folderPath += RootFolderName;
                return folderPath;
            }
        }

        /// <summary>
        /// Keeps the block a value came from, so a write can update that block as well as the
        /// cached string.
        /// </summary>
        class CachedBlobValue
        {
            public string Value { get; set; }
            public ParamBlock BlockRef { get; }
            public CachedBlobValue(string value, ParamBlock block)
            {
                Value = value;
                BlockRef = block;
            }
        }

        /// <summary>
        /// The cached values of one section name, from either file; writes go to the file's block
        /// map, which is what gets saved.
        /// </summary>
        class CachedSection
        {
            /// <summary>
            /// Parameter name to cached value; a later assignment for the same name replaces the
            /// earlier one.
            /// </summary>
            private readonly Dictionary<string, CachedBlobValue> _blobMap;

            /// <summary>
            /// Set-only, because reads go through TryGetValue, which returns false for a missing
            /// name instead of throwing.
            /// </summary>
            public CachedBlobValue this[string key]
            {
                set => _blobMap[key] = value;
            }

            public bool TryGetValue(string paramName, out CachedBlobValue outCachedBlob)
            {
                return _blobMap.TryGetValue(paramName, out outCachedBlob);
            }


            public CachedSection()
            {
                _blobMap = new Dictionary<string, CachedBlobValue>();
            }
        }

        /// <summary>
        /// Loads both files but builds no cache, so lookups find nothing until CreateCache is
        /// called.
        /// </summary>
        public UserResourceMsgImpl()
        {
            InitializationFiles();
        }

        public void CreateCache()
        {
            CpuClock clock = new CpuClock();

            // Cleared first so sections removed from a file's map don't linger in the cache.
            _cache.Clear();
            // Order matters: the gray map is parsed second, so for an equal section and parameter
            // name its value and block replace the flow map's.
            CreateCache(_flowMapMsgImp);
            CreateCache(_grayMapMsgImp);

            Logger.ForceWriteLine("UserResourceMsgImpl:Build param cache time:{0:F1} ms", clock.TotalMilliSeconds);
        }

        private void CreateCache(ImagePPMsgImp mapMsgImp)
        {
            if (mapMsgImp != null)
            {
                var bigMap = mapMsgImp.GetParamBlocks();
                foreach (var pair in bigMap)
                {
                    ParseSection(pair.Value, pair.Key);
                }
            }
        }


        private void ParseSection(List<ParamBlock> paramBlockList, string sectionHeader)
        {
            // A section already cached from the other file takes this file's values too.
            if (!_cache.TryGetValue(sectionHeader, out var section))
            {
                section = new CachedSection();
                _cache[sectionHeader] = section;
            }

            // Blocks are walked in list order, so a name repeated in a later block replaces the
            // earlier entry, and the cache then points at that later block.
            foreach (var block in paramBlockList)
            {
                var paramMap = block.m_valueMap;
                foreach (var pair in paramMap)
                {
                    section[pair.Key] = new CachedBlobValue(pair.Value, block);
                }
            }
        }

        private void InitializationFiles()
        {
            SetImgPpMsgImp(_flowMapMsgImp, ResourceRootDir + FlowMapName);
            SetImgPpMsgImp(_grayMapMsgImp, ResourceRootDir + GrayMapName);
        }

        private static void SetImgPpMsgImp(ImagePPMsgImp imgPpMsg, string path)
        {
            // An empty path empties the map instead of loading anything.
            if (string.IsNullOrEmpty(path))
            {
                imgPpMsg.clear();
                return;
            }

            // Resolved to a full name before loading, so the log shows the resolved path.
            path = new AlsarenFileInfo(path).FullName;
            bool ok;
            if (!imgPpMsg.Initialized)
            {
                ok = imgPpMsg.InitialRes(path, "");
            }
            else
            {
                ok = imgPpMsg.UpdateResource(path, "");
            }

            // A failed read is only logged; construction carries on, and a missing file simply
            // contributes fewer sections to the cache.
            if (ok)
                Logger.WriteLineInfo("ImagePPMsg:Read File : {0} successful!", path);
            else
                Logger.WriteLineError("ImagePPMsg:Read File : {0} Failed!", path);

        }

        /// <summary>
        /// The argument is ignored and true returned; the same two files serve every probe family,
        /// probe and app.
        /// </summary>
        public override bool UpdateProbeFamily(string probeFamily)
        {

            return true;
        }

        public override bool UpdateProbe(string probeName)
        {

            return true;
        }

        public override bool UpdateApp(string appName)
        {
            return true;
        }

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        protected override bool GetStringValue(string sectionName, string paramName, out string output)
        {
            output = string.Empty;
            if (!GetValue(sectionName, paramName, out var value) || value == null)
            {
                return false;
            }

            output = value.Value;
            return true;
        }

        private bool GetValue(string sectionName, string paramName, out CachedBlobValue output)
        {
            output = null;
            // Only spaces and tabs are trimmed, the same trimming writes use, so " A\t" and "A"
            // reach the same entry; matching is otherwise case-sensitive.
            var filteredSection = sectionName.Trim(' ', '\t');
            var filteredParam = paramName.Trim(' ', '\t');
            if (!_cache.TryGetValue(filteredSection, out var section))
            {
                return false;
            }

            return section.TryGetValue(filteredParam, out output);
        }

        public void ClearSection(UserDefineMapTypes msgType, string sectionName)
        {
            switch (msgType)
            {
                case UserDefineMapTypes.FlowMap:
                    ClearSection(_flowMapMsgImp, sectionName);
                    break;
                case UserDefineMapTypes.GrayMap:
                    ClearSection(_grayMapMsgImp, sectionName);
                    break;
            }
        }

        private void ClearSection(ImagePPMsgImp msgImp, string sectionName)
        {
            // A missing section leaves the map untouched, but the cache is rebuilt anyway, which
            // also drops any values that writes had redirected to the other file.
            var filteredSection = sectionName.Trim(' ', '\t');
            var bigMap = msgImp.GetParamBlocks();
            if (bigMap.ContainsKey(filteredSection))
            {
                bigMap.Remove(filteredSection);
            }
            // Rebuilt from both files, so the other file's section of the same name stays readable.
            CreateCache();
        }

        public bool SetStringValue(UserDefineMapTypes msgType, string sectionName, string paramName, string value)
        {
            switch (msgType)
            {
                case UserDefineMapTypes.FlowMap:
                    return SetStringValue(_flowMapMsgImp, sectionName, paramName, value);
                case UserDefineMapTypes.GrayMap:
                    return SetStringValue(_grayMapMsgImp, sectionName, paramName, value);
            }
            // None, or any other value, changes nothing and returns false.
            return false;
        }

        private bool SetStringValue(ImagePPMsgImp msgImp, string sectionName, string paramName, string value)
        {
            var filteredSection = sectionName.Trim(' ', '\t');
            var filteredParam = paramName.Trim(' ', '\t');

            // The value goes to the chosen file's section, which is created in its block map (or an
            // existing one there is reused); an existing value of that file is updated in place.
            var rootSection = AddNewRootSection(msgImp, filteredSection);
            // Only reached when msgImp is null, because AddNewRootSection otherwise always returns
            // a list.
            if (rootSection == null)
            {
                Logger.ForceWriteLine($"UserResourceMsgImpl.SetStringValue failed! {sectionName}.{paramName}:{value}");
                return false;
            }

            // The section can be missing from the cache when it was just created in the file's
            // map.
            if (!_cache.TryGetValue(filteredSection, out var section))
            {
                section = new CachedSection();
                _cache[filteredSection] = section;
            }

            // The Contains check confirms the cached block belongs to this file. Example: GrayMap
            // has A.x=1 and FlowMap has A.x=2, so the cache shows "1". SetStringValue(FlowMap, A,
            // x, "3") fails the check, updates FlowMap's existing block through AddNewParamBlock,
            // and repoints the cache to "3" until the next CreateCache restores the gray map's
            // "1".
            if (section.TryGetValue(filteredParam, out var cachedParam) && rootSection.Contains(cachedParam.BlockRef))
            {
                cachedParam.Value = value;
                SetBlockValue(cachedParam.BlockRef, filteredParam, value);
            }
            else
            {
                var paramBlock = AddNewParamBlock(rootSection, filteredParam, value);
                var newParam = new CachedBlobValue(value, paramBlock);
                section[filteredParam] = newParam;
            }

            // Logs the names as given, before trimming.
            Logger.ForceWriteLine($"UserResourceMsgImpl.SetStringValue:{sectionName}.{paramName}:{value}");
            return true;

        }

        /// <summary>
        /// Returns the block that now holds the value, either an existing block of this section or
        /// a new one added to it.
        /// </summary>
        private ParamBlock AddNewParamBlock(List<ParamBlock> blockListRef, string parameter, string value)
        {
            // Guards against adding a second block for the same key when the cache has no entry
            // for it; that block takes the new value.
            var exist = blockListRef.FirstOrDefault(block => block.m_valueMap.ContainsKey(parameter));
            if (exist != null)
            {
                SetBlockValue(exist, parameter, value);
                return exist;
            }

            // A new block is created from just this name and value and appended to the section's
            // list.
            var newBlock = new ParamBlock(parameter, value);
            blockListRef.Add(newBlock);
            return newBlock;
        }

        private List<ParamBlock> AddNewRootSection(ImagePPMsgImp msgImp, string rootSection)
        {
            if (msgImp == null)
                return null;

            var bigMap = msgImp.GetParamBlocks();
            // Returns the map's own list, so blocks added to it become part of the file's data
            // that SaveFile writes.
            if (bigMap.ContainsKey(rootSection))
            {
                return bigMap[rootSection];
            }

            var newSection = new List<ParamBlock>();
            bigMap[rootSection] = newSection;
            return newSection;
        }

        /// <summary>
        /// A null block is ignored; otherwise the indexer adds the name or overwrites its value.
        /// </summary>
        private static void SetBlockValue(ParamBlock block, string paramName, string value)
        {
            if (block == null)
                return;

            var paramMap = block.m_valueMap;
            paramMap[paramName] = value;
        }

        /// <summary>
        /// True when the merged cache has the parameter from either file or from a write.
        /// </summary>
        public bool HasParam(string sectionName, string paramName)
        {
            return GetValue(sectionName, paramName, out _);
        }

        /// <summary>
        /// True even for a section with no parameters, because ParseSection and SetStringValue add
        /// the section before any values.
        /// </summary>
        public bool HasSection(string sectionName)
        {
            var filteredSection = sectionName.Trim(' ', '\t');
            return _cache.TryGetValue(filteredSection, out _);
        }

        public void SaveFile(UserDefineMapTypes msgType)
        {
            // None matches no case, so nothing is written.
            switch (msgType)
            {
                case UserDefineMapTypes.FlowMap:
                    SaveFile(_flowMapMsgImp);
                    break;
                case UserDefineMapTypes.GrayMap:
                    SaveFile(_grayMapMsgImp);
                    break;
            }
        }

        private void SaveFile(ImagePPMsgImp imgPPmsg)
        {
            if (imgPPmsg != null)
            {
                // A new writer is created for each save, and the log names the object's
                // ResFileName.
                var writer = new ImagePpMsgWriter();
                writer.WriteToFile(imgPPmsg);
                Logger.ForceWriteLine($"UserResourceMsgImpl.SaveFile {imgPPmsg.ResFileName}");
            }
        }
    }
}
