/*
 * Checks ImagePpUser against two user maps, FlowMap.pp and GrayMap.pp, written under MapSetting in
 * a fresh user folder. The tests cover reading values from both maps, editing and saving each map,
 * clearing sections and reading mode override sections. The constructor points Settings.pp at that
 * folder, with an empty shipped root, before any ImagePpUser is made, and NewUser asserts that
 * Initial succeeds. Reads through a second instance show what SaveFile wrote.
 */
using System.Collections.Generic;
using System.IO;
using Alsaren.DataManager.Infrastructure;
using Alsaren.DataManager.Process;
using Alsaren.ImagePPs.Process;
using Xunit;

namespace Alsaren.ImagePP.Tests
{
    public class UserMapTests
    {
        private readonly string m_folder = TestFiles.NewFolder();

        public UserMapTests()
        {
            TestFiles.WriteSettings(TestFiles.NewFolder(), m_folder);
            TestFiles.Write(m_folder, "MapSetting/FlowMap.pp",
                            "# flow map\n<Flow>\nGain <12>\nScale <0.5>\nInvert <1>\nName <Rainbow>\nLevels <1 2>\n" +
                            "<Flow_Mcfi>\nGain <20>\nLevels <7 8 9>\n<Both>\nGain <1>\nScale <3>\n");
            TestFiles.Write(m_folder, "MapSetting/GrayMap.pp", "<Gray>\nCurve <10 20 30>\n<Both>\nGain <2>\n");
        }

        private static ImagePpUser NewUser()
        {
            var user = new ImagePpUser();
            Assert.True(user.Initial());
            return user;
        }

        [Fact]
        public void ReadsUserMaps()
        {
            var user = NewUser();
            Assert.Equal(12, user.GetValue("Flow", "Gain", 0));
            Assert.Equal(0.5, user.GetValue("Flow", "Scale", 0.0));
            // Invert is stored as 1 and reads as true.
            Assert.True(user.GetValue("Flow", "Invert", false));
            Assert.Equal("Rainbow", user.GetValue("Flow", "Name", ""));
            var levels = new List<int>();
            Assert.True(user.GetParameter("Flow", "Levels", levels, new[] { 9, 9, 9, 9 }));
            // The two stored items fill the front of the list, and the default supplies the last
            // two.
            Assert.Equal(new[] { 1, 2, 9, 9 }, levels);
            // Gray.Curve comes from the gray map, so one instance reads values from both files.
            Assert.Equal(30, user.GetParamInArray("Gray", "Curve", 2, 0));
            Assert.Equal(-1, user.GetValue("Flow", "Missing", -1));
        }

        [Fact]
        public void EditsAndSavesUserMaps()
        {
            var user = NewUser();
            Assert.True(user.SetParameter(UserDefineMapTypes.FlowMap, "Flow", "Gain", "15"));
            // Braces in a value reach the log as they are.
            Assert.True(user.SetParameter(UserDefineMapTypes.GrayMap, "Gray", "Note", "a{0}b"));
            // New sections, including GlobalParameters, are accepted as well, and they read back
            // after saving.
            Assert.True(user.SetParameter(UserDefineMapTypes.GrayMap, "Extra", "Depth", "4"));
            Assert.True(user.SetParameter(UserDefineMapTypes.GrayMap, "GlobalParameters", "Top", "1"));
            // A section in both maps takes each value in the chosen map only.
            Assert.True(user.SetParameter(UserDefineMapTypes.GrayMap, "Both", "Scale", "4"));
            Assert.True(user.SetParameter(UserDefineMapTypes.FlowMap, "Both", "Gain", "5"));
            // The edit can be read before any save.
            Assert.Equal(15, user.GetValue("Flow", "Gain", 0));
            user.SaveFile(UserDefineMapTypes.FlowMap);
            user.SaveFile(UserDefineMapTypes.GrayMap);

            var saved = NewUser();
            Assert.Equal(15, saved.GetValue("Flow", "Gain", 0));
            // Scale was not edited, and it survives the save as 0.5.
            Assert.Equal(0.5, saved.GetValue("Flow", "Scale", 0.0));
            Assert.Equal("a{0}b", saved.GetValue("Gray", "Note", ""));
            Assert.Equal(4, saved.GetValue("Extra", "Depth", 0));
            Assert.Equal(1, saved.GetValue("GlobalParameters", "Top", 0));
            // Saved values are written with a space inside each bracket, as in "Scale < 4 >";
            // Both.Scale lands in GrayMap.pp and Both.Gain in FlowMap.pp.
            Assert.Contains("Scale < 4 >", File.ReadAllText(Path.Combine(m_folder, "MapSetting/GrayMap.pp")));
            Assert.Contains("Gain < 5 >", File.ReadAllText(Path.Combine(m_folder, "MapSetting/FlowMap.pp")));
        }

        [Fact]
        public void ClearsSectionsAndTellsWhatIsThere()
        {
            var user = NewUser();
            Assert.True(user.HasSection("Flow_Mcfi"));
            Assert.True(user.HasParam("Flow", "Gain"));
            Assert.False(user.HasParam("Flow", "Missing"));
            Assert.False(user.HasSection("Missing"));

            // Clearing removes the whole section, so HasSection turns false and Gain gives the
            // default.
            user.ClearSection(UserDefineMapTypes.FlowMap, "Flow_Mcfi");
            Assert.False(user.HasSection("Flow_Mcfi"));
            Assert.Equal(-1, user.GetValue("Flow_Mcfi", "Gain", -1));
            // The flow map keeps a section that is cleared from the gray map.
            user.ClearSection(UserDefineMapTypes.GrayMap, "Both");
            // Both.Gain reads 1 from FlowMap.pp; GrayMap.pp held 2.
            Assert.Equal(1, user.GetValue("Both", "Gain", -1));
            user.SaveFile(UserDefineMapTypes.FlowMap);
            user.SaveFile(UserDefineMapTypes.GrayMap);

            var saved = NewUser();
            // After saving, the cleared section stays gone for a new instance.
            Assert.False(saved.HasSection("Flow_Mcfi"));
            Assert.Equal(1, saved.GetValue("Both", "Gain", -1));
            Assert.True(saved.HasParam("Flow", "Gain"));
        }

        [Fact]
        public void ReadsOverrideSectionsByMode()
        {
            var user = NewUser();
            string suffix = ImagePPEx.GetModeSuffix("Mcfi");
            // Flow_Mcfi holds Gain 20, so the override wins.
            Assert.Equal(20, user.GetValue("Flow", suffix, "Gain", 0));
            // Flow_Mcfi has no Scale, so the read falls back to Flow's 0.5.
            Assert.Equal(0.5, user.GetValue("Flow", suffix, "Scale", 0.0));
            var levels = new List<int>();
            Assert.True(user.GetParameter("Flow", suffix, "Levels", levels, new[] { 0 }));
            Assert.Equal(new[] { 7, 8, 9 }, levels);
            // There is no Flow_Mpdi section, so item 0 comes from Flow's Levels, which is 1.
            Assert.Equal(1, user.GetParamInArray("Flow", "_Mpdi", "Levels", 0, -1));

            Assert.Equal("_Mpdi", ImagePPEx.GetModeSuffix("Npdi"));
            Assert.Equal("_Flow", ImagePPEx.GetModeSuffix("B", N.CFI));
            Assert.Equal("", ImagePPEx.GetModeSuffix("B"));
            // The enum values are 0, 1 and 2 in declared order, so TOTALPDIFIM passes 1 and
            // MCFIFIM passes 2.
            Assert.Equal("_Mpdi", ImagePPEx.GetModeSuffix((int)ActionConstants.UIType.TOTALPDIFIM));
            Assert.Equal("_Mcfi", ImagePPEx.GetModeSuffix((int)ActionConstants.UIType.MCFIFIM));
        }
    }
}
