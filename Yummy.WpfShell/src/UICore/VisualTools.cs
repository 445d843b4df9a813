using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Yummy.WpfShell.UICore
{
    public static class VisualTools
    {
        /// <summary>
        /// Looks 'up' the templated parent tree for an object of the given type.
        /// </summary>
        public static T FindTemplatedParent<T>(FrameworkElement element) where T : FrameworkElement
        {
            // Starts at the element's own TemplatedParent, so the element itself is never
            // returned. It follows the template chain, not the visual tree.
            FrameworkElement parent = element.TemplatedParent as FrameworkElement;

            while (parent != null)
            {
                T correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = parent.TemplatedParent as FrameworkElement;
            }

            return null;
        }


        /// <summary>
        /// Walks the visual tree, returning the FIRST ancestor it finds with the given name (x:Name).
        /// Gives up after 1000 steps to avoid circularity (there are big screens etc).
        /// </summary>
        public static FrameworkElement FindAncestor(FrameworkElement element, string name)
        {
            // Search starts at the visual parent, so the element itself is never matched.
            DependencyObject parent = VisualTreeHelper.GetParent(element);
            FrameworkElement fe = parent as FrameworkElement;

            int sentinelCounter = 0;

            while (parent != null)
            {
                sentinelCounter += 1;

                // Past 1000 ancestors this returns null, the same result as not found.
                if (sentinelCounter > 1000)
                {
                    return null;
                }

                // Ancestors that are not FrameworkElements are walked through but never matched.
                if (fe != null && fe.Name == name)
                {
                    return fe;
                }

                parent = VisualTreeHelper.GetParent(parent);
                fe = parent as FrameworkElement;
            }

            return null;
        }
    }
}
