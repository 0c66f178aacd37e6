/*
 * Builds a JSON description of folders and files for a browser view, as one flat array of node
 * objects linked by id and parent fields. The constructor picks one of three modes. A site root
 * named "bas" with its contents, the machine's drive list, or the contents of one requested
 * directory. GetChildren adds one directory level: subfolders, and then files when a pattern is
 * given. Errors are swallowed, so Result returns whatever nodes were added before a failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
namespace ActiveDirectoryLogin.Models
{
    public class FileService
    {
        /// <summary>
        /// Nodes are not nested. Structure comes only from each node's id and parent values, and
        /// ids are 32-digit hex GUIDs.
        /// </summary>
        private JArray rootNode;

        public FileService(string path, string search, string id, string parent, int systemId)
        {
            try
            {
                rootNode = new JArray();
                // Any systemId other than -1 yields a root node named "bas" at the given path,
                // followed by its direct children.
                if (systemId != -1)
                {
                    JObject rootItem = new JObject();
                    rootNode.Add(rootItem);

                    rootItem["root"] = true;
                    rootItem["name"] = "bas";
                    rootItem["directory"] = true;
                    rootItem["parentDir"] = null;
                    rootItem["path"] = path;
                    rootItem["id"] = Guid.NewGuid().ToString("N");
                    rootItem["parent"] = null;

                    // Children take the root's freshly generated id as their parent so the two
                    // levels link up.
                    string parentId = (string)rootItem["id"];
                    GetChildren(path, search, parentId, ref rootNode);
                }
                else
                {
                    // When systemId is -1 and no path is given, the list holds the machine-name
                    // root and one node per drive linked to it. Drives are not expanded.
                    if (string.IsNullOrEmpty(path))
                    {
                        JObject rootItem = new JObject();
                        rootNode.Add(rootItem);

                        rootItem["root"] = true;
                        rootItem["name"] = Environment.MachineName;
                        rootItem["directory"] = true;
                        rootItem["parentDir"] = null;
                        rootItem["path"] = null;
                        rootItem["id"] = Guid.NewGuid().ToString("N");
                        rootItem["parent"] = null;

                        DriveInfo[] drives = DriveInfo.GetDrives();
                        for (int i = 0; i < drives.Count(); i++)
                        {
                            JObject size = new JObject();
                            size["root"] = false;
                            size["name"] = drives[i].Name;
                            size["directory"] = true;
                            size["parentDir"] = null;
                            size["path"] = drives[i].Name;
                            size["id"] = Guid.NewGuid().ToString("N");
                            size["parent"] = (string)rootItem["id"];
                            size["children"] = null;

                            rootNode.Add(size);
                        }
                    }
                    else
                    {
                        // With a path, only its contents are returned and no root node is added. A
                        // missing directory leaves the array empty.
                        if (Directory.Exists(path))
                        {
                            string parentId = string.Empty;
                            // A caller-supplied id becomes the parent so the new nodes attach to a
                            // node the caller already holds. Otherwise a random id is used that
                            // matches no existing node.
                            if (!string.IsNullOrEmpty(id))
                            {
                                parentId = id;
                            }
                            else
                            {
                                parentId = Guid.NewGuid().ToString("N");
                            }
                            GetChildren(path, search, parentId, ref rootNode);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// JArray.ToString produces indented JSON text of the whole node list.
        /// </summary>
        public string Result
        {
            get
            {
                return rootNode.ToString();
            }
        }

        /// <summary>
        /// Appends one level only, and every added node points at parentId. Hidden or system
        /// entries are skipped for both folders and files.
        /// </summary>
        protected void GetChildren(string strPath, string strSearch, string parentId, ref JArray children)
        {
            // An exception such as access denied on a folder is swallowed. Nodes already appended
            // stay, and the rest of that level is lost.
            try
            {
                string[] directories = Directory.GetDirectories(strPath);
                foreach (string directory in directories)
                {
                    DirectoryInfo dir = new DirectoryInfo(directory);
                    if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden || (dir.Attributes & FileAttributes.System) == FileAttributes.System)
                    {
                        continue;
                    }

                    JObject item = new JObject();
                    string dirName = string.Empty;
                    // The display name is the last segment after the platform's separator
                    // character.
                    dirName = directory.Split(Path.DirectorySeparatorChar).Last();

                    item["id"] = Guid.NewGuid().ToString("N");
                    item["parent"] = parentId;
                    item["root"] = false;
                    item["name"] = dirName;
                    item["directory"] = true;
                    item["parentDir"] = Directory.GetParent(directory) != null ? Directory.GetParent(directory).FullName : null;
                    item["path"] = directory;
                    item["children"] = null;

                    children.Add(item);
                }

                // Files are listed only when a pattern is supplied, using Directory.GetFiles
                // wildcard matching. An empty pattern yields folders alone.
                if (!string.IsNullOrEmpty(strSearch))
                {
                    string[] files = Directory.GetFiles(strPath, strSearch);
                    foreach (string file in files)
                    {
                        // A DirectoryInfo is built on the file path only to read its attributes.
                        DirectoryInfo dir = new DirectoryInfo(file);
                        if ((dir.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden || (dir.Attributes & FileAttributes.System) == FileAttributes.System)
                        {
                            continue;
                        }

                        JObject item = new JObject();
                        string dirName = string.Empty;
                        dirName = Path.GetFileName(file);

                        item["id"] = Guid.NewGuid().ToString("N");
                        item["parent"] = parentId;
                        item["root"] = false;
                        item["name"] = dirName;
                        item["directory"] = false;
                        item["parentDir"] = Directory.GetParent(file) != null ? Directory.GetParent(file).FullName : null;
                        item["path"] = file;
                        item["children"] = null;

                        children.Add(item);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
