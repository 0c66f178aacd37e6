namespace RCWebViewDBLibrary.Models.Animation
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Builds the animation and hyperlink JSON of a system from the XML files of its groups (the
    /// "grp\XML" folder of its pictures): for each group file, the attributes of its
    /// "Animation" or "Hyperlink" elements.
    /// </summary>
    public class CAnimationJSON
    {
        private readonly string groupXmlFolder;

        /// <summary>
        /// Initializes a new instance of the <see cref="CAnimationJSON"/> class.
        /// </summary>
        /// <param name="groupXmlFolder">
        /// The folder of the group XML files.
        /// </param>
        public CAnimationJSON(string groupXmlFolder)
        {
            this.groupXmlFolder = groupXmlFolder;
        }

        /// <summary>
        /// The animations of the groups, by group file name.
        /// </summary>
        /// <returns>
        /// The JSON, or an empty string when the folder does not exist.
        /// </returns>
        public string GetAnimationJSON()
        {
            return this.Collect("Animation");
        }

        /// <summary>
        /// The hyperlinks of the groups, by group file name.
        /// </summary>
        /// <returns>
        /// The JSON, or an empty string when the folder does not exist.
        /// </returns>
        public string GetHyperlinkJSON()
        {
            return this.Collect("Hyperlink");
        }

        private string Collect(string elementName)
        {
            if (!Directory.Exists(this.groupXmlFolder))
            {
                return string.Empty;
            }

            var groups = new JObject();
            foreach (string file in Directory.GetFiles(this.groupXmlFolder, "*.xml").OrderBy(name => name, StringComparer.OrdinalIgnoreCase))
            {
                var elements = new JArray(XDocument.Load(file).Descendants()
                    .Where(element => string.Equals(element.Name.LocalName, elementName, StringComparison.OrdinalIgnoreCase))
                    .Select(element => new JObject(element.Attributes().Select(attribute => new JProperty(attribute.Name.LocalName, attribute.Value)))));
                groups[Path.GetFileNameWithoutExtension(file)] = elements;
            }

            return groups.ToString();
        }
    }
}
