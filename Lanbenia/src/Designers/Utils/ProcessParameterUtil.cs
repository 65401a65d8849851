using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.View;
using System.Collections.ObjectModel;
using Microsoft.TeamFoundation.Build.Workflow;
namespace Lanbenia.Designers.Utils {
    /// <summary>
    /// Provides static access to TFS Build Process Parameters and Metadata (e.g. for the PropertyInspector Window(s)).
    /// </summary>
    /// <remarks>
    /// Remark: Only visible<see cref="ModelProperty">ModelProperties</see> (i.e. <see cref="ModelItem">ModelItems</see> for
    /// <see cref="Activity">Activities</see>) having a <see cref="ProcessParameterAttribute"/> are treated as if they were
    /// Process Parameters, which are made visible in the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s.
    /// </remarks>
    internal static class ProcessParameterUtil {
        /// <summary>
        /// A single shared instance is enough for lookups: AttributeCollection.Contains matches by
        /// attribute equality, so any ProcessParameterAttribute instance finds a property's own
        /// attribute.
        /// </summary>
        private static readonly Attribute ProcessParameterAttribute = new ProcessParameterAttribute();
        /// <summary>
        /// Shared for the same reason as ProcessParameterAttribute; IsRequired only needs it for
        /// AttributeCollection.Contains.
        /// </summary>
        private static readonly Attribute RequiredArgumentAttribute = new RequiredArgumentAttribute();
        
        /// <summary>
        /// Adds any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s to the Build Process' Parameters and Metadata.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <returns><see langword="true"/> if the Build Process' Parameters and Metadata were successfully changed.</returns>
        public static bool AddProcessParameters(ModelItem modelItem) {
            // A null item returns false without touching the build process, so callers can tell
            // "nothing done" from success.
            if(modelItem != null) {
                // The four steps are not transactional: if a later step throws, declarations or
                // metadata already added stay in place and the method still returns false.
                try {
                    // Declarations go first so the parameter names exist on the root
                    // ActivityBuilder before metadata and expression references point at them.
                    AddProcessParameterDeclarations(modelItem);
                    AddProcessParameterMetadata(modelItem);
                    AddProcessParameterReferences(modelItem);
                    // Re-assigning the Id makes existing designers notice the changes made
                    // directly in the object graph.
                    TryCauseModelChangedEvent(modelItem);
                    return true;
                } catch(Exception exception) {
                    // Any failure is only logged; the designer keeps running and the caller sees
                    // false.
                    Diagnostics.Print(exception);
                }
            }
            return false;
        }

        /// <summary>
        /// Adds any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s to the Build Process' Parameters.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <remarks><see cref="DynamicActivityProperty"/> declarations are used to implement out of band Process Parameters</remarks>
        private static void AddProcessParameterDeclarations(ModelItem modelItem) {
            if(modelItem != null) {
                // Null unless the model root wraps an ActivityBuilder; in that case no declaration
                // is added.
                KeyedCollection<string, DynamicActivityProperty> rootProperties = ReadRootProperties(modelItem);
                if(rootProperties != null) {
                    foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                        // Names are qualified by the activity type, e.g. type "ScanCode" and
                        // property "Project" give "ScanCode_Project", so equal property names on
                        // different activity types do not collide.
                        string processParameterName = GetProcessParameterName(modelItem, property.Name);
                        // An existing declaration of that name is left as it is, so calling this
                        // again adds no duplicates and keeps any type or default a user already
                        // set.
                        if(processParameterName != null && !rootProperties.Contains(processParameterName) && property.PropertyType != null) {
                            rootProperties.Add(new DynamicActivityProperty() {
                                Name = processParameterName,
                                Type = property.PropertyType
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s to the Build Process' Metadata.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <remarks>
        /// <see cref="ProcessParameterMetadata"/> are used to implement out of band <see cref="Activity">Activity</see>'s parameter
        /// visualisations in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s and not
        /// <see cref="Activity">Activity</see>'s parameters per se. Other activity parameter property visualisation types are:
        /// <see cref="DisplayNameAttribute"/>, <see cref="DescriptionAttribute"/>, <see cref="EditorAttribute"/>, BrowsableProperty,
        /// <see cref="CategoryAttribute"/>, ReadOnlyProperty.
        /// </remarks>
        private static void AddProcessParameterMetadata(ModelItem modelItem) {
            if(modelItem != null) {
                KeyedCollection<string, DynamicActivityProperty> rootProperties = ReadRootProperties(modelItem);
                if(rootProperties != null) {
                    DynamicActivityProperty metadataProperty = null;
                    // The "Metadata" root property is created on first use and reused afterwards,
                    // so one collection holds the entries of every activity.
                    if(!rootProperties.Contains("Metadata")) {
                        rootProperties.Add(
                            metadataProperty = new DynamicActivityProperty() {
                                Name = "Metadata",
                                Type = typeof(ProcessParameterMetadataCollection)
                            }
                        );
                    } else {
                        // An existing "Metadata" entry may have a different type; the type check
                        // below then skips all metadata work instead of overwriting it.
                        metadataProperty = rootProperties["Metadata"];
                    }
                    if(metadataProperty.Type == typeof(ProcessParameterMetadataCollection)) {
                        // A declaration without a value, or with a value of another kind, gets a
                        // fresh empty collection before entries are added.
                        if(!(metadataProperty.Value is ProcessParameterMetadataCollection)) {
                            metadataProperty.Value = new ProcessParameterMetadataCollection();
                        }
                        ProcessParameterMetadataCollection metadataCollection = (ProcessParameterMetadataCollection)metadataProperty.Value;
                        foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                            string processParameterName = GetProcessParameterName(modelItem, property.Name);
                            // Entries already present are not overwritten, so display name,
                            // description or category edited in the build definition survive a
                            // repeated call.
                            if (processParameterName != null && !metadataCollection.Contains(processParameterName)) {
                                ProcessParameterMetadata parameterMetadata = new ProcessParameterMetadata();
                                parameterMetadata.ParameterName = processParameterName;
                                // Every parameter is placed in this one category; the label is
                                // later matched by the property panel relabelling through regular
                                // expressions.
                                parameterMetadata.Category = Categories.Lanbenia;
                                parameterMetadata.BrowsableWhen = BrowsableContext.Always;
                                parameterMetadata.DisplayName = GetPropertyDisplayName(property);
                                parameterMetadata.Description = GetPropertyDescription(property);
                                // Boolean in-arguments are never marked required; see IsRequired.
                                parameterMetadata.Required = IsRequired(property);
                                // Only this one editor is copied into the metadata; other
                                // EditorAttribute values are not carried over. The assembly-qualified
                                // name is compared as exact text, so a different spelling or version
                                // suffix will not match.
                                if(GetPropertyEditorName(property) == Editors.BuildNumberFormatEditor) {
                                    parameterMetadata.Editor = Editors.BuildNumberFormatEditor;
                                }
                                metadataCollection.Add(parameterMetadata);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets <see cref="Activity">Activity</see>'s <see cref="ModelProperty"/>'s value to its newly defined Build Process Parameter
        /// if the <see cref="ModelProperty"/> is visualized in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>
        /// as a Build Process Parameter (<see cref="ProcessParameterAttribute"/>) and if none of its constant values is specified.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        private static void AddProcessParameterReferences(ModelItem modelItem) {
            if(modelItem != null) {
                foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                    // Only properties with no value get the reference, so a constant or expression
                    // already set by the user is kept.
                    if(property != null && property.ComputedValue == null) {
                        string processParameterName = GetProcessParameterName(modelItem, property.Name);
                        if(processParameterName != null) {
                            // The expression text is the bare parameter name, so the activity
                            // reads the declared root argument of that name at run time.
                            ExpressionUtil.SetExpressionText(property, processParameterName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s from the Build Process'
        /// Parameters and Metadata.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <returns><see langword="true"/> if the Build Process' Parameters and Metadata were successfully changed.</returns>
        public static bool RemoveProcessParameters(ModelItem modelItem) {
            // Mirrors AddProcessParameters: null item returns false, and a failure part way leaves
            // earlier removals done.
            if(modelItem != null) {
                try {
                    RemoveProcessParameterDeclarations(modelItem);
                    RemoveProcessParameterMetadata(modelItem);
                    RemoveProcessParameterReferences(modelItem);
                    TryCauseModelChangedEvent(modelItem);
                    return true;
                } catch(Exception exception) {
                    Diagnostics.Print(exception);
                }
            }
            return false;
        }

        /// <summary>
        /// Removes any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s from the Build Process' Parameters.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <remarks><see cref="DynamicActivityProperty"/> declarations are used to implement out of band Process Parameters</remarks>
        private static void RemoveProcessParameterDeclarations(ModelItem modelItem) {
            if(modelItem != null) {
                KeyedCollection<string, DynamicActivityProperty> rootProperties = ReadRootProperties(modelItem);
                if(rootProperties != null) {
                    foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                        string processParameterName = GetProcessParameterName(modelItem, property.Name);
                        // Removing a declaration that other activities of the same type also rely
                        // on affects all of them, since the name depends only on type and property
                        // name.
                        if(processParameterName != null && rootProperties.Contains(processParameterName)) {
                            rootProperties.Remove(processParameterName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes any <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>'s <see cref="ModelProperty"/>s visualized
        /// in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s from the Build Process' Metadata.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        /// <remarks>
        /// <see cref="ProcessParameterMetadata"/> are used to implement out of band <see cref="Activity">Activity</see>'s parameter
        /// visualisations in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>s and not
        /// <see cref="Activity">Activity</see>'s parameters per se. Other activity parameter property visualisation types are:
        /// <see cref="DisplayNameAttribute"/>, <see cref="DescriptionAttribute"/>, <see cref="EditorAttribute"/>, BrowsableProperty,
        /// <see cref="CategoryAttribute"/>, ReadOnlyProperty.
        /// </remarks>
        private static void RemoveProcessParameterMetadata(ModelItem modelItem) {
            if(modelItem != null) {
                KeyedCollection<string, DynamicActivityProperty> rootProperties = ReadRootProperties(modelItem);
                if(rootProperties != null && rootProperties.Contains("Metadata")) {
                    DynamicActivityProperty metadataProperty = rootProperties["Metadata"];
                    // A missing or foreign value is left untouched; only a
                    // ProcessParameterMetadataCollection is edited.
                    if(metadataProperty.Value is ProcessParameterMetadataCollection) {
                        ProcessParameterMetadataCollection metadataCollection = (ProcessParameterMetadataCollection)metadataProperty.Value;
                        foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                            string processParameterName = GetProcessParameterName(modelItem, property.Name);
                            if(processParameterName != null && metadataCollection.Contains(processParameterName)) {
                                metadataCollection.Remove(processParameterName);
                            }
                        }
                        // An emptied collection is replaced by null rather than kept as an empty
                        // value; the "Metadata" declaration itself stays.
                        if(metadataCollection.Count == 0) {
                            metadataProperty.Value = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets <see cref="Activity">Activity</see>'s <see cref="ModelProperty"/>'s value to its default
        /// if the <see cref="ModelProperty"/> is visualized in the<see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView"/>
        /// as a Build Process Parameter (<see cref="ProcessParameterAttribute"/>) and if none of its constant values is specified.
        /// </summary>
        /// <param name="modelItem">An <see cref="Activity">Activity</see>'s <see cref="ModelItem"/>, which might have some
        /// visible <see cref="ModelProperty"/>s having a <see cref="ProcessParameterAttribute"/>.</param>
        private static void RemoveProcessParameterReferences(ModelItem modelItem) {
            if(modelItem != null) {
                foreach(ModelProperty property in GetProcessParameterProperties(modelItem)) {
                    if(property != null) {
                        // Properties holding no expression text (e.g. a literal) are skipped and
                        // keep their value.
                        string expressionText = ExpressionUtil.GetExpressionText(property);
                        if(expressionText != null) {
                            string processParameterName = GetProcessParameterName(modelItem, property.Name);
                            // Only a property still pointing at exactly this parameter name,
                            // compared case-sensitively, is cleared; a user-edited expression is
                            // kept.
                            if(processParameterName != null && string.Compare(expressionText, processParameterName, false) == 0) {
                                property.ComputedValue = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="ModelItem"/>'s <see cref="ModelProperty"/> collection.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <returns><see cref="ModelPropertyCollection"/>.</returns>
        private static ModelPropertyCollection ReadProperties(ModelItem modelItem) {
            if(modelItem != null) {
                return modelItem.Properties;
            }
            return null;
        }
        
        /// <summary>
        /// Gets the <see cref="System.Activities.ActivityBuilder"/>'s <see cref="DynamicActivityProperty"/> collection
        /// if the provided <see cref="ModelItem"/> is the root of a <see cref="System.Activities.ActivityBuilder"/>.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <returns><see cref="System.Activities.DynamicActivityProperty"/> collection.</returns>
        private static KeyedCollection<string, DynamicActivityProperty> ReadRootProperties(ModelItem modelItem) {
            if(modelItem != null) {
                // Root is the top of the model tree, so the declarations live on the workflow's
                // ActivityBuilder, not on the activity itself.
                ModelItem activityModelItem = modelItem.Root;
                if(activityModelItem != null) {
                    ActivityBuilder activityBuilder = activityModelItem.GetCurrentValue() as ActivityBuilder;
                    if(activityBuilder != null) {
                        return activityBuilder.Properties;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all process parameter (visible) <see cref="ModelProperty">ModelProperties</see> of the provided <see cref="ModelItem"/>.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <returns>Process parameter <see cref="ModelProperty">ModelProperties</see>.</returns>
        private static IList<ModelProperty> GetProcessParameterProperties(ModelItem modelItem) {
            // Always returns a list, empty when the item is null or has no such properties, so
            // callers can iterate without null checks.
            IList<ModelProperty> properties = new List<ModelProperty>();
            if(modelItem != null) {
                ModelPropertyCollection modelProperties = ReadProperties(modelItem);
                if(modelProperties != null) {
                    foreach(ModelProperty property in modelProperties) {
                        AttributeCollection propertyAttributes = property.Attributes;
                        // Only properties carrying ProcessParameterAttribute count; all other
                        // properties of the activity are ignored.
                        if(propertyAttributes != null && propertyAttributes.Contains(ProcessParameterAttribute)) {
                            properties.Add(property);
                        }
                    }
                }
            }
            return properties;
        }
        
        /// <summary>
        /// Gets the process parameter name of the provided <see cref="ModelItem"/>'s <see cref="ModelProperty"/> e.g.
        /// I.e. the provided <see cref="ModelProperty"/>'s name qualified with its owner <see cref="ModelItem"/>'s name.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <param name="propertyName"><see cref="ModelProperty"/>'s name.</param>
        /// <returns>Process parameter name.</returns>
        private static string GetProcessParameterName(ModelItem modelItem, string propertyName) {
            // Produces "<ItemType.Name>_<propertyName>"; the type name is used without namespace
            // or generic arguments.
            const string FORMAT = "{0}_{1}";
            if(modelItem != null) {
                Type itemType = modelItem.ItemType;
                if(itemType != null) {
                    return string.Format(FORMAT, itemType.Name, propertyName);
                }
            }
            // Without an item type the bare property name is returned, which is then also used as
            // the parameter name.
            return propertyName;
        }

        /// <summary>
        /// Gets the <see cref="ModelProperty"/> with the specified name from the provided <see cref="ModelItem"/>'s
        /// <see cref="ModelProperty"/> collection.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <param name="propertyName"><see cref="ModelProperty"/> name.</param>
        /// <returns><see cref="ModelProperty"/>.</returns>
        private static ModelProperty GetProperty(ModelItem modelItem, string propertyName) {
            if(modelItem != null && propertyName != null) {
                ModelPropertyCollection modelProperties = ReadProperties(modelItem);
                if(modelProperties != null) {
                    return modelProperties.Find(propertyName);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the provided <see cref="ModelProperty"/>'s visual description if there's one visible.
        /// </summary>
        /// <param name="property"><see cref="ModelProperty"/>.</param>
        /// <returns><see cref="ModelProperty"/>'s visual description.</returns>
        private static string GetPropertyDescription(ModelProperty property) {
            if(property != null) {
                AttributeCollection propertyAttributes = property.Attributes;
                if(propertyAttributes != null) {
                    // The indexer returns null when the attribute is absent, so a missing
                    // description gives null rather than an exception.
                    DescriptionAttribute descriptionAttribute = (DescriptionAttribute)propertyAttributes[typeof(DescriptionAttribute)];
                    if(descriptionAttribute != null) {
                        return descriptionAttribute.Description;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the provided <see cref="ModelProperty"/>'s visual name if there's one visible.
        /// </summary>
        /// <param name="property"><see cref="ModelProperty"/>.</param>
        /// <returns><see cref="ModelProperty"/>'s visual name.</returns>
        private static string GetPropertyDisplayName(ModelProperty property) {
            if(property != null) {
                AttributeCollection propertyAttributes = property.Attributes;
                if(propertyAttributes != null) {
                    DisplayNameAttribute displayNameAttribute = (DisplayNameAttribute)propertyAttributes[typeof(DisplayNameAttribute)];
                    if(displayNameAttribute != null) {
                        return displayNameAttribute.DisplayName;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the provided <see cref="ModelProperty"/>'s visual editor's (<see cref="Type"/>) name if there's one visible
        /// specified using an <see cid="EditorAttribute"/>.
        /// </summary>
        /// <param name="property"><see cref="ModelProperty"/>.</param>
        /// <returns>Editor's <see cref="Type"/> name.</returns>
        private static string GetPropertyEditorName(ModelProperty property) {
            if(property != null) {
                AttributeCollection propertyAttributes = property.Attributes;
                if(propertyAttributes != null) {
                    EditorAttribute editorAttribute = (EditorAttribute)propertyAttributes[typeof(EditorAttribute)];
                    if(editorAttribute != null) {
                        return editorAttribute.EditorTypeName;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Determines if the provided <see cref="ModelProperty"/> requires a value by checking if it is marked with a
        /// <see cref="RequiredArgumentAttribute"/> unless it is an in-argument boolean.
        /// </summary>
        /// <param name="property"><see cref="ModelProperty"/>.</param>
        /// <returns><see langword="true"/> if the <see cref="ModelProperty"/> requires a value.</returns>
        private static bool IsRequired(ModelProperty property) {
            // InArgument<bool> is excluded because a boolean always has a value to choose, so
            // requiring it would add no check.
            if(property != null && property.PropertyType != typeof(InArgument<bool>)) {
                AttributeCollection propertyAttributes = property.Attributes;
                // A property is required only when RequiredArgumentAttribute is present; a null
                // attribute collection counts as not required.
                return propertyAttributes != null && propertyAttributes.Contains(RequiredArgumentAttribute);
            }
            return false;
        }

        /// <summary>
        /// Causes a <see cref="ModelProperty"/> value changed event by assigning its current value anew.
        /// </summary>
        /// <param name="modelItem"><see cref="ModelItem"/>.</param>
        /// <remarks>
        /// This is needed for design view changes in existing activities (changes in a new activity are automatically applied):
        /// If a designer stores changed values in the activity's object graph the Window.Data corresponding with the activity's
        /// xaml document remains unchanged. Therefore, as a consequence of the<see href="http://support.microsoft.com/kb/942679">Microsoft bag</see>
        /// the activity's existing designers never recognize the changed values in their object graphs. It's therefore of particular
        /// importance that designers re-initialize their properties and controls using their current object graph values.
        /// </remarks>
        private static void TryCauseModelChangedEvent(ModelItem modelItem) {
            if(modelItem != null) {
                // Works only on activities exposing a property named "Id"; others get no change
                // event.
                ModelProperty idModelProperty = GetProperty(modelItem, "Id");
                if(idModelProperty != null) {
                    object id = idModelProperty.ComputedValue;
                    // Setting null first makes the final assignment a real change even though the
                    // value is the same, which raises the change notification.
                    idModelProperty.ComputedValue = null;
                    idModelProperty.ComputedValue = id;
                }
            }
        }
    }
}
