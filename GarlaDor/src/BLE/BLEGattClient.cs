/*
 * Wraps one Plugin.BLE device as the equipment's GATT client. Every read and write looks up the
 * service and characteristic again: a failed lookup becomes BTGattClientException, and a failed
 * read or write becomes BTGattClientTransactionException. Transaction writes a request and then
 * reads the response characteristic, so the two steps must stay in that order. ProgramImage drives
 * a firmware transfer from the identify header through numbered blocks to a final status read, and
 * reports each stage to the caller through ProgInfo callbacks.
 */
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace GarlaDor.BLE
{
    /// <summary>
    /// GATT client of the equipment firmware. One service holds a request characteristic (write a
    /// 36-byte Request), a response characteristic (read the 32-byte Response; empty when the
    /// equipment refused the request) and the image characteristics of the firmware update.
    /// An image is sent as: identify = [flags][16-byte image header] (flag 1 skips the
    /// compatibility check), then blocks of [block number u16][up to 16 bytes]; reading identify
    /// gives the equipment's status byte after each step (0 = accepted), and after the last block
    /// the equipment checks the image and restarts into it.
    /// </summary>
    public class BLEGattClient
    {
        /// <summary>
        /// All four characteristics sit under this one service, so a missing service fails every
        /// lookup in Characteristic.
        /// </summary>
        private static readonly Guid ServiceId = new Guid("e0a10000-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        private static readonly Guid RequestId = new Guid("e0a10001-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        private static readonly Guid ResponseId = new Guid("e0a10002-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        private static readonly Guid ImgIdentifyId = new Guid("e0a10003-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        private static readonly Guid ImgBlockId = new Guid("e0a10004-5d3c-4b9a-8f6e-2a9b7c5d3e01");
        /// <summary>
        /// Transaction treats a response shorter than this as no response at all.
        /// </summary>
        private const int ResponseLen = 32;
        private const int ImgHeaderLen = 16;
        private const int BlockLen = 16;
        /// <summary>
        /// Progress is reported after every 32nd block: with 100 blocks the reports read 32%, 64%
        /// and 96%, and the last report is the DONE one.
        /// </summary>
        private const int BlocksPerReport = 32;

        /// <summary>
        /// Progress of an image transfer: Status is a STATUS value, ErrorCode is ERR_SUCCESS or the
        /// STATUS of the failure.
        /// </summary>
        public class ProgInfo
        {
            /// <summary>
            /// ERR_SUCCESS is 0, so a ProgInfo whose ErrorCode is never set reads as a success.
            /// </summary>
            public enum STATUS : uint
            {
                ERR_SUCCESS,
                ERR_CONNECTION,
                ERR_REJECTED,
                ERR_VERIFY,
                PROGRAMMING,
                DONE
            }

            public string Message1 { get; set; }
            public string Message2 { get; set; }
            public uint ErrorCode { get; set; }
            public uint Status { get; set; }
        }

        /// <summary>
        /// Held as given, with no check of the link here; a dropped connection only shows up as an
        /// exception on the next read or write.
        /// </summary>
        private readonly IDevice _dev;

        public BLEGattClient(IDevice dev)
        {
            _dev = dev;
        }

        /// <summary>
        /// Looks the service and characteristic up on every call instead of caching them. The
        /// method's own not-found exception is rethrown unchanged, and any other exception is
        /// wrapped so that only its message is kept.
        /// </summary>
        private async Task<ICharacteristic> Characteristic(Guid id)
        {
            try
            {
                var service = await _dev.GetServiceAsync(ServiceId);
                var characteristic = service == null ? null : await service.GetCharacteristicAsync(id);
                if (characteristic == null)
                    throw new BTGattClientException("Equipment service not found");
                return characteristic;
            }
            catch (BTGattClientException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new BTGattClientException(ex.Message);
            }
        }

        /// <summary>
        /// A write that reports false is turned into an exception, so callers only need to handle
        /// exceptions and never a return value.
        /// </summary>
        private async Task Write(Guid id, byte[] data)
        {
            var characteristic = await Characteristic(id);
            bool written;
            try
            {
                written = await characteristic.WriteAsync(data);
            }
            catch (Exception ex)
            {
                throw new BTGattClientTransactionException(ex.Message);
            }
            if (!written)
                throw new BTGattClientTransactionException("Write failed");
        }

        private async Task<byte[]> Read(Guid id)
        {
            var characteristic = await Characteristic(id);
            try
            {
                return await characteristic.ReadAsync();
            }
            catch (Exception ex)
            {
                throw new BTGattClientTransactionException(ex.Message);
            }
        }

        /// <summary>
        /// Throws when the read gives null or fewer than 32 bytes, and this includes the empty
        /// response the equipment gives when it refuses a request.
        /// </summary>
        public async Task<byte[]> Transaction(byte[] request)
        {
            await Write(RequestId, request);
            var response = await Read(ResponseId);
            if (response == null || response.Length < ResponseLen)
                throw new BTGattClientTransactionException("No response");
            return response;
        }

        /// <summary>
        /// A null or empty read becomes 0xFF, so it can never be taken for the accepted status 0.
        /// </summary>
        private async Task<byte> ImageStatus()
        {
            var status = await Read(ImgIdentifyId);
            return status != null && status.Length > 0 ? status[0] : (byte)0xFF;
        }

        /// <summary>
        /// Returns true only after the final status read gives 0; every other outcome goes through
        /// Fail and returns false. The image must hold at least the 16-byte header for the identify
        /// copy.
        /// </summary>
        public async Task<bool> ProgramImage(byte[] image, bool skipCheck, Action<ProgInfo> progress)
        {
            var info = new ProgInfo { Message1 = "Updating firmware", Message2 = "Starting...", Status = (uint)ProgInfo.STATUS.PROGRAMMING };
            progress(info);
            try
            {
                var identify = new byte[1 + ImgHeaderLen];
                identify[0] = (byte)(skipCheck ? 1 : 0);
                Array.Copy(image, 0, identify, 1, ImgHeaderLen);
                await Write(ImgIdentifyId, identify);
                byte status = await ImageStatus();
                if (status != 0)
                    return Fail(info, ProgInfo.STATUS.ERR_REJECTED, $"The device refused the image (code {status}).", progress);

                // Rounds the payload length up to whole blocks. A 56-byte image has 40 payload
                // bytes, so (40 + 15) / 16 = 3 blocks, and the last block carries 8 bytes.
                int blocks = (image.Length - ImgHeaderLen + BlockLen - 1) / BlockLen;
                for (int n = 0; n < blocks; n++)
                {
                    int offset = ImgHeaderLen + n * BlockLen;
                    var block = new byte[2 + Math.Min(BlockLen, image.Length - offset)];
                    // The block number is written in BitConverter byte order, and the ushort cast
                    // wraps it after 65535.
                    BitConverter.GetBytes((UInt16)n).CopyTo(block, 0);
                    Array.Copy(image, offset, block, 2, block.Length - 2);
                    await Write(ImgBlockId, block);
                    if ((n + 1) % BlocksPerReport == 0)
                    {
                        info = new ProgInfo { Message1 = "Updating firmware", Message2 = $"{(n + 1) * 100 / blocks}%", Status = (uint)ProgInfo.STATUS.PROGRAMMING };
                        progress(info);
                    }
                }

                // This second status read tells whether the equipment accepted the whole image
                // once every block has been written.
                status = await ImageStatus();
                if (status != 0)
                    return Fail(info, ProgInfo.STATUS.ERR_VERIFY, $"The device could not verify the image (code {status}).", progress);
            }
            catch (BTGattClientException ex)
            {
                // Only BTGattClientException maps to ERR_CONNECTION; any other exception leaves
                // the method.
                return Fail(info, ProgInfo.STATUS.ERR_CONNECTION, ex.Message, progress);
            }
            progress(new ProgInfo { Message1 = "Update completed", Message2 = "The device restarts with the new firmware.", Status = (uint)ProgInfo.STATUS.DONE });
            return true;
        }

        /// <summary>
        /// Copies Status from the last report, which is PROGRAMMING, and puts the kind of failure
        /// into ErrorCode.
        /// </summary>
        private static bool Fail(ProgInfo info, ProgInfo.STATUS error, string message, Action<ProgInfo> progress)
        {
            progress(new ProgInfo { Message1 = "Update failed", Message2 = message, ErrorCode = (uint)error, Status = info.Status });
            return false;
        }
    }
}
