/*
 * Checks that ImagePPNative and ImagePPNative_Win read the folder that TestFiles.NewShippedFolder
 * builds. The tests cover typed values, lists and list items, which levels each form of Initial
 * loads, and the defaults given for text that does not convert. xUnit builds a new instance for
 * each test, so each test gets a fresh folder and a Settings.pp that points at it.
 */
using System.Collections.Generic;
using Alsaren.DataManager.Process;
using Xunit;

namespace Alsaren.ImagePP.Tests
{
    /// <summary>
    /// ImagePPNative and ImagePPNative_Win over the stand-in library built from stubs/ImagePPMsg.
    /// </summary>
    public class NativeTests
    {
        private readonly string m_root = TestFiles.NewShippedFolder();

        [Fact]
        public void ReadsShippedParametersThroughTheLinuxLibrary()
        {
            var native = new ImagePPNative();
            Assert.True(native.Initial("C", "P1", "Abd"));
            // Level n of the folder sets Ln..L6 to n, so L4 reading 4 shows that level 4 was the
            // highest level to set it.
            Assert.Equal(4, native.GetValue("Level", "L4", -1));
            Assert.Equal(2.5, native.GetValue("Lists", "Scale", 0.0));
            Assert.Equal(2.5f, native.GetValue("Lists", "Scale", 0f));
            Assert.True(native.GetValue("Lists", "Flag", false));
            Assert.Equal("Base", native.GetValue("Lists", "Title", ""));
            var ints = new List<int>();
            // A null default is accepted, and the list takes the two parsed values.
            Assert.True(native.GetParameter("Lists", "Ints", ints, null));
            Assert.Equal(new[] { 1, 2 }, ints);
            var doubles = new List<double>();
            Assert.True(native.GetParameter("Lists", "Doubles", doubles, null));
            Assert.Equal(new[] { 0.5, 1.5 }, doubles);
            var names = new List<string>();
            Assert.True(native.GetParameter("Lists", "Names", names, null));
            Assert.Equal(new[] { "a", "b" }, names);
            Assert.Equal(2, native.GetParamInArray("Lists", "Ints", 1, -1));
            Assert.Equal("none", native.GetValue("Lists", "Missing", "none"));
            // Dispose is called twice, and the test passes only if the second call does not throw.
            native.Dispose();
            native.Dispose();
        }

        [Fact]
        public void ReadsShippedParametersThroughTheWindowsLibrary()
        {
            using (var native = new ImagePPNative_Win())
            {
                Assert.True(native.Initial("C", "P1", "Abd"));
                Assert.Equal(6, native.GetValue("Level", "L6", -1));
                var doubles = new List<double>();
                Assert.True(native.GetParameter("Lists", "Doubles", doubles, null));
                Assert.Equal(new[] { 0.5, 1.5 }, doubles);
            }
        }

        [Fact]
        public void LoadsTheNamedLevelsInOrder()
        {
            using (var native = new ImagePPNative())
            {
                Assert.True(native.Initial("C", "P1", "Abd"));
                for (int level = 1; level <= 6; level++)
                {
                    Assert.Equal(level, native.GetValue("Level", "L" + level, -1));
                }
                // A level with no name is skipped, and the included files are left out.
                Assert.True(native.Initial("C", "", "Abd"));
                // With no probe, levels 3 and 4 are not read, so L4 keeps 2 from the family level,
                // while L6 still gets 6 from the clinical application level.
                Assert.Equal(2, native.GetValue("Level", "L4", -1));
                Assert.Equal(6, native.GetValue("Level", "L6", -1));
                Assert.Equal(-1, native.GetValue("Level", "L0", -1));
                // L2 reading 1 shows that the family level is not read, and L6 reading 5 shows
                // that the clinical application level is not read.
                Assert.True(native.Initial());
                Assert.Equal(1, native.GetValue("Level", "L2", -1));
                Assert.Equal(5, native.GetValue("Level", "L6", -1));
            }
            using (var native = new ImagePPNative())
            {
                // Settings.pp now points the shipped root at an empty folder, and Initial reports
                // false.
                TestFiles.WriteSettings(TestFiles.NewFolder(), m_root);
                Assert.False(native.Initial("C", "P1", "Abd"));
            }
        }

        [Fact]
        public void GivesTheDefaultForValuesThatDoNotConvert()
        {
            using (var native = new ImagePPNative())
            {
                Assert.True(native.Initial("C", "P1", "Abd"));
                int number;
                // Here the default comes before the out argument, unlike in
                // ResourceMsgImp.GetParameter; "x1" does not parse, so the call returns false and
                // number gets 7.
                Assert.False(native.GetParameter("Bad", "Number", 7, out number));
                Assert.Equal(7, number);
                var ints = new List<int>();
                Assert.False(native.GetParameter("Bad", "Ints", ints, new[] { 4, 5 }));
                Assert.Equal(new[] { 4, 5 }, ints);
                // Item 1 of "1 x" is "x", and item 2 of a two-item list is past the end, so both
                // reads give the default.
                Assert.Equal(-1, native.GetParamInArray("Bad", "Ints", 1, -1));
                Assert.Equal(-1, native.GetParamInArray("Lists", "Ints", 2, -1));
                // A single value is read as item 0.
                Assert.True(native.GetParamInArray("Lists", "Flag", 0, false));
            }
        }
    }
}
