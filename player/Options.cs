using System;
using System.IO;

namespace Player
{
    // The player's options; the arguments it does not know are Tagtool's own command line, which
    // TTController reads through Environment.GetCommandLineArgs().
    public class Options
    {
        /// <summary>
        /// Resolved against the current directory when the object is built, so a later change of
        /// directory does not move this default.
        /// </summary>
        public string itsDataFolder = Path.Combine(Directory.GetCurrentDirectory(), "player-data");
        public int itsPort = 47700;
        public int itsDiscoveryPort = 47777;
        public string itsDiscoveryAddress = "127.0.0.1";
        public int itsScreenWidth = 1920;
        public int itsScreenHeight = 1080;
        public int itsDisplayWidth = 1920;
        public int itsDisplayHeight = 1080;
        public string itsGalleryFile = null;
        public string itsFolder = null;
        public string itsPhotonFolder = null;
        public bool itsOffline = false;
        /// <summary>
        /// The number of frames Program.Start runs right after building the scene; no argument
        /// changes it.
        /// </summary>
        public int itsStartFrames = 120;
        public bool itsMidi = false;

        // null when the arguments can't be taken
        public static Options Parse(string[] theArgs, out string theInput)
        {
            Options anOptions = new Options();
            theInput = null;
            // Returning null makes Main exit with code 2 before anything is set up.
            if (Array.IndexOf(theArgs, "-p") >= 0)
            {
                // Tagtool's -p would set the Pro purchase, wherever it stands (TTController reads every
                // argument): no start option passes the purchase check.
                Console.Error.WriteLine("-p is not taken: Pro is bought through the store");
                return null;
            }
            for (int i = 0; i < theArgs.Length; i++)
            {
                string anArg = theArgs[i];
                // An option that needs a value but comes last fails its when-guard and falls to
                // the default case. Its leading '-' keeps it from being taken as input, so it is
                // ignored.
                bool aHasValue = i + 1 < theArgs.Length;
                switch (anArg)
                {
                    case "--data" when aHasValue:
                        // A relative path is made absolute against the current directory at parse
                        // time, as for --gallery, --folder and --photon-folder.
                        anOptions.itsDataFolder = Path.GetFullPath(theArgs[++i]);
                        break;
                    case "--port" when aHasValue:
                        anOptions.itsPort = int.Parse(theArgs[++i]);
                        break;
                    case "--discovery-port" when aHasValue:
                        anOptions.itsDiscoveryPort = int.Parse(theArgs[++i]);
                        break;
                    case "--discovery-address" when aHasValue:
                        anOptions.itsDiscoveryAddress = theArgs[++i];
                        break;
                    case "--screen" when aHasValue:
                        // The size is split on 'x': "1280x720" gives width 1280 and height 720.
                        // --display reads the same form.
                        string[] aSize = theArgs[++i].Split('x');
                        anOptions.itsScreenWidth = int.Parse(aSize[0]);
                        anOptions.itsScreenHeight = int.Parse(aSize[1]);
                        break;
                    case "--display" when aHasValue:
                        string[] aDisplaySize = theArgs[++i].Split('x');
                        anOptions.itsDisplayWidth = int.Parse(aDisplaySize[0]);
                        anOptions.itsDisplayHeight = int.Parse(aDisplaySize[1]);
                        break;
                    case "--gallery" when aHasValue:
                        anOptions.itsGalleryFile = Path.GetFullPath(theArgs[++i]);
                        break;
                    case "--folder" when aHasValue:
                        anOptions.itsFolder = Path.GetFullPath(theArgs[++i]);
                        break;
                    case "--midi":
                        anOptions.itsMidi = true;
                        break;
                    case "--photon-folder" when aHasValue:
                        anOptions.itsPhotonFolder = Path.GetFullPath(theArgs[++i]);
                        break;
                    case "--offline":
                        anOptions.itsOffline = true;
                        break;
                    case "-h":
                        // -h NAME [online [public]]: Tagtool's own, with its host name
                        if (aHasValue && !theArgs[i + 1].StartsWith("-"))
                        {
                            // Skipping NAME keeps an existing file of that name from being taken
                            // as input. The optional words online and public still reach the
                            // default case.
                            i++;
                        }
                        break;
                    default:
                        // A plain argument that names an existing file becomes the command input;
                        // if several do, the last one wins. Everything else, Tagtool's own flags
                        // included, is left for TTController.
                        if (!anArg.StartsWith("-") && File.Exists(anArg))
                        {
                            theInput = anArg;
                        }
                        break;
                }
            }
            return anOptions;
        }

        // Points the stand-ins' settings at this machine.
        public void Apply()
        {
            // These are static settings, so what Apply sets holds for the whole process.
            NetworkDiscoveryUnity.NetworkDiscovery.ServerPort = itsDiscoveryPort;
            NetworkDiscoveryUnity.NetworkDiscovery.SendToAddress = itsDiscoveryAddress;
            NativeGallery.StandInImagePath = itsGalleryFile;
            NativeCamera.StandInImagePath = itsGalleryFile;
            // Without --folder the file browser gets an empty string, not null.
            Crosstales.FB.FileBrowser.StandInFolder = itsFolder ?? "";
            if (itsMidi)
            {
                // a MIDI device connected before Tagtool starts
                UnityEngine.InputSystem.StandInInput.ConnectMidiDevice();
            }
            Photon.Pun.PhotonNetwork.StandInFolder = itsPhotonFolder;
            Photon.Pun.PhotonNetwork.StandInOffline = itsOffline;
            // Each call starts a new loopback listener and background thread, and theOffline
            // decides which status it answers with.
            Internet.Start(itsOffline);
        }
    }
}
