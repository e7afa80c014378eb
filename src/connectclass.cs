using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;                     //for using the thread 

namespace TuermanagerIII
{

    public sealed class ConnectClass
    {
        //All the baudrates
        public const uint FT_BAUD_300 = 300;
        public const uint FT_BAUD_600 = 600;
        public const uint FT_BAUD_1200 = 1200;
        public const uint FT_BAUD_2400 = 2400;
        public const uint FT_BAUD_4800 = 4800;
        public const uint FT_BAUD_9600 = 9600;
        public const uint FT_BAUD_14400 = 14400;
        public const uint FT_BAUD_19200 = 19200;
        public const uint FT_BAUD_38400 = 38400;
        public const uint FT_BAUD_57600 = 57600;
        public const uint FT_BAUD_115200 = 115200;
        public const uint FT_BAUD_230400 = 230400;
        public const uint FT_BAUD_460800 = 460800;
        public const uint FT_BAUD_921600 = 921600;

        public const uint FT_LIST_NUMBER_ONLY = 0x80000000;
        public const uint FT_LIST_BY_INDEX = 0x40000000;
        public const uint FT_LIST_ALL = 0x20000000;

        public const uint FT_OPEN_BY_SERIAL_NUMBER = 1;
        public const uint FT_OPEN_BY_DESCRIPTION = 2;

        public const byte FT_BITS_8 = 8;
        public const byte FT_BITS_7 = 7;
        public const byte FT_BITS_6 = 6;
        public const byte FT_BITS_5 = 5;

        public const byte FT_STOP_BITS_1 = 0;
        public const byte FT_STOP_BITS_1_5 = 1;
        public const byte FT_STOP_BITS_2 = 2;

        public const byte FT_PARITY_NONE = 0;
        public const byte FT_PARITY_ODD = 1;
        public const byte FT_PARITY_EVEN = 2;
        public const byte FT_PARITY_MARK = 3;
        public const byte FT_PARITY_SPACE = 4;

        public const ushort FT_FLOW_NONE = (0x0000);
        public const ushort FT_FLOW_RTS_CTS = (0x0100);
        public const ushort FT_FLOW_DTR_DSR = (0x0200);
        public const ushort FT_FLOW_XON_XOFF = (0x0400);

        //Constants for the PurgeRX() and PurgeTX() function
        private const byte FT_PURGE_RX = 1;
        private const byte FT_PURGE_TX = 2;

        //Constants for the SetEventNotification() function
        private const uint FT_EVENT_RXCHAR = 1;
        private const uint FT_EVENT_MODEM_STATUS = 2;


        private static ConnectClass instance = new ConnectClass();
        /// <summary>
        /// A private enum to store the various FTDIdevice exceptions
        /// </summary>

        enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_IO_ERROR,
            FT_INSUFFICIENT_RESOURCES,
            FT_INVALID_PARAMETER,
            FT_INVALID_BAUD_RATE,
            FT_DEVICE_NOT_OPENED_FOR_ERASE,
            FT_DEVICE_NOT_OPENED_FOR_WRITE,
            FT_FAILED_TO_WRITE_DEVICE,
            FT_EEPROM_READ_FAILED,
            FT_EEPROM_WRITE_FAILED,
            FT_EEPROM_ERASE_FAILED,
            FT_EEPROM_NOT_PRESENT,
            FT_EEPROM_NOT_PROGRAMMED,
            FT_INVALID_ARGS,
            FT_OTHER_ERROR
        }
        #region P/Invoke Prototypes
        //Import all the necessary functions of the DLL here
        [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
        unsafe private static extern FT_STATUS FT_ListDevices(void* pvArg1, void* pvArg2, UInt32 dwFlags);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_ListDevices")]
        unsafe private static extern FT_STATUS FT_ListDevices(UInt32 pvArg1, void* pvArg2, UInt32 dwFlags);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Open")]
        unsafe private static extern FT_STATUS FT_Open(UInt32 uiPort, ref uint ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_OpenEx")]
        unsafe private static extern FT_STATUS FT_OpenEx(void* pvArg1, UInt32 dwFlags, ref UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Close")]
        unsafe private static extern FT_STATUS FT_Close(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Read")]
        unsafe private static extern FT_STATUS FT_Read(UInt32 ftHandle, void* lpBuffer, UInt32 dwBytesToRead, ref UInt32 lpdwBytesReturned);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Write")]
        unsafe private static extern FT_STATUS FT_Write(UInt32 ftHandle, void* lpBuffer, UInt32 dwBytesToRead, ref UInt32 lpdwBytesWritten);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBaudRate")]
        unsafe private static extern FT_STATUS FT_SetBaudRate(UInt32 ftHandle, UInt32 dwBaudRate);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetDataCharacteristics")]
        unsafe private static extern FT_STATUS FT_SetDataCharacteristics(UInt32 ftHandle, byte uWordLength, byte uStopBits, byte uParity);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetFlowControl")]
        unsafe private static extern FT_STATUS FT_SetFlowControl(UInt32 ftHandle, UInt16 usFlowControl, Byte uXon, Byte uXoff);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetDtr")]
        unsafe private static extern FT_STATUS FT_SetDtr(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_ClrDtr")]
        unsafe private static extern FT_STATUS FT_ClrDtr(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetRts")]
        unsafe private static extern FT_STATUS FT_SetRts(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_ClrRts")]
        unsafe private static extern FT_STATUS FT_ClrRts(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetModemStatus")]
        unsafe private static extern FT_STATUS FT_GetModemStatus(UInt32 ftHandle, ref UInt32 lpdwModemStatus);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetChars")]
        unsafe private static extern FT_STATUS FT_SetChars(UInt32 ftHandle, byte uEventCh, byte uEventChEn, byte uErrorCh, byte uErrorChEn);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_Purge")]
        unsafe private static extern FT_STATUS FT_Purge(UInt32 ftHandle, UInt32 dwMask);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetTimeouts")]
        unsafe private static extern FT_STATUS FT_SetTimeouts(UInt32 ftHandle, UInt32 dwReadTimeout, UInt32 dwWriteTimeout);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetQueueStatus")]
        unsafe private static extern FT_STATUS FT_GetQueueStatus(UInt32 ftHandle, ref UInt32 lpdwAmountInRxQueue);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBreakOn")]
        unsafe private static extern FT_STATUS FT_SetBreakOn(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBreakOff")]
        unsafe private static extern FT_STATUS FT_SetBreakOff(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetStatus")]
        unsafe private static extern FT_STATUS FT_GetStatus(UInt32 ftHandle, ref UInt32 lpdwAmountInRxQueue, ref UInt32 lpdwAmountInTxQueue, ref UInt32 lpdwEventStatus);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetEventNotification")]
        unsafe private static extern FT_STATUS FT_SetEventNotification(UInt32 ftHandle, UInt32 dwEventMask, void* pvArg);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_ResetDevice")]
        unsafe private static extern FT_STATUS FT_ResetDevice(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetDivisor")]
        unsafe private static extern FT_STATUS FT_SetDivisor(UInt32 ftHandle, char usDivisor);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetLatencyTimer")]
        unsafe private static extern FT_STATUS FT_GetLatencyTimer(UInt32 ftHandle, ref byte pucTimer);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetLatencyTimer")]
        unsafe private static extern FT_STATUS FT_SetLatencyTimer(UInt32 ftHandle, byte ucTimer);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetBitMode")]
        unsafe private static extern FT_STATUS FT_GetBitMode(UInt32 ftHandle, ref byte pucMode);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetBitMode")]
        unsafe private static extern FT_STATUS FT_SetBitMode(UInt32 ftHandle, byte ucMask, byte ucEnable);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_SetUSBParameters")]
        unsafe private static extern FT_STATUS FT_SetUSBParameters(UInt32 ftHandle, UInt32 dwInTransferSize, uint dwOutTransferSize);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_StopInTask")]
        unsafe private static extern FT_STATUS FT_StopInTask(UInt32 ftHandle);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_CreateDeviceInfoList")]
        unsafe private static extern FT_STATUS FT_CreateDeviceInfoList(
                                                            [Out] out UInt32 lpdwNumDevs);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetDeviceInfoList")]
        private static extern FT_STATUS
            GetDeviceInfoList([MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct), In, Out]DeviceInformation[] pDest,
                             [Out] out UInt32 lpdwNumDevs
                            );

        /* EEPROM functions */
        [DllImport("FTD2XX.dll", EntryPoint = "FT_EE_Read")]
        private static extern FT_STATUS
            FT_EE_Read(UInt32 ftHandle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1), In, Out]ProgramData[] pData);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_EE_ReadEx")]
        private static extern FT_STATUS
            FT_EE_ReadEx(UInt32 ftHandle, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct, SizeParamIndex = 1), In, Out]ProgramData[] pData,
            [MarshalAs(UnmanagedType.LPArray)]byte[] Manufacturer, [MarshalAs(UnmanagedType.LPArray)]byte[] ManufacturerId,
            [MarshalAs(UnmanagedType.LPArray)]byte[] Description, [MarshalAs(UnmanagedType.LPArray)]byte[] SerialNumber);

        /* VERSION FUNCTIONS */
        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetLibraryVersion")]
        private static extern FT_STATUS FT_GetLibraryVersion(out UInt32 lpdwDLLVersion);

        [DllImport("FTD2XX.dll", EntryPoint = "FT_GetDriverVersion")]
        private static extern FT_STATUS FT_GetDriverVersion(UInt32 ftHandle, out UInt32 lpdwDriverVersion);
        /*** Structure Definitions ***/
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DeviceInformation
        {
            public UInt32 Flags;
            public UInt32 Type;
            public UInt32 ID;
            public UInt32 LocationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string Description;
            public UInt32 ftHandle;
        }
        /*** Structure Definitions ***/
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ProgramData
        {
            public UInt32 Signature1;          // Header - must be 0x00000000
            public UInt32 Signature2;          // Header - must be 0xffffffff
            public UInt32 Version;             // Header - FT232R=0x00000200

            public Int16 VendorId;             // 0x0403
            public Int16 ProductId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string Manufacturer;        // "FTDI"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string ManufacturerId;      // "FT"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string Description;     // "USB HS Serial Converter"
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
            public string SerialNumber;        // "FT000001" if fixed, or NULL

            public Int16 MaxPower;             // 0 < MaxPower <= 500
            public Int16 PnP;                  // 0 = disabled, 1 = enabled
            public Int16 SelfPowered;          // 0 = bus powered, 1 = self powered
            public Int16 RemoteWakeup;         // 0 = not capable, 1 = capable

            // Rev4 extensions
            public byte Rev4;                  // non-zero if Rev4 chip, zero otherwise
            public byte IsoIn;                 // non-zero if in endpoint is isochronous
            public byte IsoOut;                // non-zero if out endpoint is isochronous
            public byte PullDownEnable;        // non-zero if pull down enabled
            public byte SerNumEnable;          // non-zero if serial number to be used
            public byte USBVersionEnable;      // non-zero if chip uses USBVersion
            public Int16 USBVersion;            // BCD (0x0200 => USB2)

            // Rev 5 (FT2232H) Extensions
            public byte Rev5;                  // non-zero if Rev5 chip, zero otherwise
            public byte IsoInA;                // non-zero if in endpoint is isochronous
            public byte IsoInB;                // non-zero if in endpoint is isochronous
            public byte IsoOutA;               // non-zero if out endpoint is isochronous
            public byte IsoOutB;               // non-zero if out endpoint is isochronous
            public byte PullDownEnable5;       // non-zero if pull down enabled
            public byte SerNumEnable5;         // non-zero if serial number to be used
            public byte USBVersionEnable5;     // non-zero if chip uses USBVersion
            public Int16 USBVersion5;           // BCD (0x0200 => USB2)
            public byte AIsHighCurrent;        // non-zero if interface is high current
            public byte BIsHighCurrent;        // non-zero if interface is high current
            public byte IFAIsFifo;             // non-zero if interface is 245 FIFO
            public byte IFAIsFifoTar;          // non-zero if interface is 245 FIFO CPU target
            public byte IFAIsFastSer;          // non-zero if interface is Fast serial
            public byte AIsVCP;                // non-zero if interface is to use VCP drivers
            public byte IFBIsFifo;             // non-zero if interface is 245 FIFO
            public byte IFBIsFifoTar;          // non-zero if interface is 245 FIFO CPU target
            public byte IFBIsFastSer;          // non-zero if interface is Fast serial
            public byte BIsVCP;                // non-zero if interface is to use VCP drivers

            // Rev 6 (FT232R) extensions
            public byte UseExtOsc;             // Use External Oscillator
            public byte HighDriveIOs;          // High Drive I/Os
            public byte EndpointSize;          // Endpoint size

            public byte PullDownEnableR;       // non-zero if pull down enabled
            public byte SerNumEnableR;         // non-zero if serial number to be used
            public byte InvertTXD;             // non-zero if invert TXD
            public byte InvertRXD;             // non-zero if invert RXD
            public byte InvertRTS;             // non-zero if invert RTS
            public byte InvertCTS;             // non-zero if invert CTS
            public byte InvertDTR;             // non-zero if invert DTR
            public byte InvertDSR;             // non-zero if invert DSR
            public byte InvertDCD;             // non-zero if invert DCD
            public byte InvertRI;              // non-zero if invert RI
            public byte Cbus0;                 // Cbus Mux control
            public byte Cbus1;                 // Cbus Mux control
            public byte Cbus2;                 // Cbus Mux control
            public byte Cbus3;                 // Cbus Mux control
            public byte Cbus4;                 // Cbus Mux control
            public byte RIsVCP;                // non-zero if interface is to use VCP drivers
        };
        [StructLayout(LayoutKind.Explicit)]
        public struct SampleUnion
        {
            [FieldOffset(0)]
            public UInt32 uiDLLVersion;
            [FieldOffset(0)]
            public byte Flag4;
            [FieldOffset(1)]
            public byte Flag3;
            [FieldOffset(2)]
            public byte Flag2;
            [FieldOffset(3)]
            public byte Flag1;
        };
        #endregion

        #region "Events & Delegates"
        public delegate void OnErrorEventHandler(object sender, EventArgs e, int ECode, string strError);
        public delegate void OnReadEventHandler(object sender, EventArgs e, UInt32 dwRet, byte[] cBuf);
        public event OnReadEventHandler OnRead;
        public event OnErrorEventHandler OnWriteError;
        #endregion
        #region Instance of the Object for the FTDI DLL wrapper

        private UInt32 m_hPort;
        bool m_fContinue;
        Thread m_pThreadRead;

        //a static Instance this method is going calling from out outside
        public static ConnectClass Instance
        {
            get
            {
                //return the initalized FTDI object if someone tries to access it and at the first time this object was created  
                return instance;
            }
        }
        #endregion
        /// <summary>
        /// CTOR is private so no outside class can call it
        /// Singlton pattern....
        /// </summary>
        private ConnectClass() { }

        public string getLibraryVersion()
        {
            SampleUnion ver = new SampleUnion();
            //first the version of the Library
            FT_GetLibraryVersion(out ver.uiDLLVersion);

            return String.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", ver.Flag1, ver.Flag2, ver.Flag3, ver.Flag4);
        }

        /// <summary>
        /// A boolean which shows the state of the device
        /// </summary>

        public bool Connected
        {
            get
            {
                return (m_hPort == 0) ? false : true;
            }
        }
        #region Read Methods
        private void ReadThread()
        {
            byte[] cBuffer = new byte[1];
            UInt32 nBytesRead = 0;
            UInt32 uiRxBytes = 0;
            FT_STATUS status = FT_STATUS.FT_OTHER_ERROR;
            try
            {
                while (true)
                {
                    if (m_hPort == 0)
                        return;

                    status = FT_GetQueueStatus(m_hPort, ref uiRxBytes);
                    if (status == FT_STATUS.FT_OK)
                    {
                        if (uiRxBytes > 0)
                        {
                            cBuffer = new byte[uiRxBytes];
                            unsafe
                            {
                                fixed (byte* p = cBuffer)
                                {
                                    status = FT_Read(m_hPort, p, uiRxBytes, ref nBytesRead);
                                }
                            }
                            if ((status == FT_STATUS.FT_OK) && (nBytesRead > 0))
                            {
                                EventArgs e = new EventArgs();
                                if (OnRead != null)
                                {
                                    OnRead(this, e, nBytesRead, cBuffer);
                                }
                            }
                        }
                    }
                    Thread.Sleep(10);
                }
            }
            catch (ThreadAbortException) { }
        }
        #endregion
        #region Open/Close Methods
        /// <summary>
        /// Opens the device
        /// </summary>
        /// <param name="strSerialNumber"></param>
        /// <returns>true if opened successfully</returns>
        public bool OpenDevice(string strSerialNumber)
        {
            uint flag = ConnectClass.FT_OPEN_BY_SERIAL_NUMBER;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            if (m_hPort == 0)
            {
                //String Encoding to ASCII, ended by the 0 up to which the driver reads the serial number
                ASCIIEncoding ascii = new ASCIIEncoding();
                byte[] ser = ascii.GetBytes(strSerialNumber + "\0");
                unsafe
                {
                    fixed (byte* serial = ser)
                        ftStatus = FT_OpenEx(serial, flag, ref m_hPort);
                }

                if (ftStatus != FT_STATUS.FT_OK)
                    m_hPort = 0;
            }
            return ftStatus == FT_STATUS.FT_OK;
        }
        /// <summary>
        /// reads the eeprom with the different functions
        /// </summary>
        public void readeeprom()
        {
            ProgramData[] programData = new ProgramData[1];
            programData[0].Signature1 = 0x00000000;
            programData[0].Signature2 = 0xFFFFFFFF;
            programData[0].Version = 2;                 // FT232H or FT2222 extended ftData structure

            // Guarding the unmanged datastructurs is very important
            // unless the marshalling of the structs to unmanged mem will fail
            Byte[] Manufacturer = new Byte[40];
            Byte[] ManufacturerId = new Byte[40];
            Byte[] Description = new Byte[40];
            Byte[] SerialNumber = new Byte[40];

            FT_EE_ReadEx(m_hPort, programData, Manufacturer, ManufacturerId, Description, SerialNumber);

            String manstr = helperfunc.ByteArrayToString(Manufacturer);
            String manidstr = helperfunc.ByteArrayToString(ManufacturerId);
            String descstr = helperfunc.ByteArrayToString(Description);
            String serstr = helperfunc.ByteArrayToString(SerialNumber);
        }

        /// <summary>
        /// Sets the device settings like baudrate, parity etc.
        /// </summary>
        /// <param name="uiBaudrate">System.Unit Baudrate</param>
        /// <param name="byBits">Bits: ConnectClass.FT_BITS_5-8</param>
        /// <param name="byStopBits">Stopbits: ConnectClass.FT_STOP_BITS_*</param>
        /// <param name="byParity">Parity: ConnectClass.FT_PARITY_*</param>
        /// <param name="usFlowControl">Flowcontrol: ConnectClass.FT_FLOW_*</param>
        /// <param name="useThread">Defines if the device should use a Thread for reading</param>
        /// <returns></returns>
        public bool setDeviceValues(UInt32 uiBaudrate, Byte byBits, byte byStopBits, byte byParity, UInt16 usFlowControl, bool useThread)
        {
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            if (m_hPort == 0) return false;

            ftStatus = FT_SetBaudRate(m_hPort, uiBaudrate);
            if (ftStatus == FT_STATUS.FT_OK)
                ftStatus = FT_SetDataCharacteristics(m_hPort, byBits, byStopBits, byParity);
            if (ftStatus != FT_STATUS.FT_OK) return false;
            ftStatus = FT_SetFlowControl(m_hPort, usFlowControl, 0, 0);
            ftStatus = FT_Purge(m_hPort, FT_PURGE_RX | FT_PURGE_TX);
            ftStatus = FT_SetTimeouts(m_hPort, 3000, 3000);

            if (useThread)
            {
                // a reader that still runs ends before the new one starts
                if (m_pThreadRead != null && m_pThreadRead.IsAlive)
                {
                    m_pThreadRead.Abort();
                    m_pThreadRead.Join();
                }
                m_fContinue = true;
                m_pThreadRead = new Thread(new ThreadStart(ReadThread));
                m_pThreadRead.Start();
            }
            else
            {
                if (m_pThreadRead != null && m_pThreadRead.IsAlive)
                {
                    m_fContinue = false;
                    m_pThreadRead.Abort();
                }
            }
            return true;
        }
        /// <summary>
        /// Closes the Device
        /// </summary>
        public void CloseDevice()
        {
            if (m_hPort != 0)
            {
                Thread.Sleep(200);
                if (m_pThreadRead != null)
                {
                    m_pThreadRead.Abort();
                    m_pThreadRead.Join(100);
                }
                ConnectClass.FT_Close(m_hPort);
                m_hPort = 0;

            }
        }
        #endregion
        #region Convienience
        public bool ListDevices(
                                    out DeviceInformation[] devInfo,
                                    out UInt32 nDevNum
                                )
        {
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            ftStatus = FT_CreateDeviceInfoList(out nDevNum);

            if ((ftStatus != FT_STATUS.FT_OK) || (nDevNum == 0))
            {
                devInfo = null;
                return false;
            }

            devInfo = new DeviceInformation[nDevNum];
            ftStatus = GetDeviceInfoList(devInfo, out nDevNum);
            if (ftStatus != FT_STATUS.FT_OK)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Write the String to the Device
        /// </summary>
        /// <param name="strBuf"></param>
        /// <returns></returns>
        public int Write(String strBuf)
        {
            return Write(helperfunc.StringToByteArray(strBuf));
        }
        /// <summary>
        /// Write the bytestream to the device
        /// </summary>
        /// <param name="cBuf"></param>
        /// <returns></returns>
        public int Write(byte[] cBuf)
        {
            UInt32 pdwWritten = 0;
            FT_STATUS ftStatus = FT_STATUS.FT_OTHER_ERROR;
            int iLength = cBuf.Length;

            unsafe
            {
                fixed (byte* txb = cBuf)
                {
                    ftStatus = FT_Write(m_hPort, txb, (UInt32)iLength, ref pdwWritten);
                }
            }

            if (ftStatus != FT_STATUS.FT_OK)
            {
                EventArgs e = new EventArgs();
                if (OnWriteError != null)
                {
                    OnWriteError(this, e, 1, "Failed To Write " + Convert.ToString(ftStatus));
                }
                return 0;
            }
            else
            {
                return 1;
            }
        }
        /// <summary>
        /// Once again reads with synchronous idea
        /// </summary>
        /// <param name="nCount"></param>
        /// <returns></returns>
        public byte[] read(int nCount)
        {
            byte[] cBuffer = new byte[1];
            UInt32 uiRead = 0, uiRxBytes = 0;
            FT_STATUS status = FT_STATUS.FT_OTHER_ERROR;
            if (m_hPort == 0)
            {
                return null;
            }
            status = FT_GetQueueStatus(m_hPort, ref uiRxBytes);
            if (status == FT_STATUS.FT_OK)
            {
                if (uiRxBytes > 0)
                {
                    if (nCount != -1)
                        cBuffer = new byte[nCount];
                    else
                        cBuffer = new byte[uiRxBytes];

                    unsafe
                    {
                        fixed (byte* p = cBuffer)
                        {
                            if (nCount != -1)
                                status = FT_Read(m_hPort, p, (UInt32)nCount, ref uiRead);
                            else
                                status = FT_Read(m_hPort, p, uiRxBytes, ref uiRead);
                        }
                    }
                    if ((status == FT_STATUS.FT_OK) && (uiRead > 0))
                    {
                        // only the bytes read, when fewer came than were asked for
                        Array.Resize(ref cBuffer, (int)uiRead);
                        return cBuffer;
                    }
                }
            }
            return null;

        }
        #endregion
    }
}
