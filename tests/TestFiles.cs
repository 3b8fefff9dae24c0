using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alsaren.ImagePP.Tests
{
    /// <summary>
    /// Writes the test's Settings.pp into the output folder, where ResourceManager and the native
    /// library read it, and the .pp files that it names.
    /// </summary>
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "alsaren-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static void WriteSettings(string shippedRoot, string userFolder)
        {
            Write(AppContext.BaseDirectory, "Settings.pp",
                  "<Path>\nShippedRoot <" + shippedRoot + ">\n<PathManager>\nUserdefinedFolder <" + userFolder + ">\n");
        }

        public static void Write(string root, string relativePath, string text)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>
        /// A shipped folder for family C, probe P1 and application Abd. Level n (1 base, 2 family,
        /// 3 probe, 4 probe application, 5 clinical base, 6 clinical application) sets Ln..L6 of
        /// section Level to mark + n, so Lk tells which level won it.
        /// </summary>
        public static string NewShippedFolder()
        {
            string root = NewFolder();
            WriteSettings(root, NewFolder());
            Write(root, "ImagePP/FileConfig.pp", "FileNumbers <1>\nFile0 <Common.pp>\n");
            Write(root, "ImagePP/Common.pp", "<Level>\nL0 <0>\nL1 <0>\n");
            WriteLevel(root, "ImgResBase.pp", 1, 0,
                       "<Lists>\nInts <1 2>\nDoubles <0.5 1.5>\nNames <a b>\nFlag <true>\nScale <2.5>\nTitle <Base>\n" +
                       "<Bad>\nNumber <x1>\nInts <1 x>\n");
            WriteLevel(root, "C/ImgResGrp.pp", 2, 0, "");
            WriteLevel(root, "C/P1/ImgResXdr.pp", 3, 0, "");
            WriteLevel(root, "C/P1/Abd/ImgResCln.pp", 4, 0, "");
            WriteLevel(root, "Clns/ImgResClnBase.pp", 5, 0, "");
            WriteLevel(root, "Clns/Abd/ImgResCln.pp", 6, 0, "");
            return root;
        }

        public static void WriteLevel(string root, string relativePath, int level, int mark, string more)
        {
            string text = "# level " + level + "\n<Level>\n";
            for (int i = level; i <= 6; i++)
            {
                text += "L" + i + " <" + (mark + level) + ">  # set by level " + level + "\n";
            }
            Write(root, "ImagePP/" + relativePath, text + more);
        }
    }
}
