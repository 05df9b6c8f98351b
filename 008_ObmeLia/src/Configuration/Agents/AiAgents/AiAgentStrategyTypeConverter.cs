/*
 * Converts a nullable AiAgentStrategyType to and from JSON: reading parses a string into the enum
 * without regard to case and returns null for JSON null, unparseable strings and any other token
 * kind; writing emits the value as a string or a JSON null.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObmeLia.Configuration.Agents.AiAgents
{
    public class AiAgentStrategyTypeConverter : JsonConverter<AiAgentStrategyType?>
    {
        public override AiAgentStrategyType? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            switch (reader.TokenType)
            {
                case JsonTokenType.Null:
                    return null;
                case JsonTokenType.String:
                    // Passing true makes the match case-insensitive.
                    if (Enum.TryParse<AiAgentStrategyType>(reader.GetString(), true, out var aiAgentStrategyTypeString))
                    {
                        return aiAgentStrategyTypeString;
                    }
                    return null;
            }

            // Tokens such as numbers or booleans yield null instead of an error.
            return null;
        }

        public override void Write(Utf8JsonWriter writer, AiAgentStrategyType? value, JsonSerializerOptions options)
        {
            if (value != null)
            {
                // Writes the enum's name, which Read parses back into the same value.
                writer.WriteStringValue(value.ToString());
                return;
            }

            writer.WriteNullValue();
        }
    }
}
