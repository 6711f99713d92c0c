using System;
using System.IO.IsolatedStorage;
using Lannoria.WidgetLibrary;

namespace App
{
    /// <summary>
    /// An app's part: installs the web content that it embeds under Web/, then lists its store.
    /// </summary>
    class Program
    {
        static void Main()
        {
            new WPWidgetLibrary().InstalHTMLContent("Web", new[] { "html", "content/images" });

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                printFiles(store, string.Empty);
            }
        }

        static void printFiles(IsolatedStorageFile store, string dir)
        {
            foreach (var file in store.GetFileNames(dir + "*"))
                Console.WriteLine(dir + file);

            foreach (var d in store.GetDirectoryNames(dir + "*"))
                printFiles(store, dir + d + "/");
        }
    }
}
