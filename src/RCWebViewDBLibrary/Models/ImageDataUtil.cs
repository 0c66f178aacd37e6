namespace RCWebViewDBLibrary.Models
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Finds where the dynamic colours of a group (the colours its JSON file lists under
    /// "dynamicColours", as "#RRGGBB") appear in the group's image.
    /// </summary>
    public class ImageDataUtil
    {
        private readonly string imagePath;

        private readonly string groupPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageDataUtil"/> class.
        /// </summary>
        /// <param name="imagePath">The group's image.</param>
        /// <param name="groupPath">The group's JSON file.</param>
        public ImageDataUtil(string imagePath, string groupPath)
        {
            this.imagePath = imagePath;
            this.groupPath = groupPath;
        }

        /// <summary>
        /// For each dynamic colour of the group, the rectangle of the image that holds its pixels
        /// ({x, y, width, height}), or null when the image does not show it.
        /// </summary>
        public Dictionary<string, Rectangle?> GetDynamicColourLocations()
        {
            List<string> colours = (JObject.Parse(File.ReadAllText(this.groupPath))["dynamicColours"] as JArray ?? new JArray()).Select(colour => (string)colour).ToList();
            var locations = colours.ToDictionary(colour => colour, colour => (Rectangle?)null, StringComparer.OrdinalIgnoreCase);
            var wanted = colours.ToDictionary(colour => ColorTranslator.FromHtml(colour).ToArgb() & 0xFFFFFF, colour => colour);

            using (var image = new Bitmap(this.imagePath))
            {
                for (int y = 0; y < image.Height; y++)
                {
                    for (int x = 0; x < image.Width; x++)
                    {
                        if (wanted.TryGetValue(image.GetPixel(x, y).ToArgb() & 0xFFFFFF, out string colour))
                        {
                            Rectangle found = locations[colour] ?? new Rectangle(x, y, 1, 1);
                            locations[colour] = Rectangle.Union(found, new Rectangle(x, y, 1, 1));
                        }
                    }
                }
            }

            return locations;
        }
    }
}
