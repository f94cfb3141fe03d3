/*
 * Shares open serial ports among robots. Each opened port appears once in _ComPorts, together with
 * a list of per-robot handlers keyed by a two-character robot ID. Open reuses a port with the same
 * name, or opens a new one and attaches Tribot (type 0) or Humanoid (type 1) receive framing.
 * Close detaches a robot and closes the port once no robot remains. The receive handlers run on
 * serial event threads, cut incoming data into frames and call the handler registered for each
 * frame's ID. Send writes to a port looked up by name, and DetectUnplug closes a port that no
 * longer appears as a USB serial device.
 */
using System;
using System.IO.Ports;
using System.Management;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.ComponentModel;
using CS.Model;
using CS.Base.Doc;
 
namespace CS.Base.ZigbeeCOM
{
    /// <summary>
    /// 串口连接参数
    /// </summary>
    [Serializable]
    public struct ComPara
    {
        /// <summary>
        /// In a new struct every field is zero, false or null. OpenCom copies each field onto the
        /// SerialPort before opening it, so every value, buffer sizes included, must be one that
        /// SerialPort accepts.
        /// </summary>
        private Parity _Parity;
        /// <summary>
        /// 数据校验
        /// </summary>
        [Category("Basic"), Description("The scheme for pariting each receieved byte and making each transmitted byte.")]
        public Parity Parity
        {
            get
            {
                return _Parity;
            }
            set
            {
                _Parity = value;
            }
        }

        private int _DataBits;
        /// <summary>
        /// 数据比特流
        /// </summary>
        [Category("Basic"), Description("The number of data bits per transmitted/receieved byte.")]
        public int DataBits
        {
            get
            {
                return _DataBits;
            }
            set
            {
                _DataBits = value;
            }
        }
        
        private StopBits _StopBits;
        /// <summary>
        /// 终止比特流
        /// </summary>
        [Category("Basic"), Description("The number of stop bits per transmitted/receieved byte.")]
        public StopBits StopBits
        {
            get
            {
                return _StopBits;
            }
            set
            {
                _StopBits = value;
            }
        }

        private int _WriteTimeout;
        /// <summary>
        /// 串口写超时设置
        /// </summary>
        [Category("Advanced"), Description("The write time out in milliseconds.")]
        public int WriteTimeout
        {
            get
            {
                return _WriteTimeout;
            }
            set
            {
                _WriteTimeout = value;
            }
        }

        private int _ReadTimeout;
        /// <summary>
        /// 串口读超时设置
        /// </summary>
        [Category("Advanced"), Description("The read time out in milliseconds.")]
        public int ReadTimeout
        {
            get
            {
                return _ReadTimeout;
            }
            set
            {
                _ReadTimeout = value;
            }
        }



        /// <summary>
        /// This is the key FindComPort matches. Open, Close and both Send overloads find their port
        /// by it alone, so the other fields matter only when Open actually opens a new port.
        /// </summary>
        private string _PortName;
        /// <summary>
        /// 串口号
        /// </summary>
        [Description("The name of communication port to open."), ReadOnly(true)]
        public string PortName
        {
            get
            {
                return _PortName;
            }
            set
            {
                _PortName = value;
            }
        }

        private int _BaudRate;
        /// <summary>
        /// 串口波特率
        /// </summary>
        [Category("Basic"), Description("The baud rate to use on this port.")]
        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;
            }
        }

        private int _WriteBufferSize;
        /// <summary>
        /// 写缓冲区的大小
        /// </summary>
        [Category("Advanced"), Description("The size of write buffer in bytes. This is maxium number of read bytes which can be buffered.")]
        public int WriteBufferSize
        {
            get
            {
                return _WriteBufferSize;
            }
            set
            {
                _WriteBufferSize = value;
            }
        }

        private int _ReadBufferSize;
        /// <summary>
        /// 读缓冲区的大小
        /// </summary>
        [Category("Advanced"), Description("The size of read buffer in bytes. This is maxium number of bytes which can be queued for read.")]
        public int ReadBufferSize
        {
            get
            {
                return _ReadBufferSize;
            }
            set
            {
                _ReadBufferSize = value;
            }
        }
        
        private bool _DtrEnable;
        /// <summary>
        /// 设置Data Terminal Ready (DTR) 信号，以便在通信过程中进行启用 
        /// </summary>
        [Category("Advanced"), Description("Whether to enable the Data Terminal Ready (RTS) line during communication.")]
        public bool DtrEnable
        {
            get
            {
                return _DtrEnable;
            }
            set
            {
                _DtrEnable = value;
            } 
        }

        private bool _RtsEnable;
        /// <summary>
        /// 设置串口的Request To Send(RTS) 信号，以便在通信过程中进行启用 
        /// </summary>
        [Category("Advanced"), Description("Whether to enable the Request to Send (RTS) line during communication.")]
        public bool RtsEnable
        {
            get
            {
                return _RtsEnable;
            }
            set
            {
                _RtsEnable = value;
            }
        }
    }

    public static class ZigBeeCom
    {
        #region Public Methods

        /// <summary>
        /// Returns true once RobotID's handler is registered on the port named in port_para. A port
        /// already open under that name is reused with its existing settings and framing, whatever
        /// the other fields or Protocal_Type now say. Only the handler matching Protocal_Type is
        /// stored, and the framing routine attached when the port was first opened decides which
        /// handler kind gets called.
        /// </summary>
        public static bool Open(ComPara port_para, string RobotID, ParsePacket packet_paser, ParsePacket_Humanoid Packet_paser_Hm,int Protocal_Type)
        { 
            try
            {
                ComPort port = FindComPort(port_para.PortName); 
                if(port == null)
                  port = OpenCom(port_para,RobotID,packet_paser,Protocal_Type);
                if(port == null)
                   return false;
                //如果已经有ROBOid，就不用上传了
                foreach (RobotPacketPaser parser in port.RobotParser)
                {
                    if (parser.robID.Equals(RobotID))
                    { 
                        if (CSF.iLanguage == 1)
                            MessageBox.Show("串口为： " + port_para.PortName + " 编号为 ：" + RobotID + "的设备已经存在!");
                        else
                            MessageBox.Show("COM Port： " + port_para.PortName + " Robot ID：" + RobotID + " is already existing!");

                        return false;
                    } 
                }
                //不存在再添加解析函数
                RobotPacketPaser robotpaser = new RobotPacketPaser();
                robotpaser.robID = RobotID;
                // For any type other than 0 or 1, an entry is added with neither handler set, so
                // frames for that ID are dropped.
                if (Protocal_Type == 0)
                    robotpaser.Paser = packet_paser;
                else if (Protocal_Type == 1)
                    robotpaser.Paser_Hm = Packet_paser_Hm;
                lock (port.RobotParser) port.RobotParser.Add(robotpaser);
            }
            catch (Exception ex)
            {
                // Any exception raised during lookup or registration is shown in a message box and
                // reported as false.
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        private static ComPort FindComPort(string ComName)
        {
            if (ComName == null) return null;
            // The receive handlers search the port and handler lists on the serial event thread
            // while Open, Close and DetectUnplug change them, so both sides hold the list's lock.
            lock (_ComPorts)
            {
                foreach (var port in _ComPorts)
                {
                    // Compares against the SerialPort's own name with ordinal, case-sensitive
                    // equality, and the first match is returned.
                    if (ComName.Equals(port.Port.PortName))
                        return port;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Tribot handler for roboID, or null when the ID is not exactly two
        /// characters, the port has no entries, or no entry matches. If several entries match, the
        /// first one wins.
        /// </summary>
        private static ParsePacket FindParser(ComPort port, string roboID)
        {
            if (roboID == null || roboID.Length != 2)
                return null;
            else
                if (port == null || port.RobotParser.Count < 1)
                    return null;
                else
                {
                    lock (port.RobotParser)
                    {
                        foreach (RobotPacketPaser parser in port.RobotParser)
                        {
                            if (parser.robID == roboID)
                                return parser.Paser;
                        }
                    }
                    return null;
                }
        }

        /// <summary>
        /// Same lookup as FindParser, but it returns the Humanoid handler. That handler is null for
        /// entries registered as type 0.
        /// </summary>
        private static ParsePacket_Humanoid FindParser_Humanoid(ComPort port, string roboID)
        {
            if (roboID == null || roboID.Length != 2)
                return null;
            else
                if (port == null || port.RobotParser.Count < 1)
                    return null;
                else
                {
                    lock (port.RobotParser)
                    {
                        foreach (RobotPacketPaser parser in port.RobotParser)
                        {
                            if (parser.robID == roboID)
                                return parser.Paser_Hm;
                        }
                    }
                    return null;
                }
        }

        /// <summary>
        /// 打开串口
        /// </summary>
        /// <param name="compara">串口连接参数</param>
        /// <param name="RobotID">机器人编号</param>
        /// <param name="packet_paser">解析串口发送过来的数值</param>
        /// <param name="Protocal_Type">协议类型</param>
        /// <returns>成功则返回串口，失败则返回null</returns>
        private static ComPort OpenCom
       (
            ComPara compara, string RobotID, ParsePacket packet_paser, int Protocal_Type
       )
        {
            // 初始化SerialPort对象
            System.IO.Ports.SerialPort sp = new System.IO.Ports.SerialPort();
             
            // Every setting is copied before Open is called. RobotID and packet_paser are not used
            // here, because Open registers the handler after this returns.
            sp.Parity = compara.Parity;
            sp.DataBits = compara.DataBits;
            sp.StopBits = compara.StopBits;
            sp.WriteTimeout = compara.WriteTimeout;
            sp.ReadTimeout = compara.ReadTimeout;
            sp.PortName = compara.PortName;
            sp.BaudRate = compara.BaudRate;
            sp.DtrEnable = compara.DtrEnable;
            sp.WriteBufferSize = compara.WriteBufferSize;
            sp.ReadBufferSize = compara.ReadBufferSize;
            sp.RtsEnable = compara.RtsEnable;

            try
            {
                // The port is added to _ComPorts before DataReceived is hooked, so FindComPort can
                // already find it when the first event runs. If sp.Open throws, nothing is added.
                sp.Open();
                ComPort comport = new ComPort();
                comport.PortName = sp.PortName;
                comport.Port = sp;
                lock (_ComPorts) _ComPorts.Add(comport);
                // Type 0 attaches the character-based Tribot framing and type 1 the byte-based
                // Humanoid framing. Any other type leaves the port open but without a receive
                // handler.
                if (Protocal_Type == 0)
                    sp.DataReceived += new SerialDataReceivedEventHandler(_serial_port_DataReceived_Tribot);
                else if (Protocal_Type == 1)
                    sp.DataReceived += new SerialDataReceivedEventHandler(_serial_port_DataReceived_Humanoid);
                return comport;
            }
                
            catch
            {
                // Any failure to open, such as a missing port or one already in use, is shown to
                // the user and becomes a null return, which Open turns into false.
                if(CSF.iLanguage==1)
                   MessageBox.Show("连接错误!\r\n\r\n请拔出电脑端的USB接口后再次插入!");
                else
                   MessageBox.Show("Connecting Error!\r\n\r\nPlease unplug USB(PC side) and plug in again!");
            }
            return null;
        }
        #endregion

        #region private variables

        /// <summary>
        /// 串口数据接收
        /// </summary>
        private static List<ComPort> _ComPorts = new List<ComPort>();
        private static List<string> dataRec = new List<string>();
        // 数据包最大长度
        private static int MSG_MAX_DATA = 255;

        /// <summary>
        /// 串口对应的communication channel, used to send data back to robot thread
        /// </summary>
        private class RobotPacketPaser
        {
            /// <summary>
            /// Must be exactly two characters for frames to reach this entry, because both
            /// FindParser methods reject IDs of any other length.
            /// </summary>
            public string robID;
            /// <summary>
            /// Open sets only one of these two handlers, chosen by the protocol type.
            /// </summary>
            public ParsePacket Paser;
            public ParsePacket_Humanoid Paser_Hm;
        }
        private class ComPort
        {
            /// <summary>
            /// Copied from the SerialPort at opening. DetectUnplug compares it with device names,
            /// while FindComPort compares Port.PortName instead.
            /// </summary>
            public string PortName;
            /// <summary>
            /// OpenCom replaces this with the SerialPort it has opened.
            /// </summary>
            public SerialPort Port = new SerialPort();
            /// <summary>
            /// Shared with the receive thread. Additions, removals and parser lookups all lock on
            /// this list object.
            /// </summary>
            public List<RobotPacketPaser> RobotParser = new List<RobotPacketPaser>();
            // The receive state is kept per port, so ports receiving at the same time keep their
            // data apart.
            public string sp_data = "";
            // 是否进行转义处理标志
            public Boolean bCharConveter = false;
            // 串口消息处理状态
            public EnumMsgProcessState ProcessState = EnumMsgProcessState.msgProcessBegin;
            // 用于存放机器人数据包
            public byte[] Hm_Data = new byte[256];
            // 数据包处理索引
            public int Hummanod_Packet_index = 0;
        }
        #endregion

        #region Public Define
        /// <summary>
        /// 机器人每通讯一次，串口解析一次
        /// </summary>
        /// <param name="data">每次读串口数据的大小和内容</param>
        public delegate void ParsePacket(char[] data);

        /// <summary>
        /// 机器人每通讯一次，串口解析一次
        /// </summary>
        /// <param name="data">每次读串口数据的大小和内容</param>
        public delegate void ParsePacket_Humanoid(byte[] data);
        #endregion 

        /// <summary>
        /// Returns 1 after removing RobotID's handler and, if it was the last one, closing the
        /// port. Returns -1 if no open port has that name and -2 if the port has no handler for
        /// RobotID. Returns -3 if closing the port throws, and the port then stays in _ComPorts.
        /// Only PortName is read from port_para.
        /// </summary>
        public static int Close(ComPara port_para, string RobotID)
        {
            ComPort port = FindComPort(port_para.PortName);  
            if (port == null) return -1;

            RobotPacketPaser p = null;
            // If the ID is found more than once, the last matching entry is the one removed.
            foreach (RobotPacketPaser RobotPaser in port.RobotParser)
            {
                if (RobotPaser.robID == RobotID)
                { 
                    p = RobotPaser; 
                }
            }

            if(p==null) return -2;
            lock (port.RobotParser) port.RobotParser.Remove(p);

            if (port.RobotParser.Count == 0)
            {
                try
                {
                    port.Port.Close();
                    lock (_ComPorts) _ComPorts.Remove(port);
                    // After a close, this pumps pending window messages and then blocks the
                    // calling thread for 200 ms before returning.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(200);
                }
                catch
                {
                    return -3;
                }
            }
            return 1;
        }

        /// <summary>
        /// Tribot 串口协议的发送 
        /// </summary>
        /// <param name="port_para"></param>
        /// <param name="data"></param>
        public static void Send(ComPara port_para, char[] data)
        {
            // Returns without writing when the named port is unknown or not open. Write
            // exceptions, including timeouts after WriteTimeout, are caught and ignored, so the
            // caller receives no result.
            ComPort port = FindComPort(port_para.PortName);
            if (port == null) return;
            if (port.Port == null) return;
            if (!port.Port.IsOpen) return;
            try
            {
                // Bytes still waiting from an earlier send are discarded first, so an unfinished
                // earlier frame is cut short and the new data goes out next. The characters are
                // encoded with the SerialPort's Encoding.
                if (port.Port.BytesToWrite > 0)
                {
                    port.Port.DiscardOutBuffer();
                }
                port.Port.Write(data, 0, data.Length);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// 发送字节数据
        /// </summary>
        /// <param name="port_para">串口参数</param>
        /// <param name="data">要发送的数组</param>
        /// <param name="len">要发送的长度</param>
        public static void Send(ComPara port_para, byte[] data, int len)
        {
            // Writes the first len bytes and, unlike the char overload, keeps any pending output.
            // If len is greater than data.Length, the write throws inside the try and the
            // exception is ignored.
            ComPort port = FindComPort(port_para.PortName);
            if (port == null) return;
            if (port.Port == null) return;
            if (!port.Port.IsOpen) return;
            try
            {
                port.Port.Write(data, 0, len);
            }
            catch
            { 
            }
        }

        //Tribot robot data receive
        private static void _serial_port_DataReceived_Tribot(object sender, SerialDataReceivedEventArgs e)
        {
            // Tribot frames look like <!ID body!> with a two-character ID. Text accumulates in
            // the port's sp_data across events, so a frame split over several reads is completed
            // later. Each frame found is passed to the handler registered for its ID, without the
            // markers or the ID.
            if (sender == null) return;
            SerialPort port = (SerialPort)sender; 

            // With fewer than 8 bytes buffered, the method returns and leaves them in the
            // SerialPort for a later event to read.
            if (port.BytesToRead < 8) return;
            ComPort cp = FindComPort(port.PortName);
            if (cp == null) return;

            // ReadExisting decodes with the port's Encoding, so the framing below works on
            // characters, not bytes.
            string buf = port.ReadExisting();
             
            string o_buf = "";
            // Holds the ID from the most recent header. Before any header is seen it stays "!!".
            string RID = "!!";
            cp.sp_data += buf;
            // Number of leading sp_data characters that are finished with and get removed after
            // the loop. It moves to the '<' of each header and to the '>' of each trailer.
            int retract = 0;

            // Example: with sp_data "<!A1xyz!>" the header at Index 1 sets RID to A1, and the
            // trailer at Index 7 passes "xyz" to A1's handler. The loop then removes 8 characters
            // and keeps ">", which the next header check skips over.
            for (int Index = 1; Index < cp.sp_data.Length - 1; Index++)
            {
                if (cp.sp_data[Index] == '!' && cp.sp_data[Index + 1] == '>')
                {
                    // 找到数据包尾
                    retract = Index + 1; 

                    if (o_buf.Length < 1)
                    {
                        o_buf = "";
                        continue;
                    }
                    ParsePacket packet_parser = FindParser(cp, RID);
                    if (packet_parser == null) { o_buf = ""; continue; }
                    packet_parser(o_buf.ToCharArray());
                }
                o_buf += cp.sp_data[Index].ToString(); 
               
                if (cp.sp_data[Index - 1] == '<' && cp.sp_data[Index] == '!')
                {
                    // 找到数据包头
                    retract = Index - 1;
                    // With fewer than 7 characters after the '!', the frame may still be arriving.
                    // sp_data keeps it from its '<' until a later event, and drops the frames
                    // before it, which are dispatched already.
                    if (cp.sp_data.Length - Index < 7) { cp.sp_data = cp.sp_data.Remove(0, retract); return; }
                    // A marker character in either ID position means this "<!" is not a header,
                    // and the loop moves on with RID unchanged.
                    if (cp.sp_data[Index + 1] == '<' || cp.sp_data[Index + 1] == '>' || cp.sp_data[Index + 1] == '!') continue;
                    if (cp.sp_data[Index + 2] == '<' || cp.sp_data[Index + 2] == '>' || cp.sp_data[Index + 2] == '!') continue;
                    RID = cp.sp_data[Index + 1].ToString() + cp.sp_data[Index + 2].ToString();
                    // Skips the two ID characters so that they are not added to the body.
                    Index += 2;
                    o_buf = "";
                }
            }
            if(retract>0)
            cp.sp_data = cp.sp_data.Remove(0, retract);
            // Text that is still undispatched is dropped once it grows past 4096 characters, which
            // limits the buffer when no frame completes.
            if (cp.sp_data.Length > 4096)
               cp.sp_data = "";
        }


        #region Humanoid robot serial port data receive
        // receive Process packet for Humanoid robot,once receive the wholer packet, sent to robot thread for process
        private static void ProcessPakcet(ComPort cp, int len)
        {
            // Hm_Data[0..len-1] holds one frame without its '<' and '>': two ID bytes, len-3 body
            // bytes, then a checksum equal to the sum of all earlier bytes modulo 256 (2 << 7).
            // For example, ID bytes 65 and 49 with body 10 and 20 sum to 144, so len is 5 and the
            // last byte must be 144.
            int checksum = 0;

            // The array has len bytes, but only the first len-3 are filled, so the handler also
            // receives three trailing zero bytes.
            byte[] data = new byte[len];
            string RobotID = ((char)cp.Hm_Data[0]).ToString() + ((char)cp.Hm_Data[1]).ToString();
            checksum += cp.Hm_Data[0] + cp.Hm_Data[1];
            for (int i = 2; i < len - 1; i++)
            {
                // The receive handler has already dropped each escape byte, so every byte here is
                // data.
                data[i - 2] = cp.Hm_Data[i];
                checksum += cp.Hm_Data[i];
            }
            // A frame whose checksum does not match is dropped without any notice.
            if (checksum % (2 << 7) != cp.Hm_Data[len - 1])
            {
                return;
            }

            ParsePacket_Humanoid packet_parser = FindParser_Humanoid(cp, RobotID);
            if (packet_parser == null) return;
 
            packet_parser(data);
        }

        private static void _serial_port_DataReceived_Humanoid(object sender, SerialDataReceivedEventArgs e)
        {
            // Byte-level framing for Humanoid packets: '<' starts a frame, '>' ends it, and 0x5c
            // makes the following byte literal so it cannot start or end one. ProcessState,
            // Hm_Data and the index are kept per port, so a frame split across events continues
            // where it stopped.
            if (sender == null) return;
            SerialPort port = (SerialPort)sender;
            ComPort cp = FindComPort(port.PortName);
            if (cp == null) return;
            // Only the bytes counted on entry are read, and bytes that arrive later are handled by
            // the next event.
            int count = port.BytesToRead;
            for (int i = 0; i < count; i++)
            {
                byte bData = (byte)port.ReadByte();
                // An escape byte is consumed and flags only the byte after it, because the flag is
                // reset at the end of each pass. A doubled 0x5c therefore stores one 0x5c as data.
                if (cp.bCharConveter == false && bData == 0x5c) {cp.bCharConveter = true; continue;} 
                switch (cp.ProcessState)
                {
                    case EnumMsgProcessState.msgProcessBegin:
                        // Bytes outside a frame are ignored until an unescaped '<' arrives.
                        if (bData == '<' && cp.bCharConveter ==false)
                        {
                            cp.ProcessState = EnumMsgProcessState.msgHeaderFound;
                            cp.Hummanod_Packet_index = 0;
                        }
                        break;
                    case EnumMsgProcessState.msgHeaderFound:
                        // A frame that reaches 255 stored bytes without an end is abandoned,
                        // together with the byte that triggered the check, and the state goes back
                        // to waiting for '<'.
                        if (cp.Hummanod_Packet_index >= MSG_MAX_DATA)
                        {
                            cp.ProcessState = EnumMsgProcessState.msgProcessBegin;
                            cp.Hummanod_Packet_index = 0;
                            break;
                        }

                        if (bData == '>' && cp.bCharConveter == false)
                        {
                            cp.ProcessState = EnumMsgProcessState.msgProcessBegin;
                            // Frames with fewer than 5 stored bytes are dropped. For example, two
                            // ID bytes, one body byte and a checksum make 4.
                            if (cp.Hummanod_Packet_index < 5)
                            {
                                cp.Hummanod_Packet_index = 0;
                                break;
                            }
                            ProcessPakcet(cp, cp.Hummanod_Packet_index);
                        }
                        // This also runs after a processed frame: the '>' is stored at
                        // Hm_Data[len] and the index advances, and the next '<' resets the index
                        // to 0.
                        cp.Hm_Data[cp.Hummanod_Packet_index] = bData;
                        cp.Hummanod_Packet_index++;
                        break;
                    default:
                        // Any other state goes back to waiting for a header.
                        cp.ProcessState = EnumMsgProcessState.msgProcessBegin;
                        break;
                }
                cp.bCharConveter = false;
            }
        }

        #endregion

        /// <summary>
        /// 检测更新拔出的USB 口
        /// </summary>
        /// <returns></returns>
        public static int DetectUnplug()
        {
            // Returns 0 when every open port still appears among GetUSBComPort's names. Returns -1
            // after closing the first port that does not, so at most one port is closed per call.
            // Returns -2 if closing throws, and because the port is removed from _ComPorts before
            // the close, it is gone even then. Update_COMPortsInfo has to run first for a removal
            // to show up.
            ComPort match = null;
            foreach (ComPort Port in _ComPorts)
            { 
                string portName = Port.PortName;
                bool b = false;
                // The USB list is fetched again for every open port, and each fetch filters the
                // same snapshot.
                var ComPortList = COMPortInfo.GetUSBComPort();
                foreach (var USB in ComPortList)
                {
                    // Compares the open port's name with entry names such as COM5,
                    // case-sensitively.
                    if (portName.Equals(USB.Name))
                    { 
                        b = true; 
                    }
                }
                if (b) continue;
                match = Port;
                break;
            }
            if(match!= null)
            {
                try
                {
                    lock (_ComPorts) _ComPorts.Remove(match);
                    match.Port.Close(); 
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(200);
                    
                    // The message is shown only after the port has been closed and the 200 ms
                    // pause has passed.
                    if (CSF.iLanguage == 1)
                       MessageBox.Show(match.PortName + "已经拔出!");
                    else
                       MessageBox.Show(match.PortName + " is unplugged!");
                 }
                    catch
                {
                    return -2;
                }
                return -1;
            }
            return 0;
        }
    }
}
