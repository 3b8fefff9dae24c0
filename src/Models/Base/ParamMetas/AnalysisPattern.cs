/*
 * Parses a line-based settings text into sections of name/value pairs. Lines are trimmed, and
 * blank lines and '#' comment lines are skipped. A line starting with '<' opens a new named
 * section, and any other line is split on '<' into a name and a '>'-terminated value. Parameters
 * before the first header go into a section named GlobalParameters. AnalysisPattern supplies the
 * delimiter characters, and the creater callback decides the section type built for each name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alsaren.Infrastructure;
using Alsaren.Models.Base.Utilities;

namespace Alsaren.Models.Base.ParamMetas {
    internal class ImagePPLoader {

        private const string GLOBALSECTION = "GlobalParameters";
        
        /// <summary>
        /// Reads the whole stream; disposing the StreamReader also closes the stream.
        /// </summary>
        internal List<ParamDefaultValueSection> LoadDefaultValues(Stream file) {
            return Load(file, (parsedLine) => new ParamDefaultValueSection(parsedLine));
        }

        internal List<ParamDefaultValueSection> LoadDefaultValuesText(string text) {
            using (var sr = new StringReader(text))
            {
                return ReadText(sr, parsedLine => new ParamDefaultValueSection(parsedLine));
            }
        }

        private List<T> Load<T>(Stream inputStream, Func<string, T> creater) where T : ParamSection {
            var sections = new List<T>();
            using (var sr = new StreamReader(inputStream)) {
                sections = ReadText(sr, creater);
            }
            return sections;
        }

        private static List<T> ReadText<T>(TextReader sr, Func<string, T> creater) where T : ParamSection
        {
            // Delimiters come from a fresh AnalysisPattern on each call, so its fields hold their
            // default values.
            AnalysisPattern analysis = new AnalysisPattern();
            T currentSection = default(T);
            var sections = new List<T>();

            while (true)
            {
                string line = sr.ReadLine();
                // At end of input the open section is saved; with no sections and no parameters,
                // an empty list is returned.
                if (line == null)
                {
                    if (currentSection != null)
                    {
                        sections.Add(currentSection);
                    }
                    break;
                }

                line = line.Trim(analysis.Trims);
                if (line.Length == 0 || line[0] == analysis.Comment)
                {
                    continue;
                }

                // Only a '#' after the first character starts an inline comment, for example "Gain
                // <3> # note" becomes "Gain <3>". A '#' inside a value also cuts the line there.
                int comment = line.IndexOf(analysis.Comment);
                if (comment > 0)
                {
                    line = line.Substring(0, comment).TrimEnd(analysis.Trims);
                }

                if (!line.StartsWith(analysis.SectionStart))
                {
                    //Parse param
                    if (currentSection == null)
                    {
                        currentSection = creater(GLOBALSECTION);
                    }

                    // Example: "Gain <3>" splits into "Gain " and "3>", giving key "Gain" and
                    // value "3". Parts beyond the second are ignored.
                    var parsedLine = line.Split(analysis.ParamBreak, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        // A line with no '<' has one part, so indexing [1] throws and the line is
                        // dropped with an error logged.
                        currentSection.AddParam(parsedLine[0].Trim(analysis.Trims), parsedLine[1].TrimEnd(analysis.ParamEndTrims).Trim(analysis.Trims));
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteLineError("ImagePPLoader: line skipped: {0}, error:{1}", line, ex.Message);
                    }
                }
                else
                {
                    // parse section
                    if (currentSection != null)
                    {
                        // A repeated section name starts a separate section object; both are kept
                        // in order.
                        sections.Add(currentSection);
                    }
                    // "<Probe>" becomes the section name "Probe".
                    line = line.Trim(analysis.SectionTrims).Trim(analysis.Trims);
                    currentSection = creater(line);
                }
            }
            return sections;
        }
    }
    

    public class AnalysisPattern
    {
        /// <summary>
        /// Spaces and tabs are stripped from line ends, keys and values.
        /// </summary>
        public char[] Trims = new[] { ' ', '\t' };
        public string SectionStart = "<";
        public string SectionEnd = ">";
        public string SectionAlignSpace = "  ";

        public char Comment = '#';
        /// <summary>
        /// Splits a parameter line on "&lt;"; empty parts are dropped during the split.
        /// </summary>
        public string[] ParamBreak = { "<" };
        public char[] ParamEndTrims = { '>' };
        /// <summary>
        /// Strips the angle brackets from a section header before it is used as a name.
        /// </summary>
        public char[] SectionTrims = { '<', '>', };
    }
}
