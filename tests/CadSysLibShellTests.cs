/*
 * Tests drive a CadSysLibShell through temporary key=value files. They check that GetVars lists
 * pairs in key order with CRLF line ends, and that SetVars reports each change through the
 * callback. They check that edits can be cancelled or kept, and that ShowOn parameters appear
 * among the values. They also expect that finalizing or disposing a shell frees its engine handle
 * for the next shell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace CadSysLibShell.Tests
{
    public class CadSysLibShellTests
    {
        private static CadSysLibShell Load(string aText)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, aText);
            var shell = new CadSysLibShell();
            shell.LoadFile(file);
            // The file is deleted right after LoadFile, so the shell must read everything it needs
            // during that call.
            File.Delete(file);
            return shell;
        }

        [Fact]
        public void LoadFileThenGetVarsReadsAllValues()
        {
            // "b" sorts before "长度" by character code, and each pair ends with CRLF even though
            // the input used LF.
            Assert.Equal("b=x\r\n长度=12\r\n", Load("长度=12\nb=x\n").GetVars());
            var missing = new CadSysLibShell();
            // A GUID name points at no file, and loading it is expected to leave no values rather
            // than throw.
            missing.LoadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Assert.Equal("", missing.GetVars());
        }

        [Fact]
        public void SetVarsCallsBackWithEachChange()
        {
            var shell = Load("a=1\n");
            var changes = new List<string>();
            shell.SetValueChangedReCall((aKey, aValue) => changes.Add(aKey + "=" + aValue));
            // One callback per pair in input order: a changed value for "a" and a new key "b".
            shell.SetVars("a=2\r\nb=3", true);
            Assert.Equal(new[] { "a=2", "b=3" }, changes);
            Assert.Equal("a=2\r\nb=3\r\n", shell.GetVars());
        }

        [Fact]
        public void CancelEditRestoresValuesAndEndEditKeepsThem()
        {
            var shell = Load("a=1\n");
            shell.FirstEdit();
            shell.SetVars("a=2", false);
            shell.CancelEdit();
            Assert.Equal("a=1\r\n", shell.GetVars());
            shell.FirstEdit();
            shell.SetVars("a=3", false);
            shell.EndEdit();
            Assert.Equal("a=3\r\n", shell.GetVars());
        }

        [Fact]
        public void ShowOnPassesParamsAndReAlignViewRuns()
        {
            var shell = Load("a=1\n");
            shell.ShowOn(IntPtr.Zero, "view=top");
            shell.ReAlignView();
            Assert.Equal("a=1\r\nview=top\r\n", shell.GetVars());
        }

        private static int Handle(CadSysLibShell aShell)
        {
            // If the private field is renamed, GetField returns null and GetValue throws.
            return (int)typeof(CadSysLibShell).GetField("CadSysLibHandle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(aShell);
        }

        [Fact]
        public void FinalizerClosesTheEngine()
        {
            // Pending finalizers are run first so an earlier test's shell cannot free a handle in
            // the middle of this check.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            int handle = 0;
            // A shell made on a thread that has ended is referenced from no stack.
            var thread = new Thread(() => handle = Handle(new CadSysLibShell()));
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(handle, Handle(new CadSysLibShell()));
            // Dispose closes the engine at once, and a second Dispose leaves the next shell's alone.
            var disposed = new CadSysLibShell();
            disposed.Dispose();
            var next = new CadSysLibShell();
            disposed.Dispose();
            // The disposed shell keeps its old handle number, which the next shell reused. A fresh
            // shell getting a different number shows that the second Dispose did not free it.
            Assert.Equal(Handle(disposed), Handle(next));
            Assert.NotEqual(Handle(next), Handle(new CadSysLibShell()));
        }
    }
}
