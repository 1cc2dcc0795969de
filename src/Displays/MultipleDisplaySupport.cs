using System;

namespace OpenSesameApp.Displays
{
    /// <summary>
    /// Member order fixes the underlying values, which serialized data depends on.
    /// </summary>
    [Serializable]
    public enum MultipleDisplaySupport
    {
        Primary,
        Multiple,
        Discrete
    }
}
