/*
 * Modal window that edits the UploadAndScan activity through the owner's data context and can add
 * binaries-directory references for Filepath. The Add Variables button is enabled only while the
 * Filepath expression is empty or not valid. The ExpressionChanged subscription made in the
 * constructor is removed when the window closes. Save and Cancel set DialogResult to true or
 * false, which the designer uses to keep or undo its changes.
 */
using Lanbenia.Designers.Utils;
using System;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Lanbenia
{
    /// <summary>
    /// Interaction logic for UploadAndScanDialog.xaml
    /// </summary>
    internal partial class UploadAndScanDialog : Window
    {
        #region Fields

        private ModelItem ModelItem;

        #endregion

        #region Constructors

        public UploadAndScanDialog(ActivityDesigner owner)
        {
            InitializeComponent();
            expFilepath.ExpressionChanged += expFilepath_ExpressionChanged;

            // With a null owner, the window has no data context and ModelItem stays null.
            if (owner != null)
            {
                DataContext = owner.DataContext;
                ModelItem = owner.ModelItem;
            }
        }

        #endregion

        #region Event Handlers

        private void expFilepath_ExpressionChanged(object sender, EventArgs e)
        {
            try
            {
                ModelItem expression = expFilepath.Expression;
                // Example: an empty expression or one that ExpressionUtil rejects enables the
                // button, and a valid expression disables it.
                bool binariesDirectoryButtonEnabled = expression == null || !ExpressionUtil.IsValidExpression(expression);
                btnAddVariables.IsEnabled = binariesDirectoryButtonEnabled;
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        private void btnAddVariables_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BinariesDirectoryUtil.AddBinariesDirectoryReference(ModelItem, "Filepath", true);

                // Variables and activities are added only when the location reference is not
                // already in scope.
                if (!BinariesDirectoryUtil.IsBinariesDirectoryLocationReferenceInScope(ModelItem))
                {
                    BinariesDirectoryUtil.AddBinariesDirectoryVariablesAndActivities(ModelItem, true);
                }
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // True makes the designer keep every change made since its undo point.
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        void Window_SourceInitialized(object sender, EventArgs e)
        {
            WindowUtil.HideIcon(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Detaches the handler subscribed in the constructor, so the control no longer refers
            // to this window after it closes.
            expFilepath.ExpressionChanged -= expFilepath_ExpressionChanged;
        }

        #endregion
    }
}
