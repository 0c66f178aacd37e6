// Part of the stand-in for the device service (see SimulatedSystems.cs): one object of a
// simulated device.

using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace RCWebviewServiceLib
{
    /// <summary>
    /// An object of a device, named by its mnemonic (device number, object type, instance:
    /// "1001AV1"), with its properties by name ("value", "units", ...).
    /// </summary>
    public class SimulatedObject
    {
        /// <summary>
        /// Gets or sets the object's mnemonic.
        /// </summary>
        public string Mnemonic { get; set; }

        /// <summary>
        /// Gets or sets the object's name (its descriptor).
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the object's description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets the object's properties, by name.
        /// </summary>
        public Dictionary<string, JToken> Properties { get; } = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The property's value, or the fallback when the object has no such property.
        /// </summary>
        public T Get<T>(string property, T fallback = default(T))
        {
            JToken value;
            return this.Properties.TryGetValue(property, out value) && value != null && value.Type != JTokenType.Null ? value.ToObject<T>() : fallback;
        }

        /// <summary>
        /// Sets the property's value.
        /// </summary>
        public void Set(string property, object value)
        {
            this.Properties[property] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }
    }
}
