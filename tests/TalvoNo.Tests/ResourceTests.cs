using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace TalvoNo.Tests
{
    public class ResourceTests
    {
        private static readonly Assembly Program = typeof(TalvoNo.Properties.Resources).Assembly;

        [Fact]
        public void StringsAreReadFromTheResx()
        {
            Assert.Equal("Do not show again", TalvoNo.Properties.Resources.labelPrintCheckBox);
            // The file dialogs throw on a filter without '|'.
            Assert.Contains("|", TalvoNo.Properties.Resources.comboPDF);
        }

        [Fact]
        public void EveryImageThePrintSettingsWindowLoadsIsBuiltIn()
        {
            string source = File.ReadAllText(Path.Combine(RepositoryRoot(), "001_TalvoNo", "src", "Utility", "PrintSettingsWindow.xaml.cs"));
            string[] images = Regex.Matches(source, "/ewpexapp;component/(Images/[^\"]+)")
                .Cast<Match>().Select(m => m.Groups[1].Value.ToLowerInvariant()).Distinct().ToArray();
            Assert.Equal(16, images.Length);

            using (Stream stream = Program.GetManifestResourceStream("ewpexapp.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                string[] keys = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
                Assert.All(images, image => Assert.Contains(image, keys));
            }
        }

        private static string RepositoryRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "001_TalvoNo")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }
}
