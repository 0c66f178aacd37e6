/*
 * Maps image and file names sent by the client onto files under the picture and job folders of a
 * SystemJobConfiguration. Each public method builds a candidate path and accepts it only when
 * IsInsideFolder confirms it stays within its base folder. On any exception a method logs through
 * GeneralDBAccessor.InsertException and returns an empty string, so callers treat empty as not
 * found. GetImageName calls ResolveImageLocally and keeps only the file name. PicFolder is joined
 * by plain concatenation, so those paths rely on it ending in a backslash, while JobDirectory gets
 * one appended when missing.
 */
using RCWebViewDBLibrary.Components.File_System;
using RCWebViewDBLibrary.Components.Registry;
using RCWebViewDBLibrary.Database_Accessors;
using RCWebViewDBLibrary.Models.Animation;
using RCWebViewDBLibrary.Models.FlashCompatibility;
using Torrinor.BusinessDomains.Systems;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace ActiveDirectoryLogin.Models.GroupImageFiles
{
    public class ImageFileFinder
    {
        /// <summary>
        /// Returns a path to an animation under PicFolder\animation. That is the file itself when
        /// it exists, otherwise whatever DecompressAnimation produces for that name, or empty when
        /// the name leaves the folder.
        /// </summary>
        public static string GetAnimationFile(string image, SystemJobConfiguration systemJobConfiguration)
        {
            string imageFilePath = string.Empty;

            try
            {
                // Client names use forward slashes; turning them into backslashes makes them match
                // the Windows paths that IsInsideFolder compares.
                image = image.Replace('/', '\\');

                string picFolder = string.Empty;

                picFolder = systemJobConfiguration.PicFolder;

                picFolder += @"animation\";

                if (IsInsideFolder(picFolder, picFolder + image) && File.Exists(picFolder + image))
                {
                    imageFilePath = picFolder + image;
                }

                else if (IsInsideFolder(picFolder, Path.Combine(picFolder, image)))
                {
                    //We don't need MenuKit.  Animations that are RCA files are ones that were uploaded in the Animations settings
                    // and were not stocked with the client in Content Manager(CM.exe)
                    FlashCompatibilityJSON flashCompatibilityJSON = new FlashCompatibilityJSON(
                        new WindowsRegistryAccessor(),
                        new FileSystemAccessor(),
                        new RCAUnzipper(
                            new FileSystemAccessor()));

                    // Reached when the name stays inside the animation folder but no such file
                    // exists; the path from DecompressAnimation is returned as it comes.
                    imageFilePath = flashCompatibilityJSON.DecompressAnimation(Path.Combine(picFolder, image));
                }
            }

            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                imageFilePath = string.Empty;
            }

            return imageFilePath;
        }

        /// <summary>
        /// Unlike the other lookups, this returns the file's bytes as a Base64 string rather than a
        /// path.
        /// </summary>
        public static string GetGrpFile(string image, SystemJobConfiguration systemJobConfiguration)
        {
            var jsFileData = string.Empty;

            try
            {
                string picFolder = string.Empty;

                picFolder = systemJobConfiguration.PicFolder;

                picFolder += @"grp\";

                if (IsInsideFolder(picFolder, picFolder + image) && File.Exists(picFolder + image))
                {
                    // Here picFolder becomes the full file path. If the check fails it still names
                    // the folder itself, so File.OpenRead below throws and the catch returns an
                    // empty string.
                    picFolder += image;
                }

                using (var imagefile = File.OpenRead(picFolder))
                {
                    var imageBuffer = new byte[imagefile.Length];

                    // A single Read call may return fewer bytes than asked for; a short read
                    // becomes an IOException carrying the path, which the catch logs.
                    if (imagefile.Read(imageBuffer, 0, imageBuffer.Length) != imagefile.Length)
                    {
                        throw new IOException(picFolder);
                    }

                    jsFileData = Convert.ToBase64String(imageBuffer, 0, imageBuffer.Length);
                }
            }

            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                jsFileData = string.Empty;
            }

            return jsFileData;
        }

        /// <summary>
        /// Returns only the file name of the match, so "C:\pics\logo.png" gives "logo.png". When
        /// nothing resolves, LastIndexOf on the empty string gives -1 and Substring(0) keeps it
        /// empty.
        /// </summary>
        public static string GetImageName(string image, SystemJobConfiguration systemJobConfiguration)
        {
            string imageFile;

            try
            {
                imageFile = ResolveImageLocally(image, systemJobConfiguration);

                var idx = imageFile.LastIndexOf('\\');

                imageFile = imageFile.Substring(idx + 1);
            }

            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                imageFile = string.Empty;
            }

            return imageFile;
        }

        /// <summary>
        /// Returns JobDirectory joined with image when that file exists inside it, and empty
        /// otherwise.
        /// </summary>
        public static string GetJobFile(string image, SystemJobConfiguration systemJobConfiguration)
        {
            var jobFile = string.Empty;

            try
            {
                string jobFolder = string.Empty;

                jobFolder = systemJobConfiguration.JobDirectory;


                // Example: JobDirectory "D:\Jobs" and image "a.txt" become "D:\Jobs\a.txt" rather
                // than "D:\Jobsa.txt".
                if (!jobFolder.EndsWith("\\"))
                {
                    jobFolder += "\\";
                }

                if (IsInsideFolder(jobFolder, jobFolder + image) && File.Exists(jobFolder + image))
                {
                    jobFile = jobFolder + image;
                }
            }

            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                jobFile = string.Empty;
            }

            return jobFile;
        }

        public static string GetPicFile(string image, SystemJobConfiguration systemJobConfiguration)
        {
            var picFile = string.Empty;

            try
            {
                string picFolder = systemJobConfiguration.PicFolder;

                // PicFolder is used directly, so image may name a subfolder as long as the full
                // path stays under it.
                if (IsInsideFolder(picFolder, picFolder + image) && File.Exists(picFolder + image))
                {
                    picFile = picFolder + image;
                }
            }
            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                picFile = string.Empty;
            }

            return picFile;
        }

        /// <summary>
        /// Finds the first file that matches image with any extension, choosing the base folder
        /// from the name's prefix.
        /// </summary>
        public static string ResolveImageLocally(string image, SystemJobConfiguration systemJobConfiguration)
        {
            var imagePath = string.Empty;

            var matchAnyMimeType = false;

            try
            {
                image = image.Replace('/', '\\');

                // The leading separator is dropped so that prefixes such as "job\" can be matched.
                if (image.StartsWith(@"\"))
                {
                    image = image.Substring(1);
                }

                string fileSearchPattern = string.Empty;

                if (image.StartsWith(@"job\pic\"))
                {
                    // Only a bare name directly under job\pic\, with no further subfolder, must
                    // resolve to an image MIME type; "job\pic\a\b" skips that filter.
                    matchAnyMimeType = Regex.Match(image, @"^job\\pic\\[^\\]+$").Success;
                    fileSearchPattern = systemJobConfiguration.PicFolder;
                    // Strips the 8-character "job\pic\" prefix, so "job\pic\logo" becomes "logo".
                    image = image.Substring(8);
                }

                else if (image.StartsWith(@"job\"))
                {
                    fileSearchPattern = systemJobConfiguration.JobDirectory;

                    if (!fileSearchPattern.EndsWith(@"\"))
                    {
                        fileSearchPattern += @"\";
                    }

                    // Strips "job\", so "job\x.txt" is searched for as "x.txt" in JobDirectory.
                    image = image.Substring(4);
                }

                else
                {
                    fileSearchPattern = systemJobConfiguration.PicFolder;
                }

                // Check for invalid characters, such as newline and spaces
                if (!char.IsControl(image[0]) && !char.IsWhiteSpace(image[0]))
                {
                    string suffix = ".*";

                    if (image.EndsWith(".*"))
                    {
                        suffix = string.Empty;
                    }

                    // A wildcard extension is appended unless one is present: "logo" searches
                    // "logo.*", and "logo.*" is used unchanged. An empty image has already thrown
                    // at image[0] above and been caught.
                    var imageFilePaths = Directory.GetFiles(fileSearchPattern, image + suffix);

                    foreach (var file in imageFilePaths)
                    {
                        // Each hit is checked again against the base folder before it can be
                        // returned.
                        if (!IsInsideFolder(fileSearchPattern, file))
                        {
                            continue;
                        }

                        // With the MIME filter, non-image matches are passed over. For "logo",
                        // logo.txt is skipped and logo.png returned; the first acceptable file in
                        // the order GetFiles lists them wins.
                        if (matchAnyMimeType)
                        {
                            var mimeType = MimeMapping.GetMimeMapping(file);

                            if (Regex.Match(mimeType, @"^image/.+$", RegexOptions.IgnoreCase).Success)
                            {
                                imagePath = file;
                                break;
                            }
                        }

                        else
                        {
                            imagePath = file;

                            break;
                        }
                    }
                }

                else
                {
                    imagePath = string.Empty;
                }
            }

            catch (Exception ex)
            {
                GeneralDBAccessor.InsertException(ex);
                imagePath = string.Empty;
            }

            return imagePath;
        }

        /// <summary>
        /// Both paths are made absolute, so ".." segments are resolved before the comparison. The
        /// trailing separator stops "C:\pic2\x" from counting as inside "C:\pic". An empty folder
        /// stands for the current directory. The comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);

            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }

            // GetFullPath throws on malformed paths, and the catch in every caller turns that into
            // an empty result.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
