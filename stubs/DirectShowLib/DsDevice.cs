// Stand-in for DirectShowLib's DsDevice and FilterCategory (DirectShowLib is not served here):
// lists the machine's video input devices, on Linux those of /sys/class/video4linux.
using System;
using System.IO;
using System.Linq;

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        private const string VideoDevicesFolder = "/sys/class/video4linux";

        public string Name { get; private set; }

        /// <summary>
        /// The video input devices ordered by device number (video0, video1, ...), so a position
        /// is the camera index VideoCapture opens; empty when the machine has none.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            if (!Directory.Exists(VideoDevicesFolder))
            {
                return new DsDevice[0];
            }
            return Directory.GetDirectories(VideoDevicesFolder, "video*")
                .OrderBy(deviceNumber)
                .Select(folder => new DsDevice { Name = readName(folder) })
                .ToArray();
        }

        private static int deviceNumber(string deviceFolder)
        {
            return int.TryParse(Path.GetFileName(deviceFolder).Substring("video".Length), out int number) ? number : int.MaxValue;
        }

        private static string readName(string deviceFolder)
        {
            string nameFile = Path.Combine(deviceFolder, "name");
            return File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : Path.GetFileName(deviceFolder);
        }
    }
}
