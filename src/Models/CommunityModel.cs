/*
 * Reads text from a serial port on a background task and publishes each completed message, ended
 * by character 26, into the static state in Global. Start opens the port and runs a polling loop.
 * While data keeps arriving, each chunk goes into a queue. Once a poll comes back empty, the queue
 * is drained into Global.stringBuffer. Everything up to the last marker becomes
 * Global.OriginContentString under Global.LockObj, and the text after that marker stays buffered
 * for the next message. Close cancels the loop, wakes it from its timed wait, waits for it to end
 * and then closes the port.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FlowCheckMac_Net4.Models
{
    public class CommunityModel
    {
        /// <summary>
        /// The polling loop started by Start; it is null before the first Start and again after
        /// Close.
        /// </summary>
        private Task _taskRecv = null;
        private SerialPort _serialPort = null;
        /// <summary>
        /// Created by the parameterised constructor or by Start(portName, ...); Close cancels it,
        /// disposes it and sets it to null.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Only Close sets this event, so the WaitOne calls in the loop act as timed pauses of 100
        /// or 200 ms that Close can end early.
        /// </summary>
        private ManualResetEvent _waitEvent;
        private StringBuilder _recv;
        /// <summary>
        /// Holds chunks read while the line is busy; they reach Global.stringBuffer only after an
        /// empty read, so a message is assembled once the device goes quiet.
        /// </summary>
        private ConcurrentQueue<string> _recvQueue;

        /// <summary>
        /// Leaves the port settings and the token source for Start(portName, ...) to supply.
        /// </summary>
        public CommunityModel()
        {
            _serialPort = new SerialPort();
            _waitEvent = new ManualResetEvent(false);
            _recv = new StringBuilder();
            _recvQueue = new ConcurrentQueue<string>();
        }//无参构造

        /// <summary>
        /// 开启串口
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="parity"></param>
        /// <param name="dataBits"></param>
        /// <param name="stopBits"></param>
        /// <returns></returns>
        public bool Start(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            bool bRet = false;
            try
            {
                // Settings are applied before Open; an invalid value or a failed Open lands in the
                // catch, which returns false without starting the loop.
                _serialPort.PortName = portName;
                _serialPort.BaudRate = baudRate;
                _serialPort.Parity = parity;
                _serialPort.DataBits = dataBits;
                _serialPort.StopBits = stopBits;
                _serialPort.Open();
                
                // A new token source on each call lets this overload start again after Close has
                // disposed the previous one.
                _tokenSource = new CancellationTokenSource();
                _taskRecv = new Task(() =>
                {
                    while (!_tokenSource.IsCancellationRequested)
                    {
                        // ReadExisting returns only what is already buffered and does not block;
                        // it returns an empty string when nothing has arrived.
                        string data = _serialPort.ReadExisting();
                        if (!string.IsNullOrEmpty(data))
                        {
                            // Stays true from the first chunk until a marker is found and a
                            // message is published.
                            Global.IsBuffering = true;
                            _recvQueue.Enqueue(data);
                            _waitEvent.WaitOne(100);
                        }
                        else
                        {
                            string tempString;
                            // Only this loop dequeues, so TryDequeue succeeds whenever the queue
                            // reports it is not empty.
                            while (!_recvQueue.IsEmpty)
                            {
                                _recvQueue.TryDequeue(out tempString);
                                Global.stringBuffer.Append(tempString);
                            }
                            string recvString = Global.stringBuffer.ToString();
                            if (!string.IsNullOrEmpty(recvString))
                            {
                                // Example: the buffer holds "AB", a marker, then "C". LastIndexOf
                                // gives 2, so nextString is "C", "AB" is published and "C" stays
                                // buffered.
                                if (recvString.IndexOf((char)26) != -1)//接收到结束符
                                {
                                    Global.IsBuffering = false;
                                    // Text after the last marker is the start of the next
                                    // message; it stays in the buffer.
                                    string nextString = recvString.Substring(recvString.LastIndexOf((char)26) + 1);
                                    // The published string and its file are written inside
                                    // Global.LockObj, so code that takes the same lock sees them
                                    // together.
                                    lock (Global.LockObj)
                                    {
                                        // TrimEnd removes the marker characters at the end of
                                        // the published text; a marker in the middle of it stays
                                        // in the saved string.
                                        recvString = recvString.Substring(0, recvString.Length - nextString.Length).TrimEnd((char)26);
                                        Global.OriginContentString = recvString;
                                        // Each message is also saved to a .bin file in the
                                        // application base directory, named by the local time down
                                        // to milliseconds.
                                        File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".bin", recvString);
                                    }
                                    // After publishing, the buffer holds only what followed the
                                    // last marker, so the next message keeps its beginning.
                                    Global.stringBuffer.Clear().Append(nextString);
                                }
                            }
                            // Pause after a quiet poll; Close sets the event to end this pause at
                            // once.
                            _waitEvent.WaitOne(200);
                        }
                    }
                }, _tokenSource.Token);
                _taskRecv.Start();
            }
            catch (Exception e)
            {
                // The error is only written to the console, and the caller gets false.
                Console.WriteLine($"{e.TargetSite}|{e.Message}|{e.StackTrace}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates the token source at once, because the parameterless Start uses it and does not
        /// make its own.
        /// </summary>
        public CommunityModel(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
            _tokenSource = new CancellationTokenSource();
            _waitEvent = new ManualResetEvent(false);
            _recv = new StringBuilder();
            _recvQueue = new ConcurrentQueue<string>();
        }//有参构造

        //打开串口
        public bool Start()
        {
            // Uses the port settings and token source from the parameterised constructor. Unlike
            // the other overload, it leaves IsBuffering alone, keeps the trailing marker in the
            // published text and writes no file.
            try
            {
                _serialPort.Open();
                _taskRecv = new Task(() =>
                {
                    while (!_tokenSource.IsCancellationRequested)
                    {
                        string cSRecvPack = _serialPort.ReadExisting();
                        if (!string.IsNullOrEmpty(cSRecvPack))
                        {
                            _recvQueue.Enqueue(cSRecvPack);
                            _waitEvent.WaitOne(100);
                        }
                        else
                        {
                            string tempString;
                            while (!_recvQueue.IsEmpty)
                            {
                                _recvQueue.TryDequeue(out tempString);
                                Global.stringBuffer.Append(tempString);
                            }
                            string recvString = Global.stringBuffer.ToString();
                            // No empty check is needed here, because IndexOf on an empty buffer
                            // returns -1.
                            if (recvString.IndexOf((char)26) != -1)//接收到结束符
                            {
                                // Text after the last marker is the start of the next message;
                                // it stays in the buffer.
                                string nextString = recvString.Substring(recvString.LastIndexOf((char)26) + 1);
                                // No TrimEnd here, so the published text still ends with its
                                // marker.
                                recvString = recvString.Substring(0, recvString.Length - nextString.Length);
                                lock (Global.LockObj)
                                {
                                    if (!string.IsNullOrEmpty(recvString))
                                    {
                                        Global.OriginContentString = recvString;
                                    }
                                }
                                Global.stringBuffer.Clear().Append(nextString);
                            }
                            _waitEvent.WaitOne(200);
                        }
                    }
                }, _tokenSource.Token);
                _taskRecv.Start();
            }
            catch(Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Cancellation comes before the port is closed, so the loop has ended before the port goes
        /// away; on an instance that was never started, the null checks skip the task and the token
        /// source.
        /// </summary>
        public void Close()
        {
            if (_tokenSource != null)
                _tokenSource.Cancel();
            // Wakes the loop from its pause so it sees cancellation at once instead of after up to
            // 200 ms.
            _waitEvent.Set();
            if (_taskRecv != null)
            {
                // Blocks the caller until the loop observes cancellation, which takes at most one
                // pending wait. A loop that already ended on an error, such as the device being
                // unplugged, has nothing left to wait for; the port is still closed below.
                try
                {
                    _taskRecv.Wait();
                }
                catch (AggregateException)
                {
                }
                _taskRecv = null;
            }
            if (_serialPort.IsOpen)
                _serialPort.Close();
            if (_tokenSource != null)
            {
                // Setting the field to null makes a second Close skip Cancel and Dispose.
                _tokenSource.Dispose();
                _tokenSource = null;
            }
        }

        /// <summary>
        /// 获取串口列表
        /// </summary>
        /// <returns>串口列表</returns>
        public static string[] GetSerialPortNames()
        {
            // Static, so the list of port names can be filled before any instance is created.
            return SerialPort.GetPortNames();
        }
    }
}
