/*
 * Checks the program's message texts and user settings against its own source and the message
 * table shipped in core. SourceTexts reads every .cs file under src, and FirstArguments cuts out
 * the first argument of each I18nHelper.GetMessage call. LiteralKeys turns that argument into the
 * keys it names, and HasText checks each key against the keys read from the embedded Messages.txt.
 * Other tests check message formatting, enum texts and how UserConfig reads back what it wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PellaRa.BridaRa;
using PellaRa.BridaRa.Services;
using Xunit;

namespace PellaRa.BridaRa.Tests
{
    public class ShellTests
    {
        private static readonly string SrcDir = FindSrcDir();

        /// <summary>
        /// Walks up from the test output folder to the first folder that holds src/View.UI.csproj,
        /// so the tests must run inside the source tree.
        /// </summary>
        private static string FindSrcDir()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "View.UI.csproj"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        private static IEnumerable<string> SourceTexts()
        {
            // Files under obj folders are left out, which keeps build-generated code out of the
            // scan.
            return Directory.EnumerateFiles(SrcDir, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .Select(File.ReadAllText);
        }

        // The keys of the message table that ships in core.
        private static readonly HashSet<string> TableKeys = ReadTableKeys();

        private static HashSet<string> ReadTableKeys()
        {
            // The text before each line's first '=' is a key, trimmed. Lines starting with # are
            // skipped, as are lines with no '=' or with an empty key.
            using (var reader = new StreamReader(typeof(I18nHelper).Assembly.GetManifestResourceStream("Messages.txt")))
            {
                return new HashSet<string>(reader.ReadToEnd().Split('\n')
                    .Where(l => !l.StartsWith("#") && l.IndexOf('=') > 0).Select(l => l.Substring(0, l.IndexOf('=')).Trim()));
            }
        }

        /// <summary>
        /// GetMessage returns an unknown key unchanged, as a test below shows, so the key must also
        /// be in the table and its text must not be blank.
        /// </summary>
        private static bool HasText(string key) => TableKeys.Contains(key) && I18nHelper.GetMessage(key).Trim().Length > 0;

        // The first argument of every I18nHelper.GetMessage call, as written.
        private static IEnumerable<string> FirstArguments(string code)
        {
            // Scans on from the opening parenthesis, skipping string contents and escaped
            // characters and counting nested brackets. It stops at a comma or closing bracket at
            // depth 0; because depth-- is compared before it decrements, only the bracket that
            // closes the call ends the argument. For GetMessage(ok ? "a" : "b", n) it yields ok ?
            // "a" : "b".
            foreach (Match m in Regex.Matches(code, @"I18nHelper\.GetMessage\("))
            {
                int depth = 0, i = m.Index + m.Length;
                bool inString = false;
                var start = i;
                for (; i < code.Length; i++)
                {
                    var c = code[i];
                    if (inString)
                    {
                        if (c == '\\') i++;
                        else if (c == '"') inString = false;
                    }
                    else if (c == '"') inString = true;
                    else if (c == '(' || c == '[' || c == '{') depth++;
                    else if ((c == ')' || c == ']' || c == '}') && depth-- == 0) break;
                    else if (c == ',' && depth == 0) break;
                }
                yield return code.Substring(start, i - start).Trim();
            }
        }

        // Literal keys: "a", "a" + "b", and both branches of cond ? "a" : "b"; keys built from values are skipped.
        private static IEnumerable<string> LiteralKeys(string argument)
        {
            // Interpolated strings name no fixed key.
            if (argument.StartsWith("$")) return Enumerable.Empty<string>();
            var literals = Regex.Matches(argument, "\"([^\"]*)\"").Cast<Match>().Select(x => x.Groups[1].Value).ToList();
            // For "A." + "B", the whole argument is literals joined by +, which gives the one key
            // A.B.
            if (Regex.IsMatch(argument, "^\"[^\"]*\"(\\s*\\+\\s*\"[^\"]*\")+$")) return new[] { string.Concat(literals) };
            // A + that remains once the literals are removed joins in a value, as in "A." + name,
            // so no key is taken. Otherwise each literal is a key, such as both branches of a
            // conditional.
            return Regex.Replace(argument, "\"[^\"]*\"", "").Contains("+") ? Enumerable.Empty<string>() : literals;
        }

        [Fact]
        public void EveryLiteralMessageKeyOfTheProgramHasAText()
        {
            var keys = SourceTexts().SelectMany(FirstArguments).SelectMany(LiteralKeys).Distinct().ToList();
            // The minimum count keeps a scanner that finds nothing from passing.
            Assert.True(keys.Count > 200, "found only " + keys.Count + " keys");
            var missing = keys.Where(k => !HasText(k)).ToList();
            Assert.Empty(missing);
        }

        // Keys built from an enum member or constant the code names: prefix + Member + suffix.
        [Theory]
        [InlineData("ExperimentType", "ExperimentType.", "")]
        [InlineData("StartRunCheckResult", "RunSettingControl.StartRunCheckResult.", "")]
        [InlineData("ReportType", "ReportPrintSettingWindow.Title.", "")]
        [InlineData("ReportType", "ReportPrintSettingWindow.Title.", ".Default")]
        [InlineData("Categoies", "SelectColumnWindow.", "")]
        [InlineData("UserType", "UserType.", "")]
        [InlineData("LoginResult", "LoginResult.", "")]
        [InlineData("PermissionItems", "PermissionItems.", "")]
        [InlineData("SnpGenotype", "SnpGenotype.", "")]
        [InlineData("AssayTaskType", "AssayTaskType.", "")]
        [InlineData("SnpAnalysisDataKind", "SnpAnalysisDataKind.", "")]
        [InlineData("InstrumentFaltType", "InstrumentFaltType.", "")]
        public void EveryBuiltKeyOfAMemberTheProgramNamesHasAText(string typeName, string prefix, string suffix)
        {
            // The lookahead drops method calls, so only members written as Type.Member count; a
            // use of ExperimentType.SNP would need the key ExperimentType.SNP.
            var members = SourceTexts()
                .SelectMany(code => Regex.Matches(code, @"\b" + typeName + @"\.(\w+)\b(?!\s*\()").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            // NotEmpty catches a type name that no longer matches anything.
            Assert.NotEmpty(members);
            var missing = members.Select(m => prefix + m + suffix).Where(k => !HasText(k)).ToList();
            Assert.Empty(missing);
        }

        [Fact]
        public void EveryCommandOfManagedDocumentCommandsHasAMenuText()
        {
            var code = File.ReadAllText(Path.Combine(SrcDir, "Common", "ManagedDocumentCommands.cs"));
            var names = Regex.Matches(code, "GetCommand\\(\"(\\w+)\"\\)").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
            // The count is fixed, so adding or removing a command means changing it here as well.
            Assert.Equal(94, names.Count);
            var missing = names.Where(n => !HasText("Command." + n)).ToList();
            Assert.Empty(missing);
        }

        [Theory]
        [InlineData("InstrumentInformationWindow.HasRunTimeFormat", new object[] { 5, 7 }, "5 h 7 min")]
        [InlineData("UserManagerAddWindow.Error.UserNameRepeat", new object[] { "anna" }, "The user name \"anna\" is already used.")]
        [InlineData("UnhandledExceptionA", new object[] { "boom" }, "An unexpected error occurred:\nboom")]
        [InlineData("No.Such.Key", new object[] { 1 }, "No.Such.Key")]
        public void MessagesAreFilledWithTheirArguments(string key, object[] args, string expected)
        {
            // The arguments fill the message's placeholders; an unknown key comes back unchanged
            // and its arguments are dropped.
            Assert.Equal(expected, I18nHelper.GetMessage(key, args));
        }

        /// <summary>
        /// This enum shares only its name with the models' SnpGenotype. Homo1 still finds its text,
        /// so the lookup goes by short type name and member name. Unlisted has no text and falls
        /// back to its member name.
        /// </summary>
        public enum SnpGenotype { Homo1, Unlisted }

        [Theory]
        [InlineData(SnpGenotype.Homo1, "Homozygote 1")]
        [InlineData(SnpGenotype.Unlisted, "Unlisted")]
        public void EnumTextIsLookedUpByTypeAndMemberAndFallsBackToTheMemberName(SnpGenotype value, string expected)
        {
            Assert.Equal(expected, I18nHelper.GetEnumText(value));
        }

        [Fact]
        public void UserSettingsReadBackWhatWasWritten()
        {
            var path = Path.Combine(Path.GetTempPath(), "shelltests-" + Guid.NewGuid() + ".xml");
            try
            {
                var config = new UserConfig(path);
                config.Set("experiment_archived_directory", @"C:\Archive");
                config.Set("is_touchkeyborad_mode", "false");
                config.Set("is_touchkeyborad_mode", "true");

                // Set needs no separate save, since a second instance on the same path reads the
                // values back. The later of two writes to a key wins, and a key never written
                // reads as null.
                var reread = new UserConfig(path);
                Assert.Equal(@"C:\Archive", reread.ExperimentArchivedDirectory);
                Assert.Equal("true", reread.GetValue("is_touchkeyborad_mode"));
                Assert.Null(reread.GetValue("never_written"));
            }
            finally
            {
                // The temporary file is removed even when an assert fails.
                File.Delete(path);
            }
        }
    }
}
