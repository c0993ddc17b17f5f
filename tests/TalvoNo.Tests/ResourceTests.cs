/*
 * Checks the program's resources. Strings must come from the resx, format strings must render the
 * values their callers pass, and every PNG path written in the program's .cs and .xaml sources
 * must be among the compiled WPF resources. That last check finds the source tree by walking up
 * from the test's base folder.
 */
using System.Collections;
using System.Globalization;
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
        public void FormatStringsShowTheValuesTheirCallersPass()
        {
            // PageElement.PageCountString and ConvertorPixelToMilliMargin format these.
            Assert.Equal("Page 2 / 5", string.Format(TalvoNo.Properties.Resources.labelPrintHeaderPageNumber, 2, 5));
            // 12.46 gives 12.5, so this format rounds to one decimal; the invariant culture keeps
            // a dot as the decimal point on any machine.
            Assert.Equal("12.5 mm", string.Format(CultureInfo.InvariantCulture, TalvoNo.Properties.Resources.labelMarginMM, 12.46));
            // 0.4906 gives 0.49: two decimals here.
            Assert.Equal("0.49 in", string.Format(CultureInfo.InvariantCulture, TalvoNo.Properties.Resources.labelMarginInches, 0.4906));
        }

        [Fact]
        public void EveryImageTheProgramLoadsIsBuiltIn()
        {
            // Files under obj are skipped so build output is not counted. Matches are lowercased
            // to compare with the WPF resource keys, which are lowercase, and repeats collapse.
            string[] images = Directory.EnumerateFiles(Path.Combine(RepositoryRoot(), "TalvoNo", "src"), "*.*", SearchOption.AllDirectories)
                .Where(path => (path.EndsWith(".cs") || path.EndsWith(".xaml")) && !path.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(path => Regex.Matches(File.ReadAllText(path), @"Images/[\w.]+\.png").Cast<Match>())
                .Select(m => m.Value.ToLowerInvariant()).Distinct().ToArray();
            // The print settings window's 16, the toolbar icons and the margin grip.
            Assert.Equal(55, images.Length);

            using (Stream stream = Program.GetManifestResourceStream("ewpexapp.g.resources"))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                // The keys are the resource paths, in the same form as the matches above.
                string[] keys = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
                Assert.All(images, image => Assert.Contains(image, keys));
            }
        }

        private static string RepositoryRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
            // With no TalvoNo folder above, Parent reaches null and FullName throws.
            while (!Directory.Exists(Path.Combine(folder.FullName, "TalvoNo")))
            {
                folder = folder.Parent;
            }
            return folder.FullName;
        }
    }
}
