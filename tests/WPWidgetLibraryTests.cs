/*
 * Each test runs the installer on the embedded Web/ files, then checks the store through helpers
 * that open a new store handle for every call and write or read whole text files. The cases are a
 * first run that replaces old content but keeps Shared/, a second run that must not touch the
 * store, refused arguments, and a subclass that accepts more file types.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using Lannoria.WidgetLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the library as an app would, on the web files this assembly embeds under Web/.
    /// All tests share the test host's one store, so each starts from an empty store; xunit runs
    /// the tests of one class one after another.
    /// </summary>
    public class WPWidgetLibraryTests
    {
        static readonly string[] m_HtmlDirs = { "html", "content/images" };

        public WPWidgetLibraryTests()
        {
            using (IsolatedStorageFile isoFile = store())
            {
                // Remove deletes the whole store, so no earlier test's files, or its marker file,
                // can make this install count as a later run.
                isoFile.Remove();
            }
        }

        class TxtWidgetLibrary : WPWidgetLibrary
        {
            protected override bool IsWebExtension(string ext)
            {
                // The extension arrives without a dot, so "readme.txt" now qualifies and is
                // installed, as the last test checks.
                return ext == "txt" || base.IsWebExtension(ext);
            }
        }

        static IsolatedStorageFile store()
        {
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        static void write(string path, string text)
        {
            using (IsolatedStorageFile isoFile = store())
            {
                // The parent folder is made first so that OpenFile can create the file inside it;
                // FileMode.Create overwrites any file already there.
                isoFile.CreateDirectory(Path.GetDirectoryName(path));
                using (var writer = new StreamWriter(isoFile.OpenFile(path, FileMode.Create)))
                    writer.Write(text);
            }
        }

        static string read(string path)
        {
            using (IsolatedStorageFile isoFile = store())
            using (var reader = new StreamReader(isoFile.OpenFile(path, FileMode.Open)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void FirstRunInstallsWebResourcesAndClearsTheStoreButShared()
        {
            // These files stand in for an older install; afterwards only the one under Shared/ may
            // remain.
            write("old/stale.html", "old");
            write("stale.txt", "old");
            write("Shared/keep.txt", "kept");

            new WPWidgetLibrary().InstalHTMLContent("Web", m_HtmlDirs);

            Assert.Equal("<p>index</p>\n", read("html/index.html"));
            Assert.Equal("var js;\n", read("html/jquery.min.js"));
            Assert.Equal("<p>top</p>\n", read("top.htm"));
            Assert.Equal("kept", read("Shared/keep.txt"));
            using (IsolatedStorageFile isoFile = store())
            {
                Assert.True(isoFile.FileExists("content/images/logo.png"));
                // readme.txt is embedded under Web/ but is not a web type by default, so it is not
                // copied.
                Assert.False(isoFile.FileExists("readme.txt"));
                Assert.False(isoFile.FileExists("stale.txt"));
                Assert.False(isoFile.DirectoryExists("old"));
            }
        }

        [Fact]
        public void LaterRunLeavesTheStoreAlone()
        {
            new WPWidgetLibrary().InstalHTMLContent("Web", m_HtmlDirs);
            write("html/mine.html", "mine");

            // The marker file written by the first run makes this call skip the install, so the
            // user's html/mine.html survives.
            new WPWidgetLibrary().InstalHTMLContent("Web", m_HtmlDirs);

            Assert.Equal("mine", read("html/mine.html"));
            using (IsolatedStorageFile isoFile = store())
                Assert.True(isoFile.FileExists("widgetlibraryappcheck.wdg"));
        }

        [Fact]
        public void MistakesAreRefused()
        {
            // A null folder list fails before anything is written, which the empty store root
            // below confirms.
            var ex = Assert.Throws<Exception>(() => new WPWidgetLibrary().InstalHTMLContent("Web", null));
            Assert.Equal("No html folder structure passed!", ex.Message);
            using (IsolatedStorageFile isoFile = store())
                Assert.Empty(isoFile.GetFileNames("*"));

            // A root name with no matching embedded folder is refused with its own exception type.
            var invalid = Assert.Throws<InvalidOperationException>(() => new WPWidgetLibrary().InstalHTMLContent("Pages", m_HtmlDirs));
            Assert.Equal("invalid resource name.", invalid.Message);
        }

        [Fact]
        public void SubclassPicksTheFileTypes()
        {
            new TxtWidgetLibrary().InstalHTMLContent("Web", m_HtmlDirs);

            Assert.Equal("not web\n", read("readme.txt"));
            Assert.Equal("<p>index</p>\n", read("html/index.html"));
        }
    }
}
