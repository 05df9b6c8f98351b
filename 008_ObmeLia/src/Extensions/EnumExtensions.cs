/*
 * Reads the DescriptionAttribute text attached to an enum member, by finding the member's field
 * through reflection; returns null when that field has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace ObmeLia.Extensions;

public static class EnumExtensions
{
    public static string? GetDescription(this Enum value)
    {
        var type     = value.GetType();
        var name     = Enum.GetName(type, value);
        var field    = type.GetField(name);
        var attr     = field?.GetCustomAttribute(typeof(DescriptionAttribute));
        var attribute = attr as DescriptionAttribute;
        return attribute?.Description;
    }
}
