/*
 * Builds workflow expression activities and InArgument values from expression text, picking C#
 * expression types when the editing context's root is marked as C# and those types were resolved,
 * and Visual Basic types otherwise. The static constructor looks up the C# generic type
 * definitions by name once; if a lookup fails, its field stays null and every path that needs it
 * falls back to Visual Basic. Reading and writing expression text both go through a
 * ModelProperty's ComputedValue, with the editing context taken from the property's parent item.
 * Reading succeeds only when the nested expression's type matches the language the context
 * currently selects.
 */
using System;
using System.Activities;
using System.Activities.Presentation;
using System.Activities.Presentation.Model;
using System.Linq.Expressions;
using Microsoft.VisualBasic.Activities;

namespace Lanbenia.Designers.Utils
{
    internal static class ExpressionUtil
    {
        /// <summary>
        /// Open generic definition for C# reference expressions, or null when the lookup failed;
        /// null makes NewReferenceExpression always return a Visual Basic reference.
        /// </summary>
        private static readonly Type CSharpReference_GenericTypeDef;
        private static readonly Type CSharpValue_GenericTypeDef;

        /// <summary>
        /// Falls back to VisualBasicReference&lt;T&gt; whenever the C# definition is missing, the
        /// context is not C#, closing the type fails, or the created instance is not a
        /// CodeActivity&lt;Location&lt;T&gt;&gt;. For example, T = int in a C# context yields
        /// CSharpReference&lt;int&gt; built from the text.
        /// </summary>
        public static CodeActivity<Location<T>> NewReferenceExpression<T>(string expressionText, EditingContext editingContext)
        {
            if (CSharpReference_GenericTypeDef != null && EditingContextUtil.IsCSharpEditingContext(editingContext))
            {
                var type = ReflectionUtil.MakeGenericType(CSharpReference_GenericTypeDef, typeof(T));
                if (type != null)
                {
                    // Activator passes expressionText to the closed type's single-string
                    // constructor; the as cast turns a mismatched instance into null so control
                    // falls through to Visual Basic.
                    var expression = Activator.CreateInstance(type, expressionText) as CodeActivity<Location<T>>;
                    if (expression != null)
                        return expression;
                }
            }
            return new VisualBasicReference<T>(expressionText);
        }

        /// <summary>
        /// Same selection as NewReferenceExpression, but produces a value expression, such as
        /// CSharpValue&lt;string&gt; or VisualBasicValue&lt;string&gt;.
        /// </summary>
        public static CodeActivity<T> NewValueExpression<T>(string expressionText, EditingContext editingContext)
        {
            if (CSharpValue_GenericTypeDef != null && EditingContextUtil.IsCSharpEditingContext(editingContext))
            {
                var type = ReflectionUtil.MakeGenericType(CSharpValue_GenericTypeDef, typeof(T));
                if (type != null)
                {
                    var expression = Activator.CreateInstance(type, expressionText) as CodeActivity<T>;
                    if (expression != null)
                        return expression;
                }
            }
            return new VisualBasicValue<T>(expressionText);
        }

        public static string NewArrayInitializerExpression<T>(string[] argumentExpressions, EditingContext editingContext)
        {
            // Doubled braces in the format emit literal braces: {"1", "2"} becomes "{1, 2}", and a
            // null array gives "{}", which is the Visual Basic array literal form.
            var expressionText = string.Format("{{{0}}}", argumentExpressions != null ? string.Join(", ", argumentExpressions) : string.Empty);
            if (EditingContextUtil.IsCSharpEditingContext(editingContext))
                expressionText = string.Format("new {0}[] {1}", typeof(T).FullName, expressionText);
            return expressionText;
        }

        /// <summary>
        /// Gets whether or not the <see cref="ModelItem"/> has a valid value expression.
        /// </summary>
        /// <param name="modelItem">The model item.</param>
        public static bool IsValidExpression(ModelItem modelItem)
        {
            if (modelItem != null)
            {
                var value = modelItem.GetCurrentValue();
                if (value != null)
                {
                    // The private field "expressionTree" is read by reflection from the item's
                    // current value; the result is true only when that field is found and
                    // non-null.
                    var expressionTree = ReflectionUtil.GetDeclaredFieldValue<Expression>(value, "expressionTree");
                    if (expressionTree != null)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Extracts the expression text from the specified property.
        /// </summary>
        /// <param name="modelItem">The model item.</param>
        /// <param name="propertyName">The ModelItem property name.</param>
        public static string GetExpressionText(ModelItem modelItem, string propertyName)
        {
            if (modelItem != null && propertyName != null)
            {
                var property = modelItem.Properties[propertyName];
                if (property != null)
                    return GetExpressionText(property);
            }
            return null;
        }

        /// <summary>
        /// Extracts the expression text from the specified property.
        /// </summary>
        /// <param name="property">The ModelItem property.</param>
        public static string GetExpressionText(ModelProperty property)
        {
            if (property != null)
            {
                // Expected to hold an InArgument<T>; ReadExpressionText returns null for any other
                // value.
                var inArgumentInstance = property.ComputedValue;
                if (inArgumentInstance != null)
                    return ReadExpressionText(inArgumentInstance, EditingContextUtil.GetEditingContext(property));
            }
            return null;
        }

        /// <summary>
        /// Sets the specified property to the specified expression text.
        /// </summary>
        /// <param name="modelItem">The model item.</param>
        /// <param name="propertyName">The ModelItem property name.</param>
        /// <param name="expressionText">The expression text.</param>
        public static void SetExpressionText(ModelItem modelItem, string propertyName, string expressionText)
        {
            if (modelItem != null && propertyName != null)
            {
                var property = modelItem.Properties[propertyName];
                if (property != null)
                    SetExpressionText(property, expressionText);
            }
        }
        
        /// <summary>
        /// Sets the specified property to the specified expression text.
        /// </summary>
        /// <param name="property">The ModelItem property.</param>
        /// <param name="expressionText">The expression text.</param>
        public static void SetExpressionText(ModelProperty property, string expressionText)
        {
            if (property != null)
            {
                // Only an InArgument<T> property type produces a new value; any other type makes
                // CreateInArgumentInstance return null, and that null is still assigned to
                // ComputedValue.
                var inArgumentType = property.PropertyType;
                if (inArgumentType != null)
                    property.ComputedValue = CreateInArgumentInstance(inArgumentType, expressionText, EditingContextUtil.GetEditingContext(property));
            }
        }

        private static string ReadExpressionText(object inArgumentInstance, EditingContext editingContext)
        {
            if (inArgumentInstance != null && ReflectionUtil.HasGenericTypeDefinition(typeof(InArgument<>), inArgumentInstance.GetType()))
            {
                var valueExpression = ReflectionUtil.GetDeclaredPropertyValue<object>(inArgumentInstance, "Expression");
                // The expression's generic definition must match what the current context would
                // create, so a VisualBasicValue inside a C# context reads as null.
                if (valueExpression != null && ReflectionUtil.HasGenericTypeDefinition(GetEditingContextValueExpressionGenericTypeDef(editingContext), valueExpression.GetType()))
                    return ReflectionUtil.GetDeclaredPropertyValue<string>(valueExpression, "ExpressionText");
            }
            return null;
        }

        private static object CreateInArgumentInstance(Type inArgumentType, string expressionText, EditingContext editingContext)
        {
            if (inArgumentType != null && ReflectionUtil.HasGenericTypeDefinition(typeof(InArgument<>), inArgumentType))
            {
                // For InArgument<string> the value type is string, giving CSharpValue<string> or
                // VisualBasicValue<string>, which is built from the text and then passed to
                // InArgument<string>'s constructor.
                var valueType = inArgumentType.GetGenericArguments()[0];
                if (valueType != null)
                {
                    var valueExpressionType = ReflectionUtil.MakeGenericType(GetEditingContextValueExpressionGenericTypeDef(editingContext), valueType);
                    if (valueExpressionType != null)
                    {
                        var expressionInstance = Activator.CreateInstance(valueExpressionType, expressionText);
                        if (expressionInstance != null)
                            return Activator.CreateInstance(inArgumentType, expressionInstance);
                    }
                }
            }
            return null;
        }

        private static Type GetEditingContextValueExpressionGenericTypeDef(EditingContext editingContext)
        {
            // C# is chosen only when a context is given, the C# value definition was resolved, and
            // the root is marked as C#; all other cases use VisualBasicValue<>.
            return (editingContext != null && CSharpValue_GenericTypeDef != null && EditingContextUtil.IsCSharpEditingContext(editingContext))
                ? CSharpValue_GenericTypeDef
                : typeof(VisualBasicValue<>);
        }

        #region Constructor

        /// <summary>
        /// Separate try blocks keep a failed reference lookup from preventing the value lookup, and
        /// the reverse.
        /// </summary>
        static ExpressionUtil()
        {
            try
            {
                // Searched in the assembly that holds VisualBasicReference<>; the `1 suffix is the
                // CLR name form for a generic type with one type parameter.
                CSharpReference_GenericTypeDef = ReflectionUtil.GetAssemblyType(typeof(VisualBasicReference<>).Assembly, "Microsoft.CSharp.Activities.CSharpReference`1");
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }


            try
            {
                CSharpValue_GenericTypeDef = ReflectionUtil.GetAssemblyType(typeof(VisualBasicValue<>).Assembly, "Microsoft.CSharp.Activities.CSharpValue`1");
            }
            catch (Exception ex)
            {
                Diagnostics.Print(ex);
            }
        }

        #endregion
    }
}
