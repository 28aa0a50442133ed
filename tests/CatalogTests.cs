using System;
using System.IO;
using System.Linq;
using SWFastenersAddin;
using Xunit;

namespace Tests
{
    static class Library
    {
        public const string Bolt12 = "EN ISO 4017/ISO 4017 M12x40.SLDPRT", Bolt8 = "EN ISO 4017/ISO 4017 M8x30.SLDPRT";

        /// <summary>A new add-in folder with the shipped catalog.json and, below sub, the part
        /// files named.</summary>
        public static string Make(string sub, params string[] files)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            foreach (string f in files)
            {
                string path = Path.Combine(dir, sub, f);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "");
            }
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.json"),
                Path.Combine(dir, "catalog.json"));
            return dir;
        }

        public static Catalog Load(string dir)
        {
            return Catalog.Load(Path.Combine(dir, "catalog.json"), dir);
        }
    }

    public class CatalogTests
    {
        [Fact]
        public void Load_MapsFields_FindsFasteners_AndMarksAvailableParts()
        {
            string dir = Library.Make("Fasteners", Library.Bolt12, Library.Bolt8);
            var c = Library.Load(dir);
            Assert.Equal(Path.Combine(dir, "Fasteners"), c.LibraryRoot);
            Assert.Equal("2026.1", c.Release);
            PartInfo b = c.Parts[1], w = c.Parts[3];
            Assert.Equal(new[] { "Hex bolts", "Zeskantbouten", "EN ISO 4017", "DIN 933" },
                new[] { b.Family, b.FamilyNl, b.StandardLabel, b.Alias });
            Assert.Equal("ISO 4017 M8x30", b.Display(false));
            Assert.Equal("Sluitring M12", w.Display(true));
            Assert.Equal("ISO 7089", w.StandardLabel);
            Assert.Null(w.Alias);
            Assert.Equal(new[] { true, true, false, false }, c.Parts.Select(p => p.Available));
        }

        [Fact]
        public void Load_KeepsARootThatHoldsStandardFolders()
        {
            string dir = Library.Make("", Library.Bolt12);
            Directory.CreateDirectory(Path.Combine(dir, "Fasteners"));
            Assert.True(Library.Load(dir).Parts[0].Available);
        }

        [Fact]
        public void Filter_MatchesEveryNormalizedToken_AndTheFamilyById()
        {
            var c = Library.Load(Library.Make("Fasteners", Library.Bolt12, Library.Bolt8));
            Func<string, string, string> ids = (search, family) =>
                string.Join(" ", c.Filter(search, family, null, null, false).Select(p => p.Id));
            Assert.Equal("b12x40 b8x30 n8 w12", ids(null, null));
            Assert.Equal("b8x30", ids("M8 x 30", null));
            Assert.Equal("b8x30", ids("m8x30, din933", null));
            Assert.Equal("", ids("M8x30 A2", null));
            Assert.Equal("n8", ids("", "nuts"));
            Assert.Equal("", ids("", "Hex nuts"));
        }
    }
}
