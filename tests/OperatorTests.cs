/*
 * Tests INIOperator and JsonOperator against files in a temp folder. xUnit creates a new instance
 * for each test and calls Dispose afterwards, so each test gets its own folder, which is deleted
 * afterwards. The INI tests check that values round-trip across sections, that a rewrite replaces
 * a value, and that defaults are returned. The JSON test compares the whole file after the writes.
 */
using FlowCheckMac_Net4.PublicUtilities;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using Xunit;

namespace FlowCheckMac_Net4.Tests
{
    public class OperatorTests : IDisposable
    {
        /// <summary>
        /// The folder name is a fresh GUID for each instance, so tests never share files.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public OperatorTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void IniValuesWrittenInTwoSectionsComeBackAndAChangeReplacesTheOld()
        {
            // As MainWindow keeps the port settings in Set.ini and the column flags in FlowCheckMac.ini.
            string path = Path.Combine(_dir, "Set.ini");
            INIOperator.WriteIniValue(path, "COM", "BaudRate", "9600");
            INIOperator.WriteIniValue(path, "COM", "Parity", "None");
            INIOperator.WriteIniValue(path, "Show", "ShowTime", "True");
            // Writing an existing key again replaces its value, so the read gives 19200 rather
            // than 9600.
            INIOperator.WriteIniValue(path, "COM", "BaudRate", "19200");

            INIOperator.ReadIniValue(path, "COM", "BaudRate", out string baudRate, "");
            INIOperator.ReadIniValue(path, "COM", "Parity", out string parity, "");
            INIOperator.ReadIniValue(path, "Show", "ShowTime", out string showTime, "");
            Assert.Equal("19200", baudRate);
            Assert.Equal("None", parity);
            Assert.Equal("True", showTime);
        }

        [Fact]
        public void MissingIniFileSectionOrKeyGivesTheDefault()
        {
            string path = Path.Combine(_dir, "FlowCheckMac.ini");
            // Reads before the file exists, so the default COM1 comes back.
            INIOperator.ReadIniValue(path, "COM", "Name", out string fromNewFile, "COM1");
            INIOperator.WriteIniValue(path, "COM", "Name", "COM3");
            // The file and the COM section now exist, but DataBits does not, so the default 8 is
            // returned.
            INIOperator.ReadIniValue(path, "COM", "DataBits", out string missingKey, "8");
            // The key exists only under COM, so the Show section is missing and the default is
            // returned.
            INIOperator.ReadIniValue(path, "Show", "Name", out string missingSection, "x");

            Assert.Equal("COM1", fromNewFile);
            Assert.Equal("8", missingKey);
            Assert.Equal("x", missingSection);
        }

        [Fact]
        public void JsonValuesWrittenInTwoSectionsKeepTheNewestValueOnce()
        {
            string path = Path.Combine(_dir, "Set.json");
            // The first write creates the file. The second adds section S2. The third overwrites b
            // in place.
            JsonOperator.WriteJsonValue(path, "S1", "a", "1");
            JsonOperator.WriteJsonValue(path, "S2", "b", "2");
            JsonOperator.WriteJsonValue(path, "S2", "b", "3");

            JObject expected = JObject.Parse("{\"S1\": {\"a\": \"1\"}, \"S2\": {\"b\": \"3\"}}");
            // DeepEquals ignores key order, and the file's text is shown as the failure message.
            Assert.True(JToken.DeepEquals(expected, JObject.Parse(File.ReadAllText(path))), File.ReadAllText(path));
        }
    }
}
