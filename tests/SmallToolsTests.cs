/*
 * Checks ViewLanguage's model classification, ExclusiveStartControl's one-program-per-name start
 * rule, the runtime major version, and the digital PTZ parameter fallback. Each start test uses a
 * fresh GUID in its mutex name, so tests cannot collide with each other or with a tool already
 * running. Judging by the assertions, CheckConflict returns true when no program holds the name.
 */
using System;
using System.Linq;
using System.Threading;
using Selnevel.Common.NetWork.WVHttp;
using Selnevel.Common.Tools;
using Xunit;
using Tool = Selnevel.Common.Tools.ExclusiveStartControl.AdminToolsNames;

namespace Selnevel.Tests
{
    public class SmallToolsTests
    {
        // Hyphenated forms name Chinese "zh-Hans", two-letter forms "zh"; case is ignored.
        [Theory]
        [InlineData("ja", true, true, true, false, false)]
        [InlineData("EN", true, true, false, true, true)]
        [InlineData("zh-Hans", true, false, false, true, false)]
        [InlineData("zh", false, true, true, false, true)]
        [InlineData("ko", false, false, false, false, false)]
        public void ClassifiesViewLanguages(string lang, bool global, bool globalTwoLetter, bool globalExceptEN, bool china, bool chinaTwoLetter)
        {
            // The ExceptEN expectation is used for both ExceptEN checks. "EN" counts for both the
            // Global and China checks but for neither ExceptEN check, and "ko" matches none.
            Assert.Equal(new[] { global, globalTwoLetter, globalExceptEN, globalExceptEN, china, chinaTwoLetter },
                new[] { ViewLanguage.IsGlobalModel(lang), ViewLanguage.IsGlobalModelTwoLetter(lang), ViewLanguage.IsGlobalModelExceptEN(lang),
                        ViewLanguage.IsGlobalModelTwoLetterExceptEN(lang), ViewLanguage.IsChinaModel(lang), ViewLanguage.IsChinaModelTwoLetter(lang) });
        }

        // A program on its own thread, as a started tool is: Start, run, then End on leaving.
        private static bool Run(string name, Tool tool, Action whileRunning)
        {
            // started is written on the worker thread and read only after Join, which makes the
            // write visible here.
            bool started = false;
            var thread = new Thread(() =>
            {
                // A mutex belongs to the thread that took it. Start, the callback and disposal
                // therefore all run on this one thread, and disposal at the end of the using frees
                // the name for later runs.
                using (var program = new ExclusiveStartControl { MutexName = name })
                    if (started = program.Start(tool)) whileRunning?.Invoke();
            });
            thread.Start();
            thread.Join();
            return started;
        }

        [Fact]
        public void ASecondStartIsRefusedWhileTheFirstRuns()
        {
            string name = "SelnevelTests-" + Guid.NewGuid();
            var checker = new ExclusiveStartControl { MutexName = name };
            bool running = false, secondStarted = true;
            // While the first program runs, the checker sees the name taken and a second program
            // started from inside it is refused. After it ends, the name is free and a new start
            // succeeds.
            Assert.True(Run(name, Tool.Other, () => { running = !checker.CheckConflict(Tool.Other); secondStarted = Run(name, Tool.Other, null); }));
            Assert.True(running);
            Assert.False(secondStarted);
            Assert.True(checker.CheckConflict(Tool.Other));
            Assert.True(Run(name, Tool.Other, null));
        }

        // End gives the mutex up wholly: a program that ends and goes on running holds no start.
        [Fact]
        public void EndFreesTheNameWhileTheThreadGoesOn()
        {
            string name = "SelnevelTests-" + Guid.NewGuid();
            bool free = false;
            var thread = new Thread(() =>
            {
                var program = new ExclusiveStartControl { MutexName = name };
                program.Start(Tool.Other);
                program.End();
                // The check runs on the same thread right after End and still finds the name free.
                free = program.CheckConflict(Tool.Other);
            });
            thread.Start();
            thread.Join();
            Assert.True(free);
        }

        // The log and record tools hold their own names (base name plus "_Log" / "_Record").
        [Fact]
        public void LogAndRecordToolsAreCheckedUnderTheirOwnNames()
        {
            string name = "SelnevelTests-" + Guid.NewGuid();
            var checker = new ExclusiveStartControl { MutexName = name };
            bool[] free = null;
            // While Log runs, only Log is taken: Record and Other stay free, and Log is free again
            // once the run ends.
            Assert.True(Run(name, Tool.Log, () => free = new[] { Tool.Log, Tool.Record, Tool.Other }.Select(checker.CheckConflict).ToArray()));
            Assert.Equal(new[] { false, true, true }, free);
            Assert.True(checker.CheckConflict(Tool.Log));
        }

        [Fact]
        public void ReadsTheRuntimeMajorVersion()
        {
            Assert.Equal(4, CLRInfo.GetRuntimeMajorVersion());
        }

        // Without a camera reply (no w.count) the digital PTZ stream falls back to stream 4.
        [Fact]
        public void DigitalPTZParametersFallBackToStreamFourWithoutAReply()
        {
            // With no connection there is no w.count, so "{0}" becomes 4, and entries without a
            // placeholder pass through as they are. A null info gives null rather than a list.
            var info = new CameraInformation(null);
            Assert.Equal(new[] { "w.4.crop", "c.1.zoom" }, DigitaiPTZStreamParameter.GetCameraInfoParameterList(info, new[] { "w.{0}.crop", "c.1.zoom" }));
            Assert.Null(DigitaiPTZStreamParameter.GetCameraInfoParameterList(null, new[] { "w.{0}.crop" }));
        }
    }
}
