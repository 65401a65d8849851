/*
 * WPF value converters and a property-grid editor that show the bool IsApiCredential as a choice
 * between CredentialsType values. CredentialsTypeEditor builds an inline combo box offering
 * UserPass and IDKey. Its selected value is bound both ways to the property value through
 * BooleanToCredentialsTypeConverter. The other two converters map the same bool to the User/ID and
 * Pass/Key members. Each ConvertBack returns true only for the member that its Convert returns for
 * true, so any other input, including null, becomes false.
 */
using System;
using System.Activities.Presentation.PropertyEditing;
using System.Windows;
using System.Windows.Data;

namespace Lanbenia
{
    #region Value Converters

    sealed class BooleanToCredentialsTypeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // true.Equals(value) is false for false, for null and for non-bool values, so each of
            // these shows UserPass.
            if (true.Equals(value))
            {
                return CredentialsType.IDKey;
            }
            else
            {
                return CredentialsType.UserPass;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Selecting IDKey writes true and selecting UserPass writes false.
            return CredentialsType.IDKey.Equals(value);
        }

        #endregion
    }

    sealed class BooleanToCredentialsTypeUserIDConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (true.Equals(value))
            {
                return CredentialsType.ID;
            }
            else
            {
                return CredentialsType.User;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return CredentialsType.ID.Equals(value);
        }

        #endregion
    }

    sealed class BooleanToCredentialsTypePassKeyConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (true.Equals(value))
            {
                return CredentialsType.Key;
            }
            else
            {
                return CredentialsType.Pass;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return CredentialsType.Key.Equals(value);
        }

        #endregion
    }

    #endregion

    #region Editors

    sealed class CredentialsTypeEditor : PropertyValueEditor
    {
        #region Constructors

        public CredentialsTypeEditor()
        {
            // Binds to the Value of the property being edited. TwoWay makes a combo box selection
            // go back through ConvertBack into IsApiCredential.
            Binding valueBinding = new Binding("Value")
                {
                    Converter = new BooleanToCredentialsTypeConverter(),
                    Mode = BindingMode.TwoWay
                };

            FrameworkElementFactory comboFactory = new FrameworkElementFactory(typeof(System.Windows.Controls.ComboBox));
            comboFactory.SetValue(System.Windows.Controls.ComboBox.SelectedValueProperty, valueBinding);
            // The items must be the same members that the converter returns, or SelectedValue
            // would match no entry.
            comboFactory.SetValue(System.Windows.Controls.ComboBox.ItemsSourceProperty, new[] { CredentialsType.UserPass, CredentialsType.IDKey });

            InlineEditorTemplate = new DataTemplate
            {
                VisualTree = comboFactory
            };
        }

        #endregion
    }

    #endregion
}
