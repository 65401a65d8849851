using System;
using System.Activities;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Lanbenia.Designers.Utils;
using System.Activities.Presentation;
using System.Activities.Presentation.Expressions;
using System.Activities.Presentation.Model;

namespace Lanbenia.Designers
{
    /// <summary>
    /// A compound control containing a label and an ExpressionTextBox.
    /// </summary>
    internal partial class LabeledExpressionTextBox : UserControl
    {

        /// <summary>
        /// Construct a LabeledExpressionTextBox.
        /// </summary>
        public LabeledExpressionTextBox()
            : base()
        {
            // InitializeComponent must run first so that the label and expressionTextBox fields
            // exist before their DataContext is set.
            InitializeComponent();
            // The bindings in the XAML resolve against this control, so LabelText, Expression,
            // ExpressionType and OwnerActivity must stay public properties of this class.
            label.DataContext = this;
            expressionTextBox.DataContext = this;
        }

        #region LabelText

        /// <summary>
        /// Gets and sets the label's text (dependency property).
        /// </summary>
        public string LabelText
        {
            get
            {
                return (string)GetValue(LabelTextProperty);
            }
            set
            {
                SetValue(LabelTextProperty, value);
            }
        }

        /// <summary>
        /// Identifies the LabelText dependency property.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register(
                "LabelText",
                typeof(String),
                typeof(LabeledExpressionTextBox),
                new FrameworkPropertyMetadata(null, OnLabelTextChanged));

        private static void OnLabelTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((LabeledExpressionTextBox)dependencyObject).OnLabelTextChanged(e);
        }

        /// <summary>
        /// Called when the label text dependency property has changed.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnLabelTextChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region OwnerActivity

        /// <summary>
        /// Gets and sets the owner activity (dependency property).
        /// </summary>
        public ModelItem OwnerActivity
        {
            get
            {
                return (ModelItem)GetValue(OwnerActivityProperty);
            }
            set
            {
                SetValue(OwnerActivityProperty, value);
            }
        }

        /// <summary>
        /// Identifies the OwnerActivity dependency property.
        /// </summary>
        public static readonly DependencyProperty OwnerActivityProperty =
            DependencyProperty.Register(
                "OwnerActivity",
                typeof(ModelItem),
                typeof(LabeledExpressionTextBox),
                new FrameworkPropertyMetadata(null, OnOwnerActivityChanged));

        private static void OnOwnerActivityChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((LabeledExpressionTextBox)dependencyObject).OnOwnerActivityChanged(e);
        }

        /// <summary>
        /// Called when the owner activity dependency property has changed.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnOwnerActivityChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region ExpressionType

        /// <summary>
        /// Gets and sets the expression's type (dependency property).
        /// </summary>
        public Type ExpressionType
        {
            get
            {
                return (Type)GetValue(ExpressionTypeProperty);
            }
            set
            {
                SetValue(ExpressionTypeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the ExpressionType dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpressionTypeProperty =
            DependencyProperty.Register(
                "ExpressionType",
                typeof(Type),
                typeof(LabeledExpressionTextBox),
                new FrameworkPropertyMetadata(null, OnExpressionTypeChanged));

        private static void OnExpressionTypeChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((LabeledExpressionTextBox)dependencyObject).OnExpressionTypeChanged(e);
        }

        /// <summary>
        /// Called when the expression type dependency property has changed.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnExpressionTypeChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Expression
        /// <summary>
        /// Occurs when the expression has been changed.
        /// </summary>
        public event EventHandler ExpressionChanged;

        /// <summary>
        /// Gets and sets the expression (dependency property).
        /// </summary>
        public ModelItem Expression
        {
            get
            {
                return (ModelItem)GetValue(ExpressionProperty);
            }
            set
            {
                SetValue(ExpressionProperty, value);
            }
        }

        /// <summary>
        /// Identifies the expression dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpressionProperty =
            DependencyProperty.Register(
                "Expression",
                typeof(ModelItem),
                typeof(LabeledExpressionTextBox),
                new FrameworkPropertyMetadata(null, OnExpressionChanged));

        private static void OnExpressionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ((LabeledExpressionTextBox)dependencyObject).OnExpressionChanged(e);
        }

        /// <summary>
        /// Called when the expression dependency property has changed.
        /// </summary>
        /// <param name="e">DependencyPropertyChangedEventArgs</param>
        protected virtual void OnExpressionChanged(DependencyPropertyChangedEventArgs e)
        {
            // When nothing is subscribed, no thread is started at all, so the change costs
            // nothing.
            if (ExpressionChanged != null)
            {
                // eagerly snapshot key data when on UI thread
                ModelItem activityModel = OwnerActivity;
                // Both models are read here on the UI thread, because dependency properties can
                // only be read on the thread that owns the control. The background thread uses
                // only these copies.
                ModelItem expressionModel = Expression;

                // The wait happens on a separate thread so the designer UI is not blocked for up
                // to five seconds while the expression's Id resolves.
                var thread = new Thread(() =>
                {
                    try
                    {
                        // Speed up: if expression's 'Id' property isn't resolved, then wait for it (interrupt if activity's property changes).
                        // Other option: listen to specific expression Id property change event but cannot figure out a way
                        // to proxy strongly typed ModelProperty notification off of DynamicModelProperty.ModelProperty
                        if (expressionModel != null)
                        {
                            // If the expression has no "Id" property, the lookup gives null and
                            // the event is raised without waiting.
                            ModelProperty expressionId = expressionModel.Properties["Id"];
                            if (expressionId != null && expressionId.Value == null)
                            {
                                // The owner activity is watched when there is one, otherwise the
                                // expression itself. Any property change on it ends the wait, not
                                // only a change to Id.
                                ModelItem observedModel = activityModel ?? expressionModel;
                                AutoResetEvent waitHandle = new AutoResetEvent(false);
                                PropertyChangedEventHandler handler = null;
                                // The handler removes itself on the first notification, so one
                                // change releases the wait once and leaves no subscription behind.
                                handler = (sender, args) =>
                                {
                                    observedModel.PropertyChanged -= handler;
                                    waitHandle.Set();
                                };

                                observedModel.PropertyChanged += handler;
                                // The five second timeout bounds the wait. If no change ever
                                // arrives, the event is still raised, and the handler stays
                                // attached until the next change on the observed model.
                                waitHandle.WaitOne(TimeSpan.FromSeconds(5));
                            }
                        }

                        // once ready, marshal notification back onto UI thread while running with lower priority
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The event is checked again on the UI thread because every handler
                            // may have been removed while the background thread waited.
                            if (ExpressionChanged != null)
                            {
                                try
                                {
                                    ExpressionChanged(this, new EventArgs());
                                }
                                catch (Exception exception)
                                {
                                    // An exception from a handler is logged and swallowed so it
                                    // cannot reach the dispatcher loop.
                                    Diagnostics.Print(exception);
                                }
                            }
                        }), DispatcherPriority.ApplicationIdle, null);
                    }
                    catch (Exception exception)
                    {
                        // Anything that fails on the background thread is logged here. An
                        // unhandled exception on that thread would end the process.
                        Diagnostics.Print(exception);
                    }
                });
                thread.Start();
            }
        }
        #endregion
    }
}
