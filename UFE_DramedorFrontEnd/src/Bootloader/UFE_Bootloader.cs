/*
 * Programs firmware into a USB device over its control endpoint, either into an I2C EEPROM through
 * a worker thread or straight into device RAM. downloadFw stores the image stream and starts a
 * background thread running downloadThread. That thread confirms the programmer firmware with
 * checkBootProgrammer, validates the image header and checksum in memory, then writes the image in
 * 128-byte chunks with writeI2C and reads each chunk back with compareI2C. Progress and the final
 * outcome reach the UI through m_statusCb and m_endCb, each passed to m_form.Invoke, so the worker
 * waits until the UI thread has run them. downloadRAM instead runs on the caller's thread and
 * reports failure by throwing. All requests share the one control endpoint of m_usb.Device, so
 * fields set by one step stay in place for the next.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using UFE_DramedorFrontEnd.USB;

namespace UFE_DramedorFrontEnd.Bootloader
{
    using Thread = System.Threading.Thread;
    // the Cypress CX3 EEProm Bootloader, use to load USB chip firmware
    public class UFE_Bootloader : IDisposable
    {

        #region members

      	/// <summary>
      	/// Guards Dispose so its body runs at most once.
      	/// </summary>
      	bool m_disposed = false;

        /// <summary>
        /// Receives the final message of an EEPROM download, whether a failure text or the success
        /// text.
        /// </summary>
        private Action<string> m_endCb ;
        /// <summary>
        /// Receives a progress byte and a stage label: 0 and 1 for the check stages, 1 to 10 during
        /// the checksum pass and 10 to 100 during the EEPROM write.
        /// </summary>
        private Action<byte, string> m_statusCb ;

        /// <summary>
        /// Worker running downloadThread; kept so kill can abort it and wait for it.
        /// </summary>
        private Thread m_thread ;
        private UFE_USB m_usb ;
        private Form m_form ;
        /// <summary>
        /// Image stream handed to downloadFw and read by the worker; this class does not close it.
        /// </summary>
        private FileStream m_file;

        #endregion

        #region c/cpp
        /// <summary>
        /// Nothing is checked here; downloadFw refuses to start if the USB wrapper or a callback is
        /// null.
        /// </summary>
        public UFE_Bootloader(Form x_form, UFE_USB x_usb, Action<string> x_endCb, Action<byte, string> x_statusCb)
        {
            m_form = x_form ;
            m_usb = x_usb ;

            m_endCb = x_endCb ;
            m_statusCb = x_statusCb ;
        }

        /// <summary>
        /// Runs Dispose if it was never called explicitly, which also aborts a worker that is still
        /// running.
        /// </summary>
        ~UFE_Bootloader()
        {
            Dispose();
        }

        public virtual void Dispose()
        {
            if (!m_disposed)
            {
                try
                {
                    // Stops the worker before the references it uses are cleared.
                    kill();

                    m_statusCb = null ;
                    m_endCb = null ;
                    m_form = null ;
                    m_usb = null ;

                }
                finally
                {
                    m_disposed = true;
                    GC.SuppressFinalize(this);   
                }
            }
        }

        /// <summary>
        /// Join waits until the aborted thread has ended, so it no longer touches m_usb or the
        /// callbacks once kill returns.
        /// </summary>
        public void kill()
        {
            if (m_thread != null && m_thread.IsAlive)
            {
                m_thread.Abort();
                m_thread.Join();
                m_thread = null ;
            }
         
        }

        #endregion


        /// <summary>
        /// Largest chunk per I2C write or readback request; the last chunk of an image may be
        /// shorter.
        /// </summary>
        const int _I2C_CTRL_EP_DATA_LEN = 128 ;
        /// <summary>
        /// Largest chunk per RAM write and readback in downloadRAM.
        /// </summary>
        const int _RAM_CTRL_EP_DATA_LEN = 4096 ;
        /// <summary>
        /// Upper bound for both the image size and any EEPROM address (512 KiB).
        /// </summary>
        const int _I2C_EEPROM_MAX_DATA = 512 * 1024 ;
        const int _RAM_MAX_DATA = 512 * 1024 ;
        /// <summary>
        /// Pause in milliseconds after each EEPROM chunk write, before its readback.
        /// </summary>
        const byte _WR_SLEEP_TIME = 10 ;

        //Command enum
        enum CtrlRequest : int
        {
            /// <summary>
            /// Values are sent as the control request code (ReqCode).
            /// </summary>
            FIRMWARE_ID = 0xB0,
            WRITE_I2C = 0xBA,
            READ_I2C = 0xBB,
            RW_RAM = 0xA0
        }



        /// <summary>
        /// Check for bootLoader state, based on Cypress ID vendor and device name
        /// </summary>
        /// <returns>true if bootLoader is present, otherwise false</returns>
        public bool checkBootLoader()
        {
            // Checks the device IDs for the bootloader state; checkBootProgrammer expects the same
            // vendor ID with a different product ID, so one device cannot pass both checks.
            return m_usb.Device.VendorID == 0x04B4 && m_usb.Device.ProductID == 0x00F3;
        }

        /// <summary>
        /// Process to the firmware download on the Cypress USB chip
        /// </summary>
        /// <param name="x_file">file stream on the Cypress firmware file ( .img file only )</param>
        /// <returns>true if process started correctly, otherwise false</returns>
        public bool downloadFw(FileStream x_file)
        {
            // Dispose clears these fields, so a disposed object cannot start a download.
            if (m_endCb == null || m_usb == null || m_statusCb == null)
                return false;

            //store the file, and fork a new thread!
            m_file = x_file;
            // Each call creates a new thread; it does not stop a worker that is already running.
            m_thread = new Thread(downloadThread);
            m_thread.IsBackground = true;
            m_thread.Priority = ThreadPriority.Normal;
            m_thread.Start();

            return true ;
        }





        /// <summary>
        /// Returns true only when the product ID matches and the FIRMWARE_ID request answers with
        /// the expected 7-character tag; on failure it has already reported through m_endCb.
        /// </summary>
        bool checkBootProgrammer()
        {
            //check name
            if (m_usb.Device.VendorID != 0x04B4 || m_usb.Device.ProductID != 0x4720)
            {
                m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : Bootloader Programmer is not present into the Cypress USB chip (wrong device name)");
                return false;
            }

            //check I2C eeprom specific firmware version
            m_usb.Device.ControlEndPt.ReqType = 0x40;
            // ReqType and Target set here stay on the shared endpoint; writeI2C and compareI2C
            // later set only ReqCode, Value and Index.
            m_usb.Device.ControlEndPt.Target = 2;
            m_usb.Device.ControlEndPt.ReqCode = (byte)CtrlRequest.FIRMWARE_ID;
            m_usb.Device.ControlEndPt.Value = 0;
            m_usb.Device.ControlEndPt.Index = 0;

            byte[] buffer = new byte[8];
            int bufferLength = 8;
            // Reads 8 bytes into the buffer; only the first 7 form the tag compared below.
            m_usb.Device.ControlEndPt.Read(buffer, ref bufferLength);

            //check firmware ID
            String firmwareID =  Encoding.UTF8.GetString(buffer, 0, 7);
            if (firmwareID == "FX3PROG")
            {
                return true ;
            }
            else
            {
                m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : Bootloader Programmer is not present into the Cypress USB chip (wrong fx3prog FIRMWARE_ID)");
                return false;
            }

        }

        /// <summary>
        /// Sends one chunk to the EEPROM at x_i2cAddr and on success advances x_i2cAddr by x_len,
        /// so consecutive calls fill consecutive regions.
        /// </summary>
        bool writeI2C(ref int x_i2cAddr, ref byte[] x_buf, ref int x_len)
        {
            //0. checkin parameters
            if (x_i2cAddr >= _I2C_EEPROM_MAX_DATA)
            {
                m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : I2C address is incompatible with max nb. of I2C EEPROM");
                return false;
            }

            m_usb.Device.ControlEndPt.ReqCode = (byte)CtrlRequest.WRITE_I2C;
            m_usb.Device.ControlEndPt.Value = (ushort)(x_i2cAddr >> 16);
            int bit16 = m_usb.Device.ControlEndPt.Value & 1;
            // Packs the address bits above 16 into Value: bit 16 moves to bit 2 and the higher
            // bits shift down by one. Example: 0x30000 gives 3, bit16 = 1, Value = (3 >> 1) | (1
            // << 2) = 5; 0x20000 gives Value 1.
            m_usb.Device.ControlEndPt.Value = (ushort)((m_usb.Device.ControlEndPt.Value >> 1) | (bit16 << 2));
            m_usb.Device.ControlEndPt.Index = (ushort)(x_i2cAddr & 0xffff);


            // Write sets xferLength to the count actually sent; a short transfer is treated as a
            // failure below.
            int xferLength = x_len ;
            if (m_usb.Device.ControlEndPt.Write(x_buf, ref  xferLength) == false)
            {
                m_form.Invoke(m_endCb, string.Format("I2C EEPROM firmware programming failed : Ctrl EP write error at i2cAddr={0}", x_i2cAddr));
                return false;
            }

            if (xferLength != x_len)
            {
                m_form.Invoke(m_endCb, string.Format("I2C EEPROM firmware programming failed : Ctrl EP write length error at i2cAddr={0}", x_i2cAddr));
                return false;
            }


            // Only a fully written chunk advances the address.
            x_i2cAddr += x_len;
            Thread.Sleep(_WR_SLEEP_TIME);

            return true;
        }


        /// <summary>
        /// Reads x_len bytes back with the same address packing as writeI2C and compares them with
        /// x_buf; it reports the address of the first differing byte and advances x_i2cAddr only
        /// when all bytes match.
        /// </summary>
        bool compareI2C(ref int x_i2cAddr, byte[] x_buf, int x_len)
        {
            //0. checkin parameters
            byte[] buf = new byte[x_len];
            int length = x_len;

            if (x_i2cAddr >= _I2C_EEPROM_MAX_DATA)
            {
                m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : I2C address is incompatible with max nb. of I2C EEPROM");
                return false;
            }

            m_usb.Device.ControlEndPt.ReqCode = (byte)CtrlRequest.READ_I2C;
            m_usb.Device.ControlEndPt.Value = (ushort)(x_i2cAddr >> 16);
            int bit16 = m_usb.Device.ControlEndPt.Value & 1;
            m_usb.Device.ControlEndPt.Value = (ushort)((m_usb.Device.ControlEndPt.Value >> 1) | (bit16 << 2));
            m_usb.Device.ControlEndPt.Index = (ushort)(x_i2cAddr & 0xffff);

            if (m_usb.Device.ControlEndPt.Read(buf, ref  length) == false)
            {
                m_form.Invoke(m_endCb, String.Format("I2C EEPROM firmware programming firmware failed : Ctrl EP read error at i2cAddr={0}", x_i2cAddr));
                return false;
            }
            if (length != x_len)
            {
                m_form.Invoke(m_endCb, string.Format("I2C EEPROM firmware programming failed : Ctrl EP read length error at i2cAddr={0}", x_i2cAddr));
                return false;
            }

            for (int i = 0; i < length; i++)
            {
                if (buf[i] != x_buf[i])
                {
                    m_form.Invoke(m_endCb, string.Format("I2C EEPROM firmware programming failed : I2C check of written data failed at i2cAddr={0}", x_i2cAddr + i));
                    return false;
                }
            }

            x_i2cAddr += x_len;

            return true;
        }


        /// <summary>
        /// Loads an image straight into device memory on the calling thread, writing each record in
        /// chunks of up to 4096 bytes and reading each chunk back; any failure throws.
        /// </summary>
        public void downloadRAM(FileStream x_file)
        {
            int bytesRead = 0;
            int addr, length, len;
            UInt32 dCsum = 0;

            byte[] pImage = new byte[x_file.Length] ;
            byte[] writeBuffer = new byte[_RAM_CTRL_EP_DATA_LEN];
            
            byte[] cmpBuffer = new byte[_RAM_CTRL_EP_DATA_LEN];


            // Image layout as walked below: a 4-byte header, records of word count, address and
            // data, a record with count 0, then a checksum word.
            x_file.Read(pImage, 0, (int)x_file.Length);

            //image signature check
            string signature = Encoding.UTF8.GetString(pImage, bytesRead, 2);
            // Only the first two bytes are compared, but the header takes four.
            bytesRead += 4;
            if (signature != "CY") throw new Exception("RAM programming failed : CY signature not found in image file");

            // Only ReqCode is set for RAM transfers; ReqType and Target keep whatever the endpoint
            // already holds.
            m_usb.Device.ControlEndPt.ReqCode = (byte)CtrlRequest.RW_RAM;

            for (; ; )
            {
                length = BitConverter.ToInt32(pImage, bytesRead);
                bytesRead += 4;

                addr = BitConverter.ToInt32(pImage, bytesRead);
                bytesRead += 4;

                // On the terminating record, addr keeps its address field, which is used for the
                // entry write after the loop.
                if (length == 0)
                    break;

                // Sums the record's words into dCsum before any of its data is sent.
                for (int i = 0; i < length; i++)
                {
                    UInt32 temp = BitConverter.ToUInt32(pImage, bytesRead + i * 4);
                    dCsum += temp;
                }

                // Words to bytes: a record of 1500 words is 6000 bytes, sent as a 4096-byte chunk
                // and then a 1904-byte one.
                length *= 4;
                while (length > 0)
                {
                    len = _RAM_CTRL_EP_DATA_LEN; //_RAM_CTRL_EP_DATA_LEN => Hard-Coded max size. allowed with Ctrl EP
                    if (len > length)
                        len = length;


                    // Index carries the high half of the address and Value the low half, the
                    // reverse of the I2C requests.
                    m_usb.Device.ControlEndPt.Index = (ushort) (addr >> 16);
                    m_usb.Device.ControlEndPt.Value = (ushort) (addr & 0xffff);


                    Buffer.BlockCopy(pImage, bytesRead, writeBuffer, 0, len);

                    //transfer to RAM
                    int xferLength = len;
                    if (m_usb.Device.ControlEndPt.Write(writeBuffer, ref xferLength) == false)
                        throw new Exception(String.Format("RAM programming failed : Ctrl EP write error at addr={0}", bytesRead));

                    if (len != xferLength)
                        throw new Exception(String.Format("RAM programming failed : Ctrl EP write length error at addr={0}", bytesRead));

                    // Verify
                    xferLength = len ;
                    // Index and Value are unchanged, so the readback comes from the address just
                    // written.
                    if (m_usb.Device.ControlEndPt.Read(cmpBuffer, ref xferLength) == false)
                        throw new Exception(String.Format("RAM programming failed : Ctrl EP write error at addr={0}", bytesRead));

                    if (len != xferLength)
                        throw new Exception(String.Format("RAM programming failed : Ctrl EP write length error at addr={0}", bytesRead));

                    for (int j = 0; j < len; j++)
                    {
                        if (writeBuffer[j] != cmpBuffer[j])
                            throw new Exception(String.Format("RAM programming failed : check of written data failed at addr={0}", bytesRead + j));

                    }

                    // The remaining count, the file position and the device address advance
                    // together.
                    length -= len;
                    bytesRead += len;
                    addr += len;
                }
            }


            // bytesRead now points just past the terminating record, where the checksum word sits.
            UInt32 checksum = BitConverter.ToUInt32(pImage, bytesRead);
            if (checksum != dCsum)
                throw new Exception("RAM programming failed : Checkum computed is different than checksum in image file");


            // A zero-length write to the terminating record's address, which the error message
            // calls the program entry.
            int entryLength = 0;
                
            m_usb.Device.ControlEndPt.Index = (ushort)(addr >> 16);
            m_usb.Device.ControlEndPt.Value = (ushort)(addr & 0xffff);

            if (m_usb.Device.ControlEndPt.Write(writeBuffer, ref entryLength) == false)
                throw new Exception("RAM programming failed : Ctrl EP write error on Program entry");

        }


        /// <summary>
        /// Runs the EEPROM download in three stages gated by res: programmer check, image header
        /// and checksum check, then chunked write with readback. Any stage that fails has already
        /// sent its message through m_endCb.
        /// </summary>
        void downloadThread()
        {
            //get the firmware flaske image file, and store it into a buffer
            byte[] i2cWriteBuffer = new byte[_I2C_EEPROM_MAX_DATA];


            bool res = true ;
            int dataLength =0, filePtr=0;

            //0. Check BootProgrammer
            m_form.Invoke(m_statusCb, (byte)0x00, "BootProgrammer check");
            res = checkBootProgrammer();

            if (res == true)
            {
                //1. check file
                m_form.Invoke(m_statusCb, (byte)0x01, ".img file check");
                // A larger image would not fit i2cWriteBuffer or the EEPROM address range.
                if (m_file.Length > _I2C_EEPROM_MAX_DATA)
                {
                    m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : .img File length too large (>4 x 128KB)");
                    res = false;
                }

                if (res == true)
                {
                    dataLength = (int)m_file.Length;

                    m_file.Read(i2cWriteBuffer, 0, dataLength);

                    //image signature check
                    string signature =  Encoding.UTF8.GetString(i2cWriteBuffer, filePtr, 2);
                    filePtr += 4;
                    if (signature != "CY")
                    {
                        m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : CY signature not found in image file");
                        res = false;
                    }
                }

            }

            if (res == true)
            {
                //2. check firmware checksum
                int length, submitedLength;
                UInt32 data, address, checksum=0;


                for (; ; )
                {
                    // Same record walk as downloadRAM, but only to verify the checksum before
                    // anything is written; the count is turned into bytes at once.
                    submitedLength = 4 * BitConverter.ToInt32(i2cWriteBuffer, filePtr);
                    filePtr += 4;

                    address = BitConverter.ToUInt32(i2cWriteBuffer, filePtr);
                    filePtr += 4;

                    if (submitedLength == 0) break;

                    for (length = 0; length < submitedLength; length += 4)
                    {
                        data = BitConverter.ToUInt32(i2cWriteBuffer, filePtr);
                        filePtr += 4;

                        checksum += data;

                        // The progress byte runs from 1 toward 10 over each record: at byte 40 of
                        // an 80-byte record it is 1 + 400 / 80 = 6.
                        if (length / submitedLength * 100 % 10 == 0)
                            m_form.Invoke(m_statusCb, (byte)(0x01 + (length * 10) / submitedLength), ".img file check");
                    }
                }



                UInt32 fileChecksum = BitConverter.ToUInt32(i2cWriteBuffer, filePtr);
                filePtr += 4;

                // A mismatch stops the download before any EEPROM write.
                if (fileChecksum != checksum)
                {
                    m_form.Invoke(m_endCb, "I2C EEPROM firmware programming failed : Checkum computed is different than checksum in image file");
                    res = false;
                }
            }

            if (res == true)
            {
                //3. I2C bootload img
                int i2cAddr = 0;
                int len;

                int dataLen = 0;
                byte[] data = new byte[_I2C_CTRL_EP_DATA_LEN];

                // A separate read address that compareI2C advances; after each verified chunk both
                // addresses equal dataLen.
                int i2cAddrToRead = 0 ;

                while (dataLen < dataLength)
                {
                    //checking data size to send : min(data_len, MAX_USB_CTRL_SIZE)
                    len = _I2C_CTRL_EP_DATA_LEN;
                    // The last chunk holds what is left of the file.
                    if (len > dataLength - dataLen)
                        len = dataLength - dataLen;

                    Buffer.BlockCopy(i2cWriteBuffer, dataLen, data, 0, len);

                    dataLen += len;

                    //sending data chunck to I2C uP-link
                    res = writeI2C(ref i2cAddr, ref data, ref len);

                    //checking written data
                    if (res == true)
                    {
                        // Readback runs only after a successful write, so each chunk is verified
                        // before the next one is sent.
                        res = compareI2C(ref i2cAddrToRead, data, len);
                    }


                    //check result, if bad : break!
                    if (res == false)
                        break;

                    // The progress byte goes from 10 to 100 over the write: for a 1000-byte image,
                    // after the first 128-byte chunk it is 10 + 11520 / 1000 = 21.
                    if (dataLen / dataLength * 90 % 5 == 0)
                    {
                        m_form.Invoke(m_statusCb, (byte)(0x0A + ((dataLen) * 90) / dataLength), "USB to I2C programming");
                    }
                }

            }

            if (res == true)
            {
                // Reached only when every stage and every chunk has passed.
                m_form.Invoke(m_endCb, "I2C EEPROM firmware programming succeded");
            }

        }


    }

    //!\endclass UFE_Bootloader
}
