/*
 * Calls the library rules under the form's jobs directly, without the form. One test checks which
 * files a differential backup takes for a given base date; the other checks which files a folder
 * sync copies, judged by last-write time. Each test writes files with set timestamps into fresh
 * temp folders, makes one call, and inspects the zip or the destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using WeldeNix.CodeLib;
using Xunit;

namespace WeldeNix.Tests
{
    /// <summary>The rules the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void ADifferentialBackupTakesTheFilesWrittenOnOrAfterTheBaseDate()
        {
            string src = Demo.NewFolder(), zipFile = Path.Combine(Demo.NewFolder(), "diff.zip");
            DateTime baseDate = new DateTime(2024, 3, 5);
            // The three files are written one second before, exactly on, and three days after the
            // base date; each key serves as both the relative path and the file's contents.
            var times = new Dictionary<string, DateTime>
            {
                { "before.cs", baseDate.AddSeconds(-1) }, { "on.cs", baseDate }, { "sub\\after.cs", baseDate.AddDays(3) },
            };
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            foreach (var t in times)
            {
                // The keys use backslashes, which are converted to the running platform's
                // separator.
                string path = Path.Combine(src, t.Key.Replace('\\', Path.DirectorySeparatorChar));
                File.WriteAllText(path, t.Key);
                File.SetLastWriteTime(path, t.Value);
            }

            ProjectFile.Backup(zipFile, src, times.Keys.ToList(), baseDate);

            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
                Assert.Equal(new[] { "on.cs", "sub/after.cs" }, zip.Entries.Select(e => e.FullName));
        }

        [Theory]
        [InlineData(null, true)]   // new in the source
        [InlineData(-60, true)]    // changed: the destination's copy is older
        [InlineData(0, false)]     // unchanged
        [InlineData(60, false)]    // the destination's copy is newer
        public void SyncCopiesTheNewAndChangedFilesOnly(int? destAgeMinutes, bool copied)
        {
            string src = Demo.NewFolder(), dest = Demo.NewFolder();
            // The times are in UTC, so the comparison does not depend on the local time zone.
            DateTime time = new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Utc);
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            string a = Path.Combine(src, "sub", "a.txt"), b = Path.Combine(dest, "sub", "a.txt");
            File.WriteAllText(a, "source");
            File.SetLastWriteTimeUtc(a, time);
            if (destAgeMinutes != null)
            {
                Directory.CreateDirectory(Path.Combine(dest, "sub"));
                File.WriteAllText(b, "destination");
                File.SetLastWriteTimeUtc(b, time.AddMinutes(destAgeMinutes.Value));
            }
            // A file that exists only in the destination must survive the sync, so nothing there
            // is deleted.
            File.WriteAllText(Path.Combine(dest, "only-here.txt"), "stays");

            // The logger gets a bare TextBox because the log is not checked here.
            DirectoryHelper.SynchronizeTwoFolders(src, dest, new TextBoxLogger(new TextBox()));

            Assert.Equal(copied ? "source" : "destination", File.ReadAllText(b));
            // A copied file keeps the source's last-write time, which is why a second sync sees
            // the pair as unchanged, as the 0 case shows.
            if (copied) Assert.Equal(time, File.GetLastWriteTimeUtc(b));
            Assert.True(File.Exists(Path.Combine(dest, "only-here.txt")));
        }
    }
}
