/*
 * Yields each declared value of an enum type, already cast to that type, in the order
 * Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;

namespace ELREVIA.PackageDesigner
{
    public static class EnumExtensions
    {
        public static IEnumerable<TEnum> GetAllItems<TEnum>() where TEnum : Enum
        {
            foreach (var item in Enum.GetValues(typeof(TEnum)))
            {
                yield return (TEnum)item;
            }
        }
    }
}
