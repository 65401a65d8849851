/*
 * Reflection helpers for building help text. One lists the names of an enum-typed field. The other
 * collects the instance fields of an options object that carry a given attribute type and pairs
 * each field with that attribute. TextBuilder uses both, and its option rows come out in the order
 * the second method returns.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable 1591
namespace com.lanbenia.apiwrapper.cli.Parser
{
    internal static class ReflectionUtil
    {
        /// <summary>
        /// Returns null when the field is null or not of enum type; with sorted true the names come
        /// back in Array.Sort's default string order.
        /// </summary>
        internal static string[] GetEnumNames(FieldInfo member, bool sorted)
        {
            string[] names = null;
            if (member != null && member.FieldType.IsEnum)
            {
                names = Enum.GetNames(member.FieldType);
            }
            if (names != null)
            {
                if (sorted)
                {
                    Array.Sort(names);
                }
            }
            return names;
        }

        /// <summary>
        /// Scans the public and non-public instance fields of the object's runtime type and pairs
        /// each with its TAttribute, skipping fields that have none. Attributes are looked up with
        /// inherit set to false, and a null options gives an empty list.
        /// </summary>
        internal static List<AttributeMemberPair<TAttribute, FieldInfo>> RetrieveMemberList<TAttribute>(
            CommandLineOptionsBase options)
            where TAttribute : OptionBaseAttribute
        {
            var retObject = new List<AttributeMemberPair<TAttribute, FieldInfo>>();
            if (options != null)
            {
                FieldInfo[] members = options.GetType().GetFields(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                foreach (FieldInfo member in members)
                {
                    if (IsValidMember(member))
                    {
                        Attribute attribute =
                            (
                                Attribute.GetCustomAttribute(
                                    member, typeof(TAttribute), false
                                )
                            );
                        if (attribute != null)
                        {
                            retObject.Add(
                                new AttributeMemberPair<TAttribute, FieldInfo>(
                                    (TAttribute)attribute, member));
                        }
                    }
                }
            }
            //Only handles ordering the OptionBaseAttribute since the sub-options are list specific
            if (typeof(TAttribute) == typeof(OptionBaseAttribute))
            {
                // Sorting applies only when TAttribute is exactly OptionBaseAttribute, not a type
                // derived from it, and string.Compare places null long names first.
                retObject.Sort((x, y) => string.Compare(x.Left.LongName, y.Left.LongName));
            }
            return retObject;
        }

        /// <summary>
        /// Only writable instance fields qualify: readonly, const and static fields are excluded.
        /// </summary>
        private static bool IsValidMember(FieldInfo member)
        {
            bool ret = member != null
                       && !member.IsInitOnly
                       && !member.IsLiteral
                       && !member.IsStatic;
            return ret;
        }
    }
}
#pragma warning restore 1591
