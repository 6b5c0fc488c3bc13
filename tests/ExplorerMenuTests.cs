/*
 * Runs the example menu executable as a child process for each test, with HOME pointed at a fresh
 * temporary folder, so the Mono registry, the Desktop and the SharpShell log all land there and
 * are deleted afterwards. The constructor plants a shell script under the installed program's
 * name. The script writes the arguments it gets, one per line, to args.txt, and StartedWith polls
 * for that file to learn what a click launched. SetInstallDir has to run before a click for
 * anything to be launched. Every child process goes through Start, which fails the test on a
 * non-zero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// BrisaNex.SharpShell's menus as the example ExplorerMenu.exe drives them, each run with a
    /// home folder of its own (Mono's registry, the Desktop and the SharpShell log are under it).
    /// The install folder holds a BrisaNex.exe that records the arguments it was started with.
    /// </summary>
    public class ExplorerMenuTests : IDisposable
    {
        /// <summary>
        /// The GUID is new for each instance, and xUnit builds a fresh instance for each test, so
        /// no two tests share a registry, a log or a recorder.
        /// </summary>
        private readonly string _home = Path.Combine(Path.GetTempPath(), "explorer-" + Guid.NewGuid());
        private readonly string _install;
        private readonly string _files;

        public ExplorerMenuTests()
        {
            _install = Directory.CreateDirectory(Path.Combine(_home, "BrisaNex")).FullName;
            _files = Directory.CreateDirectory(Path.Combine(_home, "files")).FullName;
            var recorder = Path.Combine(_install, "BrisaNex.exe");
            // The script writes args.tmp and then renames it, so args.txt appears only when
            // complete and StartedWith never reads a half-written list; printf '%s\n' gives each
            // argument its own line, keeping spaces inside a path.
            File.WriteAllText(recorder, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/args.tmp\"\nmv \"$(dirname \"$0\")/args.tmp\" \"$(dirname \"$0\")/args.txt\"\n");
            // WriteAllText creates the script without execute permission; Start also asserts that
            // chmod exits with zero.
            Start("chmod", "+x \"" + recorder + "\"");
        }

        public void Dispose()
        {
            // The recursive delete removes the registry, the log, the Desktop, the recorder and
            // every file a test made.
            Directory.Delete(_home, true);
        }

        [Fact]
        public void SubmenuHoldsTheSixItemsInOrder()
        {
            // With no flag, the executable lists the menu for the given files; items sit two
            // spaces in under the header, and Explorer has already dropped the "Clicked " lines.
            Assert.Equal(new[] { "BrisaNex+", "  Зашифрувати", "  Підписати", "  Розшифрувати", "  Перевірити підпис",
                "  Додати у сховище", "  Перегляд сертифікатів" }, Explorer(NewFile("a.txt")));
        }

        [Fact]
        public void EncryptStartsBrisaNexWithTheQuotedSelectedFiles()
        {
            // Without the InstallDir value a click launches nothing (see the last test), so the
            // value is written first.
            SetInstallDir(@"SOFTWARE\BrisaNex");
            // The space in the name checks quoting: the path has to reach the recorder as one
            // argument, and the log has to show it in double quotes.
            var first = NewFile("a b.txt");
            var second = NewFile("c.txt");

            Explorer("-click", "Зашифрувати", first, second);

            // StartedWith splits on newlines, so "a b.txt" arriving as a single line proves it was
            // passed as one argument.
            Assert.Equal(new[] { "-e", first, second }, StartedWith());
            Assert.Contains("BrisaNexMenu: Sended arguments: -e \"" + first + "\" \"" + second + "\"", Log());
        }

        [Fact]
        public void FolderBackgroundStartsBrisaNexWithRc()
        {
            // This is a second registry path, so the test passes only if the extension reads
            // InstallDir under this key too.
            SetInstallDir(@"SOFTWARE\MelvoLia\BrisaNex");

            // On a folder background, the header has no plus sign and holds one item only.
            Assert.Equal(new[] { "BrisaNex", "  Перегляд сертифікатів" }, Explorer("-background", _files));
            Explorer("-click", "Перегляд сертифікатів", "-background", _files);

            Assert.Equal(new[] { "-rc" }, StartedWith());
        }

        [Fact]
        public void BackgroundMenuIsNotOfferedOnTheDesktop()
        {
            // The Desktop lies under the test HOME; even given with a trailing separator, the path
            // must produce no menu lines.
            Assert.Empty(Explorer("-background", Path.Combine(_home, "Desktop") + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void WithoutInstallFolderAClickLogsTheErrorAndStartsNothing()
        {
            // No SetInstallDir here, so the registry under this HOME has no install folder.
            Explorer("-click", "Зашифрувати", NewFile("a.txt"));

            Assert.Contains("BrisaNexMenu: Registry key of BrisaNex location is lull", Log());
            Assert.DoesNotContain("Sended", Log());
            // Only the recorder creates args.txt, so its absence shows the recorder never ran.
            Assert.False(File.Exists(Path.Combine(_install, "args.txt")));
        }

        private string NewFile(string name)
        {
            var path = Path.Combine(_files, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// What the installer does, as the README shows it: the install folder in Mono's registry.
        /// </summary>
        private void SetInstallDir(string key)
        {
            var script = Path.Combine(_home, "install.cs");
            File.WriteAllText(script, string.Format("Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\{0}\", \"InstallDir\", @\"{1}\");", key, _install));
            Start("csharp", "\"" + script + "\"");
        }

        private string[] Explorer(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExplorerMenu.exe");
            // Each argument is wrapped in double quotes so that paths with spaces stay one
            // argument; the output is split on '\n' with empty lines dropped, and "Clicked " lines
            // are filtered out so only menu lines remain.
            return Start(exe, string.Join(" ", args.Select(a => "\"" + a + "\"")))
                .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith("Clicked ")).ToArray();
        }

        private string[] StartedWith()
        {
            var file = Path.Combine(_install, "args.txt");
            // Waits up to 100 × 100 ms, about ten seconds, because the launched recorder may still
            // be running after the executable exits; if the file never appears, ReadAllLines
            // throws and the test fails.
            for (var i = 0; i < 100 && !File.Exists(file); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(file);
        }

        private string Log()
        {
            // Start removes XDG_DATA_HOME, so the data folder falls back to .local/share under the
            // test HOME, where this log is read.
            return File.ReadAllText(Path.Combine(_home, ".local", "share", "SharpShell", "SharpShell.log"));
        }

        private string Start(string fileName, string arguments)
        {
            var info = new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // The XDG variables are removed as well, so paths derived from them fall back to the
            // test HOME rather than the runner's own folders.
            info.EnvironmentVariables["HOME"] = _home;
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            using (var process = Process.Start(info))
            {
                // Standard error is read asynchronously while standard output is read to the end;
                // reading both synchronously in turn could deadlock once the child fills the
                // unread pipe's buffer.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The failure message carries the command and both outputs, so a failing child
                // explains itself.
                Assert.True(process.ExitCode == 0, fileName + " " + arguments + ": " + output + error.Result);
                return output;
            }
        }
    }
}
