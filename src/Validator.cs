/*
 * Walks a WPF visual tree and forces every binding that has validation rules to re-run. It returns
 * false if any element, at any depth, ends up with a validation error. The dependency properties
 * found on each element type are discovered by reflection once, then reused from a static cache
 * for later calls. IsValid answers the same question without re-running anything, reading only the
 * error state already present.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RPA.ManagedBA
{
    public static class Validator
    {
        /// <summary>
        /// Keyed by the element's runtime type. Entries are added on the first lookup and never
        /// removed.
        /// </summary>
        static Dictionary<System.Type, List<DependencyProperty>> PropertiesReflectionChace =
            new Dictionary<System.Type, List<DependencyProperty>>();

        private static List<DependencyProperty> GetDPs(System.Type t)
        {
            if (PropertiesReflectionChace.ContainsKey(t))
            {
                return PropertiesReflectionChace[t];
            }

            // FlattenHierarchy includes public static fields declared on base classes, so
            // inherited dependency properties such as those from Control are included.
            FieldInfo[] fields = t.GetFields(BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.GetProperty);
            var res = new List<DependencyProperty>();
            foreach (FieldInfo fi in fields)
            {
                if (fi.FieldType == typeof(DependencyProperty))
                {
                    // Dependency property identifiers are static fields, so no instance is passed
                    // to GetValue.
                    res.Add((DependencyProperty)fi.GetValue(null));
                }
            }

            PropertiesReflectionChace.Add(t, res);
            return res;
        }

        public static bool Validate(DependencyObject parent)
        {
            bool isValid = true;
            foreach (var prop in GetDPs(parent.GetType()))
            {
                if (BindingOperations.IsDataBound(parent, prop))
                {
                    Binding b = BindingOperations.GetBinding(parent, prop);
                    // Bindings without validation rules are skipped, since updating them would run
                    // no rule here.
                    if ((b != null) && (b.ValidationRules.Count > 0))
                    {
                        BindingExpression be = BindingOperations.GetBindingExpression(parent, prop);
                        // One-way and one-time bindings have no source to write to, so the target
                        // is refreshed. Every other mode pushes the current value to the source,
                        // which is what runs the validation rules.
                        switch (b.Mode)
                        {
                            case BindingMode.OneWay:
                            case BindingMode.OneTime:
                                be.UpdateTarget();
                                break;
                            default:
                                be.UpdateSource();
                                break;
                        }

                        if (be.HasError)
                        {
                            isValid = false;
                        }
                    }
                }
            }

            // This also catches errors that the loop above did not produce, such as IDataErrorInfo
            // errors already attached to the element.
            if (Validation.GetHasError(parent))
            {
                isValid = false;
            }

            // The walk does not stop at the first failure, so every descendant is validated and
            // can show its error.
            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if ((child != null) && !Validate(child))
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Unlike Validate, this triggers no validation. It returns at the first element that
        /// already has an error, searching depth-first.
        /// </summary>
        public static bool IsValid(DependencyObject obj)
        {
            if (Validation.GetHasError(obj))
            {
                return false;
            }

            for (int i = 0; i != VisualTreeHelper.GetChildrenCount(obj); ++i)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (!IsValid(child))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
