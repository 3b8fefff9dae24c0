/*
 * Checks ResourceMsgImp over the folder from TestFiles.NewShippedFolder. The tests cover which
 * level wins each value, how switching family, probe and application changes the files read, and
 * the defaults given for text that does not convert. Each read follows a CreateCache call, which
 * NewResource makes after construction and each test makes after a switch.
 */
using System.Collections.Generic;
using Alsaren.ImagePPs;
using Xunit;

namespace Alsaren.ImagePP.Tests
{
    public class ShippedTests
    {
        private readonly string m_root = TestFiles.NewShippedFolder();

        private static ResourceMsgImp NewResource(string family, string probe, string app)
        {
            var resource = new ResourceMsgImp(family, probe, app);
            resource.CreateCache();
            return resource;
        }

        [Fact]
        public void ReadsTheHighestLevelThatHoldsAValue()
        {
            var resource = NewResource("C", "P1", "Abd");
            for (int level = 1; level <= 6; level++)
            {
                // Lk is set by levels 1 to k, each time with value k, so reading k shows that the
                // highest level holding a value wins.
                Assert.Equal(level, resource.GetValue("Level", "L" + level, -1));
            }
            // L0 comes only from Common.pp, which FileConfig.pp includes; the 0 that Common.pp
            // gives L1 is beaten by the level files.
            Assert.Equal(0, resource.GetValue("Level", "L0", -1));
            Assert.Equal(2.5, resource.GetValue("Lists", "Scale", 0.0));
            Assert.True(resource.GetValue("Lists", "Flag", false));
            Assert.Equal("Base", resource.GetValue("Lists", "Title", ""));
            var ints = new List<int>();
            Assert.True(resource.GetParameter("Lists", "Ints", ints, new[] { 9, 9, 9 }));
            // The two parsed values fill the front of the list, and the default supplies the
            // third.
            Assert.Equal(new[] { 1, 2, 9 }, ints);
            Assert.Equal(1.5, resource.GetParamInArray("Lists", "Doubles", 1, 0.0));
            Assert.Equal(-1, resource.GetValue("Level", "Missing", -1));
        }

        [Fact]
        public void SwitchesLevels()
        {
            TestFiles.WriteLevel(m_root, "L/ImgResGrp.pp", 2, 10, "");
            TestFiles.WriteLevel(m_root, "L/P2/ImgResXdr.pp", 3, 10, "");
            TestFiles.WriteLevel(m_root, "L/P2/Card/ImgResCln.pp", 4, 10, "");
            TestFiles.WriteLevel(m_root, "Clns/Card/ImgResCln.pp", 6, 10, "");
            var resource = NewResource("C", "P1", "Abd");

            Assert.True(resource.UpdateProbeFamily("L"));
            resource.CreateCache();
            // Under family L there are no probe P1 files, so L4 keeps 12 from L/ImgResGrp.pp.
            Assert.Equal(12, resource.GetValue("Level", "L2", -1));
            Assert.Equal(12, resource.GetValue("Level", "L4", -1));

            Assert.True(resource.UpdateProbe("P2"));
            resource.CreateCache();
            Assert.Equal(13, resource.GetValue("Level", "L3", -1));
            Assert.Equal(13, resource.GetValue("Level", "L4", -1));

            Assert.True(resource.UpdateApp("Card"));
            resource.CreateCache();
            Assert.Equal(14, resource.GetValue("Level", "L4", -1));
            // L5 is 5 from Clns/ImgResClnBase.pp, which no switch replaces, while L6 is 16 from
            // Clns/Card.
            Assert.Equal(5, resource.GetValue("Level", "L5", -1));
            Assert.Equal(16, resource.GetValue("Level", "L6", -1));

            // A level file that was missing is read once it is there.
            Assert.False(resource.UpdateApp("Gyn"));
            TestFiles.WriteLevel(m_root, "Clns/Gyn/ImgResCln.pp", 6, 20, "");
            // The family is switched back to C before the retry, and UpdateApp then reports true
            // for Gyn.
            Assert.True(resource.UpdateProbeFamily("C"));
            Assert.True(resource.UpdateApp("Gyn"));
            resource.CreateCache();
            Assert.Equal(26, resource.GetValue("Level", "L6", -1));
        }

        [Fact]
        public void GivesTheDefaultForValuesThatDoNotConvert()
        {
            var resource = NewResource("C", "P1", "Abd");
            int number;
            Assert.False(resource.GetParameter("Bad", "Number", out number, 7));
            Assert.Equal(7, number);
            var ints = new List<int> { 3 };
            // The list's earlier item 3 is gone, so after a failure the list holds only the
            // default.
            Assert.False(resource.GetParameter("Bad", "Ints", ints, new[] { 4, 5 }));
            Assert.Equal(new[] { 4, 5 }, ints);
            Assert.Equal(-1, resource.GetParamInArray("Bad", "Ints", 1, -1));
            Assert.Equal(-1, resource.GetParamInArray("Lists", "Ints", 2, -1));
        }
    }
}
