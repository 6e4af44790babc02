/*
 * Checks that the fr, en and es catalogs hold every localization key the Core and App sources ask
 * for, with placeholders that match the argument count. CollectKeys scans each project's src
 * folder with the regexes declared above the test and skips files that the csproj removes. It
 * records each key together with the number of arguments its call passes, and CountArgs supplies
 * that number for Format and Tf. The test then loads each catalog through JsonLocalizationService
 * and gathers every mismatch before asserting, so a single run lists all of them.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using StudioMaster.Core.Localization;
using Xunit;

namespace StudioMaster.Tests;

public class LocalizationCatalogTests
{
    // A key is a dotted name such as "Status.Ready" or "Ai.Issue.PhaseRisk".
    private const string Key = @"[A-Z][A-Za-z0-9]*(?:\.[A-Za-z0-9]+)+";
    // GetString("k") and T("k", fallback) take no arguments; Format("k", ...) and Tf("k", fallback, ...) are followed by theirs.
    private static readonly Regex Call = new(@"\b(?<c>GetString|T|Format|Tf)\(\s*""(?<k>" + Key + @")""");
    // Loc["k"], Current?["k"] and Loc[flag ? "k1" : "k2"].
    private static readonly Regex Indexer = new(@"\b(?:Loc|Current)\??\[(?<e>[^\]]*)\]");
    // Reason keys returned from switch arms, such as "ProGate.ExportPack".
    private static readonly Regex Arm = new(@"=>\s*""(?<k>" + Key + @")""");
    // Markup bindings such as {Binding Loc[Status.Ready]}.
    private static readonly Regex Markup = new(@"\bLoc\[(?<k>" + Key + @")\]");
    /// <summary>
    /// Finds quoted keys inside an indexer expression, so both branches of a conditional are
    /// collected.
    /// </summary>
    private static readonly Regex Literal = new(@"""(?<k>" + Key + @")""");
    /// <summary>
    /// Captures the index of placeholders such as {0}, {1,8} or {2:F1}.
    /// </summary>
    private static readonly Regex Placeholder = new(@"\{(\d+)[,:}]");

    [Fact]
    public void EveryKeyTheCodeAsksForIsInEachCatalogWithItsPlaceholders()
    {
        var asked = CollectKeys(FindRoot());
        Assert.NotEmpty(asked);

        var wrong = new List<string>();
        foreach (var code in new[] { "fr", "en", "es" })
        {
            var loc = new JsonLocalizationService(code);
            Assert.Equal(code, loc.CurrentLanguage);
            var keys = loc.GetKeys(code).ToHashSet();
            foreach (var (key, args) in asked)
            {
                // A missing key gives null and counts as wrong; a present one yields the set of
                // placeholder indexes its text uses.
                var used = keys.Contains(key)
                    ? Placeholder.Matches(loc.GetString(key)).Select(m => int.Parse(m.Groups[1].Value)).ToHashSet()
                    : null;
                // Format("K.A", x, y) passes 2 arguments, so the text must use exactly {0} and
                // {1}; a missing {1} or an extra {2} fails.
                if (used is null || !used.SetEquals(Enumerable.Range(0, args)))
                    wrong.Add($"{code}: {key} ({args} args)");
            }
        }

        Assert.Equal(new[] { "fr", "en", "es" }, new JsonLocalizationService("en").AvailableLanguages.Select(d => d.Code));
        Assert.Empty(wrong);
    }

    private static HashSet<(string Key, int Args)> CollectKeys(string root)
    {
        // Being a set, a key asked for with the same count in many places is checked once, while
        // the same key with two different counts is checked twice.
        var asked = new HashSet<(string, int)>();
        foreach (var project in new[] { "StudioMaster.Core", "StudioMaster.App" })
        {
            var dir = Path.Combine(root, project);
            // Files the project leaves out of its build (Compile/AvaloniaXaml Remove) ask for nothing.
            var csproj = File.ReadAllText(Directory.GetFiles(dir, "*.csproj")[0]);
            // Every Remove attribute counts, and its semicolon-separated paths are resolved
            // against the project folder so they compare equal to the enumerated file paths.
            var removed = Regex.Matches(csproj, @"Remove=""([^""]*)""")
                .SelectMany(m => m.Groups[1].Value.Split(';'))
                .Select(p => Path.GetFullPath(Path.Combine(dir, p.Trim())))
                .ToHashSet();
            foreach (var file in Directory.EnumerateFiles(Path.Combine(dir, "src"), "*", SearchOption.AllDirectories))
            {
                if (removed.Contains(Path.GetFullPath(file))) continue;
                var text = File.ReadAllText(file);
                if (file.EndsWith(".axaml"))
                {
                    foreach (Match m in Markup.Matches(text)) asked.Add((m.Groups["k"].Value, 0));
                }
                else if (file.EndsWith(".cs"))
                {
                    foreach (Match m in Call.Matches(text))
                    {
                        var c = m.Groups["c"].Value;
                        // Tf carries a fallback before its arguments: Tf("K.A", "fb", x) leaves
                        // two top-level commas after the key, and subtracting one gives 1.
                        var args = c is "Format" or "Tf" ? CountArgs(text, m.Index + m.Length) - (c == "Tf" ? 1 : 0) : 0;
                        asked.Add((m.Groups["k"].Value, args));
                    }
                    foreach (Match m in Indexer.Matches(text))
                        foreach (Match k in Literal.Matches(m.Groups["e"].Value)) asked.Add((k.Groups["k"].Value, 0));
                    foreach (Match m in Arm.Matches(text)) asked.Add((m.Groups["k"].Value, 0));
                }
            }
        }
        return asked;
    }

    // Counts the top-level commas from after the key to the call's closing parenthesis, skipping
    // string literals, so it gives the number of arguments that follow the key.
    private static int CountArgs(string s, int i)
    {
        int depth = 0, commas = 0;
        for (; i < s.Length; i++)
        {
            var c = s[i];
            // Commas and brackets inside a string literal are skipped, and a backslash skips the
            // character it escapes.
            if (c == '"') { while (s[++i] != '"') if (s[i] == '\\') i++; }
            else if (c is '(' or '[' or '{') depth++;
            else if (c is ')' or ']' or '}') { if (depth-- == 0) break; }
            else if (c == ',' && depth == 0) commas++;
        }
        return commas;
    }

    /// <summary>
    /// Walks up from this source file's build-time path to the first folder holding
    /// StudioMaster.sln.
    /// </summary>
    private static string FindRoot([CallerFilePath] string here = "")
    {
        var dir = new DirectoryInfo(Path.GetDirectoryName(here)!);
        while (!File.Exists(Path.Combine(dir.FullName, "StudioMaster.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }
}
