/*
 * Runs the example host's Main in-process with a function name and its arguments, then checks the
 * text each function prints. Call swaps Console.Out for a StringWriter, requires Main to return 0,
 * and puts the original writer back even when that assertion throws. The registry test writes its
 * own value under HKEY_CURRENT_USER before reading it back through the host.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The expression functions, called by name through the example host.</summary>
    public class FunctionTests
    {
        static string Call(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, CallFunction.Program.Main(args));
            }
            finally
            {
                // Restoring in finally stops a failed call from leaving every later test writing
                // into a discarded StringWriter.
                Console.SetOut(console);
            }
            // Only line breaks are trimmed, so the three spaces that Mfg50Space prints survive the
            // comparison.
            return output.ToString().TrimEnd('\r', '\n');
        }

        [Fact]
        public void Year()
        {
            Assert.Equal("2024", Call("Mfg50Year", "2024-03-05"));
        }

        [Fact]
        public void RegistryValueUnderTheSection()
        {
            Registry.CurrentUser.CreateSubKey(@"Software\Sage\Line 50 Manufacturing\Settings").SetValue("Colour", "Blue");
            Assert.Equal("Blue", Call("GetRegistryValue", "Settings", "Colour"));
            Assert.Equal("Blue", Call("GetRegistryValue", @"\Settings", "Colour"));
            Assert.Equal("", Call("GetRegistryValue", "Settings", "Missing"));
            Assert.Equal("", Call("GetRegistryValue", "NoSuchSection", "Colour"));
        }

        [Fact]
        public void IsOneOfIgnoresCaseButNotSpaces()
        {
            Assert.Equal("True", Call("Mfg50IsOneOf", "B", "a,b,c"));
            // Splitting "a, b" on commas leaves " b", which does not match "b".
            Assert.Equal("False", Call("Mfg50IsOneOf", "b", "a, b"));
        }

        [Fact]
        public void Space()
        {
            Assert.Equal("   ", Call("Mfg50Space", "3"));
        }

        [Fact]
        public void OperationRunTime()
        {
            Assert.Equal("3 h 22 m", Call("Mfg50CalculateOperationRunTime", "10", "4", "1", "30", "10"));
            Assert.Equal("1 h 30 m", Call("Mfg50CalculateOperationRunTime", "2", "0", "0", "45", "0"));
        }

        [Fact]
        public void SetupToString()
        {
            Assert.Equal("1 h 20 m", Call("Mfg50ConvertSetupToString", "1", "20"));
        }
    }
}
