/*
 * Runs UpdateService against an update list, either one on the test server or a list written to a
 * temp folder with file URIs, and checks the files it leaves in the test's own base directory.
 * RunUpdate turns the callback-driven job into a blocking call: it keeps the first total reported
 * as the number of files needing download, collects each file name reported, and waits for the
 * completion callback. The tests write into that shared folder directly, so each one sets up the
 * files it depends on first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using SysAutoUpdater.Logic;
using Xunit;

namespace BelmeDex.Tests
{
    /// <summary>
    /// SysAutoUpdater's update job. UpdateService updates the folder it runs from, here the test's.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// UpdateService is given an exe path inside this folder, and that folder is the one it
        /// updates.
        /// </summary>
        private static readonly string AppFolder = AppDomain.CurrentDomain.BaseDirectory;

        private static bool RunUpdate(string listUrl, List<string> downloaded, out int needed, bool alternative = false)
        {
            // Only the first total report is kept; if none arrives, needed comes back as -1.
            int total = -1;
            bool completed = false;
            var done = new ManualResetEvent(false);
            var service = new UpdateService(Path.Combine(AppFolder, "BelmeDex.exe"), listUrl)
            {
                OnTotalFileDownloadChanged = (count, all) => { if (total < 0) total = all; },
                OnCurrentFileDownloadChanged = (name, value, all) => downloaded.Add(name),
                OnDownloadCompleted = (app, isCompleted, error) => { completed = isCompleted; done.Set(); }
            };

            if (alternative)
            {
                service.Update();
            }
            else
            {
                // Update2 is the default; Update runs when alternative is true.
                service.Update2();
            }

            // The bound makes a hung update fail within 30 s instead of blocking the run.
            Assert.True(done.WaitOne(30000));
            needed = total;
            return completed;
        }

        [Fact]
        public void ChangedFileIsReplacedFromTheServersList()
        {
            string file = Path.Combine(AppFolder, "UpdateNotes.txt");
            // Stale content makes the local hash differ from the server's copy.
            File.WriteAllText(file, "old notes");

            Assert.True(RunUpdate(JobTests.ServerUrl + "/data/printclient/printUpdateList.xml", new List<string>(), out int needed));

            // This file is the only one that differs, so one download is needed; its content must
            // then equal the server's copy.
            Assert.Equal(1, needed);
            using (var client = new WebClient())
            {
                Assert.Equal(client.DownloadString(JobTests.ServerUrl + "/data/printclient/files/UpdateNotes.txt"), File.ReadAllText(file));
            }

            // The other way of updating reports its end too.
            File.WriteAllText(file, "old notes");
            Assert.True(RunUpdate(JobTests.ServerUrl + "/data/printclient/printUpdateList.xml", new List<string>(), out needed, alternative: true));
            Assert.Equal(1, needed);
        }

        [Fact]
        public void MatchingFilesAreSkippedAndPathsLeavingTheFolderDropped()
        {
            string source = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(source);
            // The matching hash should cause a skip; its URL points at a missing file, so a
            // download attempt would fail.
            File.WriteAllText(Path.Combine(AppFolder, "same.txt"), "same");
            File.Delete(Path.Combine(AppFolder, "new.txt"));
            File.WriteAllText(Path.Combine(source, "new.txt"), "new");
            File.Delete(Path.Combine(AppFolder, "settings.config"));
            // Listed as settings.config.xml, it is installed as settings.config.
            File.WriteAllText(Path.Combine(source, "settings.config.xml"), "<configuration/>");
            string missing = new Uri(Path.Combine(source, "missing.txt")).AbsoluteUri;
            string list = Path.Combine(source, "list.xml");
            File.WriteAllText(list, "<updateFiles>"
                + "<file name=\"same.txt\" size=\"4\" path=\"\" md5=\"" + BelmeDex.Common.FileUtil.GetMd5HashFromFile(Path.Combine(AppFolder, "same.txt")) + "\" url=\"" + missing + "\" needRestart=\"false\"/>"
                + "<file name=\"new.txt\" size=\"3\" path=\"\" md5=\"" + BelmeDex.Common.FileUtil.GetMd5HashFromFile(Path.Combine(source, "new.txt")) + "\" url=\"" + new Uri(Path.Combine(source, "new.txt")).AbsoluteUri + "\" needRestart=\"false\"/>"
                + "<file name=\"settings.config.xml\" size=\"16\" path=\"\" md5=\"" + BelmeDex.Common.FileUtil.GetMd5HashFromFile(Path.Combine(source, "settings.config.xml")) + "\" url=\"" + new Uri(Path.Combine(source, "settings.config.xml")).AbsoluteUri + "\" needRestart=\"false\"/>"
                + "<file name=\"outside.txt\" size=\"3\" path=\"../escape\" md5=\"00\" url=\"" + missing + "\" needRestart=\"false\"/>"
                + "</updateFiles>");
            var downloaded = new List<string>();

            Assert.True(RunUpdate(new Uri(list).AbsoluteUri, downloaded, out int needed));

            // Two files are needed, new.txt and the config file; the matching file and the
            // escaping one are not counted.
            Assert.Equal(2, needed);
            Assert.DoesNotContain(downloaded, name => name.Contains("same") || name.Contains("outside"));
            Assert.Equal("new", File.ReadAllText(Path.Combine(AppFolder, "new.txt")));
            Assert.Equal("<configuration/>", File.ReadAllText(Path.Combine(AppFolder, "settings.config")));
            Assert.False(File.Exists(Path.Combine(AppFolder, "..", "escape", "outside.txt")));

            // What was installed, the config file among it, is found the next time.
            Assert.True(RunUpdate(new Uri(list).AbsoluteUri, downloaded, out needed));
            // A second run needs nothing, so the installed settings.config is matched against its
            // .xml list entry.
            Assert.Equal(0, needed);
        }
    }
}
