/*
 * Checks that the English and Chinese resource dictionaries define the same x:Key set, and that
 * every "lang…" key the C# sources read through Resources["…"] exists in it.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace MotorTuning.Tests;

public class LanguageTests
{
    static readonly XNamespace Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    static string SourceFolder()
    {
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs from the test's output folder to the first folder that holds
        // src/MotorTuning.csproj.
        while (!File.Exists(Path.Combine(folder.FullName, "src", "MotorTuning.csproj")))
        {
            folder = folder.Parent!;
        }
        return Path.Combine(folder.FullName, "src");
    }

    static HashSet<string> Keys(string file)
    {
        return XDocument.Load(Path.Combine(SourceFolder(), "Resources", file)).Root!.Elements()
            .Select(element => (string)element.Attribute(Xaml + "Key")!).ToHashSet();
    }

    [Fact]
    public void BothLanguagesHoldEveryCaptionTheCodeReads()
    {
        var english = Keys("Language-en-US.xaml");
        var chinese = Keys("Language-zh-CN.xaml");
        Assert.Equal(english.OrderBy(k => k), chinese.OrderBy(k => k));

        var read = Directory.GetFiles(SourceFolder(), "*.cs")
            .SelectMany(file => Regex.Matches(File.ReadAllText(file), "Resources\\[\"(lang[^\"]*)\"\\]"))
            .Select(match => match.Groups[1].Value).ToHashSet();
        Assert.NotEmpty(read);
        Assert.Empty(read.Except(english));
    }
}
