/*
 * Exercises UserContext on a fresh temp folder. It reads system.ini by default or a named ini
 * file, trims the spaces around keys and values, and splits each line at its first equals sign
 * only. A missing key gives null, and logMessage appends one timestamped line per call to
 * log/Web_Client_Error.log.
 */
using System;
using System.IO;
using Wellato.Common;
using Xunit;

namespace FedrampService.Tests
{
    public class UserContextTests
    {
        [Fact]
        public void ReadsItsIniFileAndAppendsToTheClientLog()
        {
            // The trailing separator is needed because the file paths below are built with plain
            // string concatenation.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(path + "log");
            File.WriteAllText(path + "system.ini", "db.connection.string = Data Source=db\nother.key=x=y\n");
            File.WriteAllText(path + "other.ini", "db.connection.string=Data Source=other\n");

            UserContext context = new UserContext(path);
            Assert.Equal("Data Source=db", context.DBConnectionString1);
            Assert.Equal("x=y", context.GetProperty("other.key"));
            Assert.Null(context.GetProperty("missing"));
            Assert.Equal("Data Source=other", new UserContext(path, "other.ini").DBConnectionString1);
            Assert.Equal(path + "log", context.GetLogFolder());

            context.logMessage("first");
            context.logMessage("second");
            string[] lines = File.ReadAllLines(Path.Combine(path, "log", "Web_Client_Error.log"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(":second", lines[1]);
            // The text before the ':first' suffix must parse as a date and time.
            Assert.True(DateTime.TryParse(lines[0].Substring(0, lines[0].Length - ":first".Length), out DateTime _));
        }
    }
}
