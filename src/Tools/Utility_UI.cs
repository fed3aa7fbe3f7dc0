/*
 * Searches a WPF visual tree depth first for a descendant of type T, optionally with a given Name,
 * and returns the first match or null. Only visual children are walked, through VisualTreeHelper.
 */
using System.Windows;
using System.Windows.Media;

namespace Tools
{
    class Utility_UI
    {


        // get UI control by name
        // we could not find it or it is not the right type, result null is returned
        public static T FindChild<T>(DependencyObject parent, string childName)
          where T : DependencyObject
        {
            // we first make sure we are given meaningful parent, if not return null
            if (parent == null) return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                // Example: a search for a Button named ok visits the children in order and
                // descends into each that is not returned, a Button with another name included.
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                if (!(child is T))
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If we found the child we break
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // A T that is not a FrameworkElement has no Name here, so it never matches a
                    // non-empty name.
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }

                    // a T with another name may still hold the named T beneath it
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild != null) break;
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }


    }
}
