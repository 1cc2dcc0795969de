using System.IO;

namespace OpenSesameApp.Properties
{
    /// <summary>
    /// The sounds, embedded in the assembly from Assets/Sounds. Each read gives a new stream
    /// positioned at the start, which the caller owns.
    /// </summary>
    internal class Resources
    {
        internal static Stream drum1 { get { return getSound("drum1"); } }

        internal static Stream drum2 { get { return getSound("drum2"); } }

        internal static Stream drum3 { get { return getSound("drum3"); } }

        internal static Stream drum4 { get { return getSound("drum4"); } }

        internal static Stream drum5 { get { return getSound("drum5"); } }

        internal static Stream drum6 { get { return getSound("drum6"); } }

        internal static Stream butterfly_twinkle { get { return getSound("butterfly_twinkle"); } }

        private static Stream getSound(string name)
        {
            // The csproj gives each sound the logical name OpenSesameApp.Sounds.<file name>.
            return typeof(Resources).Assembly.GetManifestResourceStream("OpenSesameApp.Sounds." + name + ".wav");
        }
    }
}
