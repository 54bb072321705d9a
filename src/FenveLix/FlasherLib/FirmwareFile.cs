/*
 * Reads a firmware package from a path, either one S-record image or a ZIP archive, and sorts each
 * image into the bootloader, interface or main slots by the flags in its page header. A ZIP whose
 * file name contains "-mres-" becomes the resource pack as a whole. Any other ZIP has its entries
 * walked once, collecting images, a nested resource pack, the license text and release notes.
 * After that walk, the notes are linked to components by file-name keys. OrderMainFw later
 * rearranges the main images to match the headers installed on a device and keeps the leftovers in
 * unusedMainFw. ReOrderMainFw and OrderMainFw share that list and MainFw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FenveLix;

namespace FenveLix.FlasherLib
{
    /// <summary>
    /// Thrown when firmware file is of unsupported type
    /// </summary>
    public class UnsupportedFirmwareFileException : Exception
    {
        /// <summary>
        /// The extension is put into the message as given, so a path without an extension yields
        /// "Unsupported firmware file type ." with an empty type.
        /// </summary>
        public UnsupportedFirmwareFileException(string extension)
            : base("Unsupported firmware file type " + extension + ".")
        {
        }
    }  
    
    /// <summary>
    /// Firmware component
    /// </summary>
    public class FirmwareComponent : IFirmwareComponent
    {
        public string FileName { get; set; }
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// The page header of this image decides, in HandleSrecFile, which slot the component lands
        /// in.
        /// </summary>
        public FlasherHexFile HexFile { get; set; }

        public FirmwareComponent(string fileName, FlasherHexFile hexFile)
        {
            this.FileName = fileName;
            this.HexFile = hexFile;
        }
    }

    /// <summary>
    /// Resource pack component
    /// </summary>
    public class ResourceComponent : IFirmwareComponent
    {
        public string FileName { get; set; }
        public string ReleaseNotes { get; set; }

        /// <summary>
        /// Has no constructor; HandleResourceArchive fills both name and archive through an object
        /// initializer.
        /// </summary>
        public ResourceArchive ResourceArchive { get; set; }        
    }

    public class FirmwareFile
    {
        #region types

        public enum FileType
        {
            Unknown,
            SREC,
            ZIP
        }

        #endregion

        #region public props

        public FileType Type { get; private set; }

        public FirmwareComponent BootloaderFw { get; private set; }

        public FirmwareComponent InterfaceFw { get; private set; }

        /// <summary>
        /// After OrderMainFw it holds one entry per installed slot, and an entry is null where
        /// nothing could be placed.
        /// </summary>
        public List<FirmwareComponent> MainFw { get; private set; }       

        public ResourceComponent ResourcePack { get; private set; }

        public string License {get; private set; }

        public bool IsBootloaderOnly
        {
            get
            {
                // Null entries left by OrderMainFw still count, so after ordering onto a device
                // with slots this is false even if every slot stayed empty.
                return  BootloaderFw != null && InterfaceFw == null && MainFw.Count == 0;
            }
        }

        #endregion       

        /// <summary>
        /// Main images that OrderMainFw could not place; null until OrderMainFw has run once.
        /// </summary>
        private List<FirmwareComponent> unusedMainFw;

        #region constructor

        /// <summary>
        /// The extension test ignores case, so ".SREC" is read too. The device name is the
        /// part of the file name before the first dash, in lower case, or empty if there is no
        /// dash.
        /// </summary>
        public FirmwareFile(string filePath)
        {
            InterfaceFw = null;
            MainFw = new List<FirmwareComponent>();
            string extension = Path.GetExtension(filePath);
            try
            {
                // Set before the archive is read, because ReadZipArchive and the release-notes
                // fallback key notes by this name.
                deviceName = GetDeviceName(Path.GetFileName(filePath));
            }
            catch (FormatException)
            {
                deviceName = "";
            }
            // Lower-casing the extension makes "Pkg.SFW" select the ZIP branch just like
            // "pkg.zip".
            switch (extension.ToLower())
            {
                case ".srec":
                case ".s28":
                    this.Type = FileType.SREC;
                    // The name without extension becomes the component's FileName, so
                    // "abc-main-1.srec" is stored as "abc-main-1".
                    HandleSrecFile(Path.GetFileNameWithoutExtension(filePath), new FlasherHexFile(filePath));
                    break;
                case ".zip":
                case ".sfw":
                    this.Type = FileType.ZIP;
                    // Only the file name is tested, so such an archive is never opened as a
                    // package, and its images, if any, are not read.
                    if (IsResourceArchive(filePath))
                    {
                        HandleResourceArchive(Path.GetFileNameWithoutExtension(filePath), new ResourceArchive(filePath));
                    }
                    else
                    {
                        ReadZipArchive(filePath);
                    }
                    break;
                default:
                    throw new UnsupportedFirmwareFileException(extension);
            }
        }

        #endregion

        private void HandleSrecFile(string fileName, FlasherHexFile hexFile)
        {
            // The boot-sector flag is tested first and wins when both flags are set. A later
            // bootloader or interface image replaces an earlier one, while main images accumulate
            // in reading order.
            if (hexFile.Pghd.IsBootSector == true)
            {
                BootloaderFw = new FirmwareComponent(fileName, hexFile);
            }
            else if (hexFile.Pghd.IsInterface == true)
            {
                InterfaceFw = new FirmwareComponent(fileName, hexFile);
            }
            else
            {
                MainFw.Add(new FirmwareComponent(fileName, hexFile));
            }
        }   

        private void ReadZipArchive(string filePath)
        {
            Dictionary<string, string> releaseNotesDict = new Dictionary<string, string>();
            // Entries are taken in archive order. Linking happens only after the loop, so notes
            // may come before or after their images.
            using (System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(filePath))
            {
                foreach (var fi in archive.Entries)
                {
                    // The suffix test ignores case here, and the component keeps fi.Name with its
                    // extension. For example, "abc-main-1.srec" later yields the key "abc-main".
                    if (fi.FullName.EndsWith(".srec", StringComparison.OrdinalIgnoreCase) || fi.FullName.EndsWith(".s28", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var stream = fi.Open())
                        {
                            // The entry stream is closed as soon as the FlasherHexFile constructor
                            // returns.
                            HandleSrecFile(fi.Name, new FlasherHexFile(stream));
                        }
                    }
                    else if (fi.FullName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) && IsResourceArchive(fi.FullName))
                    {
                        // A nested ZIP without "-mres-" in its name is skipped.
                        HandleResourceArchive(fi.Name, new ResourceArchive(fi));
                    }
                    else if (fi.Name.ToLower() == "license.txt")
                    {
                        using (var stream = fi.Open())
                        {
                            License = ReadTextFile(stream);
                        }
                    }
                    else if (fi.FullName.EndsWith("-ReleaseNotes.txt") || fi.FullName.EndsWith("-version.txt"))
                    {
                        using (var stream = fi.Open())
                        {
                            string text = ReadTextFile(stream);
                            try
                            {
                                releaseNotesDict[GetFileBaseName(fi.Name)] = text;
                            }
                            // except for the version.txt they are named xxxx-version.txt
                            catch (FormatException)
                            {
                                try
                                {
                                    releaseNotesDict[GetDeviceName(fi.Name)] = text;
                                }
                                // except for the ReleaseNotes.txt they are named xxxx-ReleaseNotes.txt
                                catch (FormatException)
                                {
                                }
                            }
                        }
                    }
                    else if (fi.Name == "ReleaseNotes.txt")
                    {
                        using (var stream = fi.Open())
                        {
                            // A bare ReleaseNotes.txt is stored under this file's own device name,
                            // replacing notes already stored under that key.
                            releaseNotesDict[deviceName] = ReadTextFile(stream);
                        }
                    }
                }
            }
            // Runs after the archive is disposed; only the collected strings are used.
            LinkFwComponentWithReleaseNotes(releaseNotesDict);
        }

        /// <summary>
        /// The bootloader is never given release notes. Interface, every main image and the
        /// resource pack are looked up by file base name. Then the first main image falls back to
        /// the device-name key.
        /// </summary>
        private void LinkFwComponentWithReleaseNotes(Dictionary<string, string> releaseNotesDict)
        {
            if (InterfaceFw != null)
            {
                LinkFwComponentWithReleaseNotes(InterfaceFw, releaseNotesDict);
            }
            foreach (FirmwareComponent fwItem in MainFw)
            {
                LinkFwComponentWithReleaseNotes(fwItem, releaseNotesDict);
            }
            if (ResourcePack != null)
            {
                LinkFwComponentWithReleaseNotes(ResourcePack, releaseNotesDict);
            }
            // in some ZIP files main fw ReleaseNotes file was not named <DeviceType>-main1.txt
            if (MainFw.Count > 0 && MainFw[0].ReleaseNotes == null)
            {
                // Example: a package "ABC-pkg.sfw" has deviceName "abc", so notes from
                // "abc-version.txt" or a bare ReleaseNotes.txt, both keyed "abc", reach MainFw[0]
                // when it found none of its own.
                if (releaseNotesDict.ContainsKey(deviceName))
                {
                    MainFw[0].ReleaseNotes = releaseNotesDict[deviceName];
                }
            }
        }
		
        /// <summary>
        /// A FileName with fewer than three dash-separated parts yields no key and leaves
        /// ReleaseNotes as it was.
        /// </summary>
        private void LinkFwComponentWithReleaseNotes(IFirmwareComponent fwItem, Dictionary<string, string> releaseNotesDict)
        {
            if (fwItem != null)
            {
                try
                {
                    string key = GetFileBaseName(fwItem.FileName);
                    if(releaseNotesDict.ContainsKey(key))
                    {
                        fwItem.ReleaseNotes = releaseNotesDict[key];
                    }
                }
                catch (FormatException)
                {
                }
            }
        }


        private void HandleResourceArchive(string fileName, ResourceArchive archive)
        {
            // Only one resource pack is kept; a later one replaces it.
            ResourcePack = new ResourceComponent { FileName = fileName, ResourceArchive = archive };
        }

        /// <summary>
        /// Put firmware contained in file into the same order as installed on device. 
        /// </summary>
        internal FlashPageHeader[] OrderMainFw(FlashPageHeader[] pghdInstalledMainFw)
        {
            // First pass: each installed header takes the first matching image, which
            // FindMatchingMainFw removes so that it cannot match twice. Empty or unmatched slots
            // get null. For example, installed [A, null, B] and images [b, x, a], where a matches
            // A and b matches B, give [a, null, b] and leave [x].
            List<FirmwareComponent> orderedMainFw = new List<FirmwareComponent>();
            for (int i = 0; i < pghdInstalledMainFw.Length; i++)
            {
                if (pghdInstalledMainFw[i] != null)
                {
                    orderedMainFw.Add(FindMatchingMainFw(pghdInstalledMainFw[i]));
                }
                else
                {
                    orderedMainFw.Add(null);
                }
            }
            // Second pass: null slots are filled in order with the remaining images. The example
            // becomes [a, x, b]. If images run out, the nulls stay.
            for (int i = 0; i < pghdInstalledMainFw.Length; i++)
            {
                if (orderedMainFw[i] == null)
                {
                    if (MainFw.Count > 0)
                    {
                        orderedMainFw[i] = MainFw[0];
                        MainFw.RemoveAt(0);
                    }
                }
            }
            // Remember firmware for unoccupied spaces
            unusedMainFw = MainFw;
            
            // MainFw now has exactly as many entries as the installed array; images beyond that
            // remain in unusedMainFw.
            MainFw = orderedMainFw;

            FlashPageHeader[] mainFwPghd = new FlashPageHeader[MainFw.Count];
            for (int i = 0; i < MainFw.Count; i++)
            {
                // Slots still empty give a null header in the returned array.
                mainFwPghd[i] = MainFw[i]?.HexFile.Pghd;
            }
            return mainFwPghd;
        }

        // In case user chooses different device, the unused also firmware has to be rearranged
        internal FlashPageHeader[] ReOrderMainFw(FlashPageHeader[] pghdInstalledMainFw)
        {
            // Puts the parts left over from the last ordering back in play before ordering again.
            // This needs OrderMainFw to have run before, so unusedMainFw is set. Slots left empty
            // by that ordering are dropped first.
            MainFw.RemoveAll(fw => fw == null);
            // Images placed last time come first, then the leftovers, so the leftovers fill any
            // empty slots only after the placed images have been matched.
            MainFw.AddRange(unusedMainFw);
            return OrderMainFw(pghdInstalledMainFw);
        }


        /// <summary>
        /// The first match in list order wins; returns null and changes nothing when none matches.
        /// </summary>
        private FirmwareComponent FindMatchingMainFw(FlashPageHeader pghdInstalledMainFw)
        {
            FirmwareComponent matchingFw = null;
            foreach (FirmwareComponent fw in MainFw)
            {
                if (fw.HexFile.Pghd.DeviceTypeIdMatches(pghdInstalledMainFw))
                {
                    matchingFw = fw;
                    break;
                }
            }
            if (matchingFw != null)
            {
                MainFw.Remove(matchingFw);
            }
            return matchingFw;
        }
        #region static

        /// <summary>
        /// Reads the whole stream as text, with StreamReader's default UTF-8 decoding and
        /// byte-order-mark detection.
        /// </summary>
        private static string ReadTextFile(Stream stream)
        {
            string data = null;
            using (StreamReader sr = new StreamReader(stream))
            {
                data = sr.ReadToEnd();
            }
            return data;
        }
		
		// Used for storing the fw file's zero part.
        private readonly string deviceName;

		/// <summary>
		/// All firmware files have format
		/// &lt;devicetype&gt;-&lt;whatever else&gt;
		/// returns the first two dash separated parts.
		/// device type is everything until the first dash. 
		/// </summary>
        private static string GetFileBaseName(string fileName)
        {
            // "abc-main-1.srec" splits into three parts and gives "abc-main"; "abc-version.txt"
            // splits into two and throws.
            string[] parts = fileName.Split('-');
            if (parts.Length > 2)
            {
                return parts[0] + "-" + parts[1];
            }
            throw new FormatException();
        }
		
		/// <summary>
		/// All firmware files have format
		/// &lt;devicetype&gt;-&lt;whatever else&gt;
		/// returns &lt;devicetype&gt; in lower case.
		/// device type  is everything until the first dash. 
		/// </summary>
        private static string GetDeviceName(string fileName)
        {
            // "ABC-x.sfw" gives "abc"; a name without a dash throws.
            string[] parts = fileName.Split('-');
            if (parts.Length > 1)
            {
                return parts[0].ToLower();
            }
            throw new FormatException();
        }

        private static bool IsResourceArchive(string filePath)
        {
            // Only the last path segment is checked, so "-mres-" in a folder name does not count.
            return Path.GetFileName(filePath).Contains("-mres-");
        }

        #endregion
    }
}
