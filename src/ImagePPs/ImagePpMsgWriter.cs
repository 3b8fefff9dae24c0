/*
 * Saves an ImagePPMsgImp back to its ResFileName as indented text. WriteToFile checks the path,
 * creates the folder if needed, then creates or truncates the file and emits each top-level
 * section with GlobalParameters first. WriteSection prints a block's values, then recurses into
 * its child sections one indent deeper. The layout tokens come from AnalysisPattern.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsaren.ImagePPs;
using Alsaren.Infrastructure;
using Alsaren.Models.Base.ParamMetas;

namespace Alsaren.ImagePPs
{
    class ImagePpMsgWriter
    {

        const string GlobalSection = "GlobalParameters";
        readonly AnalysisPattern _pattern = new AnalysisPattern();


        /// <summary>
        /// Returns false for a null argument, an unusable path, or a write that throws, which is
        /// logged.
        /// </summary>
        internal bool WriteToFile(ImagePPMsgImp imagePpMsg)
        {
            if (null == imagePpMsg)
            {
                return false;
            }
            
            try
            {
                // CheckFilePath runs inside the try, so a failure to create the folder is logged
                // and returns false.
                if (!CheckFilePath(imagePpMsg.ResFileName))
                    return false;
                var fileName = imagePpMsg.ResFileName;
                //文件路径
                using (AlsarenFileStream fsOpen = new AlsarenFileStream(fileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 64 * 1024, FileOptions.WriteThrough))
                {

                    using (StreamWriter sw = new StreamWriter(fsOpen))
                    {

                        //定义一个迭代器，指向所有的Key和Value
                        var pD = imagePpMsg.GetParamBlocks();

                        //打印出所有的Key和Value
                        // GlobalParameters goes first, as its values have no header to tell them apart.
                        foreach (var kvp in pD.OrderBy(p => string.CompareOrdinal(p.Key, GlobalSection) != 0))
                        {
                            // OrderBy gives the global section the key false, which sorts ahead of
                            // true, and keeps the other sections in the dictionary's enumeration
                            // order.
                            WriteSection(string.Empty, sw, kvp.Key, kvp.Value);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {

                Logger.WriteLineError("Save user-defined map file failed! file : {0}, error:{1}", imagePpMsg.ResFileName, ex);
                return false;
            }

            return true;
        }

        private static bool CheckFilePath(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }


            // Only Path.DirectorySeparatorChar counts as a separator; a bare file name with no
            // separator is rejected.
            int index = fileName.LastIndexOf(Path.DirectorySeparatorChar);
            if (index < 0)
            {
                return false;
            }

            string dir = fileName.Substring(0, index);
            if (!AlsarenDirectory.Exists(dir))
            {
                AlsarenDirectory.CreateDirectory(dir);
            }

            return true;
        }

        public void WriteSection(string alignSpace, StreamWriter sw, string sectionName, List<ParamBlock> blockList)
        {
            // Each section except GlobalParameters gets a header line from WriteText with an empty
            // key, so the line holds just the delimited section name.
            if (string.CompareOrdinal(sectionName, GlobalSection) != 0)
            {
                WriteText(alignSpace, sw, string.Empty, sectionName);
            }
            foreach (var valueSection in blockList)
            {
                //定义一个迭代器，指向所有的Key和Value
                var pDvalue = valueSection.m_valueMap;

                //打印出所有的Key和Value
                foreach (var kvpDvalue in pDvalue)
                {

                    // Values and child sections are indented one SectionAlignSpace deeper than
                    // their header, so nesting depth shows as indent.
                    WriteText(alignSpace + _pattern.SectionAlignSpace, sw, kvpDvalue.Key, kvpDvalue.Value);

                }

                var pB = valueSection.GetBlockMapPoint();

                foreach (var kvpSection in pB)
                {
                    WriteSection(alignSpace + _pattern.SectionAlignSpace, sw, kvpSection.Key, kvpSection.Value);
                }
            }
            // A blank line ends every section, nested ones included.
            sw.WriteLine(string.Empty);
        }

        private void WriteText(string alignSpace, StreamWriter sw, string key, string value)
        {
            // Parameters with a null or empty value are left out of the output.
            if (string.IsNullOrEmpty(value))
            {
                return;
            }

            // For key "Gain" and value "5" the line is the indent, "Gain ", SectionStart, " 5 ",
            // then SectionEnd. With an empty key, the space after it is left out.
            var line = alignSpace + key + (key.Length>0?" ":"") + _pattern.SectionStart + " " + value + " " + _pattern.SectionEnd;

            // Each line is echoed to the console as well as written to the file.
            System.Console.WriteLine(line);
            sw.WriteLine(line);
        }
    }   
}
