/*
 * Activity designer for UploadAndScan. On first load it records a view-state marker, brings the
 * credential labels in line with IsApiCredential and opens UploadAndScanDialog, and buttons let
 * the user reopen the dialog or remove the process parameters. Opening the dialog first creates an
 * undo point and adds the process parameters, and it rolls back to that point unless the dialog
 * returns true. A static handler watches each model item seen by any instance and renames the
 * Username/Password labels to ID/Key, or back. A static dictionary shared by all instances makes
 * sure that handler is attached only once per item.
 */
using Lanbenia.Designers.Utils;
using System;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanbenia
{
    internal partial class UploadAndScanDesigner : ActivityDesigner
    {
        #region Fields

        /// <summary>
        /// Both flags are per instance. Together they limit the automatic binaries-directory
        /// reference to the first dialog of a newly added activity.
        /// </summary>
        private bool FirstTimeLoaded;
        private bool DialogShown;

        #endregion

        #region Constructors

        public UploadAndScanDesigner()
        {
            InitializeComponent();
            Loaded += Designer_Loaded;
        }

        #endregion

        #region Event Handlers

        private void Designer_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only an explicit false counts as a first load, so null and true both skip it.
                // The key is saved before the dialog opens, so later loads do not open it again.
                bool? hasStateKey = EditingContextUtil.HasViewStateKey(Context, ModelItem, typeof(UploadAndScanDialog).Name);
                if (hasStateKey == false)
                {
                    EditingContextUtil.SaveViewStateKey(Context, ModelItem, typeof(UploadAndScanDialog).Name);

                    FirstTimeLoaded = true;
                    // A simulated change event that makes the labels match the stored
                    // IsApiCredential value.
                    modelItem_PropertyChanged(ModelItem, new PropertyChangedEventArgs("IsApiCredential"));

                    ShowProcessParameterDialog();
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        private void addParametersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ShowProcessParameterDialog();
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        private void clearParametersButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessParameterUtil.RemoveProcessParameters(ModelItem);
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        protected override void OnModelItemChanged(object newItem)
        {
            try
            {
                base.OnModelItemChanged(newItem);

                // The dictionary makes sure the handler is attached only once per item, even
                // across designer instances. Removing it before adding guards against a double
                // subscription.
                if (newItem is ModelItem && !ModelItemSet.ContainsKey((ModelItem)newItem))
                {
                    ((ModelItem)newItem).PropertyChanged -= modelItem_PropertyChanged;
                    ((ModelItem)newItem).PropertyChanged += modelItem_PropertyChanged;

                    ModelItemSet[(ModelItem)newItem] = null;
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        private static void modelItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A static flag, true at start, that gates every label update for all designer
            // instances.
            if (UpdatePropertiesWindowLabels)
            {
                try
                {
                    if (sender is ModelItem)
                    {
                        ModelItem modelItem = sender as ModelItem;
                        if (e.PropertyName == "IsApiCredential" || e.PropertyName == "IsPrimarySelection")
                        {
                            EditingContext editingContext = modelItem.GetEditingContext();
                            if (editingContext != null)
                            {
                                // An IsApiCredential change always goes ahead, while a selection
                                // change goes ahead only when this item is the single selection.
                                if (e.PropertyName == "IsApiCredential" || EditingContextUtil.IsSingleSelection(editingContext, modelItem))
                                {
                                    // Unsubscribing stops the property changes made below from
                                    // re-entering this handler, and the finally block attaches it
                                    // again even if they throw.
                                    modelItem.PropertyChanged -= modelItem_PropertyChanged;

                                    try
                                    {
                                        bool isApiCredential = PropertyUtil.GetPropertyValue<bool>(modelItem, "IsApiCredential");
                                        string oldDisplayName = PropertyUtil.GetPropertyDisplayName(modelItem, "Username");

                                        // The labels change only when they disagree with the flag.
                                        // Example: true with the label "Username" gives true^true,
                                        // so it is renamed to ID/Key. True with the label already
                                        // ID gives true^false, so nothing is done. False with the
                                        // label ID gives false^true, so it is renamed back.
                                        if (isApiCredential ^ oldDisplayName != DisplayNames.Username) //XOR
                                        {
                                            PropertyUtil.SetPropertyDisplayName(modelItem, "Username", isApiCredential ? DisplayNames.ID : DisplayNames.Username);
                                            PropertyUtil.SetPropertyDisplayName(modelItem, "Password", isApiCredential ? DisplayNames.Key : DisplayNames.Password);

                                            EditingContextUtil.SetCurrentSelection(editingContext, modelItem, true);
                                        }
                                    }
                                    finally
                                    {
                                        modelItem.PropertyChanged += modelItem_PropertyChanged;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.Print(ex);
                }
            }
        }

        #endregion

        #region UI Event Handlers

        private void ShowProcessParameterDialog()
        {
            try
            {
                // The undo point comes before any model change, so a cancel also removes the added
                // process parameters and the binaries-directory reference.
                string undoPoint = EditingContextUtil.CreateUndoPoint(Context);
                ProcessParameterUtil.AddProcessParameters(ModelItem);

                if (FirstTimeLoaded && !DialogShown)
                {
                    DialogShown = true;
                    BinariesDirectoryUtil.AddBinariesDirectoryReference(ModelItem, "Filepath", false);
                }

                UploadAndScanDialog uploadAndScanDialog = new UploadAndScanDialog(this);
                bool? dialogResult = uploadAndScanDialog.ShowDialog();

                // A null result is treated as a cancel. With no undo point, the changes stay even
                // after a cancel.
                if (!(dialogResult ?? false) && undoPoint != null)
                {
                    EditingContextUtil.Undo(Context, undoPoint);
                    ModelTreeUtil.RefreshVisualParent(ModelItem, false);
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Only the keys matter, as a set of items that already have the handler. Because the field
        /// is static, it holds those items for the whole lifetime of the process.
        /// </summary>
        static readonly Dictionary<ModelItem, object> ModelItemSet = new Dictionary<ModelItem, object>();
        static bool UpdatePropertiesWindowLabels = true;

        #endregion
    }
}
