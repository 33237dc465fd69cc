/*
 * Builds a string key/value property set from an extension XML node, with device-specific
 * overrides. Property children of the node fill the dictionary with defaults first. Every Target
 * under Targets then becomes a PropertyTarget profile, and RalteroProfileBase.ApplyProfiles calls
 * Apply for the profiles it selects for the given device info; Apply overwrites entries or removes
 * them. The typed getters read the resulting dictionary and convert values through ValueConversion
 * or TimeSpan.TryParse.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Collections;
using Raltero.Utils.Xml;

namespace Raltero.Core.Extensions
{
    [Preserve]
    public class PropertiesExtension : IPropertyConversion
    {
        /// <summary>
        /// Maps property names to their raw string values after all defaults and selected targets
        /// have been applied.
        /// </summary>
        private Dictionary<string, string> properties;

        protected PropertiesExtension()
        {
            properties = new Dictionary<string, string>();
        }

        [Preserve]
        protected PropertiesExtension(XmlNode extNode, RalteroDeviceInfo deviceInfo)
            : this()
        {
            Validation.CheckNotNull(extNode, "extNode");
            
            IEnumerable<KeyValue<string, string>> defaultProperties = extNode.GetChildren("Property")
                .Select((node) => new KeyValue<string, string>(node.GetAttributeAsString("name"), node.GetAttributeAsString("value")));

            foreach (var property in defaultProperties)
            {
                // Dictionary.Add throws ArgumentException when two default Property elements share
                // a name.
                properties.Add(property.key, property.value);
            }

            // All Target elements under every Targets element are flattened in document order. The
            // query is lazy and is only run when ApplyProfiles enumerates it.
            var propertyTargets = extNode.GetChildren("Targets").SelectMany(
                node => node.GetChildren("Target"),
                (node, target) => PropertyTarget.FromXml(target));

            RalteroProfileBase.ApplyProfiles(propertyTargets.Cast<RalteroProfileBase>(), (profile) => (profile as PropertyTarget).Apply(properties), deviceInfo);
        }

        public Dictionary<string, string> PropertiesDictionary
        {
            get
            {
                return this.properties;
            }
        }

        /// <summary>
        /// Resolves targets against the device info of the running platform.
        /// </summary>
        public static PropertiesExtension FromXml(XmlNode extNode)
        {
            return new PropertiesExtension(extNode, RalteroApplication.Instance.PlatformInfo.RalteroDeviceInfo);
        }

        public static PropertiesExtension FromXml(XmlNode extNode, RalteroDeviceInfo deviceInfo)
        {
            return new PropertiesExtension(extNode, deviceInfo);
        }

        public string GetProperty(string key)
        {
            string stringValue;
            // TryGetValue leaves stringValue null for a missing key, so an absent property returns
            // null.
            this.properties.TryGetValue(key, out stringValue);

            return stringValue;
        }

        public string GetProperty(string key, string defaultValue)
        {
            string stringValue;
            
            if (!this.properties.TryGetValue(key, out stringValue))
                stringValue = defaultValue;

            return stringValue;
        }

        public bool GetPropertyAsBoolean(string key, bool defaultValue)
        {
            return ValueConversion.ConvertToBoolean(GetProperty(key), defaultValue);
        }

        public int GetPropertyAsInt32(string key, int defaultValue)
        {
            return ValueConversion.ConvertToInt32(GetProperty(key), defaultValue);
        }

        public long GetPropertyAsInt64(string key, long defaultValue)
        {
            return ValueConversion.ConvertToInt64(GetProperty(key), defaultValue);
        }

        public float GetPropertyAsFloat(string key, float defaultValue)
        {
            return ValueConversion.ConvertToFloat(GetProperty(key), defaultValue);
        }

        public double GetPropertyAsDouble(string key, double defaultValue)
        {
            return ValueConversion.ConvertToDouble(GetProperty(key), defaultValue);
        }

        public DateTime GetPropertyAsDateTime(string key, DateTime defaultValue)
        {
            DateTime? val = ValueConversion.ConvertToDateTime(GetProperty(key), defaultValue);

            return val.Value;
        }

        public DateTime? GetPropertyAsDateTime(string key)
        {
            return ValueConversion.ConvertToDateTime(GetProperty(key));
        }

        public TimeSpan GetPropertyAsTimeSpan(string key, TimeSpan defaultValue)
        {
            // Falls back to the default when the key is missing or the text does not parse. For
            // example, "01:30:00" gives 1.5 hours, while "abc" gives defaultValue.
            TimeSpan? val = GetPropertyAsTimeSpan(key);

            return val.HasValue ? val.Value : defaultValue;
        }

        public TimeSpan? GetPropertyAsTimeSpan(string key)
        {
            TimeSpan value;

            if (TimeSpan.TryParse(GetProperty(key), out value))
                return value;
            else
                return null;
        }

        /// <summary>
        /// Returns null only when the key is absent; for a present key the result is whatever
        /// ValueConversion.ConvertToInt32 returns.
        /// </summary>
        public int? GetPropertyAsInt32(string key)
        {
            if (this.properties.ContainsKey(key))
                return ValueConversion.ConvertToInt32(GetProperty(key));
            else
                return null;
        }

        public long? GetPropertyAsInt64(string key)
        {
            if (this.properties.ContainsKey(key))
                return ValueConversion.ConvertToInt64(GetProperty(key));
            else
                return null;
        }

        public float? GetPropertyAsFloat(string key)
        {
            if (this.properties.ContainsKey(key))
                return ValueConversion.ConvertToFloat(GetProperty(key));
            else
                return null;
        }

        public double? GetPropertyAsDouble(string key)
        {
            if (this.properties.ContainsKey(key))
                return ValueConversion.ConvertToDouble(GetProperty(key));
            else
                return null;
        }
    }

    /// <summary>
    /// A device profile that carries the Property elements to apply when RalteroProfileBase selects
    /// it.
    /// </summary>
    class PropertyTarget : RalteroProfileBase
    {
        private IEnumerable<XmlNode> properties;

        protected PropertyTarget(IEnumerable<XmlNode> properties, RalteroProfileBase profile)
            : base(profile)
        {
            this.properties = properties;
        }

        public void Apply(Dictionary<string, string> dictionary)
        {
            var propertyElements = this.properties.Select(
                    (node) => new KeyValue<string, string>(node.GetAttributeAsString("name"), node.GetAttributeAsString("value")));

            foreach (var property in propertyElements)
            {
                // A Property whose value reads as null removes the key, so a target can drop a
                // default rather than only override it. For example, a default "x"="1" followed by
                // a target Property named "x" with a null value leaves no "x" at all.
                if (property.value != null)
                    dictionary[property.key] = property.value;
                else
                    dictionary.Remove(property.key);
            }
        }

        /// <summary>
        /// The matching criteria are deserialized from the Target node itself, and its Property
        /// children are kept to be read when Apply runs.
        /// </summary>
        internal static PropertyTarget FromXml(XmlNode targetNode)
        {
            var profile = RalteroProfileBase.Deserialize(targetNode);

            return new PropertyTarget(targetNode.GetChildren("Property"), profile);
        }
    }
}
