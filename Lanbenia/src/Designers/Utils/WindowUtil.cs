using System;
using System.Activities.Presentation;
using System.Activities.Presentation.Hosting;
using System.Activities.Presentation.Model;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace Lanbenia.Designers.Utils
{
    internal static class WindowUtil
    {
        #region Native Method Constants

        private const int GWL_EXSTYLE = -20; // structure index for the extended window style
        private const int WS_EX_DLGMODALFRAME = 0x00000001; // value for an extended window style to display a dialog's modal frame
        private const uint SWP_NOSIZE = 0x0001; // to maintain the window size
        private const uint SWP_NOMOVE = 0x0002; // to maintain the current position
        private const uint SWP_NOZORDER = 0x0004; // to maintain the current Z order (ignores second argument)
        private const uint SWP_FRAMECHANGED = 0x0020; // to force the window to resend a WM_NCCALCSIZE message to apply the change to its style
        private const uint WM_SETICON = 0x0080; // to force the window to reload its icons

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int newStyle);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int w, int h, uint flags);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
        
        #endregion

        #region Window Methods

        /// <summary>
        /// Swaps the standard frame for a dialog modal frame, which drops the title-bar icon and
        /// system menu buttons.
        /// </summary>
        public static void HideIcon(Window window)
        {
            if (window != null)
            {
                try
                {
                    var interopHelper = new WindowInteropHelper(window);
                    var hwnd = interopHelper.Handle;

                    // Get the current window's extended styles and show its modal frame instead of a default window frame.
                    // The modal frame will also remove the icon and system commands (e.g. maximize, minimize).
                    var extendedStyle = GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_DLGMODALFRAME;
                    // The OR keeps existing extended styles and only adds the modal-frame bit.
                    SetWindowLong(hwnd, GWL_EXSTYLE, extendedStyle);

                    // Update the non-client (e.g. title bar) size.
                    SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_FRAMECHANGED);

                    // Refresh the window icon to revert back to your application's default icon.
                    SendMessage(hwnd, WM_SETICON, new IntPtr(1), IntPtr.Zero);
                    // Clears both the big (1) and small (0) icons so no cached icon remains
                    // visible.
                    SendMessage(hwnd, WM_SETICON, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception ex)
                {
                    Diagnostics.Print(ex);
                }
            }
        }
        
        /// <summary>
        /// Changes the layout only when the icon Viewbox, display-name TextBox and content
        /// UserControl share one parent, so unfamiliar templates are left alone.
        /// </summary>
        public static void HideIcon(ActivityDesigner designer)
        {
            if (designer != null)
            {
                try
                {
                    // Find the <Viewbox> XAML element that displays the icon.
                    var viewbox = GetChild<Viewbox>(designer);
                    if (viewbox != null)
                    {
                        // Find the TextBox that will be displaying the Display Name of our icon.
                        var displayNameTextBox = GetChild<TextBox>(designer);
                        if (displayNameTextBox != null && displayNameTextBox.Parent == viewbox.Parent)
                        {
                            // Find the UserControl that will be displaying the activity's summary content.
                            var contentPresenter = GetChild<UserControl>(designer);
                            if (contentPresenter != null && contentPresenter.Parent == viewbox.Parent)
                            {
                                // Hide the icon region.
                                viewbox.Visibility = Visibility.Hidden;

                                // Reset the display name margin to the icon location.
                                var labelMargin = displayNameTextBox.Margin;
                                // Only the left margin moves into the freed icon space; the other
                                // sides are kept.
                                displayNameTextBox.Margin = new Thickness(3, labelMargin.Top, labelMargin.Right, labelMargin.Bottom);

                                // Reset the activity summary content margin to the icon location.
                                var contentMargin = contentPresenter.Margin;
                                contentPresenter.Margin = new Thickness(6, contentMargin.Top, contentMargin.Right, contentMargin.Bottom);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.Print(ex);
                }
            }
        }

        /// <summary>
        /// Sets the specified window's owner to the other window's owner (if known).
        /// This allows the window to be modal with respect to the other window.
        /// </summary>
        /// <param name="owner">A user control with a known window owner.</param>
        /// <param name="window">The window that needs an owner.</param>
        public static bool TrySetWindowOwner(ActivityDesigner owner, Window window)
        {
            if (owner != null && window != null)
            {
                try
                {
                    // Fails quietly (false) when the designer's context has no
                    // WindowHelperService.
                    var windowHelperService = EditingContextUtil.GetService<WindowHelperService>(owner.Context);
                    return windowHelperService != null && windowHelperService.TrySetWindowOwner(owner, window);
                }
                catch (Exception ex)
                {
                    Diagnostics.Print(ex);
                }
            }
            return false;
        }

        #endregion
        #region Dependency Object Methods

        /// <summary>
        /// Breadth first search to find a child element that has a type of the specified generic type argument.
        /// </summary>
        /// <typeparam name="T">The child dependency object type.</typeparam>
        /// <param name="dependencyObject">The dependency object to query.</param>
        public static T GetChild<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            return GetChild<T>(dependencyObject, null);
        }

        /// <summary>
        /// Breadth first search to find a child element that has a type and runtime type with the specified generic type argument and runtime type name.
        /// </summary>
        /// <typeparam name="T">The child dependency object type.</typeparam>
        /// <param name="dependencyObject">The dependency object to query.</param>
        /// <param name="runtimeTypeFullName">The child dependency object's runtime type full name.</param>
        public static T GetChild<T>(DependencyObject dependencyObject, string runtimeTypeFullName) where T : DependencyObject
        {
            var children = GetChildren<T>(dependencyObject, runtimeTypeFullName, 1);
            // Requests at most one match; any other count yields null.
            return (children != null && children.Length == 1) ? children[0] : null;
        }

        /// <summary>
        /// Breadth first search to find all child elements that have a type of the specified generic type argument.
        /// </summary>
        /// <typeparam name="T">The child dependency object type.</typeparam>
        /// <param name="dependencyObject">The dependency object to query.</param>
        public static T[] GetChildren<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            return GetChildren<T>(dependencyObject, null);
        }

        /// <summary>
        /// Breadth first search to find all child elements that have a type and runtime type with the specified generic type argument and runtime type name.
        /// </summary>
        /// <typeparam name="T">The child dependency object type.</typeparam>
        /// <param name="dependencyObject">The dependency object to query.</param>
        /// <param name="runtimeTypeFullName">The child dependency object's runtime type full name.</param>
        public static T[] GetChildren<T>(DependencyObject dependencyObject, string runtimeTypeFullName) where T : DependencyObject
        {
            return GetChildren<T>(dependencyObject, runtimeTypeFullName, -1);
        }

        /// <summary>
        /// A maxCount below zero means no limit. A matching element is collected and its subtree is
        /// not searched, so nested matches below it are skipped.
        /// </summary>
        private static T[] GetChildren<T>(DependencyObject dependencyObject, string runtimeTypeFullName, int maxCount) where T : DependencyObject
        {
            var children = new List<T>();
            if (dependencyObject != null)
            {
                var childrenQueue = new Queue<DependencyObject>();
                childrenQueue.Enqueue(dependencyObject);
                // The search stops once the list holds maxCount items.
                while (childrenQueue.Count > 0 && (maxCount < 0 || children.Count < maxCount))
                {
                    var child = childrenQueue.Dequeue();
                    if (child is T)
                    {
                        if (runtimeTypeFullName == null || child.GetType().FullName == runtimeTypeFullName)
                        {
                            // Note that the generic type parameter can be a base type of the type parameter participating in the filter.
                            children.Add((T)child);
                            continue;
                        }
                    }

                    for (int i = 0, n = VisualTreeHelper.GetChildrenCount(child); i < n; i++)
                    {
                        childrenQueue.Enqueue(VisualTreeHelper.GetChild(child, i));
                    }
                }
            }
            return children.ToArray();
        }

        #endregion
    }
}
