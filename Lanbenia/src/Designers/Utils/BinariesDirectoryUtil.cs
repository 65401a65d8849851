/*
 * Inserts into a workflow designer's model tree a pair of string variables, BuildDirectory and
 * BinariesDirectory, plus the activities that fill them, and writes expressions that refer to
 * BinariesDirectory. AddBinariesDirectoryVariablesAndActivities optionally wraps the given
 * activity, adds both variables straight away, and queues the two activities on the dispatcher at
 * ApplicationIdle priority. The private factories and AddBinariesDirectoryReference all build
 * their expressions from the same two identifier constants, so variable names and references
 * match.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Activities.Presentation.View;
using System.Activities.Validation;
using System.Windows;
using System.Windows.Threading;
using Microsoft.TeamFoundation.Build.Workflow.Activities;
using System.Activities.Statements;

namespace Lanbenia.Designers.Utils
{
    /// <summary>
    /// Binaries directory utilities.
    /// </summary>
    internal static class BinariesDirectoryUtil
    {
        /// <summary>
        /// These strings are both the names of the created variables and the text of the references
        /// inside expressions, so changing one changes both sides together.
        /// </summary>
        private const string BuildDirectoryIdentifier = "BuildDirectory";
        private const string BinariesDirectoryIdentifier = "BinariesDirectory";

        #region CreateBinariesDirectory Activity

        /// <summary>
        /// Check if binaries directory location reference is in scope.
        /// </summary>
        /// <param name="refModelItem">Activity's ModelItem</param>
        /// <returns>True if location reference is in scope.</returns>
        public static bool IsBinariesDirectoryLocationReferenceInScope(ModelItem refModelItem)
        {
            // The check goes by the name BinariesDirectory alone, not by the variable's type.
            return ModelTreeUtil.IsLocationReferenceInScope(refModelItem, BinariesDirectoryIdentifier);
        }

        /// <summary>
        /// Add expression for modelItem to contain a binaries directory reference, overwriting if needed.
        /// </summary>
        /// <param name="modelItem">ModelItem</param>
        /// <param name="propertyName">Name of the collection property</param>
        /// <param name="overwrite">Overwrite if true, otherwise prompt.</param>
        public static void AddBinariesDirectoryReference(ModelItem modelItem, string propertyName, bool overwrite)
        {
            if (modelItem != null && propertyName != null)
            {
                // Without overwrite, only a property whose expression text comes back null
                // receives the new array expression; any existing text is kept.
                if (overwrite || ExpressionUtil.GetExpressionText(modelItem, propertyName) == null)
                {
                    ExpressionUtil.SetExpressionText(modelItem, propertyName, NewBinariesDirectoryArrayInitializerExpression(modelItem.GetEditingContext()));
                }
            }

        }

        /// <summary>
        /// Add new BinariesDirectory variable.
        /// </summary>
        /// <param name="refModelItem">Activity's ModelItem</param>
        /// <param name="wrapAroundNewCollectionActivity">Wrap with AgentScope or Sequence.</param>
        public static void AddBinariesDirectoryVariablesAndActivities(ModelItem refModelItem, bool wrapAroundNewCollectionActivity)
        {
            if (refModelItem != null)
            {
                // Use Sequence when already inside an AgentScope, otherwise AgentScope
                if (wrapAroundNewCollectionActivity)
                {
                    // The wrap runs before the variables are added, so the scope lookups below see
                    // the tree with the wrapper already in it.
                    bool hasAgentScope = ModelTreeUtil.HasParentActivity(refModelItem, typeof(AgentScope));
                    ModelTreeUtil.WrapAroundActivity(refModelItem, hasAgentScope ? (Activity)new Sequence() : (Activity)new AgentScope());
                }

                // add variable
                ModelTreeUtil.AddVariableToNearestCollectionScope(refModelItem, NewBuildDirectoryVariable());
                ModelTreeUtil.AddVariableToNearestCollectionScope(refModelItem, NewBinariesDirectoryVariable());

                // add activity
                Action action = new Action(() =>
                {
                    try
                    {
                        // The Assign reads BuildDirectory, which GetBuildDirectory writes, so
                        // GetBuildDirectory is inserted first.
                        ModelTreeUtil.AddActivityToNearestCollectionScope(refModelItem, NewGetBuildDirectoryActivity(refModelItem.GetEditingContext()));
                        ModelTreeUtil.AddActivityToNearestCollectionScope(refModelItem, NewBinariesDirectoryAssignActivity(refModelItem.GetEditingContext()));
                        ModelTreeUtil.FocusAsync(refModelItem);
                    }
                    catch (Exception e)
                    {
                        // The action may run later from the dispatcher queue, where no caller
                        // could catch an exception, so errors are printed instead of thrown.
                        Diagnostics.Print(e);
                    }
                });

                // Posting at ApplicationIdle delays the activity inserts until higher-priority
                // dispatcher work has run, while the variables above are already in place.
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                if (dispatcher != null)
                {
                    dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle, null);
                }
                else
                {
                    action();
                }
            }
        }
        #endregion

        private static GetBuildDirectory NewGetBuildDirectoryActivity(EditingContext editingContext)
        {
            GetBuildDirectory activity = new GetBuildDirectory();
            // Binding Result to a BuildDirectory reference makes the activity write its output
            // into that variable.
            activity.Result = new OutArgument<string>()
            {
                Expression = ExpressionUtil.NewReferenceExpression<string>(BuildDirectoryIdentifier, editingContext)
            };

            return activity;
        }

        private static Assign NewBinariesDirectoryAssignActivity(EditingContext editingContext)
        {
            Assign activity = new Assign();
            activity.To = new OutArgument<string>()
            {
                Expression = ExpressionUtil.NewReferenceExpression<string>(BinariesDirectoryIdentifier, editingContext)
            };

            activity.Value = new InArgument<string>()
            {
                Expression = ExpressionUtil.NewValueExpression<string>(BuildDirectoryIdentifier + " + \"\\bin\"", editingContext)
            };

            return activity;
        }

        private static Variable NewBuildDirectoryVariable()
        {
            return ModelTreeUtil.CreateVariable(BuildDirectoryIdentifier, typeof(string));
        }

        private static Variable NewBinariesDirectoryVariable()
        {
            return ModelTreeUtil.CreateVariable(BinariesDirectoryIdentifier, typeof(string));
        }

        private static string NewBinariesDirectoryArrayInitializerExpression(EditingContext editingContext)
        {
            // Produces expression text for a one-element string array whose only item is a
            // reference to the BinariesDirectory variable.
            return ExpressionUtil.NewArrayInitializerExpression<string>(new string[] { BinariesDirectoryIdentifier }, editingContext);
        }
    }
}
