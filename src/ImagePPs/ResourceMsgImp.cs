/*
 * Resolves imaging parameters for the current probe family, probe and clinical application by
 * layering several parameter files. The constructor loads an include list and six level files
 * under the ImagePP root. CreateCache flattens every loaded file into m_Cache, keyed by
 * colon-joined section path, and later files overwrite earlier ones. GetStringValue answers only
 * from that cache, so CreateCache must run after construction and after any Update call before new
 * files show up in lookups. The Update methods reload only the levels affected by a change of
 * selection.
 */
using Alsaren.Infrastructure;
using System;
using System.Collections.Generic;
using System.IO;
using Alsaren.Infrastructure.Times;

namespace Alsaren.ImagePPs
{
    public class ResourceMsgImp : IResourceMsg
    {
        #region MemberParams

        /// <summary>
        /// Holds the include list file; its global FileNumbers and FileN entries name the extra
        /// files kept in m_pIncludingFileImpArray.
        /// </summary>
        private ImagePPMsgImp m_pIncludingFileIndex = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgGlobalBasic = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgGlobalApps = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgGlobalAppGrp = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgProbeFamily = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgProbe = new ImagePPMsgImp();
        private ImagePPMsgImp m_pImageMsgProbeApps = new ImagePPMsgImp();

        /// <summary>
        /// CreateCache walks this list from the end, so the files are applied in the order
        /// GlobalBasic, ProbeFamily, Probe, ProbeApps, GlobalAppGrp, GlobalApps. For the same
        /// section and name, the later file wins.
        /// </summary>
        private List<ImagePPMsgImp> m_ImagePPMsgImpArray = new List<ImagePPMsgImp>();

        /// <summary>
        /// Only included files that loaded are kept here. They are cached before the level files,
        /// so any level file overrides them.
        /// </summary>
        private List<ImagePPMsgImp> m_pIncludingFileImpArray = new List<ImagePPMsgImp>();
        //缓存所有PP的参数，减少查找次数，据统计PP参数值访问最大次数109，最小次数1
        private Dictionary<string, Dictionary<string, string>> m_Cache = new Dictionary<string, Dictionary<string, string>>();
        private string m_ResourceRootDir;
        private string m_ResourceTestRootDir;
        private string m_probeName;
        private string m_probeFamily;
        private string m_application;
        private bool _disposed = false;
        /// <summary>
        /// Counts cache hits since the last CreateCache.
        /// </summary>
        private int nCounter = 0;
        #endregion

        public ResourceMsgImp(string probeFamily, string probeName, string appName)
        {
            m_probeFamily = probeFamily;
            m_probeName = probeName;
            m_application = appName;
            //初始化管理PP文件组，获取读取PP文件的路径和顺序
            m_ImagePPMsgImpArray.Add(m_pImageMsgGlobalApps);
            m_ImagePPMsgImpArray.Add(m_pImageMsgGlobalAppGrp);
            m_ImagePPMsgImpArray.Add(m_pImageMsgProbeApps);
            m_ImagePPMsgImpArray.Add(m_pImageMsgProbe);
            m_ImagePPMsgImpArray.Add(m_pImageMsgProbeFamily);
            m_ImagePPMsgImpArray.Add(m_pImageMsgGlobalBasic);
            //初始化PP文件组的路径
            string resourcePath = ResourceManager.GetValue<string>("Path", "ShippedRoot", "");


            // With ShippedRoot "R" the root becomes "R/ImagePP/". The basic files are then
            // "R/ImagePP/ImgResBase.pp" and "R/ImagePP/Clns/ImgResClnBase.pp". For family F, probe
            // P and app A the files are "R/ImagePP/F/ImgResGrp.pp", "R/ImagePP/F/P/ImgResXdr.pp",
            // "R/ImagePP/F/P/A/ImgResCln.pp" and "R/ImagePP/Clns/A/ImgResCln.pp".
            resourcePath += "/" + RootFolderName;
            m_ResourceRootDir = resourcePath;
            InitialIncludingFileIndex(); //在此引入其他的PP文件

            //初始化从global基本的级别到clinical，再到Family
            string pBaseFileName = m_ResourceRootDir + ImgResBasic;
            SetImgPPMsgImp(m_pImageMsgGlobalBasic, pBaseFileName);

            pBaseFileName = m_ResourceRootDir + ClinicalFolder + "/";
            SetImgPPMsgImp(m_pImageMsgGlobalAppGrp, pBaseFileName + ImgResAppBasic);

            // Probe and probe-app files load only when every enclosing name is present, so a probe
            // name without a family loads nothing below the family level.
            if (!string.IsNullOrEmpty(m_probeFamily))
            {
                pBaseFileName = m_ResourceRootDir + m_probeFamily + "/";
                SetImgPPMsgImp(m_pImageMsgProbeFamily, pBaseFileName + ImgResFml);

                if (!string.IsNullOrEmpty(m_probeName))
                {
                    pBaseFileName += m_probeName + "/";
                    SetImgPPMsgImp(m_pImageMsgProbe, pBaseFileName + ImgResPrb);

                    if (!string.IsNullOrEmpty(m_application))
                    {
                        pBaseFileName += m_application + "/";
                        SetImgPPMsgImp(m_pImageMsgProbeApps, pBaseFileName + ImgResApp);
                    }
                }
            }

            if (!string.IsNullOrEmpty(m_application))
            {
                //临床
                string pRootPath = m_ResourceRootDir + ClinicalFolder + "/" + m_application + "/";
                SetImgPPMsgImp(m_pImageMsgGlobalApps, pRootPath + ImgResApp);

            }

        }
        /// <summary>
        /// Empties both file lists and drops the include index; m_Cache is left as it is.
        /// </summary>
        protected override void OnDisposed()
        {
            base.OnDisposed();

            if (m_ImagePPMsgImpArray != null)
            {
                m_ImagePPMsgImpArray.Clear();
            }
            if (m_pIncludingFileImpArray != null)
            {
                m_pIncludingFileImpArray.Clear();
            }

            if (m_pIncludingFileIndex != null)
            {
                m_pIncludingFileIndex = null;
            }
        }

        const string RootFolderName = "ImagePP/";
        const string ClinicalFolder = "Clns";

        const string ImgResApp = "ImgResCln.pp";
        const string ImgResAppBasic = "ImgResClnBase.pp";
        const string ImgResPrb = "ImgResXdr.pp";
        const string ImgResFml = "ImgResGrp.pp";
        const string ImgResBasic = "ImgResBase.pp";
        const string IncludeFile = "FileConfig.pp";
        const String GLOBALSECTION = "GlobalParameters";

        /// <summary>
        /// 缓存ParamBlockList中的每一个ParamBlockChild
        /// </summary>
        /// <param name="paramBlockList"></param>
        /// <param name="sectionHeader"></param>
        private void ParseSubBlocks(List<ParamBlock> paramBlockList, String sectionHeader)
        {
            // An empty list returns before any cache entry is created for its header.
            if (paramBlockList.Count == 0)
                return;

            Dictionary<String, String> oSectionCache;
            // Sections from several files share one cache dictionary. A later file adds its names
            // to an existing section and overwrites names that match.
            if (!m_Cache.TryGetValue(sectionHeader, out oSectionCache))
            {
                oSectionCache = new Dictionary<string, string>();
                m_Cache[sectionHeader] = oSectionCache;
            }
            foreach (var valueSection in paramBlockList)
            {
                //定义一个迭代器，指向所有的Key和Value
                var pDvalue = valueSection.m_valueMap;

                //打印出所有的Key和Value
                foreach (var kvpDvalue in pDvalue)
                {
                    oSectionCache[kvpDvalue.Key] = kvpDvalue.Value;
                }

                //如果都有ParamBlockChild子层下还有不存在的值
                var pB = valueSection.GetBlockMapPoint();

                foreach (var kvpSection in pB)
                {
                    // Child sections are cached under the parent path joined by a colon: block B
                    // inside section A becomes "A:B", the same form callers pass.
                    ParseSubBlocks(kvpSection.Value, sectionHeader + ":" + kvpSection.Key);
                }
            }
        }


        private bool SetImgPPMsgImp(ImagePPMsgImp imgPPmsg, string path)
        {
            bool ret = true;
            // An empty path clears the level, so it adds nothing to the next cache build.
            if (string.IsNullOrEmpty(path))
            {
                imgPPmsg.clear();
                return false;
            }

            path = new AlsarenFileInfo(path).FullName;

            // A fresh instance loads through InitialRes. One that already has a name goes through
            // UpdateResource, which skips reading when the path is unchanged and sections are
            // loaded.
            if (!imgPPmsg.Initialized)
            {
                ret = imgPPmsg.InitialRes(path);
                if (!ret)
                {
                    Logger.WriteLineError("ImagePPMsg:Read File : {0} Failed!", path);
                    return ret;
                }
            }
            else
            {
                ret = imgPPmsg.UpdateResource(path);
                if (!ret)
                {
                    Logger.WriteLineError("ImagePPMsg:Read File : {0} Failed!", path);
                    return ret;
                }
            }
            // Only success reaches this point, since both failure branches return early.
            if (ret)
                Logger.WriteLineInfo("ImagePPMsg:Read File : {0} successful!", path);
            else
                Logger.WriteLineError("ImagePPMsg:Read File : {0} Failed!", path);

            return ret;
        }

        /// <summary>
        /// 初始化 IncludingFileIndex
        /// 在此“IncludingFileIndex”文件中保存的是Path中所有需要被读取到的文件路径但是必须在这里存储
        /// 而且在系统初始化的时候必须优先被调用！
        /// </summary>
        /// <returns></returns>
        private bool InitialIncludingFileIndex()
        {
            // The include list is loaded like any level file; the constructor ignores this
            // method's result and goes on without extra files when it fails.
            bool ret = SetImgPPMsgImp(m_pIncludingFileIndex, m_ResourceRootDir + IncludeFile);
            if (ret)
                Logger.WriteLineInfo("ImagePPMsg:Read File : {0} successful!", m_ResourceRootDir + IncludeFile);
            else
                Logger.WriteLineError("ImagePPMsg:Read File : {0} Failed!", m_ResourceRootDir + IncludeFile);

            if (ret)
            {
                //读取“IncludingFileIndex”文件
                string pFileCounts = "";
                int nFileCount = 0;

                // FileNumbers and the File entries are read from GlobalParameters, reached through
                // the empty section path.
                ret = m_pIncludingFileIndex.GetParameter("", "FileNumbers", ref pFileCounts);
                if (ret)
                {
                    if (Int32.TryParse(pFileCounts, out nFileCount))
                    {
                        // For FileNumbers 2 this reads File0 and File1, each a path relative to
                        // the root folder. A file that fails to load is skipped without stopping
                        // the rest, and a non-numeric count loads no extra files.
                        for (long i = 0; i < nFileCount; i++)
                        {
                            string outFile = string.Empty;

                            String pfileIndex = String.Format("File{0}", i);

                            if (m_pIncludingFileIndex.GetParameter("", pfileIndex, ref outFile))
                            {
                                var pFileNode = new ImagePPMsgImp();

                                if (SetImgPPMsgImp(pFileNode, m_ResourceRootDir + outFile))
                                    m_pIncludingFileImpArray.Add(pFileNode);
                            }
                        }
                    }
                }
            }

            return ret;
        }

        public void CreateCache()
        {
            CpuClock clock = new CpuClock();
            // The cache is rebuilt from scratch, so values from files cleared by an Update call
            // disappear.
            m_Cache.Clear();
            nCounter = 0;
            //读取IncludingFileIndex文件夹
            for (var i = m_pIncludingFileImpArray.Count - 1; i >= 0; i--)
            {
                // Include files are walked in reverse, so File0 is applied last among them and
                // wins over later include files.
                ImagePPMsgImp imagePPMsgImp = m_pIncludingFileImpArray[i];
                if (imagePPMsgImp != null)
                {
                    var pD = imagePPMsgImp.GetParamBlocks();
                    foreach (var kvpSection in pD)
                    {
                        ParseSubBlocks(kvpSection.Value, kvpSection.Key);
                    }
                }
            }

            // Level files are applied after every include file, in the order described at
            // m_ImagePPMsgImpArray.
            for (var i = m_ImagePPMsgImpArray.Count - 1; i >= 0; i--)
            {
                ImagePPMsgImp imagePPMsgImp = m_ImagePPMsgImpArray[i];
                if (imagePPMsgImp != null)
                {
                    var pD = imagePPMsgImp.GetParamBlocks();
                    foreach (var kvpSection in pD)
                    {
                        ParseSubBlocks(kvpSection.Value, kvpSection.Key);
                    }
                }
            }
            Logger.ForceWriteLine("ImagePPMsg:Build param cache time:{0:F1} ms", clock.TotalMilliSeconds);
        }

        protected override bool GetStringValue(string sectionName, string paramName, out string output)
        {
            output = string.Empty;

            // Only spaces and tabs are trimmed, and the section must match a cache key exactly. An
            // empty or colon-led path therefore does not map to GlobalParameters here.
            String sSection = sectionName.Trim(new[] { ' ', '\t' });
            String sParam = paramName.Trim(new[] { ' ', '\t' });

            bool bSuccess = false;

            String sRet = "";

            Dictionary<String, String> oSectionCache;
            // Section and name matching is case-sensitive, since both dictionaries use the default
            // string comparer.
            if (m_Cache.TryGetValue(sSection, out oSectionCache))
            {
                String sValue;
                if (oSectionCache.TryGetValue(sParam, out sValue))
                {
                    sRet = sValue;
                    bSuccess = true;
                    nCounter++;
                }
            }

            if (bSuccess)
            {
                output = sRet;
                return true;
            }
            return bSuccess;
        }

        /// <summary>
        /// 更新探头类型级别资源
        /// </summary>
        /// <param name="probeFamily">不允许为null或者empty</param>
        /// <returns></returns>
        public override bool UpdateProbeFamily(String probeFamily)
        {
            bool bSuccess = false;
            if (m_probeFamily == probeFamily) //与当前相同，不需要更新
            {
                return true;
            }

            // A new family resets the probe and application names, and the probe and probe-app
            // files are cleared below, because both sit under the family folder.
            m_probeFamily = probeFamily;
            m_probeName = string.Empty;
            m_application = String.Empty;
            if (!string.IsNullOrEmpty(probeFamily))
            {
                String pProbeFmlRootPath = m_ResourceRootDir + m_probeFamily + "/";
                bSuccess = SetImgPPMsgImp(m_pImageMsgProbeFamily, pProbeFmlRootPath + ImgResFml);
            }
            else
            {
                // An empty family clears the family level and counts as success.
                m_pImageMsgProbeFamily.clear();
                bSuccess = true;
            }

            m_pImageMsgProbe.clear();
            m_pImageMsgProbeApps.clear();
            return bSuccess;
        }

        /// <summary>
        /// 更新探头级别资源
        /// </summary>
        /// <param name="probeName">允许为null或者为empty</param>
        /// <returns></returns>
        public override bool UpdateProbe(String probeName)
        {
            if (m_probeName == probeName) //与当前相同，不需要更新
                return true;
            // Without a family there is no folder for a probe: the probe level is cleared, false
            // is returned, and m_probeName keeps its old value.
            if (string.IsNullOrEmpty(m_probeFamily))
            {
                m_pImageMsgProbe.clear();
                return false;
            }
            // The application name is reset and the probe-app file is cleared below, since that
            // file sits under the probe folder; the clinical app file under Clns is kept.
            m_probeName = probeName;
            m_application = String.Empty;
            bool bSuccess = false;
            if (!string.IsNullOrEmpty(probeName))
            {
                String pProbeRootPath = string.Format("{0}{1}/{2}/",
                                                       m_ResourceRootDir, m_probeFamily, m_probeName);

                bSuccess = SetImgPPMsgImp(m_pImageMsgProbe, pProbeRootPath + ImgResPrb);
            }
            else
            {
                m_pImageMsgProbe.clear();
                bSuccess = true;
            }

            m_pImageMsgProbeApps.clear();
            return bSuccess;
        }

        /// <summary>
        /// 更新临床应用级别
        /// </summary>
        /// <param name="appName">不允许为null或者empty</param>
        /// <returns></returns>
        public override bool UpdateApp(String appName)
        {
            if (appName == m_application) //与当前相同，不需要更新
                return true;

            m_application = appName;
            bool bSuccess = false;
            if (!string.IsNullOrEmpty(appName))
            {
                // For app A this loads root + "Clns/A/ImgResCln.pp" first. The probe-app file is
                // loaded only when both family and probe are known.
                String sAppRootPath = string.Format("{0}{1}/{2}/", m_ResourceRootDir, ClinicalFolder, m_application);
                bSuccess = SetImgPPMsgImp(m_pImageMsgGlobalApps, sAppRootPath + ImgResApp);


                if (string.IsNullOrEmpty(m_probeFamily) || string.IsNullOrEmpty(m_probeName))
                {
                    m_pImageMsgProbeApps.clear();
                    return bSuccess;
                }

                sAppRootPath = string.Format("{0}{1}/{2}/{3}/", m_ResourceRootDir, m_probeFamily,
                                                  m_probeName, m_application);
                // Here the result reflects only the probe-app file; the clinical file's result
                // from above is overwritten.
                bSuccess = SetImgPPMsgImp(m_pImageMsgProbeApps, sAppRootPath + ImgResApp);
            }
            return bSuccess;
        }
    }
}
