using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.IO;

namespace Lannoria.WidgetLibrary
{
    public class WPWidgetLibrary
    {
        List<string> m_Subfolders = new List<string>();
        const string m_FirstRunMarker = "widgetlibraryappcheck.wdg";

        /// <summary>
        /// If you have a file structure like this:
        /// html
        ///     |-home.html
        /// content
        /// |-images
        ///      |-abc.jpg
        /// 
        /// If you want to install all the content recursively from content and html folders you need to pass params: "html", "content/images".
        /// </summary>
        /// <param name="htmlDirs">
        /// The array of sub directories of html folder. The subfolders of each directory need be separated by "/".
        ///</param>
        public void InstalHTMLContent(string htmlFolder, string[] htmlDirs)
        {
            if (htmlDirs == null)
                throw new Exception("No html folder structure passed!");

            // Returns true once the marker file exists; the first call writes the marker and
            // returns false, so install work continues only then.
            if (HasRunBefore()) return; //it's not first time application runs
            System.Diagnostics.Debug.WriteLine("Application runs for the first time!");

            resolveSubfolders(htmlDirs); //creates hierarchy
            // Read in this public method so it names the app assembly that called in, not this
            // library.
            Assembly callingAssembly = Assembly.GetCallingAssembly();

            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // remove all previous content
                deleteDirectory(isolatedStorageFile, string.Empty);

                foreach (var webResource in callingAssembly.GetManifestResourceNames())
                {
                    if (isWebResource(webResource))
                    {
                        int htmlFolderIndex = webResource.ToLower().IndexOf(htmlFolder.ToLower());

                        // The folder must be found after the start of the name, so a match at
                        // index 0 is refused as well as no match.
                        if (htmlFolderIndex <= 0)
                            throw new InvalidOperationException("invalid resource name.");

                        string assemblyNameReplacement = webResource.Substring(0, htmlFolderIndex + htmlFolder.Length + 1);

                        using (Stream webResourceStream = callingAssembly.GetManifestResourceStream(webResource))
                            copyFile(isolatedStorageFile, getFileNameFromResourceName(assemblyNameReplacement, webResource), webResourceStream);
                    }
                }
            }
        }

        private bool isWebResource(string webResource)
        {
            string[] split = webResource.Split('.');

            // We assume that last extension part of resource name is always file extension
            if (IsWebExtension(split[split.Length - 1])) return true;

            return false;
        }

        protected virtual bool IsWebExtension(string ext)
        {
            bool returnVal = false;

            switch (ext.ToLower())
            {
                case "htm":
                case "html":
                case "js":
                case "jpg":
                case "jpeg":
                case "png":
                case "css":
                    returnVal = true;
                    break;
            }

            return returnVal;
        }

        /// <summary>
        /// Returns file name from provided web assembly resource name.
        /// </summary>
        private string getFileNameFromResourceName(string assemblyReplacement, string webResource)
        {
            // Every occurrence of the prefix is removed, not only the leading one.
            return webResource.Replace(assemblyReplacement, "");
        }

        /// <summary>
        /// Copies resource stream to app's isolated storage by using provided file name
        /// </summary>
        private void copyFile(IsolatedStorageFile isoFile,
                              string webResourceFileName,
                              Stream webResourceStream)
        {
            webResourceFileName = createRequiredDirectory(isoFile, webResourceFileName);
            using (IsolatedStorageFileStream fileStream = isoFile.OpenFile(webResourceFileName, FileMode.Create))
            {
                var buffer = new byte[1024];
                int amountRead;
                do
                {
                    amountRead = webResourceStream.Read(buffer, 0, buffer.Length);
                    // The last read returns 0, so that final write adds nothing.
                    fileStream.Write(buffer, 0, amountRead);
                } while (amountRead > 0);

                fileStream.Flush();
                fileStream.Close();

            }
            System.Diagnostics.Debug.WriteLine("File \"" + webResourceFileName + "\" copied to app storage location.");
        }

        private void resolveSubfolders(string[] directories)
        {
            foreach (var dir in directories)
            {
                string[] subFolders = dir.Split('/');
                string curDir = string.Empty;

                for (int i = 0; i < subFolders.Length; i++)
                {
                    // Each prefix gets a leading "/", so "content/images" adds "/content" and
                    // "/content/images", the form createRequiredDirectory builds. The list is kept
                    // between calls on the same instance.
                    curDir += "/" + subFolders[i];
                    if (!m_Subfolders.Contains(curDir))
                        m_Subfolders.Add(curDir);
                }
            }
        }

        /// <summary>
        /// Checks Subfolders and creates required directory structure to be able to save the file
        /// </summary>
        /// <returns>Returns new file name including all required subfolders separated by slash</returns>
        private string createRequiredDirectory(IsolatedStorageFile isolatedStorageFile, string webResourceFileName)
        {
            string curDir = string.Empty; //currentDirectory
            string[] parts = webResourceFileName.Split('.');
            string fileNamefirstPart = string.Empty;

            for (int i = 0; i < parts.Length; i++)
            {
                curDir += "/";
                curDir += parts[i];
                // Matching is case-sensitive and needs the whole path from the first part, so a
                // name part only counts as a folder if htmlDirs named that exact path. With
                // htmlDirs {"content/images"}, "content.images.abc.jpg" becomes
                // "content/images/abc.jpg" after both folders are created.
                if (m_Subfolders.Contains(curDir)) //directory struc matches so we have found first subfolder
                {
                    if (!isolatedStorageFile.DirectoryExists(curDir)) //check if this directory exists, if not we are creating it
                        isolatedStorageFile.CreateDirectory(curDir);
                    fileNamefirstPart = curDir.Substring(1);
                    continue;
                }
                else //directory structure doesn't match so we've recognized the end of subfolders
                {
                    // The remaining parts are joined with dots again, so names like
                    // "jquery.min.js" keep their inner dots.
                    webResourceFileName = string.Empty;     //now we should get the end of file name. So we're removing the start of webResourceFile name
                    bool firstInLoop = true;
                    for (int k = i; k < parts.Length; k++)
                    {
                        if (!firstInLoop)
                            webResourceFileName += '.';          //first iteration we don't use dot as first sign so we have the form of "filename.extension"
                        else firstInLoop = false;

                        webResourceFileName += parts[k];
                    }
                    if (fileNamefirstPart != string.Empty)
                        webResourceFileName = fileNamefirstPart + "/" + webResourceFileName;

                    break;
                }
            }

            // If no part ends the folder run, the name comes back unchanged.
            return webResourceFileName;
        }

        /// <summary>
        /// Deletes file in isolated storage and if required deletes whole Directory structure
        /// </summary>
        private void deleteDirectory(IsolatedStorageFile isolatedStorageFile, string root)
        {
            var files = isolatedStorageFile.GetFileNames((root + "/*").TrimStart('/'));
            foreach (var file in files)
            {
                if (root == string.Empty && file == m_FirstRunMarker) //keep the first-run marker
                    continue;
                isolatedStorageFile.DeleteFile(root + "/" + file);
                System.Diagnostics.Debug.WriteLine(root + "/" + file + " deleted!");
            }

            var dirs = isolatedStorageFile.GetDirectoryNames((root + "/*").TrimStart('/'));

            foreach (var d in dirs)
            {
                // Skipped at every depth, not only at the root.
                if (d != "Shared") //don't delete the Shared folder
                {
                    // Children are emptied first because DeleteDirectory needs an empty directory.
                    deleteDirectory(isolatedStorageFile, root + "/" + d);

                    isolatedStorageFile.DeleteDirectory(root + "/" + d);
                    System.Diagnostics.Debug.WriteLine(root + "/" + d + "Deleted!");
                }
            }
        }

        private bool HasRunBefore()
        {
            using (var appStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!appStorage.FileExists(m_FirstRunMarker))
                {
                    using (IsolatedStorageFileStream stream = appStorage.OpenFile(m_FirstRunMarker, FileMode.Create))
                    {
                        stream.Write(new byte[] { 1, }, 0, 1);
                    }
                    return false;
                }
                return true;
            }
        }
    }
}
