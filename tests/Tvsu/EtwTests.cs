/*
 * Sets ETW_LOG to a fresh temporary file and runs ETWLib's Init and two LogMessage calls, checking
 * that each returns 0 and that each message lands in the file as one line.
 */
using System;
using System.IO;
using Tvsu.ETW;
using Xunit;

namespace Tests.Tvsu
{
    [Collection("Tvsu")]
    public class EtwTests
    {
        [Fact]
        public void T16_InitAndLogMessageWriteTheEvent()
        {
            string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".etw");
            System.Environment.SetEnvironmentVariable("ETW_LOG", log);
            try
            {
                ETWLib etw = new ETWLib();
                Assert.Equal(0, etw.Init());
                Assert.Equal(0, etw.LogMessage("Install demo01: résultat 0"));
                // An empty message still writes a line, so the file ends with an empty entry.
                Assert.Equal(0, etw.LogMessage(""));
                Assert.Equal(new[] { "Install demo01: résultat 0", "" }, File.ReadAllLines(log));
            }
            finally
            {
                File.Delete(log);
            }
        }
    }
}
