/*
 * Adds extension methods that look up an element's binding expression for a dependency property
 * and push the value toward the target or toward the source.
 */
using System.Windows;

namespace SolmeVik.ZenvaNex.DVD.Setup.Patcher.Extensions
{
    public static class BindingExtensions
    {
        //UpdateTarget Extension für FrameworkElement
        public static void UpdateTarget(this FrameworkElement element, DependencyProperty property)
        {
            // The null-conditional call means a property with no binding is ignored.
            element.GetBindingExpression(property)?.UpdateTarget();
        }

        //UpdateSource Extension für FrameworkElement
        public static void UpdateSource(this FrameworkElement element, DependencyProperty property)
        {
            element.GetBindingExpression(property)?.UpdateSource();
        }
    }
}
