/*
 * Reads a catalog JSON of categories and parts into searchable PartInfo records and filters them.
 * Load indexes categories by id and builds one PartInfo per part, taking family names and standard
 * labels from its category. It also resolves the part's file under the library root, records
 * whether that file exists and precomputes a normalized search string. Filter then matches that
 * string and exact field values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SWFastenersAddin
{
    /// <summary>One catalog entry, prepared for searching.</summary>
    public class PartInfo
    {
        public string Id, Standard, Category, Size, FileName, RelFile;
        public string DescNl, DescEn, Material, PartClass, Family, FamilyNl;
        public string StandardLabel, Alias;
        public int? Length;
        public double Diameter;
        public double? MassG;
        public bool Free, Available;
        public string FullPath;
        public string Haystack;      // normalized, for search
        public string ShortNl, ShortEn;

        /// <summary>
        /// Takes the first run of digits in Size, so "M12" gives 12; a null size or one with no
        /// digits gives 0.
        /// </summary>
        public int SizeNumber =>
            int.TryParse(Regex.Match(Size ?? "", @"\d+").Value, out int n) ? n : 0;

        public string Desc(bool nl) { return nl ? DescNl : DescEn; }
        /// <summary>
        /// Falls back only when the short name is null: Standard "ISO 4017", Size "M8" and Length
        /// 20 give "ISO 4017 M8x20".
        /// </summary>
        public string Display(bool nl)
        {
            return (nl ? ShortNl : ShortEn) ?? (Standard + " " + Size +
                (Length.HasValue ? "x" + Length : ""));
        }
    }

    /// <summary>Loads the catalog JSON and resolves each entry to a file on disk.</summary>
    public class Catalog
    {
        public string Release;
        public string LibraryRoot;
        public List<PartInfo> Parts = new List<PartInfo>();

        private static string Norm(string s)
        {
            // Drops whitespace, -, _, ., :, /, × and x after lowercasing, so "M8 x 20" and "m8x20"
            // both become "m820"; haystacks and search tokens share this function so they compare
            // alike.
            return Regex.Replace((s ?? "").ToLowerInvariant(), @"[\s\-_.:/×x]", "");
        }

        public static Catalog Load(string catalogJson, string libraryRoot)
        {
            var c = new Catalog { LibraryRoot = ResolveRoot(libraryRoot) };
            var root = JObject.Parse(File.ReadAllText(catalogJson));
            c.Release = (string)root["release"];

            var cats = new Dictionary<string, JObject>();
            foreach (JObject cat in (JArray)root["categories"])
                cats[(string)cat["id"]] = cat;

            // A part whose category id is absent from categories makes the lookup throw; without a
            // matching standardsInfo entry StandardLabel falls back to the raw standard and Alias
            // stays null.
            foreach (JObject part in (JArray)root["parts"])
            {
                var cat = cats[(string)part["category"]];
                var si = cat["standardsInfo"]
                    ?.FirstOrDefault(s => (string)s["id"] == (string)part["standard"]);
                var p = new PartInfo
                {
                    Id = (string)part["id"],
                    Standard = (string)part["standard"],
                    Category = (string)part["category"],
                    Size = (string)part["size"],
                    Length = (int?)part["length"],
                    FileName = (string)part["fileName"],
                    RelFile = (string)part["file"],
                    ShortNl = (string)part["shortNameNl"],
                    ShortEn = (string)part["shortName"],
                    DescNl = (string)part["descriptionNl"],
                    DescEn = (string)part["descriptionEn"],
                    Material = (string)part["material"],
                    PartClass = (string)part["partClass"],
                    Diameter = (double?)part["d"] ?? 0,
                    MassG = (double?)part["massG"],
                    Free = (bool?)part["free"] ?? false,
                    Family = (string)cat["name"]["en"],
                    FamilyNl = (string)cat["name"]["nl"],
                    StandardLabel = (string)si?["iso"] ?? (string)part["standard"],
                    Alias = (string)si?["din"]
                };
                p.FullPath = Path.Combine(c.LibraryRoot,
                    p.RelFile.Replace('/', Path.DirectorySeparatorChar));
                // Availability is checked once here, so later file changes show only after a
                // reload.
                p.Available = File.Exists(p.FullPath);
                // Both languages go into one string so a search matches either; null fields join
                // as empty text.
                p.Haystack = Norm(string.Join(" ",
                    p.Display(true), p.Display(false), p.FileName, p.Size,
                    p.StandardLabel, p.Alias, p.Family, p.FamilyNl,
                    p.Material, p.PartClass, p.DescNl, p.DescEn, "" + p.Length));
                c.Parts.Add(p);
            }
            return c;
        }

        /// <summary>Accepts the library root, or a parent folder that holds it
        /// as "Fasteners".</summary>
        private static string ResolveRoot(string root)
        {
            if (string.IsNullOrEmpty(root)) return root;
            string inner = Path.Combine(root, "Fasteners");
            if (Directory.Exists(inner))
            {
                // A root that already holds folders starting with "EN ISO" is kept as the library
                // even if it also has a Fasteners subfolder.
                bool looksLikeStandards = Directory.GetDirectories(root)
                    .Any(d => Path.GetFileName(d).StartsWith("EN ISO",
                        StringComparison.OrdinalIgnoreCase));
                if (!looksLikeStandards)
                    return inner;
            }
            return root;
        }

        public IEnumerable<PartInfo> Filter(string search, string family,
            string size, string material, bool onlyAvailable)
        {
            // Tokens that normalize to nothing, such as a lone "-", are dropped; every remaining
            // token must occur in the haystack, so an empty search matches all parts.
            var tokens = (search ?? "").Split(new[] { ' ', ',' },
                StringSplitOptions.RemoveEmptyEntries).Select(Norm).Where(t => t.Length > 0).ToList();
            // Family is compared with the category id, and an empty filter value skips its test.
            // The query is lazy and is evaluated again on each enumeration.
            return Parts.Where(p =>
                (!onlyAvailable || p.Available) &&
                (string.IsNullOrEmpty(family) || p.Category == family) &&
                (string.IsNullOrEmpty(size) || p.Size == size) &&
                (string.IsNullOrEmpty(material) || p.Material == material) &&
                tokens.All(t => p.Haystack.Contains(t)));
        }
    }
}
