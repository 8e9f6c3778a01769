/*
 * Reads the Name of the DisplayAttribute on an enum value's field by reflection. The value must be
 * a single named member carrying that attribute; otherwise First or GetName throws.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace Pos_dk.Helper
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            return enumValue.GetType()
                .GetMember(enumValue.ToString())
                .First()
                .GetCustomAttribute<DisplayAttribute>()
                .GetName();
        }
    }
}
