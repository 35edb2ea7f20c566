/*
 * Sends a firmware image file over its own connection to a port, block by block. Upgrade blocks
 * the calling thread while another thread polls Progress and IsFinished and may call AbortUpgrade.
 * Every outcome, whether success, error or abort, ends with IsFinished set. Only success sets
 * IsUpgradeSuccess, and only a thrown exception sets Error.
 */
using System;
using System.IO;
using Instrument.Device;

namespace PellaRa.BridaRa.Services
{
    /// <summary>Sends a firmware image to the instrument on a port, block by block.</summary>
    public class FirmwareUpgradeService
    {
        private const int BlockSize = 1024;
        private readonly string portName;
        private readonly string binFilePath;
        private volatile bool abort;

        public FirmwareUpgradeService(string portName, string binFilePath)
        {
            this.portName = portName;
            this.binFilePath = binFilePath;
        }

        /// <summary>0..1.</summary>
        public double Progress { get; private set; }

        public bool IsFinished { get; private set; }

        public bool IsUpgradeSuccess { get; private set; }

        public Exception Error { get; private set; }

        /// <summary>Blocks until the image is sent and checked, the upgrade fails, or it is aborted.</summary>
        public void Upgrade()
        {
            try
            {
                var image = File.ReadAllBytes(binFilePath);
                // The busy check applies only when the connected instrument is on this same port.
                // Other ports are not checked.
                if (PcrInstrument.Current.PortName == portName && PcrInstrument.Current.IsBusy)
                {
                    throw new InvalidOperationException("The instrument is busy.");
                }
                using (var port = InstrumentAddress.CreateSerialAddress(portName).Open())
                {
                    PcrInstrument.Check(port.Send(new FirmwareBegin { Size = image.Length }));
                    for (int offset = 0; offset < image.Length; offset += BlockSize)
                    {
                        // The flag is read before each block. After an abort, the method returns
                        // with IsUpgradeSuccess false and Error null. The abort reply is not
                        // checked.
                        if (abort)
                        {
                            port.Send(new FirmwareAbort());
                            return;
                        }
                        var block = new byte[Math.Min(BlockSize, image.Length - offset)];
                        Buffer.BlockCopy(image, offset, block, 0, block.Length);
                        PcrInstrument.Check(port.Send(new FirmwareBlock { Offset = offset, Data = block }));
                        // For a 2500-byte image, the blocks are 1024, 1024 and 452 bytes, giving
                        // progress 0.4096, 0.8192 and 1.0. It reaches 1 before FirmwareEnd is
                        // confirmed.
                        Progress = (double)(offset + block.Length) / image.Length;
                    }
                    // For an empty image, the loop is skipped and only the begin and end commands
                    // are sent.
                    PcrInstrument.Check(port.Send(new FirmwareEnd { Crc32 = FirmwareEnd.ComputeCrc32(image) }));
                    IsUpgradeSuccess = true;
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            finally
            {
                // This is in finally so that pollers always see the end, even after an exception.
                IsFinished = true;
            }
        }

        /// <summary>Stops sending; the instrument drops the partial image and keeps its firmware.</summary>
        public void AbortUpgrade()
        {
            abort = true;
        }
    }
}
