using System;

namespace OpenSesameApp.Utils
{
    /// <summary>
    /// Marks a method that runs off the UI thread; it must reach the UI through
    /// FrameworkUtils.runOnMainThread.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class BackgroundThreadAttribute : Attribute
    {
    }
}
