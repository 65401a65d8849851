/*
 * Navigates and edits a Workflow Foundation designer model tree, starting from a reference
 * ModelItem and mostly by walking its Parent chain outward so that the nearest match wins.
 * Activity lookups treat an item as a collection element when it has no Source and its parent has
 * no Content. They then scan that activity collection from just before the item toward its start.
 * Variable lookups instead look for a property named Variables on each ancestor. Public entry
 * points either gather matches into a list or stop at the first match through a predicate that
 * returns false, and edits go through ModelItemCollection and ModelProperty; the class keeps no
 * state between calls.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Lanbenia.Designers.Utils
{
    internal static class ModelTreeUtil
    {
		
        /// <summary>
        /// Returns activities in the order ForEachActivityInScope visits them: preceding siblings
        /// nearest first, then those of each enclosing collection. A null reference item gives an
        /// empty list, not null.
        /// </summary>
        public static List<Activity> GetActivitiesInScope(ModelItem refModelItem)
        {
            List<Activity> activities = new List<Activity>();
            if (null != refModelItem)
            {
                ForEachActivityInScope(refModelItem,
                    delegate(Activity activity)
                    {
                        activities.Add(activity);
                        return true;
                    });
            }
            return activities;
        }
		
        /// <summary>
        /// Matches by type alone, since a null display name skips the name test.
        /// </summary>
        public static bool IsActivityInScope(ModelItem refModelItem, Type activityType)
        {
            return IsActivityInScope(refModelItem, activityType, null);
        }
		
        /// <summary>
        /// Stops the walk at the first activity whose runtime type equals activityType exactly, so
        /// a subclass does not match. A null display name skips the name test, while a given one
        /// must be equal by ordinal string comparison.
        /// </summary>
        public static bool IsActivityInScope(ModelItem refModelItem, Type activityType, string activityDisplayName)
        {
            bool found = false;
            if (null != refModelItem && null != activityType)
            {
                ForEachActivityInScope(refModelItem,
                    delegate(Activity activity)
                    {
                        if (activity.GetType() == activityType)
                        {
                            if (activityDisplayName == null || activityDisplayName == activity.DisplayName)
                            {
                                found = true;
                                return false;
                            }
                        }
                        return true;
                    });
            }
            return found;
        }
		
        /// <summary>
        /// Visits the activities declared before the reference item in every enclosing activity
        /// collection, innermost first, and a predicate returning false ends the whole walk at
        /// once. Example: for a Sequence holding A, B, C with C as the reference, the predicate
        /// sees B then A, then the siblings before the Sequence in its own parent collection.
        /// </summary>
        public static void ForEachActivityInScope(ModelItem refModelItem, Predicate<Activity> predicate)
        {
            if (null != refModelItem && null != predicate)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    // An element of a collection has no Source of its own, and its parent, the
                    // collection item, has no Content; only at such levels is there a sibling list
                    // to scan.
                    if (null == refModelItem.Source && null == refModelItem.Parent.Content)
                    {
                        // The collection item's Source is the owning property, such as a
                        // container's Activities, and its Collection gives the siblings.
                        ModelProperty sourceProperty = refModelItem.Parent.Source;
                        if (null != sourceProperty)
                        {
                            ModelItemCollection modelItemCollection = sourceProperty.Collection;
                            if (null != modelItemCollection && IsCollectionOf<Activity>(modelItemCollection))
                            {
                                int refActivityIndex = modelItemCollection.IndexOf(refModelItem);
                                // When the current item is not found, IndexOf gives -1 and the
                                // loop starts at Count - 1, covering the whole collection;
                                // otherwise it starts just before the item, so the item itself and
                                // later siblings are never visited.
                                for (int i = (refActivityIndex >= 0 ? refActivityIndex : modelItemCollection.Count) - 1; i >= 0; i--)
                                {
                                    ModelItem modelItem = modelItemCollection[i];
                                    if (null != modelItem)
                                    {
                                        // Entries whose current value is not an Activity are
                                        // skipped without calling the predicate.
                                        Activity activity = modelItem.GetCurrentValue() as Activity;
                                        if (null != activity && !predicate(activity))
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
		
        /// <summary>
        /// Inserts the activity directly before the reference item, or before the enclosing item at
        /// an outer level, in the innermost activity collection that accepts it, and returns the
        /// new ModelItem. When InsertItem refuses a level, for example because the activity's type
        /// is not assignable to the element type, the walk moves outward; null means no level took
        /// it.
        /// </summary>
        public static ModelItem AddActivityToNearestCollectionScope(ModelItem refModelItem, Activity activity)
        {
            if (null != refModelItem && null != activity)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    if (null == refModelItem.Source && null == refModelItem.Parent.Content)
                    {
                        ModelProperty sourceProperty = refModelItem.Parent.Source;
                        if (null != sourceProperty)
                        {
                            ModelItemCollection modelItemCollection = sourceProperty.Collection;
                            if (null != modelItemCollection && IsCollectionOf<Activity>(modelItemCollection))
                            {
                                ModelItem resultElement = InsertItem(modelItemCollection, refModelItem, activity, false);
                                if (null != resultElement)
                                {
                                    return resultElement;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
		
        /// <summary>
        /// Removes one activity whose ItemType equals activityType exactly, choosing the nearest
        /// one before the reference item in the innermost collection that has such a preceding
        /// sibling, and going outward otherwise. It returns true after the first removal, and the
        /// search at each level ends just before the reference item's index, so that item is not
        /// removed.
        /// </summary>
        public static bool RemoveNearestActivityInScope(ModelItem refModelItem, Type activityType)
        {
            if (null != refModelItem && null != activityType)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    if (null == refModelItem.Source && null == refModelItem.Parent.Content)
                    {
                        ModelProperty sourceProperty = refModelItem.Parent.Source;
                        if (null != sourceProperty)
                        {
                            ModelItemCollection modelItemCollection = sourceProperty.Collection;
                            if (null != modelItemCollection && IsCollectionOf<Activity>(modelItemCollection))
                            {
                                if (RemoveItem(modelItemCollection, refModelItem, activityType, false))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
		
        /// <summary>
        /// Queues Focus on the current thread's dispatcher at ApplicationIdle priority, so it runs
        /// after pending higher-priority work such as layout and rendering rather than inside the
        /// caller; the method returns before focus moves.
        /// </summary>
        public static void FocusAsync(ModelItem modelItem)
        {
            if (null != modelItem)
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                if (null != dispatcher)
                {
                    dispatcher.BeginInvoke(new Action(delegate { modelItem.Focus(); }), DispatcherPriority.ApplicationIdle, new object[0]);
                }
            }
        }
		
        /// <summary>
        /// Puts wrappingActivity into the slot that modelItem holds and then moves modelItem into
        /// the wrapper's content property. The slot comes from GetSourceProperty, so for an element
        /// of a collection it is the collection's owning property and the wrapper takes the same
        /// index. Returns false, leaving modelItem where it was, when the wrapper has no content
        /// property or the slot cannot be replaced.
        /// </summary>
        public static bool WrapAroundActivity(ModelItem modelItem, Activity wrappingActivity)
        {
            if (null != modelItem && null != wrappingActivity)
            {
                ModelProperty sourceProperty = GetSourceProperty(modelItem);
                if (null != sourceProperty)
                {
                    // The property's Parent is the item that owns the slot, such as the container
                    // activity, and it becomes the wrapper's parent when the wrapper's ModelItem
                    // is created.
                    ModelItem parentModelItem = sourceProperty.Parent;
                    if (null != parentModelItem)
                    {
                        ModelItem modelItemWrappingActivity = CreateModelItem(parentModelItem, wrappingActivity);
                        if (null != modelItemWrappingActivity)
                        {
                            // The wrapper's Content property is where modelItem goes; an activity
                            // type without one cannot wrap anything here.
                            ModelProperty wrappingActivityContentProperty = modelItemWrappingActivity.Content;
                            if (null != wrappingActivityContentProperty)
                            {
                                // The slot is switched to the wrapper first, and only when that
                                // succeeds is modelItem assigned as the wrapper's content, so a
                                // failed replacement leaves the tree as it was.
                                if (ReplacePropertyValue(sourceProperty, modelItem, modelItemWrappingActivity))
                                {
                                    SetPropertyValue(wrappingActivityContentProperty, modelItem);
                                    // When the owning item has no view of its own, the nearest
                                    // ancestor of the wrapper that does have one is made to set
                                    // its content again.
                                    if (null == parentModelItem.View)
                                    {
                                        RefreshVisualParent(modelItemWrappingActivity, true);
                                    }
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
		
        public static bool HasParentActivity(ModelItem modelItem, Type activityType)
        {
            return HasParentActivity(modelItem, activityType, null);
        }
		
        /// <summary>
        /// Walks ancestors nearest first and stops at the first one whose value's type equals
        /// parentActivityType exactly; a null display name matches any name.
        /// </summary>
        public static bool HasParentActivity(ModelItem modelItem, Type parentActivityType, string parentActivityDisplayName)
        {
            bool found = false;
            if (null != modelItem && null != parentActivityType)
            {
                ForEachParentActivity(modelItem,
                    delegate(Activity activity)
                    {
                        if (activity.GetType() == parentActivityType)
                        {
                            if (parentActivityDisplayName == null || parentActivityDisplayName == activity.DisplayName)
                            {
                                found = true;
                                return false;
                            }
                        }
                        return true;
                    });
            }
            return found;
        }
		
        /// <summary>
        /// Passes each ancestor's value that is an Activity to the predicate, starting with the
        /// immediate parent. Ancestors whose value is not an Activity, such as collection items,
        /// are skipped, a false result stops the walk, and the item's own value is never passed.
        /// </summary>
        public static void ForEachParentActivity(ModelItem modelItem, Predicate<Activity> predicate)
        {
            if (null != modelItem && null != predicate)
            {
                for (; null != modelItem.Parent; modelItem = modelItem.Parent)
                {
                    Activity parentActivity = modelItem.Parent.GetCurrentValue() as Activity;
                    if (null != parentActivity && !predicate(parentActivity))
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the Content property of the nearest ancestor with a view again. Without
        /// forceRefresh this happens only when the immediate parent has no view, that is, when the
        /// nearest visual ancestor is further up than the parent.
        /// </summary>
        public static void RefreshVisualParent(ModelItem modelItem, bool forceRefresh)
        {
            if (null != modelItem)
            {
                ModelItem visualParent = GetVisualParent(modelItem);
                if (null != visualParent)
                {
                    if (forceRefresh || !IsParentVisual(modelItem))
                    {
                        ModelProperty parentContentProperty = visualParent.Content;
                        if (null != parentContentProperty)
                        {
                            // Assigning null and then the saved value makes two changes to the
                            // property while leaving the same object in place; assigning the saved
                            // value alone would set a value the property already holds.
                            object value = parentContentProperty.ComputedValue;
                            parentContentProperty.ComputedValue = null;
                            parentContentProperty.ComputedValue = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts at the parent, so the item's own View is never considered; returns null when no
        /// ancestor up to the root has a view.
        /// </summary>
        private static ModelItem GetVisualParent(ModelItem modelItem)
        {
            if (null != modelItem)
            {
                for (modelItem = modelItem.Parent; null != modelItem; modelItem = modelItem.Parent)
                {
                    if (null != modelItem.View)
                    {
                        return modelItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True only when the immediate parent exists and has a View; a root item gives false.
        /// </summary>
        private static bool IsParentVisual(ModelItem modelItem)
        {
            if (null != modelItem)
            {
                ModelItem parentModelItem = modelItem.Parent;
                if (null != parentModelItem)
                {
                    return null != parentModelItem.View;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the ModelItem through the ModelTreeManager service of the parent's editing
        /// context, so the item is built for that same tree; any missing piece along the way yields
        /// null.
        /// </summary>
        private static ModelItem CreateModelItem(ModelItem parentModelItem, Activity activity)
        {
            if (null != parentModelItem && null != activity)
            {
                EditingContext editingContext = parentModelItem.GetEditingContext();
                if (null != editingContext)
                {
                    ModelTreeManager modelTreeManager = EditingContextUtil.GetService<ModelTreeManager>(editingContext);
                    if (null != modelTreeManager)
                    {
                        return modelTreeManager.CreateModelItem(parentModelItem, activity);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Tests whether the collection's ItemType implements ICollection&lt;T&gt; for exactly T;
        /// because that interface is invariant, a Collection&lt;Sequence&gt; does not count as a
        /// collection of Activity.
        /// </summary>
        private static bool IsCollectionOf<T>(ModelItemCollection collection)
        {
            if (null != collection)
            {
                Type collectionType = collection.ItemType;
                if (null != collectionType && typeof(ICollection<T>).IsAssignableFrom(collectionType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares the element type that ReflectionUtil.GetTypeArgument reports for the
        /// collection's type with the item's type, taken from ItemType for a ModelItem and from
        /// GetType for a plain object. Any null along the way makes the item not insertable.
        /// </summary>
        private static bool IsInsertable(ModelItemCollection collection, object item)
        {
            if (null != collection && null != item)
            {
                Type itemType = item is ModelItem ? ((ModelItem)item).ItemType : item.GetType();
                if (null != itemType)
                {
                    Type collectionType = collection.ItemType;
                    if (null != collectionType)
                    {
                        Type collectionTypeArgument = ReflectionUtil.GetTypeArgument(collectionType);
                        if (null != collectionTypeArgument)
                        {
                            return collectionTypeArgument.IsAssignableFrom(itemType);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Inserts before indexElement, or after it when insertAfter is true, and returns the new
        /// element's ModelItem. Returns null without inserting when indexElement is not in the
        /// collection or the item is not insertable. Example: with indexElement at index 2, the
        /// item goes to index 2 before it or 3 after it.
        /// </summary>
        private static ModelItem InsertItem(ModelItemCollection collection, ModelItem indexElement, object item, bool insertAfter)
        {
            if (null != collection && null != indexElement && null != item && IsInsertable(collection, item))
            {
                int elementIndex = collection.IndexOf(indexElement);
                if (elementIndex >= 0)
                {
                    return collection.Insert(insertAfter ? elementIndex + 1 : elementIndex, item);
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the first element of exactly elementType met when moving away from indexElement:
        /// downward from just before it when removeAfter is false, upward from just after it when
        /// true. When indexElement is absent, the whole collection is scanned in that direction.
        /// Example with Count 5, indexElement at 1 and removeAfter true: minIndex is 2, maxIndexEx
        /// is 5, and i = 4, 3, 2 maps to index 2, 3, 4.
        /// </summary>
        private static bool RemoveItem(ModelItemCollection collection, ModelItem indexElement, Type elementType, bool removeAfter)
        {
            if (null != collection && null != indexElement && null != elementType)
            {
                int elementIndex = collection.IndexOf(indexElement);
                int minIndex = (elementIndex >= 0 && removeAfter) ? elementIndex + 1 : 0;
                int maxIndexEx = (elementIndex >= 0 && !removeAfter) ? elementIndex : collection.Count;
                for (int i = maxIndexEx - 1; i >= minIndex; i--)
                {
                    // Mirrors the descending counter into an ascending index for the after case,
                    // so both directions start next to indexElement.
                    int index = removeAfter ? maxIndexEx - 1 - i + minIndex : i;
                    ModelItem modelItem = collection[index];
                    if (null != modelItem)
                    {
                        if (modelItem.ItemType == elementType)
                        {
                            collection.RemoveAt(index);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first Source found on the item or its ancestors; for an element of a
        /// collection this is the property that owns the collection item. Null only when no item up
        /// to the root has a Source.
        /// </summary>
        private static ModelProperty GetSourceProperty(ModelItem modelItem)
        {
            for (; null != modelItem; modelItem = modelItem.Parent)
            {
                ModelProperty sourceProperty = modelItem.Source;
                if (null != sourceProperty)
                {
                    return sourceProperty;
                }
            }
            return null;
        }

        /// <summary>
        /// When oldComputedValue is the property's direct value, compared by reference, the
        /// property is set to the new item's current value. When the property is a collection
        /// holding it, the old item is removed and the new one inserted at the same index, keeping
        /// sibling order. Returns false when neither case applies.
        /// </summary>
        private static bool ReplacePropertyValue(ModelProperty modelProperty, ModelItem oldComputedValue, ModelItem newComputedValue)
        {
            if (null != modelProperty && null != oldComputedValue && null != newComputedValue)
            {
                if (modelProperty.Value == oldComputedValue)
                {
                    modelProperty.ComputedValue = newComputedValue.GetCurrentValue();
                    return true;
                }
                else if (modelProperty.IsCollection)
                {
                    ModelItemCollection collection = modelProperty.Collection;
                    if (null != collection)
                    {
                        int index = collection.IndexOf(oldComputedValue);
                        if (index >= 0)
                        {
                            collection.Remove(oldComputedValue);
                            collection.Insert(index, newComputedValue);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Puts the item into the property directly when the property's type accepts the item's
        /// type. Otherwise, for a collection property, the collection is cleared and the item added
        /// as its only element; any other property gives false.
        /// </summary>
        private static bool SetPropertyValue(ModelProperty modelProperty, ModelItem computedValue)
        {
            if (null != modelProperty && null != computedValue)
            {
                Type computedType = computedValue.ItemType;
                if (null != computedType)
                {
                    Type propertyType = modelProperty.PropertyType;
                    if (null != propertyType)
                    {
                        if (propertyType.IsAssignableFrom(computedType))
                        {
                            modelProperty.ComputedValue = computedValue.GetCurrentValue();
                            return true;
                        }
                        else if (modelProperty.IsCollection)
                        {
                            ModelItemCollection collection = modelProperty.Collection;
                            if (null != collection)
                            {
                                collection.Clear();
                                collection.Add(computedValue);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
		
        /// <summary>
        /// Builds the variable with CreateVariable and hands it to the overload taking a Variable;
        /// null arguments give null.
        /// </summary>
        public static ModelItem AddVariableToNearestCollectionScope(ModelItem refModelItem, string variableName, Type variableType)
        {
            if (null != refModelItem && null != variableName && null != variableType)
            {
                Variable variable = CreateVariable(variableName, variableType);
                if (null != variable)
                {
                    return AddVariableToNearestCollectionScope(refModelItem, variable);
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the innermost activity collection holding the reference item or one of its
        /// ancestors, then adds the variable to the nearest Variables property at or above that
        /// collection's owner. The collection item itself is the starting point for
        /// AddVariableToNearestScope, so that search begins with the collection's owner, and a null
        /// result sends the walk further out.
        /// </summary>
        public static ModelItem AddVariableToNearestCollectionScope(ModelItem refModelItem, Variable variable)
        {
            if (null != refModelItem && null != variable)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    if (null == refModelItem.Source && null == refModelItem.Parent.Content)
                    {
                        ModelProperty sourceProperty = refModelItem.Parent.Source;
                        if (null != sourceProperty)
                        {
                            ModelItemCollection modelItemCollection = sourceProperty.Collection;
                            if (null != modelItemCollection && typeof(ICollection<Activity>).IsAssignableFrom(modelItemCollection.ItemType))
                            {
                                ModelItem resultModelItem = AddVariableToNearestScope(modelItemCollection, variable);
                                if (null != resultModelItem)
                                {
                                    return resultModelItem;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }

        public static ModelItem AddVariableToNearestScope(ModelItem refModelItem, string variableName, Type variableType)
        {
            if (null != refModelItem && null != variableName && null != variableType)
            {
                Variable variable = CreateVariable(variableName, variableType);
                if (null != variable)
                {
                    return AddVariableToNearestScope(refModelItem, variable);
                }
            }
            return null;
        }

        /// <summary>
        /// Adds the variable to the first Variables property found on the ancestors, nearest first;
        /// the reference item's own Variables are not used, since the search starts at its parent.
        /// No check is made for an existing variable of the same name, so a second call adds a
        /// second entry.
        /// </summary>
        public static ModelItem AddVariableToNearestScope(ModelItem refModelItem, Variable variable)
        {
            if (null != refModelItem && null != variable)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    foreach (ModelProperty modelProperty in refModelItem.Parent.Properties)
                    {
                        // Both a type that is a collection of Variable and the exact name
                        // Variables are required, so another variable-collection property is
                        // ignored.
                        if (typeof(ICollection<Variable>).IsAssignableFrom(modelProperty.PropertyType) && modelProperty.Name == "Variables")
                        {
                            ModelItemCollection modelItemCollection = modelProperty.Collection;
                            if (null != modelItemCollection)
                            {
                                return modelItemCollection.Add(variable);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes a matching variable from the nearest Variables collection that holds one, going
        /// outward when a collection has no match. A match needs the same name and exactly the same
        /// Type, and the method returns true after the first removal.
        /// </summary>
        public static bool RemoveNearestVariableInScope(ModelItem refModelItem, string variableName, Type variableType)
        {
            if (null != refModelItem && null != variableName && null != variableType)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    foreach (ModelProperty modelProperty in refModelItem.Parent.Properties)
                    {
                        if (typeof(ICollection<Variable>).IsAssignableFrom(modelProperty.PropertyType) && modelProperty.Name == "Variables")
                        {
                            ModelItemCollection modelItemCollection = modelProperty.Collection;
                            if (null != modelItemCollection)
                            {
                                // Scanning from the end means that, of two entries with the same
                                // name and type, the later one is removed.
                                for (int i = modelItemCollection.Count - 1; i >= 0; i--)
                                {
                                    ModelItem modelItem = modelItemCollection[i];
                                    if (null != modelItem)
                                    {
                                        Variable variable = modelItem.GetCurrentValue() as Variable;
                                        if (null != variable && variable.Name == variableName && variable.Type == variableType)
                                        {
                                            modelItemCollection.RemoveAt(i);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a Variable of the given type with no modifiers; either argument being null gives
        /// null rather than an exception.
        /// </summary>
        public static Variable CreateVariable(string variableName, Type variableType)
        {
            if (null != variableName && null != variableType)
            {
                return Variable.Create(variableName, variableType, VariableModifiers.None);
            }
            return null;
        }

        /// <summary>
        /// Checks by name only: the declared type passed on is null, so the acceptArgumentTypes
        /// value has no effect here.
        /// </summary>
        public static bool IsLocationReferenceInScope(ModelItem refModelItem, string locationReferenceName)
        {
            return IsLocationReferenceInScope(refModelItem, locationReferenceName, null, true);
        }

        /// <summary>
        /// A reference matches on its Name and, when declaredType is given, either on an equal Type
        /// or, with acceptArgumentTypes, on a Type that is InArgument, InOutArgument or OutArgument
        /// of declaredType. Example: declaredType string accepts a reference of type string or
        /// InArgument&lt;string&gt;, but not object.
        /// </summary>
        public static bool IsLocationReferenceInScope(ModelItem refModelItem, string locationReferenceName, Type declaredType, bool acceptArgumentTypes)
        {
            bool found = false;
            if (null != refModelItem && null != locationReferenceName)
            {
                ForEachLocationReferenceInScope(refModelItem,
                    delegate (LocationReference locationReference)
                    {
                        if (locationReferenceName == locationReference.Name)
                        {
                            if (declaredType == null || declaredType == locationReference.Type || (acceptArgumentTypes && IsActivityArgumentType(declaredType, locationReference.Type)))
                            {
                                found = true;
                                return false;
                            }
                        }
                        return true;
                    });
            }
            return found;
        }

        /// <summary>
        /// Collects every location reference in the order ForEachLocationReferenceInScope yields
        /// them; a null item gives an empty list.
        /// </summary>
        public static List<LocationReference> GetLocationReferencesInScope(ModelItem refModelItem)
        {
            List<LocationReference> locationReferences = new List<LocationReference>();
            if (null != refModelItem)
            {
                ForEachLocationReferenceInScope(refModelItem,
                    delegate (LocationReference locationReference)
                    {
                        locationReferences.Add(locationReference);
                        return true;
                    });
            }
            return locationReferences;
        }

        /// <summary>
        /// Offers the location references visible from the reference item, nearest ancestor first.
        /// At each ancestor these are the variables of its Variables property in collection order
        /// and the delegate arguments of every property whose type derives from ActivityDelegate.
        /// The root's DynamicActivityProperty entries come last, each wrapped as a
        /// LocationReference, and a predicate returning false stops everything at once, including
        /// that root step.
        /// </summary>
        public static void ForEachLocationReferenceInScope(ModelItem refModelItem, Predicate<LocationReference> predicate)
        {
            if (null != refModelItem && null != predicate)
            {
                for (; null != refModelItem.Parent; refModelItem = refModelItem.Parent)
                {
                    foreach (ModelProperty parentModelProperty in refModelItem.Parent.Properties)
                    {
                        if (typeof(ICollection<Variable>).IsAssignableFrom(parentModelProperty.PropertyType) && parentModelProperty.Name == "Variables")
                        {
                            ModelItemCollection variableCollection = parentModelProperty.Collection;
                            if (null != variableCollection)
                            {
                                foreach (ModelItem variableModelItem in variableCollection)
                                {
                                    Variable variable = variableModelItem.GetCurrentValue() as Variable;
                                    if (null != variable && !predicate(variable))
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                        else if (typeof(ActivityDelegate).IsAssignableFrom(parentModelProperty.PropertyType))
                        {
                            // The handler item, for example an ActivityAction<T> assigned to a
                            // body property, exposes its arguments as properties whose type
                            // derives from DelegateArgument, such as DelegateInArgument<T>. Every
                            // delegate-typed property of each ancestor is examined, not only one
                            // that contains the reference item.
                            ModelItem handlerModelItem = parentModelProperty.Value;
                            if (null != handlerModelItem)
                            {
                                ModelPropertyCollection handlerProperties = handlerModelItem.Properties;
                                if (null != handlerProperties)
                                {
                                    foreach (ModelProperty handlerModelProperty in handlerProperties)
                                    {
                                        if (typeof(DelegateArgument).IsAssignableFrom(handlerModelProperty.PropertyType))
                                        {
                                            ModelItem delegateArgumentModelItem = handlerModelProperty.Value;
                                            if (null != delegateArgumentModelItem)
                                            {
                                                DelegateArgument delegateArgument = delegateArgumentModelItem.GetCurrentValue() as DelegateArgument;
                                                if (null != delegateArgument && !predicate(delegateArgument))
                                                {
                                                    return;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The loop left refModelItem at the topmost item, which is the reference item
                // itself when it had no parent, so only the root's properties are checked here. A
                // property must be named Properties and be a keyed collection of
                // DynamicActivityProperty, as on an ActivityBuilder.
                foreach (ModelProperty dynamicActivityModelProperty in refModelItem.Properties)
                {
                    if (typeof(KeyedCollection<string, DynamicActivityProperty>).IsAssignableFrom(dynamicActivityModelProperty.PropertyType) && dynamicActivityModelProperty.Name == "Properties")
                    {
                        ModelItemCollection propertyCollection = dynamicActivityModelProperty.Collection;
                        if (null != propertyCollection)
                        {
                            foreach (ModelItem propertyModelItem in propertyCollection)
                            {
                                DynamicActivityProperty activityProperty = propertyModelItem.GetCurrentValue() as DynamicActivityProperty;
                                // DynamicActivityProperty is not a LocationReference, so each one
                                // is wrapped to reach the same predicate.
                                if (null != activityProperty && !predicate(new DynamicActivityPropertyLocationReference(activityProperty)))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adapts a DynamicActivityProperty to LocationReference so its name and type can be
        /// matched like variables and delegate arguments. GetLocation returns null, so these
        /// references serve name and type lookups only.
        /// </summary>
        private sealed class DynamicActivityPropertyLocationReference
            : LocationReference
        {
            private DynamicActivityProperty _dynamicActivityProperty;

            /// <summary>
            /// Reads the wrapped property's Name on each call, so a rename after wrapping is seen;
            /// with nothing wrapped the name is null.
            /// </summary>
            protected override string NameCore
            {
                get
                {
                    if (null == _dynamicActivityProperty)
                    {
                        return null;
                    }
                    return _dynamicActivityProperty.Name;
                }
            }

            /// <summary>
            /// Reads the wrapped property's Type on each call; with nothing wrapped the type is
            /// null.
            /// </summary>
            protected override Type TypeCore
            {
                get
                {
                    if (null == _dynamicActivityProperty)
                    {
                        return null;
                    }
                    return _dynamicActivityProperty.Type;
                }
            }

            public override Location GetLocation(ActivityContext context)
            {
                return null;
            }

            public DynamicActivityPropertyLocationReference(DynamicActivityProperty dynamicActivityProperty)
            {
                _dynamicActivityProperty = dynamicActivityProperty;
            }
        }

        /// <summary>
        /// Builds InArgument&lt;T&gt;, InOutArgument&lt;T&gt; and OutArgument&lt;T&gt; with T set
        /// to activityArgument and compares each with type exactly. Example: activityArgument int
        /// with type OutArgument&lt;int&gt; gives true, while OutArgument&lt;long&gt; or a null
        /// argument gives false.
        /// </summary>
        private static bool IsActivityArgumentType(Type activityArgument, Type type)
        {
            return activityArgument != null && type != null && (type == typeof(InArgument<>).MakeGenericType(activityArgument) || type == typeof(InOutArgument<>).MakeGenericType(activityArgument) || type == typeof(OutArgument<>).MakeGenericType(activityArgument));
        }
    }
}
