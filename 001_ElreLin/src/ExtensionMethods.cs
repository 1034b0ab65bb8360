/*
 * updateObj synchronously runs an empty delegate at Render priority, so the dispatcher first
 * processes pending rendering work.
 */
using System;
using System.Windows;

namespace ElreLin
{
    public static class ExtensionMethods
    {
        private static Action EmptyDelegate = delegate () { };

        public static void updateObj(this UIElement el)
        {
            el.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
        }
    }
}
