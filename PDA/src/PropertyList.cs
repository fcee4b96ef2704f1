/*
 * Turns archive header text into name and value pairs: each line is split at its first colon, both
 * sides are trimmed, and lines without a colon, such as "PDA", are skipped. ChannelReader reads
 * its fields through GetProperty and the conversions, which parse with the invariant culture. A
 * missing name gives a null Value, so ToInt or ToFloat then throws instead of giving a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PDA
{
    /// <summary>
    /// The "name:value" lines of an archive header, one property a line.
    /// </summary>
    public class PropertyList
    {
        readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();

        public PropertyList(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                int idx = line.IndexOf(':');
                if (idx < 0) continue;
                string name = line.Substring(0, idx).Trim();
                // Only the first occurrence of a name is kept. "name:" appears once per channel
                // block, so passing the whole file header would give every channel the first
                // channel's values.
                if (!properties.ContainsKey(name))
                    properties[name] = new Property(line.Substring(idx + 1).Trim());
            }
        }

        /// <summary>
        /// A missing property gives one whose Value is null.
        /// </summary>
        public Property GetProperty(string name)
        {
            Property property;
            return properties.TryGetValue(name, out property) ? property : new Property(null);
        }
    }

    public class Property
    {
        public string Value { get; private set; }

        public Property(string value)
        {
            Value = value;
        }

        public DateTime ToDateTime
        {
            get { return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind); }
        }

        public float ToFloat
        {
            get { return float.Parse(Value, CultureInfo.InvariantCulture); }
        }

        public int ToInt
        {
            get { return int.Parse(Value, CultureInfo.InvariantCulture); }
        }
    }
}
