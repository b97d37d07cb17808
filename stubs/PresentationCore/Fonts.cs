// Stand-in for WPF's PresentationCore (Mono has none): the font types that FontsProvider calls,
// reading the family names and weights of font files through System.Drawing.
using System.Collections.Generic;
using System.Drawing.Text;

namespace System.Windows
{
    public struct FontWeight
    {
        private readonly int _weight;

        internal FontWeight(int weight)
        {
            _weight = weight;
        }

        public override string ToString()
        {
            return _weight == 700 ? "Bold" : _weight == 400 ? "Normal" : _weight.ToString(Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace System.Windows.Markup
{
    public sealed class XmlLanguage
    {
        private XmlLanguage(string ietfLanguageTag)
        {
            IetfLanguageTag = ietfLanguageTag;
        }

        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            return new XmlLanguage(ietfLanguageTag);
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
            FamilyNames = new Dictionary<XmlLanguage, string> { { XmlLanguage.GetLanguage("en-us"), name } };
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
                foreach (Drawing.FontFamily family in collection.Families)
                {
                    bool bold = !family.IsStyleAvailable(Drawing.FontStyle.Regular) && family.IsStyleAvailable(Drawing.FontStyle.Bold);
                    families.Add(new FontFamily(family.Name, new FontWeight(bold ? 700 : 400)));
                }
            }
            return families;
        }
    }
}
