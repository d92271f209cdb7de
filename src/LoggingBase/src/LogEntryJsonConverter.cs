/*
 * Serializes a log entry by hand as a single JSON object. The fixed fields come first. They are
 * followed by the context metadata merged with the public properties of the entry's metadata
 * object, each written recursively under a camel-cased name. Nesting is capped, so deep or
 * self-referencing objects end in a placeholder string instead of recursing without limit. Only
 * writing is supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NationalInstruments.SystemLink.Logging
{
    internal class LogEntryJsonConverter : JsonConverter<LogEntry>
    {
        private const string TimestampPropertyName = "timestamp";
        private const string LevelPropertyName = "level";
        private const string MessagePropertyName = "message";
        private const string TypePropertyName = "type";
        private const string NamePropertyName = "name";
        private const string ValuePropertyName = "value";
        /// <summary>
        /// Limit on Utf8JsonWriter.CurrentDepth; the entry object itself counts as the first level.
        /// </summary>
        private const int MaxDepth = 10;

        public override void Write(Utf8JsonWriter writer, LogEntry value, JsonSerializerOptions options)
        {
            WriteLogEntry(writer, value);
        }

        private static void WriteLogEntry(Utf8JsonWriter writer, LogEntry logEntry)
        {
            writer.WriteStartObject();

            // The round-trip "o" format keeps sub-second precision and, for UTC timestamps, a
            // trailing Z.
            writer.WriteString(TimestampPropertyName, logEntry.Timestamp.ToString("o"));
            // Metric entries carry name, value and type in place of level and message.
            if (logEntry.IsMetric)
            {
                writer.WriteString(NamePropertyName, logEntry.Message);
                // The two LogMetric overloads box Value as either a double or a long, so at most
                // one of these branches writes it.
                if (logEntry.Value is double valueAsDouble)
                {
                    writer.WriteNumber(ValuePropertyName, valueAsDouble);
                }
                if (logEntry.Value is long valueAsLong)
                {
                    writer.WriteNumber(ValuePropertyName, valueAsLong);
                }
                writer.WriteString(TypePropertyName, "Metric");
            }
            else
            {
                // Level names are lower-cased, so Warning becomes "warning".
                writer.WriteString(LevelPropertyName, logEntry.LogLevel.ToString().ToLower());
                writer.WriteString(MessagePropertyName, logEntry.Message);
            }

            // Null values are skipped, so a key whose value is null produces no property at all.
            foreach (var entry in GetMetadata(logEntry).Where(e => e.Value != null))
            {
                writer.WritePropertyName(ToCamelCase(entry.Key));
                WriteMetadata(writer, entry.Value);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Starts from a copy of the context metadata and then adds each public non-indexer
        /// property of the metadata object, which overwrites a context key of the same name. For
        /// example, context {requestId: "a"} with metadata new { requestId = "b", path = "/x" }
        /// gives requestId "b" and path "/x".
        /// </summary>
        private static IReadOnlyDictionary<string, object> GetMetadata(LogEntry logEntry)
        {
            // Merge context metadata and the metadata property
            var result = logEntry.ContextMetadata.ToDictionary(i => i.Key, i => i.Value);
            var type = logEntry.Metadata?.GetType();

            // Primitive, enum, array, string, decimal and DateTime metadata has no properties to
            // merge, so it adds nothing; null metadata gives a null type and an empty property
            // list.
            if (!IsSimpleType(type))
            {
                var properties = type?.GetProperties().Where(p => p.GetIndexParameters().Length == 0);
                foreach (var prop in properties ?? Enumerable.Empty<PropertyInfo>())
                    result[prop.Name] = prop.GetValue(logEntry.Metadata);
            }

            return result;
        }

        private static bool IsSimpleType(Type type)
        {
            return type != null &&
                (type.IsPrimitive || type.IsEnum || type.IsArray ||
                type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime));
        }

        private static void WriteMetadata(Utf8JsonWriter writer, object metadata)
        {
            if (metadata == null) return;

            // The root entry object is depth 1, so any value inside the ninth nested object or
            // array below it becomes the placeholder; the check applies to strings and numbers as
            // well.
            if (writer.CurrentDepth >= MaxDepth)
            {
                // Most serializers don't handle recursive / self-referencing types well, and can
                // end up breaking our logging. To guard against this, write a "..." placeholder
                // string in place of the nested object if we're about to exceed the maximum
                // serialization depth.
                writer.WriteStringValue("...");
                return;
            }

            var type = metadata.GetType();
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)metadata);
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)metadata);
            }
            else if ((type == typeof(sbyte)) || (type == typeof(byte)) || (type == typeof(short))
                || (type == typeof(ushort)) || (type == typeof(int)) || (type == typeof(uint))
                || (type == typeof(long)) || (type == typeof(ulong)))
            {

                writer.WriteNumberValue(Convert.ToInt64(metadata));
            }
            else if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
            {
                writer.WriteNumberValue(Convert.ToDecimal(metadata));
            }
            else if (type == typeof(DateTime))
            {
                writer.WriteStringValue(((DateTime)metadata).ToString("o"));
            }
            else if (type.IsValueType)
            {
                // Serialize all other value types as strings, since the Utf8JsonWriter has already rejected
                // all serializable primitive value types and we don't know of any other primitive value type.
                writer.WriteStringValue(metadata.ToString());
            }
            else if (type.IsArray)
            {
                // Each element goes through the same depth check, and null elements write nothing
                // at all.
                writer.WriteStartArray();
                foreach (var entry in (IEnumerable)metadata)
                    WriteMetadata(writer, entry);
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStartObject();
                // Indexers are excluded because GetValue needs index arguments for them;
                // null-valued properties are left out instead of being written as null.
                var properties = type.GetProperties().Where(p => p.GetIndexParameters().Length == 0);
                foreach (var property in properties)
                {
                    var value = property.GetValue(metadata);
                    if (value != null)
                    {
                        writer.WritePropertyName(ToCamelCase(property.Name));
                        WriteMetadata(writer, value);
                    }
                }
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Lower-cases only the first character: "RequestId" becomes "requestId" and "URL" becomes
        /// "uRL". Empty text, or text that already starts lower-case, is returned as it is.
        /// </summary>
        private static string ToCamelCase(string text)
        {
            if (string.IsNullOrEmpty(text) || Char.IsLower(text, 0))
            {
                return text;
            }

            return Char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        public override LogEntry Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException();
        }
    }
}
