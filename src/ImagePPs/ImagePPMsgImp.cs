/*
 * Holds the sections of one parameter file in memory and answers lookups by a colon-separated
 * section path. InitialRes or UpdateResource loads the file through ImagePPLoader into m_ParamMap,
 * where each top-level section name maps to a list of ParamBlocks. GetParameter picks a top-level
 * section, walks nested blocks by name, then reads the value. Every lookup uses the m_pList field
 * as its cursor, so that field is overwritten on each call. GetParamBlocks exposes the live map
 * for writing and caching elsewhere.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsaren.Infrastructure;
using Alsaren.Models.Base.ParamMetas;

namespace Alsaren.ImagePPs
{
    class ImagePPMsgImp : IDisposable
    {

        #region  Members
        private string m_sectionName;
        private bool m_IsRightSection;
        private List<ParamBlock> m_pList;
        private ParamBlock m_pCurParamBlock;
        /// <summary>
        /// Only spaces and tabs are trimmed from section paths and parameter names; other
        /// whitespace, such as newlines, stays.
        /// </summary>
        private static char[] _trims = new[] { ' ', '\t' };

        private const String BLANK      = "\t";
        private const String RETURN     = "\n";
        private const Char   NOTE       = '#';
        private const Char   SECTIONSTART = '<';
        private const Char   SECTIONEND   = '>';
        private const Char   COLON      = ':';
        private const Char   FILTERSCOPESTART = '[';
        private const Char   FILTERSCOPEEND = ']';

        /// <summary>
        /// Section used when a lookup path is empty or starts with a colon.
        /// </summary>
        private const String GLOBALSECTION        = "GlobalParameters";
        private const Char   VALUESTART      = '<';
        private const Char   VALUEEND        = '>';
        #endregion


        #region Interface


        public String ResFileName { get; private set; }
        public Boolean Initialized
        {
            get
            {
                // Depends only on a non-empty ResFileName, not on whether any section was actually
                // read.
                return !String.IsNullOrEmpty(ResFileName);
            }
        }
        public ImagePPMsgImp()
        {
            m_pCurParamBlock = null;
            m_pList = null;
            m_IsRightSection = true;
        }

        public void Dispose()
        {
            clear();
        }

        public Boolean InitialRes(String resourcefile, String subBlock = "")
        {
            //先初始化 ResFileName
            this.ResFileName = resourcefile; 

            if (!ReadFile(ResFileName, subBlock))
            {
                clear();
                return false;
            }
            return true;
        }

        /// <summary>
        /// A trimmed name equal to the current one, with sections loaded, returns true without
        /// rereading, so edits to the file on disk are not picked up.
        /// </summary>
        public Boolean UpdateResource(String resourcefile, String subBlock = "")
        {
            String trimmedFile = resourcefile.Trim();
            if (this.ResFileName == trimmedFile && m_ParamMap.Count > 0)
                return true;

            // clear runs first because ReadFile only adds or replaces sections by name; otherwise
            // sections of the old file would survive next to the new ones.
            clear();
            return InitialRes(trimmedFile, subBlock);          
        }
        public void clear()
        {
            // With nothing loaded, only the cursor fields are reset and ResFileName is kept.
            if (0 == m_ParamMap.Count)
            {
                m_pCurParamBlock = null;
                m_pList = null;
                return;
            }
            m_pCurParamBlock = null;
            m_pList = null;
            m_ParamMap.Clear();
            this.ResFileName = String.Empty;
        }

        /// <summary>
        /// Maps each top-level section name to its blocks. ReadFile fills it, and lookups, the
        /// writer and the cache builder read it.
        /// </summary>
        private Dictionary<string, List<ParamBlock>> m_ParamMap = new Dictionary<string, List<ParamBlock>>();

        public Dictionary<string, List<ParamBlock>> GetParamBlocks()
        {
            // The field itself is returned, so callers that modify the dictionary change this
            // instance's data.
            return m_ParamMap;
        }
        #endregion
        #region private

        private bool ReadFile(String ResFileName, String subBlock)
        {
            // A missing file returns false before any stream is opened, leaving m_ParamMap
            // untouched.
            if (!AlsarenFile.Exists(ResFileName))
                return false;

            var analysis = new ImagePPLoader();

            using (AlsarenFileStream imagepp = new AlsarenFileStream(ResFileName, FileMode.Open))
            {

                // Each parameter of a loaded section becomes its own ParamBlock holding a single
                // name and value, so blocks created here have no child sections.
                var parameterDefaultValueSections = analysis.LoadDefaultValues(imagepp);

                foreach (ParamDefaultValueSection parameterDefaultValue in parameterDefaultValueSections)
                {
                    var paramList = new List<ParamBlock>();
                    // Assigning through the indexer means a later section with the same name
                    // replaces the earlier one's list.
                    this.m_ParamMap[parameterDefaultValue.Name] = paramList;
                    foreach (var item in parameterDefaultValue.Parameters)
                    {
                        paramList.Add(new ParamBlock(item.Key, item.Value));
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// On a match, plist is replaced by the child list of the first block that owns the
        /// section, which moves the caller's cursor one level down. On no match, plist is left as
        /// it was.
        /// </summary>
        private bool LookForSectionPoint(String section, ref List<ParamBlock> plist)
        {

            if (null == plist)
                return false;

            foreach (var item in plist)
            {
                if (item.GetBlockMapPoint().ContainsKey(section))
                {
                    plist = item.GetBlockMapPoint()[section];
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Blocks are scanned in list order and the first hit is returned, so a name repeated
        /// across blocks resolves to the earliest one.
        /// </summary>
        private bool LookForParameterValue(String paramName,
                                            ref String outValue, ref List<ParamBlock> plist)
        {
            if (null == plist)
                return false;

            foreach (var item in plist)
            {
                if (item.m_valueMap.ContainsKey(paramName))
                {
                    outValue = item.m_valueMap[paramName];
                    return true;
                }
            }

            return false;
        }

        private bool ResetParameterValue(String paramName, String resetValue,
                                           ref List<ParamBlock> plist)
        {
            if (null == plist)
                return false;

            foreach (var item in plist)
            {
                if (item.m_valueMap.ContainsKey(paramName))
                {
                    item.m_valueMap[paramName] = resetValue;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Interface

        public bool GetParameter(String rootSection, String paramName, ref String output)
        {  
            return GetStringValue(rootSection, paramName, ref output);
        }

        #endregion

        #region helper functions

        /// <summary>
        /// Removes filter only when it is the first character: ":A:B" becomes "A:B", while "A:B" is
        /// returned unchanged.
        /// </summary>
        static private string Strip(string txt, char filter)
        {
            int index = txt.IndexOf(filter);
            if (index == 0)
                return txt.Substring(index + 1);
            return txt;
        }

        private bool GetStringValue(String rootSection, String paramName, ref String output)
        {
            // When nothing is loaded or there is no parameter name, the method fails at once and
            // leaves output unchanged.
            if (m_ParamMap.Count == 0 || String.IsNullOrEmpty(paramName))
            {
                return false;
            }

            // Strip drops only a leading colon, so an empty path or a lone colon falls to the global
            // lookup below.
            String trimSection = rootSection.Trim(_trims);
            trimSection = Strip(trimSection, COLON);
            String trimParam = paramName.Trim(_trims);

            //如果sectionname是空的，就用全局的参数
            if (String.IsNullOrEmpty(trimSection))
            {
                if (!this.m_ParamMap.ContainsKey(GLOBALSECTION))
                {
                    return false;
                }
                m_pList = this.m_ParamMap[GLOBALSECTION];

                return LookForParameterValue(trimParam, ref output, ref m_pList);
            }

            // The path is taken again to see whether it starts with a colon.
            String curSections = rootSection.Trim(_trims);
            String headSec = String.Empty;
            if (!String.IsNullOrEmpty(curSections))
            {
                // A leading colon selects GlobalParameters as the head, so ":A:B" starts in the
                // global section and then walks A and B.
                if (curSections[0] == COLON)
                {
                    headSec = GLOBALSECTION;
                }
            }
            curSections = Strip(curSections, COLON);
            String oneSection;
            if (String.IsNullOrEmpty(headSec))
            {
                // Otherwise the text before the first colon is the head. "Top:Sub:Leaf" gives head
                // "Top" and leaves "Sub:Leaf" to walk, while a trailing colon, as in "Top:",
                // leaves nothing to walk.
                int index = curSections.IndexOf(COLON);
                if (index < 0)
                {
                    headSec = curSections;
                    curSections = string.Empty;
                }
                else
                {
                    headSec = curSections.Substring(0, index);
                    if (index != curSections.Length - 1)
                        curSections = curSections.Substring(index + 1);
                    else
                        curSections = string.Empty;
                }
            }
            if (!this.m_ParamMap.ContainsKey(headSec))
                return false;

            m_pList = this.m_ParamMap[headSec];

            if (String.IsNullOrEmpty(curSections))
            {
                return LookForParameterValue(trimParam, ref output, ref m_pList);
            }

            // Each path part must exist at the current level, and the first missing part fails the
            // whole lookup. Consecutive colons, as in "A::B", look up a section whose name is the
            // empty string.
            while (!String.IsNullOrEmpty(curSections))
            {             

                int index = curSections.IndexOf(COLON);
                if (index < 0)
                {
                    oneSection = curSections;
                    curSections = string.Empty;
                }
                else
                {
                    oneSection = curSections.Substring(0, index);
                    if (index != curSections.Length - 1)
                        curSections = curSections.Substring(index + 1);
                    else
                        curSections = string.Empty;
                }
                if (!LookForSectionPoint(oneSection, ref m_pList))
                    return false;
            }

            //m_pList 已经是最终参数块，然后解析参数
            return LookForParameterValue(trimParam, ref output, ref m_pList);

        }

        #endregion
    }
}
