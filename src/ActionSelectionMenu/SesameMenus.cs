/*
 * Names two action menus, BASIC as 0 and ADVANCED as 1.
 */
using System.Windows.Controls;
using System.Windows;
using OpenSesameApp.Actions;

namespace OpenSesameApp.ActionSelectionMenu
{
    public enum SesameMenus
    {
        BASIC = 0,
        ADVANCED = 1
    }
}
