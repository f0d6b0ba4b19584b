/*
 * Reaches into a ModernFrame's non-public "history" stack by reflection so its back stack can be
 * cleared. Initialize must run before ClearBackStack, and it also turns KeepContentAlive off on
 * the frame.
 */
using FirstFloor.ModernUI.Windows.Controls;
using Jpk.Desktop.Client.Contracts;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jpk.Desktop.Client.Services
{
    public class NavigationService : INavigationService
    {
        Stack<Uri> navigationHistory;

        public void Initialize(ModernFrame frame)
        {
            frame.KeepContentAlive = false;
            navigationHistory = (Stack<Uri>)frame
                .GetType()
                .GetField("history", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(frame);
        }

        public void ClearBackStack()
        {
            navigationHistory.Clear();
        }
    }
}
