// Stand-in for WPF's PresentationCore (Mono has none): the font types that FontsProvider calls,
// reading the family names of font files through System.Drawing and their weights from the files' OS/2 table.
using System.Collections.Generic;
using System.Drawing.Text;
using System.Globalization;
using System.IO;

namespace System.Windows
{
    public struct FontWeight
    {
        private static readonly string[] Names = { "Thin", "ExtraLight", "Light", "Normal", "Medium", "SemiBold", "Bold", "ExtraBold", "Black" };
        private readonly int _weight;

        internal FontWeight(int weight)
        {
            _weight = weight;
        }

        public override string ToString()
        {
            return _weight % 100 == 0 && _weight >= 100 && _weight <= 900 ? Names[_weight / 100 - 1] : _weight.ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Windows.Markup
{
    public sealed class XmlLanguage
    {
        internal XmlLanguage()
        {
        }
    }
}

namespace System.Windows.Media
{
    using System.Windows.Markup;

    public class FamilyTypeface
    {
        public FontWeight Weight { get; internal set; }
    }

    public class FontFamily
    {
        public IDictionary<XmlLanguage, string> FamilyNames { get; private set; }

        public ICollection<FamilyTypeface> FamilyTypefaces { get; private set; }

        internal FontFamily(string name, FontWeight weight)
        {
            // Each family name is keyed by an XmlLanguage that has no language tag at all, unlike
            // WPF, which keys family names by their real languages.
            FamilyNames = new Dictionary<XmlLanguage, string> { { new XmlLanguage(), name } };
            FamilyTypefaces = new List<FamilyTypeface> { new FamilyTypeface { Weight = weight } };
        }
    }

    public static class Fonts
    {
        /// <summary>
        /// The families of the font file <paramref name="location"/>; none when it is not a font file.
        /// </summary>
        public static ICollection<FontFamily> GetFontFamilies(string location)
        {
            // Only the single file at location is read, and a file that is not a font gives an
            // empty list; WPF's Fonts.GetFontFamilies also takes a folder and returns the families
            // of every font in it.
            var families = new List<FontFamily>();
            using (var collection = new PrivateFontCollection())
            {
                try
                {
                    collection.AddFontFile(location);
                }
                catch (Exception)
                {
                    return families;
                }
                var weight = new FontWeight(ReadWeightClass(location));
                foreach (Drawing.FontFamily family in collection.Families)
                    families.Add(new FontFamily(family.Name, weight));
            }
            return families;
        }

        /// <summary>The usWeightClass of the font file's OS/2 table; 400 (Normal) where it has none.</summary>
        private static int ReadWeightClass(string location)
        {
            using (FileStream file = File.OpenRead(location))
            {
                Func<long, int, byte[]> read = (at, count) =>
                {
                    var bytes = new byte[count];
                    file.Position = at;
                    file.Read(bytes, 0, count);
                    return bytes;
                };
                Func<long, int> word = at =>
                {
                    byte[] bytes = read(at, 2);
                    return bytes[0] << 8 | bytes[1];
                };
                long end = Math.Min(12 + 16 * word(4), file.Length - 15);
                for (long table = 12; table < end; table += 16)
                    if (Text.Encoding.ASCII.GetString(read(table, 4)) == "OS/2")
                        return word((word(table + 8) << 16 | word(table + 10)) + 4);
            }
            return 400;
        }
    }
}
