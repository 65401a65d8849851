using System;
using System.Activities.Presentation;
using System.Activities.Presentation.Hosting;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.Services;
using System.Activities.Presentation.View;
using System.Linq;
using System.Windows.Threading;
using System.Xaml;

namespace Lanbenia.Designers.Utils
{
    internal static class EditingContextUtil
    {
        #region ModelChanged Event Methods

        /// <summary>
        /// Removing before adding keeps the handler attached exactly once, so repeated calls never
        /// duplicate ModelChanged notifications.
        /// </summary>
        public static bool ResubscribeModelChanged(EditingContext editingContext, EventHandler<ModelChangedEventArgs> handler)
        {
            if (editingContext != null && handler != null)
            {
                var modelService = GetService<ModelService>(editingContext);
                if (modelService != null)
                {
                    // Removing a handler that was never attached has no effect, so this is
                    // harmless on the first call.
                    modelService.ModelChanged -= handler;
                    modelService.ModelChanged += handler;
                    return true;
                }
            }
            return false;
        }

        public static bool UnsubscribeModelChanged(EditingContext editingContext, EventHandler<ModelChangedEventArgs> handler)
        {
            if (editingContext != null && handler != null)
            {
                var modelService = GetService<ModelService>(editingContext);
                if (modelService != null)
                {
                    modelService.ModelChanged -= handler;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets whether or not the event args notification is for removing a sequenceable activity from a sequence
        /// </summary>
        /// <param name="eventArgs">The event args.</param>
        public static bool IsActivityRemovalEvent(ModelChangedEventArgs eventArgs)
        {
            if (eventArgs != null)
            {
                // The ModelChangedEventArgs.ModelChangeInfo property doesn't exist in .NET 3.5 so we use reflection to ask for it.
                var modelChangeInfo = ReflectionUtil.GetDeclaredPropertyValue<object>(eventArgs, "ModelChangeInfo");
                if (modelChangeInfo != null)
                {
                    // ModelChangeType is read by reflection and compared by value against the
                    // enum's named values, parsed from the enum type found by name.
                    var modelChangeType = ReflectionUtil.GetDeclaredPropertyValue<object>(modelChangeInfo, "ModelChangeType");
                    if (modelChangeType != null)
                    {
                        var modelChangeTypeEnumType = ReflectionUtil.GetAssemblyType(typeof(ModelChangedEventArgs).Assembly, "System.Activities.Presentation.Services.ModelChangeType");
                        if (modelChangeTypeEnumType != null)
                        {
                            if (modelChangeType.Equals(Enum.Parse(modelChangeTypeEnumType, "CollectionItemRemoved")))
                                return true;
                            else if (modelChangeType.Equals(Enum.Parse(modelChangeTypeEnumType, "PropertyChanged")))
                            {
                                var modelItem = ReflectionUtil.GetDeclaredPropertyValue<ModelItem>(modelChangeInfo, "Subject");
                                // Setting the root's Implementation property to null is treated as
                                // a removal because it means every child activity has gone.
                                if (modelItem != null && modelItem == modelItem.Root && ReflectionUtil.GetDeclaredPropertyValue<string>(modelChangeInfo, "PropertyName") == "Implementation")
                                {
                                    var modelPropertyValue = ReflectionUtil.GetDeclaredPropertyValue<object>(modelChangeInfo, "Value");

                                    return modelPropertyValue == null; // the model item root activty's implementation has been set to null => all sequenceble activities have been removed
                                }
                            }
                        }
                    }
                }
                else
                {
                    // NOTE: In .Net 3.5 (TFS 2010), the ModelItem.Remove doesn't generate a collection item (or property) removed notification.
                    // Let's try and determine whether or not a notification argument represents an equivalent removal event.
                    if (eventArgs.ItemsAdded == null || !eventArgs.ItemsAdded.GetEnumerator().MoveNext())
                    {
                        if (eventArgs.ItemsRemoved != null && eventArgs.ItemsRemoved.GetEnumerator().MoveNext())
                            return true;
                        else if (eventArgs.PropertiesChanged != null)
                        {
                            foreach (var property in eventArgs.PropertiesChanged)
                            {
                                // Only the first matching Implementation property decides the
                                // result; later properties are not examined.
                                if (property != null && property.Parent != null && property.Parent == property.Parent.Root && property.Name == "Implementation")
                                    return property.Value == null;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets whether or not a ModelItem instance of the specified type exists.
        /// </summary>
        /// <param name="modelService">The model service.</param>
        /// <param name="activityType">The model item type.</param>
        public static bool ContainsActivityType(ModelService modelService, Type activityType)
        {
            if (modelService != null && activityType != null)
            {
                var root = modelService.Root;
                if (root != null)
                {
                    // True as soon as one item of the type is found; the full result is never
                    // enumerated.
                    var items = modelService.Find(root, activityType);
                    if (items != null)
                        return items.GetEnumerator().MoveNext();
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Language comes from the ExpressionActivityEditor attached property on the root object; a
        /// missing value or any lookup failure means VB (false).
        /// </summary>
        public static bool IsCSharpEditingContext(EditingContext editingContext)
        {
            if (editingContext != null)
            {
                var modelService = GetService<ModelService>(editingContext);
                if (modelService != null)
                {
                    var modelItem = modelService.Root;
                    if (modelItem != null)
                    {
                        var currentValue = modelItem.GetCurrentValue();
                        if (currentValue != null)
                        {
                            try
                            {
                                var expressionActivityEditorType = ReflectionUtil.GetAssemblyType(typeof(EditingContext).Assembly, "System.Activities.Presentation.Expressions.ExpressionActivityEditor");
                                if (expressionActivityEditorType != null)
                                {
                                    string expressionTextLanguage;
                                    var expressionActivityEditorAttribute = new AttachableMemberIdentifier(expressionActivityEditorType, "ExpressionActivityEditor");
                                    AttachablePropertyServices.TryGetProperty(currentValue, expressionActivityEditorAttribute, out expressionTextLanguage);
                                    // The comparison ignores case, so "c#" also counts; a null
                                    // language compares unequal and yields false.
                                    return string.Compare(expressionTextLanguage, "C#", ignoreCase: true) == 0; // VB is default
                                }
                            }
                            catch (Exception ex)
                            {
                                Diagnostics.Print(ex);
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region Undo Methods

        /// <summary>
        /// A marker unit with no-op Undo/Redo; it exists only so its unique Description can act as
        /// a named stop point in the undo stack.
        /// </summary>
        private sealed class CustomUndoUnit : UndoUnit
        {
            #region Constructor

            public CustomUndoUnit(EditingContext context)
                : base(context)
            {
                // A new Guid makes each description unique per creation, which Undo matches by
                // string.
                this.Description = string.Format("{0}_{1}", UndoUnitPrefix, Guid.NewGuid());
            }

            #endregion

            public override void Redo() { }

            public override void Undo() { }

            private static readonly string UndoUnitPrefix = typeof(CustomUndoUnit).FullName;
        }

        /// <summary>
        /// Creates an undo point that can be used to undo subsequent undoable actions.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        public static string CreateUndoPoint(EditingContext editingContext)
        {
            if (editingContext != null)
            {
                var undoEngine = GetService<UndoEngine>(editingContext);
                if (undoEngine != null)
                {
                    var undoRedoUnit = new CustomUndoUnit(editingContext);
                    undoEngine.AddUndoUnit(undoRedoUnit);
                    return undoRedoUnit.Description;
                }
            }
            return null;
        }

        /// <summary>
        /// Undoes to the specified undo point.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="undoPoint">The undo point.</param>
        public static void Undo(EditingContext editingContext, string undoPoint)
        {
            if (undoPoint != null && editingContext != null)
            {
                var undoEngine = GetService<UndoEngine>(editingContext);
                if (undoEngine != null)
                {
                    while (undoEngine.GetUndoActions().Count() > 0)
                    {
                        // The last entry is the next to be undone; it is captured before Undo() so
                        // the marker can be recognised after undoing it.
                        var undoAction = undoEngine.GetUndoActions().Last();
                        undoEngine.Undo();
                        if (undoAction == undoPoint)
                            break;
                    }
                }
            }
        }

        #endregion
        #region View State Methods

        /// <summary>
        /// Determine whether or not the view state has the specified key set to a true value.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="modelItem">The model item.</param>
        /// <param name="key">The view state key.</param>
        public static bool? HasViewStateKey(EditingContext editingContext, ModelItem modelItem, string key)
        {
            if (editingContext != null && modelItem != null && key != null)
            {
                var viewStateService = GetService<ViewStateService>(editingContext);
                if (viewStateService != null)
                {
                    var viewState = viewStateService.RetrieveViewState(modelItem, key) as bool?;
                    return viewState == true;
                }
            }
            return null;
        }

        /// <summary>
        /// Store the view state entry with the specified key and a true value.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="modelItem">The model item.</param>
        /// <param name="key">The view state key.</param>
        public static bool SaveViewStateKey(EditingContext editingContext, ModelItem modelItem, string key)
        {
            if (editingContext != null && modelItem != null && key != null)
            {
                var viewStateService = GetService<ViewStateService>(editingContext);
                if (viewStateService != null)
                {
                    viewStateService.StoreViewState(modelItem, key, true);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Service Methods

        /// <summary>
        /// Gets the registered services of the designer which are defined from ModelService and Selection services.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        public static T GetService<T>(EditingContext editingContext)
        {
            if (editingContext != null)
            {
                var serviceManager = editingContext.Services;
                if (serviceManager != null)
                    return serviceManager.GetService<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Gets the registered service of the designer which are defined from ModelService and Selection services.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="serviceType">The service type.</param>
        public static object GetService(EditingContext editingContext, Type serviceType)
        {
            if (editingContext != null && serviceType != null)
            {
                var serviceManager = editingContext.Services;
                if (serviceManager != null)
                    return serviceManager.GetService(serviceType);
            }
            return null;
        }

        #endregion

        #region ModelProperty Methods (Editing Context)

        /// <summary>
        /// Gets the EditingContext from the specified ModelProperty.
        /// </summary>
        /// <param name="property">The ModelItem property.</param>
        public static EditingContext GetEditingContext(ModelProperty property)
        {
            if (property != null)
            {
                var modelItem = property.Parent;
                if (modelItem != null)
                    return modelItem.GetEditingContext();
            }
            return null;
        }

        #endregion
        #region Selection Methods (Editing Context)

        /// <summary>
        /// Gets the EditingContext from the specified Selection context item.
        /// </summary>
        /// <param name="selection">The selection.</param>
        public static EditingContext GetEditingContext(Selection selection)
        {
            if (selection != null)
            {
                var modelItem = selection.PrimarySelection;
                if (modelItem != null)
                    return modelItem.GetEditingContext();
            }
            return null;
        }

        /// <summary>
        /// Gets whether or not the selection has a single selected item with the specified type.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="activityType">The model item type.</param>
        public static bool IsSingleSelection(Selection selection, Type activityType)
        {
            if (selection != null && activityType != null)
            {
                var primarySelection = selection.PrimarySelection;
                if (primarySelection != null)
                    return selection.SelectionCount == 1 && primarySelection.ItemType == activityType;
            }
            return false;
        }

        /// <summary>
        /// Gets whether or not the selection has a single selected item with the specified model item.
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <param name="item">The model item.</param>
        public static bool IsSingleSelection(Selection selection, ModelItem item)
        {
            // Reference equality on the primary selection; a multi-selection that includes the
            // item still returns false.
            return (selection != null && item != null) && (selection.SelectionCount == 1 && selection.PrimarySelection == item);
        }

        /// <summary>
        /// Gets whether or not the selection has a single selected item with the specified model item.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="item">The model item.</param>
        public static bool IsSingleSelection(EditingContext editingContext, ModelItem item)
        {
            if (editingContext != null && item != null)
            {
                var contextItemManager = editingContext.Items;
                if (contextItemManager != null)
                {
                    var selection = contextItemManager.GetValue<Selection>();
                    if (selection != null)
                        return IsSingleSelection(selection, item);
                }
            }
            return false;
        }

        #endregion

        #region Selection Event Methods (Editing Context)

        public static bool ResubscribeSelectionChanged(EditingContext editingContext, SubscribeContextCallback<Selection> callback)
        {
            if (editingContext == null || callback == null)
                return false;

            return ResubscribeContextItemChanged<Selection>(editingContext, callback);
        }

        public static bool UnsubscribeSelectionChanged(EditingContext editingContext, SubscribeContextCallback<Selection> callback)
        {
            if (editingContext == null || callback == null)
                return false;

            return UnsubscribeContextItemChanged<Selection>(editingContext, callback);
        }

        private static bool ResubscribeContextItemChanged<T>(EditingContext editingContext, SubscribeContextCallback<T> callback) where T : ContextItem
        {
            if (editingContext != null && callback != null)
            {
                var contextItemManager = editingContext.Items;
                if (contextItemManager != null)
                {
                    contextItemManager.Unsubscribe<T>(callback);
                    contextItemManager.Subscribe<T>(callback);
                    return true;
                }
            }
            return false;
        }

        private static bool UnsubscribeContextItemChanged<T>(EditingContext editingContext, SubscribeContextCallback<T> callback) where T : ContextItem
        {
            if (editingContext != null && callback != null)
            {
                var contextItemManager = editingContext.Items;
                if (contextItemManager != null)
                {
                    contextItemManager.Unsubscribe<T>(callback);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Selection Methods (Service)

        /// <summary>
        /// Gets the primary selected model item.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        public static ModelItem GetCurrentSelection(EditingContext editingContext)
        {
            if (editingContext != null)
            {
                var contextItemManager = editingContext.Items;
                if (contextItemManager != null)
                {
                    var selection = contextItemManager.GetValue<Selection>();
                    if (selection != null)
                        return selection.PrimarySelection;
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the primary selected model item.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="modelItem">The model item.</param>
        public static void SetCurrentSelection(EditingContext editingContext, ModelItem modelItem)
        {
            if (editingContext != null)
            {
                var contextItemManager = editingContext.Items;
                if (contextItemManager != null)
                    contextItemManager.SetValue(modelItem != null ? new Selection(modelItem) : new Selection());
            }
        }

        /// <summary>
        /// Sets the primary selected model item.
        /// </summary>
        /// <param name="editingContext">The editing context.</param>
        /// <param name="modelItem">The model item.</param>
        /// <param name="refreshPropertiesWindow">A value indicating whether or not to first reset the selection to null before refreshing its value.</param>
        public static void SetCurrentSelection(EditingContext editingContext, ModelItem modelItem, bool refreshPropertiesWindow)
        {
            // When refreshing, the selection is cleared first and then restored at ApplicationIdle
            // so listeners see a real change even when the item is the same.
            if (editingContext != null)
            {
                var refresh = false;
                if (modelItem != null && refreshPropertiesWindow)
                {
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    if (dispatcher != null)
                    {
                        SetCurrentSelection(editingContext, null);
                        // Invoke is synchronous; the call returns only after the dispatcher runs
                        // the restore at idle priority.
                        dispatcher.Invoke(new Action(() => { SetCurrentSelection(editingContext, modelItem); }), DispatcherPriority.ApplicationIdle);
                        refresh = true;
                    }
                }

                // Falls back to a direct set when there is no item, no refresh was asked for, or
                // no dispatcher exists.
                if (!refresh)
                    SetCurrentSelection(editingContext, modelItem);
            }
        }

        #endregion
    }
}
