namespace Lanbenia.Designers.Utils {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Reflection;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Activities.Presentation;
	using System.Activities.Presentation.View;
	using System.Activities.Presentation.Model;

	/// <summary>
	/// Provides static access to <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>,
	/// which provides a view for editing properties on a <see cref="ModelItem">ModelItem</see>. A <see cref="ModelItem">ModelItem</see>
	/// is a wrapper class around an object that represents an in-memory representation of a XAML document, or a <see cref="Activity">Activity</see>.
	/// </summary>
	internal static class PropertiesWindowUtil {
		/// <summary>
		/// Gets the current editing context's <see cref="WorkflowDesigner"/> (.
		/// </summary>
		/// <param name="editingContext">The current <see cref="EditingContext">EditingContext</see>.</param>
		/// <returns><see cref="WorkflowDesigner">WorkflowDesigner</see></returns>
		public static WorkflowDesigner GetWorkflowDesigner(EditingContext editingContext) {
			if(editingContext != null) {
				// ModelSearchService is internal to the designer assembly, so it is found by name
				// and returns null if that name is missing.
				Type modelSearchServiceType = ReflectionUtil.GetAssemblyType(typeof(EditingContext).Assembly, "System.Activities.Presentation.Services.ModelSearchService");
				if(modelSearchServiceType != null) {
					object modelSearchService = EditingContextUtil.GetService(editingContext, modelSearchServiceType);
					if(modelSearchService != null) {
						// The designer is read from the service's private field "designer"; a
						// renamed field yields null, not an exception.
						return ReflectionUtil.GetDeclaredFieldValue<WorkflowDesigner>(modelSearchService, "designer");
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the current editing context's <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.
		/// </summary>
		/// <param name="editingContext">The current <see cref="EditingContext">EditingContext</see>.</param>
		/// <returns>The current <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</returns>
		public static UIElement GetPropertyInspectorView(EditingContext editingContext) {
			if(editingContext != null) {
				WorkflowDesigner workflowDesigner = GetWorkflowDesigner(editingContext);
				if (workflowDesigner != null) {
					return workflowDesigner.PropertyInspectorView;
				}
			}
			return null;
		}

		/// <summary>
		/// Replaces all occurrences of a pattern denoting labels for <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// expanders with the specified replacement show in the provided editing context's
		/// <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.
		/// </summary>
		/// <param name="editingContext">The current <see cref="EditingContext">EditingContext</see>.</param>
		/// <param name="labelPattern">A regular expression pattern denoting one or many labels.</param>
		/// <param name="labelReplacement">A replacement for each found matching.</param>
		/// <remarks><see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see> labels
		/// can't be changed using <see href="http://msdn.microsoft.com/en-us/library/ms742757.aspx">Pyx shared editor resources</see>
		/// since it does not search <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// owned resources.<p /><para><paramref name="labelPattern"/> are applied
		/// using <see href="http://msdn.microsoft.com/en-us/library/ewy2t5e0.aspx">Regular Expressions</see>.</para></remarks>
		public static void ChangeCategoryLabels(EditingContext editingContext, string labelPattern, string labelReplacement) {
			// Any null argument makes this a no-op; there is no result to say whether a label
			// changed.
			if(editingContext != null && labelPattern != null && labelReplacement != null) {
				UIElement propertyInspectorView = GetPropertyInspectorView(editingContext);
				if(propertyInspectorView != null) {
					ChangeCategoryLabels(propertyInspectorView, labelPattern, labelReplacement);
				}
			}
		}

		/// <summary>
		/// Replaces all occurrences of a pattern denoting labels for <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// properties with the specified replacement show in the provided editing context's
		/// <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.
		/// </summary>
		/// <param name="editingContext">The current <see cref="EditingContext">EditingContext</see>.</param>
		/// <param name="labelPattern">A regular expression pattern denoting one or many labels.</param>
		/// <param name="labelReplacement">A replacement for each found matching.</param>
		/// <remarks><see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see> labels
		/// can't be changed using <see href="http://msdn.microsoft.com/en-us/library/ms742757.aspx">Pyx shared editor resources</see>
		/// since it does not search <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// owned resources.<p /><para><paramref name="labelPattern"/> are applied
		/// using <see href="http://msdn.microsoft.com/en-us/library/ewy2t5e0.aspx">Regular Expressions</see>.</para></remarks>
		public static void ChangePropertyLabels(EditingContext editingContext, string labelPattern, string labelReplacement) {
			if(editingContext != null && labelPattern != null && labelReplacement != null) {
				UIElement propertyInspectorView = GetPropertyInspectorView(editingContext);
				if(propertyInspectorView != null) {
					ChangePropertyLabels(propertyInspectorView, labelPattern, labelReplacement);
				}
			}
		}

		/// <summary>
		/// Resolves the inspector from the editing context; null when the designer or inspector
		/// cannot be found.
		/// </summary>
		public static UIElement GetPropertyToolBar(EditingContext editingContext) {
			if(editingContext != null) {
				UIElement propertyInspectorView = GetPropertyInspectorView(editingContext);
				if(propertyInspectorView != null) {
					return GetPropertyToolBar(propertyInspectorView);
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the tool bar of the provided <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.
		/// </summary>
		/// <param name="propertyInspectorView">The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</param>
		/// <returns>The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s tool bar.</returns>
		public static UIElement GetPropertyToolBar(UIElement propertyInspectorView) {
			if(propertyInspectorView != null) {
				// "PropertyToolBar" is a non-public member of the inspector, read by reflection;
				// null if absent or of another type.
				return ReflectionUtil.GetDeclaredPropertyValue<UIElement>(propertyInspectorView, "PropertyToolBar");
			}
			return null;
		}

		/// <summary>
		/// Collapsed rather than Hidden, so the hidden tool bar also gives up its layout space.
		/// </summary>
		public static void SetPropertyToolBarVisibility(UIElement propertyInspectorView, bool visible) {
			if(propertyInspectorView != null) {
				UIElement propertyToolBar = GetPropertyToolBar(propertyInspectorView);
				if(propertyToolBar != null) {
					propertyToolBar.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
				}
			}
		}

		/// <summary>
		/// Gets the provided <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="Selection">Selection</see>.
		/// </summary>
		/// <param name="propertyInspectorView">The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</param>
		/// <returns>The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="Selection">Selection</see>.</returns>
		public static Selection GetDisplayedSelection(UIElement propertyInspectorView) {
			if(propertyInspectorView != null) {
				// Reads the inspector's private "_displayedSelection" field, which can differ from
				// the designer's current selection while the panel is updating.
				return ReflectionUtil.GetDeclaredFieldValue<Selection>(propertyInspectorView, "_displayedSelection");
			}
			return null;
		}

		/// <summary>
		/// Compares by reference, so only the very same ModelItem instance counts as primary.
		/// </summary>
		public static bool IsPrimarySelection(UIElement propertyInspectorView, ModelItem modelItem) {
			if(propertyInspectorView != null && modelItem != null) {
				Selection displayedSelection = GetDisplayedSelection(propertyInspectorView);
				if(displayedSelection != null) {
					return displayedSelection.PrimarySelection == modelItem;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches the exact runtime type; a subclass of activityType does not count.
		/// </summary>
		public static bool IsPrimarySelection(UIElement propertyInspectorView, Type activityType) {
			if(propertyInspectorView != null && activityType != null) {
				Selection displayedSelection = GetDisplayedSelection(propertyInspectorView);
				if(displayedSelection != null) {
					ModelItem modelItem = displayedSelection.PrimarySelection;
					if(modelItem != null) {
						object defaultValue = modelItem.GetCurrentValue();
						return defaultValue != null && defaultValue.GetType() == activityType;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gets the provided <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="ModelItem">ModelItem</see> corresponding with the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="Activity">Activity</see>'s parent <see cref="Activity">Activity</see>.
		/// </summary>
		/// <param name="propertyInspectorView">The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</param>
		/// <returns>The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="Activity">Activity</see>'s parent <see cref="ModelItem">ModelItem</see>.</returns>
		public static ModelItem GetLastParent(UIElement propertyInspectorView) {
			if(propertyInspectorView != null) {
				// Reads the private "_lastParent" field; null if it is not set or not a ModelItem.
				return ReflectionUtil.GetDeclaredFieldValue<ModelItem>(propertyInspectorView, "_lastParent");
			}
			return null;
		}

		/// <summary>
		/// Adds an event handler for events being thrown when the provided <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// resources got changed.
		/// </summary>
		/// <param name="propertyInspectorView">The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</param>
		/// <param name="eventHandler"><see cref="EventHandler">EventHandler</see> to be added.</param>
		/// <remarks><see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// <see cref="ModelItem">ModelItem</see> colapsing must be tweaked by setting its resources anew.<p /><para><paramref name="eventHandler"/>
		/// are added using the<see href="http://msdn.microsoft.com/en-us/library/9aet72d1.aspx">add</see> accessor of the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s<see href="http://msdn.microsoft.com/en-us/library/db0etb8e.aspx">user-defined
		/// ResourcesChanged event</see> to the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</para>
		/// </remarks>
		public static void AddResourcesChangedEventHandler(UIElement propertyInspectorView, EventHandler eventHandler) {
			// The event is non-public, so it is reached by reflection; a false result from the
			// helper is ignored here.
			ReflectionUtil.AddEventHandler(propertyInspectorView, "ResourcesChanged", eventHandler);
		}

		/// <summary>
		/// Removes an event handler from being thrown when the provided <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// resources got changed.
		/// </summary>
		/// <param name="propertyInspectorView">The <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</param>
		/// <param name="eventHandler"><see cref="EventHandler">EventHandler</see> to be removed.</param>
		/// <remarks><see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>
		/// <see cref="ModelItem">ModelItem</see> colapsing must be tweaked by setting its resources anew.<p /><para><paramref name="eventHandler"/>
		/// are removed using the<see href="http://msdn.microsoft.com/en-us/library/byy3b7fk.aspx">remove</see> accessor of the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s
		/// <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>'s<see href="http://msdn.microsoft.com/en-us/library/db0etb8e.aspx">user-defined
		/// ResourcesChanged event</see> from the <see cref="System.Activities.Presentation.PropertyInspector.PropertyInspectorView">PropertyInspectorView</see>.</para>
		/// </remarks>
		public static void RemoveResourcesChangedEventHandler(UIElement propertyInspectorView, EventHandler eventHandler) {
			ReflectionUtil.RemoveEventHandler(propertyInspectorView, "ResourcesChanged", eventHandler);
		}

		private static Expander[] GetExpanders(UIElement propertyInspectorView) {
			return WindowUtil.GetChildren<Expander>(propertyInspectorView);
		}

		private static Panel[] GetPropertyPanels(UIElement propertyInspectorView) {
			// Finds panels by the internal type name, since the panel type is not public.
			return WindowUtil.GetChildren<Panel>(propertyInspectorView, "System.Activities.Presentation.Internal.PropertyEditing.PropertyPanel");
		}
		
		public static void ChangeCategoryLabels(UIElement propertyInspectorView, string labelPattern, string labelReplacement) {
			if(propertyInspectorView != null && labelPattern != null && labelReplacement != null) {
				Expander[] expanders = GetExpanders(propertyInspectorView);
				if(expanders != null) {
					foreach(Expander expander in expanders) {
						if(expander != null) {
							string originalLabel = expander.Header as string;
							if(originalLabel != null) {
								// Regex.Match never returns null; the null check is belt and
								// braces and Success decides.
								Match match = Regex.Match(originalLabel, labelPattern);
								if(match != null && match.Success) {
									// Result expands group references in the replacement, e.g.
									// pattern "^#\d+ (.*)" with "$1" turns "#900 Lanbenia" into
									// "Lanbenia".
									expander.Header = match.Result(labelReplacement);
								}
							}
						}
					}
				}
			}
		}

		public static void ChangePropertyLabels(UIElement propertyInspectorView, string labelPattern, string labelReplacement) {
			if(propertyInspectorView != null && labelPattern != null && labelReplacement != null) {
				Panel[] panels = GetPropertyPanels(propertyInspectorView);
				if(panels != null) {
					foreach(Panel panel in panels) {
						// Assumes the first child of each panel is the label text block; panels
						// without children throw here.
						TextBlock originalLabel = panel.Children[0] as TextBlock;
						// A collapsed label was already replaced earlier, so this check stops a
						// second copy being inserted on repeated calls.
						if(originalLabel != null && originalLabel.Visibility != Visibility.Collapsed) {
							string originalText = originalLabel.Text;
							if(originalText != null) {
								Match match = Regex.Match(originalText, labelPattern);
								if(match != null && match.Success) {
									// A copy is shown instead of editing the original text, which
									// the inspector may bind or reset; the brushes are excluded so
									// the copy keeps its own default colours.
									TextBlock label = ReflectionUtil.ShallowCopy(originalLabel, "Background", "Foreground");
									label.Text = match.Result(labelReplacement);
									originalLabel.Visibility = Visibility.Collapsed;
									// Inserted at index 1, right after the hidden original, so it
									// stays in the original's place in the layout.
									panel.Children.Insert(1, label);
								}
							}
						}
					}
				}
			}
		}
	}
}
