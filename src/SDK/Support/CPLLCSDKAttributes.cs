/*
 * Keeps a table of typed configuration fields by key. The add methods register a field or replace
 * one, with its current value set to its default. apply first merges the host's values into
 * writable fields, then checks every field by its kind and returns one message per invalid key.
 * The getters read the current value through its invariant-culture text, falling back to null, 0
 * or false for unknown keys or unusable values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace SOLNOTEC.SDK.Support
{
    /// <summary>
    /// The configuration fields of an extension: their defaults, current values and checks.
    /// </summary>
    public class CPLLCSDKAttributes
    {
        private enum Kind { Text, Number, Boolean }

        /// <summary>
        /// One field: value starts equal to def; min and max matter only for Number, label only for
        /// the default error message.
        /// </summary>
        private class Field
        {
            public Kind kind;
            public string label;
            public object def;
            public object value;
            /// <summary>
            /// Inclusive bounds, checked only when kind is Number.
            /// </summary>
            public long min;
            public long max;
            public bool required;
            public bool readOnly;
            public string error;
        }

        private readonly Dictionary<string, Field> fields = new Dictionary<string, Field>();

        public void addString(string key, string label, string description, string def, bool required, bool readOnly)
        {
            // Adding a key that exists replaces the whole field, dropping any message set by
            // errorsOn and any applied value.
            fields[key] = new Field { kind = Kind.Text, label = label, def = def, value = def, required = required, readOnly = readOnly };
        }
        public void addNumber(string key, string label, string description, long def, long min, long max, bool required, bool readOnly)
        {
            fields[key] = new Field { kind = Kind.Number, label = label, def = def, value = def, min = min, max = max, required = required, readOnly = readOnly };
        }
        public void addBoolean(string key, string label, string description, bool def, bool required, bool readOnly)
        {
            fields[key] = new Field { kind = Kind.Boolean, label = label, def = def, value = def, required = required, readOnly = readOnly };
        }
        /// <summary>
        /// The message shown when the value of key is not valid.
        /// </summary>
        public void errorsOn(string message, string key)
        {
            // An unknown key is ignored, so errorsOn must come after the add call for that key,
            // and before any re-add of it.
            if (fields.TryGetValue(key, out Field field))
                field.error = message;
        }
        public string getString(string key)
        {
            // Unknown key gives null. A null value gives "" (Convert.ToString of null). A Number
            // gives its digits, e.g. long 5 gives "5", and a bool gives "True" or "False".
            return fields.TryGetValue(key, out Field field) ? text(field.value) : null;
        }
        public long getLong(string key)
        {
            // Parses the text form, so a string "42" or a double 42.0 gives 42, but 42.5 gives 0.
            // Unknown keys and unparsable values also give 0, which can't be told apart from a
            // real 0.
            return fields.TryGetValue(key, out Field field) && isNumber(field.value, out long number) ? number : 0;
        }
        public bool getBool(string key)
        {
            // True only when the stored value is the bool true; the string "true" gives false.
            return fields.TryGetValue(key, out Field field) && field.value is bool on && on;
        }
        /// <summary>
        /// Takes the given values of known, writable keys (null: default); returns key -> message per invalid field.
        /// </summary>
        public Dictionary<string, string> apply(IDictionary<string, DriverEntityValue?> values)
        {
            // Keys not in values keep their current value; unknown and read-only keys are skipped.
            // A missing DriverEntityValue, or one whose Value is null, resets the field to its
            // default.
            foreach (KeyValuePair<string, DriverEntityValue?> pair in values)
            {
                if (fields.TryGetValue(pair.Key, out Field field) && !field.readOnly)
                    field.value = pair.Value?.Value ?? field.def;
            }

            // Every registered field is checked, not only those just applied, so an invalid
            // default shows up even if the host never sent that key.
            Dictionary<string, string> errors = new Dictionary<string, string>();
            foreach (KeyValuePair<string, Field> pair in fields)
            {
                Field field = pair.Value;
                bool valid;
                switch (field.kind)
                {
                    case Kind.Text:
                        // Optional text is always valid; required text fails on null, empty or
                        // whitespace-only values.
                        valid = !field.required || !string.IsNullOrWhiteSpace(text(field.value));
                        break;
                    case Kind.Number:
                        // Checked whether or not required. With min 1 and max 10, "10" passes,
                        // "11" fails, and 3.5 fails because "3.5" is not an integer.
                        valid = isNumber(field.value, out long number) && number >= field.min && number <= field.max;
                        break;
                    default:
                        // Valid only if the stored value is a real bool; a string "true" from the
                        // host fails.
                        valid = field.value is bool;
                        break;
                }
                if (!valid)
                    errors[pair.Key] = field.error ?? $"{field.label} is not valid";
            }
            return errors;
        }

        private static string text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        private static bool isNumber(object value, out long number)
        {
            return long.TryParse(text(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
        }
    }
}
