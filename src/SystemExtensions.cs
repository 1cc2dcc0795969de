using System;
using System.Collections.Generic;
using System.Windows;

namespace OpenSesameApp
{
    public static class SystemExtensions
    {
        /// <summary>
        /// The app's MainWindow (held by the never-visible TopContainerWindow).
        /// </summary>
        public static MainWindow sesameMainWindow(this Application application)
        {
            return ((TopContainerWindow)application.MainWindow).mainWindow;
        }

        public static Point Center(this Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static double distanceFrom(this Point point, Point other)
        {
            return (point - other).Length;
        }

        /// <summary>
        /// Every element of type T below the object in the logical tree that matches; the object
        /// itself too when includeSelf.
        /// </summary>
        public static IEnumerable<T> FindDescendants<T>(this DependencyObject parent, Func<T, bool> match, bool includeSelf) where T : DependencyObject
        {
            if (includeSelf && parent is T self && match(self))
            {
                yield return self;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject childObject = child as DependencyObject;
                if (childObject != null)
                {
                    foreach (T found in childObject.FindDescendants(match, true))
                    {
                        yield return found;
                    }
                }
            }
        }
    }
}
