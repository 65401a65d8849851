/*
 * A WPF user control that pairs a label with a combo box and exposes five dependency properties
 * that outer XAML can set or bind: the label text, the item source, the selected value, and the
 * two member paths. Each property is registered with a static change callback that casts the
 * sender back to this control and forwards to a protected virtual instance hook. The hooks are
 * empty here, so changes are only observable by overriding them in a derived class. The
 * constructor points the inner label and combo box at this control as their data context.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Lanbenia.Designers
{
    /// <summary>
    /// Interaction logic for LabeledComboBox.xaml
    /// </summary>
    internal partial class LabeledComboBox : UserControl
    {
        /// <summary>
        /// Like every wrapper below, this only calls GetValue and SetValue. Bindings, styles and
        /// animations write the dependency property directly and skip the wrapper, so any reaction
        /// to a change belongs in the virtual hook, not in the setter.
        /// </summary>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }
        
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Typed as object so any item value can be held; the default is null until a value is set.
        /// </summary>
        public object SelectedValue
        {
            get { return GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string SelectedValuePath
        {
            get { return (string)GetValue(SelectedValuePathProperty); }
            set { SetValue(SelectedValuePathProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        // Using a DependencyProperty as the backing store for LabelText.
        public static readonly DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(LabeledComboBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnLabelTextChanged)));
        /// <summary>
        /// Each registration passes only a default and a callback, with no metadata flags, so none
        /// of these properties binds two-way by default. A caller binding SelectedValue must set
        /// Mode=TwoWay to have the selection written back to its source.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(LabeledComboBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register("SelectedValue", typeof(object), typeof(LabeledComboBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedValueChanged)));
        public static readonly DependencyProperty SelectedValuePathProperty =
            DependencyProperty.Register("SelectedValuePath", typeof(string), typeof(LabeledComboBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedValuePathChanged)));
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(LabeledComboBox), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnDisplayMemberPathChanged)));

        // Static because these methods should not modify state associated with a particular instance.
        // But, don't get any funny ideas that "static" means "singleton." Many instances of this
        // LabeledComboBox class may be created.
        private static void OnLabelTextChanged(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LabeledComboBox)dependencyObject).OnLabelTextChanged(e);
        }
        /// <summary>
        /// The cast cannot fail for a callback registered with this owner type, because the
        /// property system only invokes it on LabeledComboBox instances or subclasses.
        /// </summary>
        private static void OnItemsSourceChanged(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LabeledComboBox)dependencyObject).OnItemsSourceChanged(e);
        }
        private static void OnSelectedValueChanged(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LabeledComboBox)dependencyObject).OnSelectedValueChanged(e);
        }
        private static void OnSelectedValuePathChanged(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LabeledComboBox)dependencyObject).OnSelectedValuePathChanged(e);
        }
        private static void OnDisplayMemberPathChanged(System.Windows.DependencyObject dependencyObject, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            ((LabeledComboBox)dependencyObject).OnDisplayMemberPathChanged(e);
        }

        // Provides derived classes an opportunity to handle changes to the LabelText property.
        protected virtual void OnLabelTextChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        
        /// <summary>
        /// Empty; changing the items triggers no extra work here.
        /// </summary>
        protected virtual void OnItemsSourceChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        
        protected virtual void OnSelectedValueChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        
        protected virtual void OnSelectedValuePathChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }
        
        protected virtual void OnDisplayMemberPathChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        public LabeledComboBox()
        {
            // Must come first, because the label and comboBox fields are only assigned by
            // InitializeComponent, so touching them earlier would throw a NullReferenceException.
            this.InitializeComponent();
            // Only these two children get this control as their data context. The control's own
            // DataContext stays inherited from its parent, so a binding written on the control by
            // a caller still resolves against the caller's data.
            this.label.DataContext = this;
            this.comboBox.DataContext = this;
        }
    }
}
