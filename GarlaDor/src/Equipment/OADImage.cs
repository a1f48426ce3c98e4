using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using GarlaDor.BLE;

namespace GarlaDor.Equipment
{
    /// <summary>
    /// Firmware images from the backend: image A is the bootloader, image B the application.
    /// An image is a 16-byte header ("GDFW", type 'A'/'B', protocol, version u16, payload length
    /// u32, CRC-16/CCITT of the payload u16, 0 u16) followed by the payload.
    /// </summary>
    public static class OADImage
    {
        public enum DWN_RESULT
        {
            SUCCESS,
            NO_CONNECTION,
            INVALID_IMAGE
        }

        private const int HeaderLen = 16;

        // A temporary file that holds a downloaded image
        public class TmpFile
        {
            public string Path { get; private set; }

            public Task<bool> CreateAsync()
            {
                return Task.Run(() =>
                {
                    try
                    {
                        Path = System.IO.Path.GetTempFileName();
                        return true;
                    }
                    catch (IOException)
                    {
                        return false;
                    }
                });
            }

            public void Cleanup()
            {
                if (Path != null)
                    File.Delete(Path);
                Path = null;
            }
        }

        public static async Task<DWN_RESULT> Download(bool imgA, TmpFile file)
        {
            var image = await BackendService.FetchFirmwareImage(imgA);
            if (image == null)
                return DWN_RESULT.NO_CONNECTION;
            if (!IsValid(image, imgA ? 'A' : 'B'))
                return DWN_RESULT.INVALID_IMAGE;
            File.WriteAllBytes(file.Path, image);
            return DWN_RESULT.SUCCESS;
        }

        private static bool IsValid(byte[] image, char type)
        {
            return image.Length >= HeaderLen && Encoding.ASCII.GetString(image, 0, 4) == "GDFW" && image[4] == type &&
                   BitConverter.ToUInt32(image, 8) == image.Length - HeaderLen &&
                   BitConverter.ToUInt16(image, 12) == DataSecurity.Crc16Ccitt(image, HeaderLen, image.Length - HeaderLen);
        }
    }
}
