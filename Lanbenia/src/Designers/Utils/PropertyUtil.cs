using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.PropertyEditing;
using System.ComponentModel;
using System.Windows.Markup;

namespace Lanbenia.Designers.Utils
{
    /// <summary>
    /// Property editor helper utilities.
    /// </summary>
    internal static class PropertyUtil
    {

        /// <summary>
        /// Get property value.
        /// </summary>
        /// <typeparam name="T">T</typeparam>
        /// <param name="modelItem">Property container.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property value.</returns>
        public static T GetPropertyValue<T>(ModelItem modelItem, string propertyName)
        {
            if (modelItem != null && propertyName != null)
            {
                ModelProperty modelProperty = PropertyUtil.GetProperty(modelItem, propertyName);
                if (modelProperty != null)
                {
                    // ComputedValue is read, not Value, so a property that was never set still
                    // yields its computed default.
                    object value = modelProperty.ComputedValue;
                    // A value of another type, or null, gives default(T). For example, asking for
                    // an int from a string property returns 0.
                    if (value is T)
                    {
                        return (T)value;
                    }
                }
            }

            return default(T);
        }

        /// <summary>
        /// Set property display name.
        /// </summary>
        /// <param name="modelItem">Property container.</param>
        /// <param name="propertyName">Property name.</param>
        /// <param name="displayName">Display name.</param>
        public static void SetPropertyDisplayName(ModelItem modelItem, string propertyName, string displayName)
        {
            if (modelItem != null && propertyName != null)
            {
                ModelProperty modelProperty = PropertyUtil.GetProperty(modelItem, propertyName);
                if (modelProperty != null)
                {
                    SetPropertyDisplayName(modelProperty, displayName);
                }
            }
        }

        /// <summary>
        /// Get property display name.
        /// </summary>
        /// <param name="modelItem">Property container.</param>
        /// <param name="propertyName">Property name.</param>
        /// <returns>Property display name.</returns>
        public static string GetPropertyDisplayName(ModelItem modelItem, string propertyName)
        {
            if (modelItem != null && propertyName != null)
            {
                ModelProperty modelProperty = PropertyUtil.GetProperty(modelItem, propertyName);
                if (modelProperty != null)
                {
                    return GetPropertyDisplayName(modelProperty);
                }
            }

            return null;
        }

        private static ModelProperty GetProperty(ModelItem modelItem, string propertyName)
        {
            if (modelItem != null && propertyName != null)
            {
                ModelPropertyCollection properties = PropertyUtil.ReadProperties(modelItem);
                if (properties != null)
                {
                    return properties.Find(propertyName);
                }
            }

            return null;
        }

        private static ModelPropertyCollection ReadProperties(ModelItem modelItem)
        {
            if (modelItem != null)
            {
                return modelItem.Properties;
            }

            return null;
        }

        /// <summary>
        /// This changes the property's DisplayNameAttribute instance through reflection. Every editor
        /// that reads that attribute object will see the new name.
        /// </summary>
        private static void SetPropertyDisplayName(ModelProperty property, string displayName)
        {
            if (property != null)
            {
                DisplayNameAttribute displayNameAttribute = (DisplayNameAttribute)property.Attributes[typeof(DisplayNameAttribute)];
                // A property without a DisplayNameAttribute of its own gets the shared default
                // one from the indexer; it is left as it is, and no attribute is added.
                if (displayNameAttribute != null && !ReferenceEquals(displayNameAttribute, DisplayNameAttribute.Default))
                {
                    // DisplayNameAttribute exposes DisplayNameValue only as a protected setter, so
                    // it is written through reflection.
                    ReflectionUtil.SetDeclaredPropertyValue<string>(displayNameAttribute, "DisplayNameValue", displayName);
                }
            }
        }

        private static string GetPropertyDisplayName(ModelProperty property)
        {
            if (property != null)
            {
                DisplayNameAttribute displayNameAttribute = (DisplayNameAttribute)property.Attributes[typeof(DisplayNameAttribute)];
                if (displayNameAttribute != null)
                {
                    return ReflectionUtil.GetDeclaredPropertyValue<string>(displayNameAttribute, "DisplayNameValue");
                }
            }

            return null;
        }
    }
}
