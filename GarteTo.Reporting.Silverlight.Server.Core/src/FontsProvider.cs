/*
 * Indexes the font files in the Windows Fonts folder by family name and weight, and packs the
 * files for one such key into a package written to a stream. The instance constructor does the
 * scan once, filling a map from keys built by GetFontFamilyKey to file paths. GetFontSource then
 * looks up a key in the same format and hands the files to Packaging.CreatePackage. A static table
 * answers whether a name is one of a fixed set of default fonts.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Collections.Generic;
using System.Windows.Media;
using System.Text;
using System.Windows;
using System.Windows.Markup;


namespace GarteTo.Reporting.Silverlight.Server.Core
{
    public class FontsProvider
    {
        #region Fields
        /// <summary>
        /// Used as a set: only the keys matter, and lookups with the default comparer are
        /// case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, object> defaultFontNames;
        /// <summary>
        /// Maps 'family; weight' keys to the distinct font files that provide that face.
        /// </summary>
        private readonly Dictionary<string, List<string>> fontFilesByFontNames = new Dictionary<string, List<string>>();
        #endregion

        #region Constructors
        static FontsProvider()
        {
            defaultFontNames = new Dictionary<string, object>();

            defaultFontNames.Add("Arial", null);
            defaultFontNames.Add("Comic Sans MS", null);
            defaultFontNames.Add("Courier New", null);
            defaultFontNames.Add("Georgia", null);
            defaultFontNames.Add("Lucida Sans Unicode", null);
            defaultFontNames.Add("Portable User Interface", null);
            defaultFontNames.Add("Times New Roman", null);
            defaultFontNames.Add("Trebuchet MS", null);
            defaultFontNames.Add("Verdana", null);
            defaultFontNames.Add("Webdings", null);
        }

        public FontsProvider()
        {
            try
            {
                // The Fonts folder is reached as a sibling of the System folder, so
                // C:\Windows\System32 gives C:\Windows\System32\..\Fonts.
                string systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                systemPath = Path.Combine(systemPath, "..\\Fonts");

                string[] fontsFiles = Directory.GetFiles(systemPath);

                foreach (string fontFile in fontsFiles)
                {
                    ICollection<FontFamily> fontFamilies = Fonts.GetFontFamilies(fontFile);
                    if (fontFamilies != null)
                    {
                        foreach (FontFamily fontFamily in fontFamilies)
                        {
                            foreach (FamilyTypeface familyTypeface in fontFamily.FamilyTypefaces)
                            {
                                // Every localized family name gets its own key, so one file can be
                                // listed under several names, and each weight of the family adds
                                // another key.
                                foreach (KeyValuePair<XmlLanguage, string> familyName in fontFamily.FamilyNames)
                                {
                                    string fontFamilyKey = GetFontFamilyKey(familyName.Value, familyTypeface.Weight);
                                    List<string> fontFiles;
                                    fontFilesByFontNames.TryGetValue(fontFamilyKey, out fontFiles);

                                    if (fontFiles == null)
                                    {
                                        fontFiles = new List<string>();
                                        fontFilesByFontNames.Add(fontFamilyKey, fontFiles);
                                        fontFiles.Add(fontFile);
                                    }
                                    else
                                        if (!fontFiles.Contains(fontFile))
                                        fontFiles.Add(fontFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the scan but keeps the entries found so far; logging goes
                // through CoreLogger, which needs a current HTTP request.
                CoreLogger.Error("FontsProvider::ctor", ex);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Leaves outStream untouched when the key is unknown.
        /// </summary>
        public void GetFontSource(string fontFamilyKey, Stream outStream)
        {
            List<string> fontFiles;
            fontFilesByFontNames.TryGetValue(fontFamilyKey, out fontFiles);
            if (fontFiles == null)
                return;
            Packaging.CreatePackage(fontFiles.ToArray(), outStream, CompressionOption.Maximum);
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Example: 'Arial' with FontWeights.Bold gives 'Arial; Bold'; GetFontSource must be called
        /// with keys in this format.
        /// </summary>
        public static string GetFontFamilyKey(string familyName, FontWeight fontWeight)
        {
            StringBuilder sb = new StringBuilder(256);
            sb.Append(familyName);
            sb.Append("; ");
            sb.Append(fontWeight.ToString());
            return sb.ToString();
        }

        public static bool IsDefaultFont(string fontFamily)
        {
            return defaultFontNames.ContainsKey(fontFamily);
        }
        #endregion
    }
}
