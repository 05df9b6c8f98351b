/*
 * Converts nullable enum values to and from JSON strings, returning null instead of throwing for
 * anything it cannot map. Reading tries a case-insensitive name match first, then a snake_case
 * retry; writing emits the member name.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using ObmeLia.Extensions;

namespace ObmeLia.Configuration;

public class EnumStringConverter<TEnum> : JsonConverter<TEnum?> where TEnum : struct, Enum
{
    public override TEnum? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // Skip moves the reader to the matching end token, because a converter must leave the
        // reader on the value's last token.
        if (reader.TokenType is JsonTokenType.StartObject or JsonTokenType.StartArray)
        {
            reader.Skip();
            return null;
        }

        var value = reader.TokenType == JsonTokenType.String
            ? reader.GetString()
            : null;

        if (string.IsNullOrEmpty(value))
        {
            return null;
        }

        // Enum.TryParse also accepts numeric strings such as "2", even when no member has that
        // value.
        if (Enum.TryParse(value, ignoreCase: true, out TEnum parsed))
        {
            return parsed;
        }

        // Retried only when an underscore is present, because ignoreCase already covers plain
        // names in any casing.
        if (value.IndexOf('_') >= 0
            && Enum.TryParse(value.SnakeCaseToPascalCase(), ignoreCase: true, out parsed))
        {
            return parsed;
        }

        return null;
    }

    public override void Write(Utf8JsonWriter writer, TEnum? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStringValue(value.Value.ToString());
    }
}
