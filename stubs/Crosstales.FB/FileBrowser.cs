// Stand-in for Crosstales File Browser (Crosstales.FB.FileBrowser): the native folder dialog is not shown;
// it answers with the folder that the setting StandInFolder names (empty = the user cancelled).
using System;

namespace Crosstales.FB
{
    public class FileBrowser
    {
        /// <summary>Setting: the folder the dialog answers with; empty means cancelled.</summary>
        public static string StandInFolder = "";

        private static FileBrowser itsInstance;

        public static FileBrowser Instance
        {
            get
            {
                if (itsInstance == null)
                {
                    itsInstance = new FileBrowser();
                }
                return itsInstance;
            }
        }

        /// <summary>Asks for one folder; returns its path, or an empty string when cancelled.</summary>
        public string OpenSingleFolder(string title = "Select Folder", string directory = "")
        {
            return StandInFolder ?? "";
        }

        /// <summary>Asks for one folder and hands it to theCallback (empty when cancelled).</summary>
        public void OpenSingleFolderAsync(Action<string> theCallback, string title = "Select Folder", string directory = "")
        {
            if (theCallback != null)
            {
                theCallback(OpenSingleFolder(title, directory));
            }
        }
    }
}
