/*
 * Checks that ProcessCoordinater starts a helper script, keeps it running and ends it on Dispose.
 * The test writes a Python helper into a fresh temp directory, makes it executable and starts it
 * with a random client id. It then learns the helper's pid from the file the helper writes in its
 * working directory, expected to be the directory passed to Start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ObriNo.Core.Infrastructure.Logging;
using ObriNo.Core.MultiProcess;
using Xunit;

namespace ObriNo.Tests.Core
{
    public class ProcessCoordinaterTests
    {
        // A helper that connects to the coordinator's pipe (a Unix socket under Mono) and checks
        // in every half second, writing its process id first. It outlives a lost pipe, so only a
        // kill ends it.
        private const string Helper = @"#!/usr/bin/env python3
import os, socket, sys, tempfile, time
args = dict(a[2:].split('=', 1) for a in sys.argv[1:] if a.startswith('--'))
open(os.path.join(os.getcwd(), 'helper.pid'), 'w').write(str(os.getpid()))
s = socket.socket(socket.AF_UNIX)
s.connect(os.path.join(tempfile.gettempdir(), 'CoreFxPipe_' + args['clientId']))
while True:
    try:
        s.sendall(b'alive\n')
    except OSError:
        pass
    time.sleep(0.5)
";

        [Fact]
        public void TheHelperIsStartedKeptAliveAndEndedOnDispose()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var script = Path.Combine(dir, "helper.py");
            File.WriteAllText(script, Helper);
            Process.Start("chmod", "+x " + script).WaitForExit();
            var pidFile = Path.Combine(dir, "helper.pid");

            var coordinater = new ProcessCoordinater(NullLogger.Instance);
            coordinater.Start(script, "obrino-test-" + Guid.NewGuid().ToString("N").Substring(0, 8), dir, "--extra=1");

            var waited = Stopwatch.StartNew();
            // The helper may take a while to start, so the test polls for the pid file for up to
            // ten seconds.
            while (!File.Exists(pidFile) && waited.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }
            // The extra three seconds let the helper keep checking in, so an early exit would show
            // up in HasExited.
            Thread.Sleep(3000);
            var helper = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile)));
            Assert.False(helper.HasExited);

            coordinater.Dispose();

            // The helper loops forever, so a timely exit shows that Dispose ended it. The Kill
            // after a timeout keeps a stray helper from outliving the failed test.
            var ended = helper.WaitForExit(10000);
            if (!ended)
            {
                helper.Kill();
            }
            Assert.True(ended);
        }
    }
}
