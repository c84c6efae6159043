/*
 * Writes one report definition to a temporary folder, converts it once through Progress, and
 * checks lines of the .report file written beside it. The Lazy runs the conversion on first use
 * and shares its lines across all tests in the class.
 */
using System;
using System.IO;
using ConvertMfgReports;
using Xunit;
using static Tests.Support;

namespace Tests
{
    /// <summary>The converter plug-in, as ConvertMfgReports runs it on a report.</summary>
    public class PluginTests
    {
        static readonly Lazy<string[]> Output = new Lazy<string[]>(() =>
        {
            // Folder splits only at the first '=', so this whole text becomes the content of
            // r.srt. Plain has the None aggregate and Total has Sum, both defined as a+b.
            string dir = Folder("r.srt=T2REPORT0\nFilter=Plain > 5\nSorts=plain\nCriterion=Period|2024\nBetween=Dates\n" +
                "Section=Plain > 1\nVariable=Total|Sum|a+b\nExpression=Double|Total*2\nVariable=Plain|None|a+b\n" +
                "Section\nExpression=Other|Total+Plain\nExpression=Names|\"Plain\" & Plains\n");
            // The converter's own messages go to a StringWriter that is thrown away.
            new Progress(true) { Path = dir + "/r.srt" }.Convert(new StringWriter());
            return File.ReadAllLines(dir + "/r.report");
        });

        [Fact]
        public void VariableAliasesAreExpandedAcrossThePage()
        {
            // Plain is replaced by its definition in parentheses, while Total is left by name.
            Assert.Contains("Expression=Other|Total+(a+b)", Output.Value);
            Assert.Contains("Section=(a+b) > 1", Output.Value);
            Assert.Contains("Filter=(a+b) > 5", Output.Value);
            Assert.Contains("Sorts=(a+b)", Output.Value);
            // An aggregate keeps its name, or its sum would become a value of each row.
            Assert.Contains("Expression=Double|Total*2", Output.Value);
        }

        [Fact]
        public void AliasesMatchWholeNamesAndTheirQuotes()
        {
            // "Plain" in quotes is replaced, but Plains is not, since only whole names match.
            Assert.Contains("Expression=Names|(a+b) & Plains", Output.Value);
        }

        [Fact]
        public void BetweenCriteriaBecomeDefault()
        {
            Assert.Contains("Between=Dates|Default", Output.Value);
            Assert.Contains("Criterion=Period|2024", Output.Value);
        }

        [Fact]
        public void OutputNamesTheDataSource()
        {
            Assert.Contains("DataSource=Manufacturingv13", Output.Value);
        }
    }
}
