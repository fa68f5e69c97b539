/*
 * Runs the main window of a serial flow-meter reader: it keeps the COM port settings picked in
 * combo boxes, opens and closes the port through a CommunityModel, and once a second turns text
 * gathered in Global into FlowMeterModel rows. On load it creates the INIs folder, switches every
 * column flag off, starts a one-second DispatcherTimer and restores baud rate and data bits from
 * Set.ini. Each tick splits Global.OriginContentString into pieces and parses each piece, or a
 * pair of pieces, into a row of FlowMeters. It then switches on the Show and Enable flags of every
 * field the new row filled. The Show flags are mirrored to Global.GridColumnShow and saved to
 * FlowCheckMac.ini, and the Excel export writes only the columns whose Show flag is set.
 */
using FlowCheckMac_Net4.Models;
using FlowCheckMac_Net4.PublicUtilities;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FlowCheckMac_Net4
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Row height in points given to every row of the exported sheet, the header row included.
        /// </summary>
        const int cellheight = 30;

        /// <summary>
        /// Separator between pieces of received text: two line breaks in a row end one piece, so
        /// splitting on it gives one entry per piece.
        /// </summary>
        string splitStr = Environment.NewLine + Environment.NewLine;
        /// <summary>
        /// Separator between lines inside a piece; each piece is split on it to get the lines that
        /// the parser tests one by one.
        /// </summary>
        string splitStrSub = Environment.NewLine;

        private Window _window = null;

        /// <summary>
        /// 数据表格保存路径
        /// </summary>
        string _excelsPath = AppDomain.CurrentDomain.BaseDirectory + @"Excels\";
        /// <summary>
        /// Folder for both ini files: FlowCheckMac.ini holds the Show and Enable flags and Set.ini
        /// the COM settings. Window_Loaded creates it before any flag setter writes into it.
        /// </summary>
        string _inisPath = AppDomain.CurrentDomain.BaseDirectory + @"INIs\";

        /// <summary>
        /// COM口设置
        /// {COM口名称: COM口名称}
        /// </summary>
        public Dictionary<string, string> Names { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Com口校验值设置
        /// </summary>
        public Dictionary<string, Parity> Parities { get; set; } = new Dictionary<string, Parity>();
        /// <summary>
        /// Com口停止字节长度设置
        /// </summary>
        public Dictionary<string, StopBits> StopBits { get; set; } = new Dictionary<string, StopBits>();
        /// <summary>
        /// Com口波特率设置
        /// </summary>
        private int _baudrate = 9600;
        /// <summary>
        /// Com口数据长度设置
        /// </summary>
        private int _dataBits = 8;

        /// <summary>
        /// Parsed rows, one per piece or pair of pieces handled by the timer; the export reads them
        /// by index and Button_Clear empties the collection.
        /// </summary>
        public ObservableCollection<FlowMeterModel> FlowMeters { get; set; } = new ObservableCollection<FlowMeterModel>();

        /// <summary>
        /// Port name passed to _community.Start; it stays empty when no serial port was found while
        /// the port combo box loaded.
        /// </summary>
        string _comName = "";
        /// <summary>
        /// Stop bits passed to _community.Start; set by the stop bits combo box handlers, and None
        /// until they run.
        /// </summary>
        StopBits _sbs = System.IO.Ports.StopBits.None;
        /// <summary>
        /// Parity passed to _community.Start; set by the parity combo box handlers, and None until
        /// they run or when a saved name is not found.
        /// </summary>
        Parity _pt = System.IO.Ports.Parity.None;

        /// <summary>
        /// DispatcherTimer ticks run on the dispatcher thread, so the tick handler may change
        /// FlowMeters and the window's properties without marshalling.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Serial connection object; Button_Start opens it with the current settings and closes it
        /// again.
        /// </summary>
        FlowCheckMac_Net4.Models.CommunityModel _community = new Models.CommunityModel();

        #region 成员属性
        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _baudrate;
            }
            set
            {
                // SetProperty assigns and raises PropertyChanged even when the value is unchanged.
                this.SetProperty(ref _baudrate, value, nameof(BaudRate));
            }
        }
        /// <summary>
        /// 数据长度
        /// </summary>
        public int DataBits
        {
            get
            {
                return _dataBits;
            }
            set
            {
                // Same unconditional assign-and-notify as BaudRate; the value is saved to Set.ini
                // only after a successful open.
                this.SetProperty(ref _dataBits, value, nameof(DataBits));
            }
        }

        /// <summary>
        /// Set from the result of _community.Start, cleared when the port is closed and also
        /// whenever another port is picked in the combo box.
        /// </summary>
        bool _isOpen;
        /// <summary>
        /// COM口是否已连接
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
            set
            {
                this.SetProperty(ref _isOpen, value, nameof(IsOpen));
            }
        }

        /// <summary>
        /// Column flag for the time field. Its setter saves the value under [Show] in
        /// FlowCheckMac.ini and copies it to Global.GridColumnShow, which the export reads to
        /// choose columns.
        /// </summary>
        bool _showTime = false;
        public bool ShowTime
        {
            get
            {
                return _showTime;
            }
            set
            {
                // The delegate runs inside OnProperyChanged before PropertyChanged is raised, so
                // the ini file and Global.GridColumnShow already hold the new value when listeners
                // react.
                this.SetProperty(ref _showTime, value, nameof(ShowTime), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowTime", value.ToString());
                    Global.GridColumnShow.ShowTime = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the system state field; same save-and-mirror pattern as ShowTime, and
        /// the export gives this column the Langs[7] title.
        /// </summary>
        bool _showSystemState = false;
        public bool ShowSystemState
        {
            get
            {
                return _showSystemState;
            }
            set
            {
                this.SetProperty(ref _showSystemState, value, nameof(ShowSystemState), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowSystemState", value.ToString());
                    Global.GridColumnShow.ShowSystemState = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the CurrentWindow field, whose text is joined from several lines after a
        /// SYS line; the export puts it third, under Langs[8].
        /// </summary>
        bool _showCurrentWindow = false;
        public bool ShowCurrentWindow
        {
            get
            {
                return _showCurrentWindow;
            }
            set
            {
                this.SetProperty(ref _showCurrentWindow, value, nameof(ShowCurrentWindow), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowCurrentWindow", value.ToString());
                    Global.GridColumnShow.ShowCurrentWindow = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the instantaneous delivery field taken from Flow lines; exported under
        /// Langs[9].
        /// </summary>
        bool _showInstantaneousDelivery = false;
        public bool ShowInstantaneousDelivery
        {
            get
            {
                return _showInstantaneousDelivery;
            }
            set
            {
                this.SetProperty(ref _showInstantaneousDelivery, value, nameof(ShowInstantaneousDelivery), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowInstantaneousDelivery", value.ToString());
                    Global.GridColumnShow.ShowInstantaneousDelivery = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the instantaneous velocity field taken from Vel lines; exported under
        /// Langs[10].
        /// </summary>
        bool _showInstantaneousVelocity = false;
        public bool ShowInstantaneousVelocity
        {
            get
            {
                return _showInstantaneousVelocity;
            }
            set
            {
                this.SetProperty(ref _showInstantaneousVelocity, value, nameof(ShowInstantaneousVelocity), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowInstantaneousVelocity", value.ToString());
                    Global.GridColumnShow.ShowInstantaneousVelocity = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the net cumulant field taken from NET lines; exported under Langs[11].
        /// </summary>
        bool _showNetCumulant = false;
        public bool ShowNetCumulant
        {
            get
            {
                return _showNetCumulant;
            }
            set
            {
                this.SetProperty(ref _showNetCumulant, value, nameof(ShowNetCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowNetCumulant", value.ToString());
                    Global.GridColumnShow.ShowNetCumulant = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the positive cumulant field taken from POS lines; exported under
        /// Langs[12].
        /// </summary>
        bool _showPositiveCumulant = false;
        public bool ShowPositiveCumulant
        {
            get
            {
                return _showPositiveCumulant;
            }
            set
            {
                this.SetProperty(ref _showPositiveCumulant, value, nameof(ShowPositiveCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowPositiveCumulant", value.ToString());
                    Global.GridColumnShow.ShowPositiveCumulant = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the negative cumulant field taken from NEG lines; exported under
        /// Langs[13].
        /// </summary>
        bool _showNegativeCumulant = false;
        public bool ShowNegativeCumulant
        {
            get
            {
                return _showNegativeCumulant;
            }
            set
            {
                this.SetProperty(ref _showNegativeCumulant, value, nameof(ShowNegativeCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowNegativeCumulant", value.ToString());
                    Global.GridColumnShow.ShowNegativeCumulant = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the signal quality field taken from UP or DN lines; exported under
        /// Langs[14].
        /// </summary>
        bool _showSignalQuality = false;
        public bool ShowSignalQuality
        {
            get
            {
                return _showSignalQuality;
            }
            set
            {
                this.SetProperty(ref _showSignalQuality, value, nameof(ShowSignalQuality), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowSignalQuality", value.ToString());
                    Global.GridColumnShow.ShowSignalQuality = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the work clock field taken from TIM lines; exported under Langs[15].
        /// </summary>
        bool _showWorkClock = false;
        public bool ShowWorkClock
        {
            get
            {
                return _showWorkClock;
            }
            set
            {
                this.SetProperty(ref _showWorkClock, value, nameof(ShowWorkClock), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowWorkClock", value.ToString());
                    Global.GridColumnShow.ShowWorkClock = value;
                });
            }
        }
        /// <summary>
        /// Column flag for the today cumulant field taken from TODAY lines; exported under
        /// Langs[16], the last column.
        /// </summary>
        bool _showTodayCumulant = false;
        public bool ShowTodayCumulant
        {
            get
            {
                return _showTodayCumulant;
            }
            set
            {
                this.SetProperty(ref _showTodayCumulant, value, nameof(ShowTodayCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Show", "ShowTodayCumulant", value.ToString());
                    Global.GridColumnShow.ShowTodayCumulant = value;
                });
            }
        }

        /// <summary>
        /// Enable flags are only saved to the [Enable] section of FlowCheckMac.ini; unlike the Show
        /// flags they are not copied to Global.GridColumnShow, and the export ignores them.
        /// </summary>
        bool _enableTime = false;
        public bool EnableTime
        {
            get
            {
                return _enableTime;
            }
            set
            {
                // The parser sets each Enable flag in the same chained assignment as its Show
                // flag, so after a row arrives both carry the same value.
                this.SetProperty(ref _enableTime, value, nameof(EnableTime), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableTime", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the system state field; written to the ini file on every assignment, as
        /// with EnableTime.
        /// </summary>
        bool _enableSystemState = false;
        public bool EnableSystemState
        {
            get
            {
                return _enableSystemState;
            }
            set
            {
                this.SetProperty(ref _enableSystemState, value, nameof(EnableSystemState), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableSystemState", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the CurrentWindow field; set from the same test as ShowCurrentWindow.
        /// </summary>
        bool _enableCurrentWindow = false;
        public bool EnableCurrentWindow
        {
            get
            {
                return _enableCurrentWindow;
            }
            set
            {
                this.SetProperty(ref _enableCurrentWindow, value, nameof(EnableCurrentWindow), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableCurrentWindow", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the instantaneous delivery field.
        /// </summary>
        bool _enableInstantaneousDelivery = false;
        public bool EnableInstantaneousDelivery
        {
            get
            {
                return _enableInstantaneousDelivery;
            }
            set
            {
                this.SetProperty(ref _enableInstantaneousDelivery, value, nameof(EnableInstantaneousDelivery), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableInstantaneousDelivery", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the instantaneous velocity field.
        /// </summary>
        bool _enableInstantaneousVelocity = false;
        public bool EnableInstantaneousVelocity
        {
            get
            {
                return _enableInstantaneousVelocity;
            }
            set
            {
                this.SetProperty(ref _enableInstantaneousVelocity, value, nameof(EnableInstantaneousVelocity), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableInstantaneousVelocity", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the net cumulant field.
        /// </summary>
        bool _enableNetCumulant = false;
        public bool EnableNetCumulant
        {
            get
            {
                return _enableNetCumulant;
            }
            set
            {
                this.SetProperty(ref _enableNetCumulant, value, nameof(EnableNetCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableNetCumulant", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the positive cumulant field.
        /// </summary>
        bool _enablePositiveCumulant = false;
        public bool EnablePositiveCumulant
        {
            get
            {
                return _enablePositiveCumulant;
            }
            set
            {
                this.SetProperty(ref _enablePositiveCumulant, value, nameof(EnablePositiveCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnablePositiveCumulant", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the negative cumulant field.
        /// </summary>
        bool _enableNegativeCumulant = false;
        public bool EnableNegativeCumulant
        {
            get
            {
                return _enableNegativeCumulant;
            }
            set
            {
                this.SetProperty(ref _enableNegativeCumulant, value, nameof(EnableNegativeCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableNegativeCumulant", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the signal quality field.
        /// </summary>
        bool _enableSignalQuality = false;
        public bool EnableSignalQuality
        {
            get
            {
                return _enableSignalQuality;
            }
            set
            {
                this.SetProperty(ref _enableSignalQuality, value, nameof(EnableSignalQuality), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableSignalQuality", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the work clock field.
        /// </summary>
        bool _enableWorkClock = false;
        public bool EnableWorkClock
        {
            get
            {
                return _enableWorkClock;
            }
            set
            {
                this.SetProperty(ref _enableWorkClock, value, nameof(EnableWorkClock), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableWorkClock", value.ToString());
                });
            }
        }
        /// <summary>
        /// Enable flag for the today cumulant field.
        /// </summary>
        bool _enableTodayCumulant = false;
        public bool EnableTodayCumulant
        {
            get
            {
                return _enableTodayCumulant;
            }
            set
            {
                this.SetProperty(ref _enableTodayCumulant, value, nameof(EnableTodayCumulant), delegate
                {
                    INIOperator.WriteIniValue(_inisPath + "FlowCheckMac.ini", "Enable", "EnableTodayCumulant", value.ToString());
                });
            }
        }

        /// <summary>
        /// Height of the buffering status area: each timer tick sets it to 40 while
        /// Global.IsBuffering is true and to 0 otherwise, so it can lag the real state by up to one
        /// second.
        /// </summary>
        int _stateHeight = 0;
        public int StateHeight
        {
            get
            {
                return _stateHeight;
            }
            set
            {
                this.SetProperty(ref _stateHeight, value, nameof(StateHeight));
            }
        }
        #endregion

        #region 构造函数
        public MainWindow()
        {
            // Builds the controls declared in XAML; the ini folder, flags, timer and saved
            // settings are set up later in Window_Loaded.
            InitializeComponent();
        }
        #endregion

        #region 通用方法
        /// <summary>
        /// Raised by OnProperyChanged after every SetProperty call, whether or not the value
        /// changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs the optional action first and only then raises PropertyChanged for the named
        /// property; a null action just skips the first step.
        /// </summary>
        public void OnProperyChanged(string propertyName, Action action)
        {
            if (action == null)
            { }
            else
                action();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value with no equality check, so every assignment, even of the same value,
        /// runs the action (an ini write for the flag properties) and raises PropertyChanged.
        /// </summary>
        public void SetProperty<T>(ref T storage, T value, string propertyName, Action action = null)
        {
            storage = value;
            OnProperyChanged(propertyName, action);
        }
        #endregion

        #region 加载事件
        /// <summary>
        /// Prepares the window in a fixed order: ini folder, every flag off, timer started, then
        /// saved baud rate and data bits read back.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The folder must exist before the flag setters below write FlowCheckMac.ini into it.
            if (!Directory.Exists(_inisPath))
            {
                Directory.CreateDirectory(_inisPath);
            }

            // Every flag starts false on each load, and each setter writes false back to
            // FlowCheckMac.ini and Global.GridColumnShow. This class never reads those keys back,
            // so columns appear only once parsed rows fill them.
            EnableTime=false;
            ShowTime = false;
            EnableSystemState = false;
            ShowSystemState = false;
            EnableInstantaneousDelivery = false;
            ShowInstantaneousDelivery = false;
            EnableInstantaneousVelocity = false;
            ShowInstantaneousVelocity = false;
            EnableNetCumulant = false;
            ShowNetCumulant = false;
            EnablePositiveCumulant = false;
            ShowPositiveCumulant = false;
            EnableNegativeCumulant = false;
            ShowNegativeCumulant = false;
            EnableSignalQuality = false;
            ShowSignalQuality = false;
            EnableWorkClock = false;
            ShowWorkClock = false;
            EnableTodayCumulant = false;
            ShowTodayCumulant = false;
            EnableCurrentWindow = false;
            ShowCurrentWindow = false;

            // One-second tick; each tick updates StateHeight and, when Global.IsRefresh is true,
            // parses the received text into rows.
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Tick += (s, ev) =>
            {
                if (Global.IsBuffering)
                    StateHeight = 40;
                else
                    StateHeight = 0;

                if (Global.IsRefresh)
                {
                    // Split on the blank-line separator. With Environment.NewLine being "\r\n" on
                    // Windows, "A1\r\nA2\r\n\r\nB1" gives two pieces, "A1\r\nA2" and "B1".
                    string[] strRs = Global.OriginContentString.Split(new string[] { splitStr }, StringSplitOptions.None);
                    // FillTableContent holds only this tick's pieces, while OriginContent is not
                    // cleared here and keeps every piece received until Button_Clear empties it.
                    Global.FillTableContent.Clear();
                    foreach (var item in strRs)
                    {
                        Global.OriginContent.Add(item);
                        Global.FillTableContent.Add(item);
                        Console.WriteLine(item);
                    }

                    // Counts OriginContent, not FillTableContent, so pieces from earlier ticks
                    // count too. Below two, this tick's pieces are dropped and Global.IsRefresh
                    // stays true, so the next tick splits Global.OriginContentString and appends
                    // its pieces again.
                    if (Global.OriginContent.Count < 2)//一个表格单元格内数据需要两个字符串
                    {
                        Global.FillTableContent.Clear();
                    }
                    else
                    {
                        // The bound Count - 1 keeps i + 1 a valid index for the paired path, so
                        // the last piece is only ever read as the partner of the one before it.
                        // With three pieces, i takes only 0 and 1.
                        for (int i = 0; i < Global.FillTableContent.Count - 1;)
                        {
                            // Any exception while handling a piece, such as Substring on a line
                            // that is too short or Dequeue on an empty queue, lands in the catch
                            // below, which moves on by one piece.
                            try
                            {
                                // An empty piece is skipped alone, so the block next to it is
                                // still parsed.
                                if (string.IsNullOrEmpty(Global.FillTableContent[i]))
                                {
                                    i++;
                                    continue;
                                }
                                // Lines of the current piece; the first line decides whether the
                                // piece is skipped, read alone or read together with the next
                                // piece.
                                string[] aRs = Global.FillTableContent[i].Split(new string[] { splitStrSub }, StringSplitOptions.None);
                                // A piece that starts with a line break has an empty first line
                                // and is skipped by one piece as well.
                                if (string.IsNullOrEmpty(aRs[0]))
                                {
                                    i++;
                                    continue;
                                }
                                // A piece whose first line is exactly "AT" is skipped together
                                // with the piece after it.
                                if (aRs[0] == "AT")
                                {
                                    i += 2;
                                    continue;
                                }
                                // Every field starts as an empty string: the flag updates below
                                // test against "" to tell which fields this row filled, and
                                // CurrentWindow must start empty because it is built with +=.
                                FlowMeterModel model = new FlowMeterModel()
                                {
                                    Time = "",
                                    SystemState = "",
                                    CurrentWindow = "",
                                    InstantaneousDelivery = "",
                                    InstantaneousVelocity = "",
                                    NetCumulant = "",
                                    PositiveCumulant = "",
                                    NegativeCumulant = "",
                                    SignalQuality = "",
                                    WorkClock = "",
                                    TodayCumulant = "",
                                };

                                // All lines come from one queue, so a branch can pull the
                                // following lines with Dequeue and the loop will not visit those
                                // lines again.
                                Queue<string> queue = new Queue<string>();
                                // Single-piece path: taken when the first line has no '?' anywhere
                                // and its first character is not a digit; aRs[0][0] cannot fail
                                // here because an empty first line was skipped above. A first line
                                // such as "12:00" or "?12:00" leads instead to the paired path,
                                // which also reads the next piece.
                                if (aRs[0].IndexOf('?') == -1 && !int.TryParse(aRs[0][0].ToString(), out int index))
                                {
                                    for (int idx = 0; idx < aRs.Length; idx++)
                                    {
                                        queue.Enqueue(aRs[idx]);
                                    }

                                    // Each line is tested against every key in turn; a field set
                                    // again by a later line is overwritten, apart from
                                    // CurrentWindow, which is appended to.
                                    while (queue.Count > 0)
                                    {
                                        var strtemp = queue.Dequeue();
                                        Console.WriteLine(strtemp);
                                        // Empty lines, left where line breaks follow each other,
                                        // are passed over.
                                        if (strtemp == "")
                                            continue;
                                        // A line that starts with '?' or with a digit sets Time,
                                        // with '?' trimmed from both ends, so "?12:00?" becomes
                                        // "12:00".
                                        if (strtemp.IndexOf('?') == 0 || int.TryParse(strtemp[0].ToString(), out int vi))//时间（时钟）显示
                                        {
                                            model.Time = strtemp.Trim('?');//时间（时钟）
                                        }
                                        // SystemState keeps everything after the first six
                                        // characters of the SYS line; a line shorter than six
                                        // makes Substring throw and the catch skips the whole
                                        // piece.
                                        if (strtemp.IndexOf("SYS") != -1)//系统状态
                                        {
                                            model.SystemState = strtemp.Substring(6, strtemp.Length - 6);
                                            // The line after SYS is taken here, and whatever line
                                            // strtemp holds when this branch ends still goes
                                            // through the Flow to TODAY tests below.
                                            strtemp = queue.Dequeue();//仪表当前状态
                                            // With M52 or M50, this line and the next two are
                                            // joined into CurrentWindow, each trimmed of CR, LF
                                            // and spaces; strtemp ends on the third of them.
                                            if (strtemp.IndexOf("M52") != -1 || strtemp.IndexOf("M50") != -1)
                                            {
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                                strtemp = queue.Dequeue();
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                                strtemp = queue.Dequeue();
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                            }
                                            // Tested on the line strtemp holds after the M52/M50
                                            // step, either the line after SYS or the third joined
                                            // line; with M26 or M27 that line and the next three
                                            // are appended, four lines in all.
                                            if (strtemp.IndexOf("M26") != -1 || strtemp.IndexOf("M27") != -1)
                                            {
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                                strtemp = queue.Dequeue();
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                                strtemp = queue.Dequeue();
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                                strtemp = queue.Dequeue();
                                                model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                            }
                                        }
                                        // The key tests are separate ifs, not else-if, so one line
                                        // can fill more than one field. Flow drops the first five
                                        // characters: "Flow 12.3" gives "12.3".
                                        if (strtemp.IndexOf("Flow") != -1)//瞬时流量
                                        {
                                            model.InstantaneousDelivery = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        // Vel also drops the first five characters; a line shorter
                                        // than five throws and the piece is skipped.
                                        if (strtemp.IndexOf("Vel") != -1)//瞬时流速
                                        {
                                            model.InstantaneousVelocity = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        // All key tests are case-sensitive; NET, POS and NEG lines
                                        // each lose their first five characters.
                                        if (strtemp.IndexOf("NET") != -1)//净累积量
                                        {
                                            model.NetCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        if (strtemp.IndexOf("POS") != -1)//正累积量
                                        {
                                            model.PositiveCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        if (strtemp.IndexOf("NEG") != -1)//反累积量
                                        {
                                            model.NegativeCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        // A line with UP or DN is taken as signal quality, here
                                        // and in the paired path below.
                                        if (strtemp.IndexOf("UP") != -1 || strtemp.IndexOf("DN") != -1)//信号质量
                                        {
                                            // The signal quality line is kept whole; no characters
                                            // are dropped, unlike the other fields.
                                            model.SignalQuality = strtemp;
                                        }
                                        if (strtemp.IndexOf("TIM") != -1)//工作时钟
                                        {
                                            // TIM lines also lose five characters; note that any
                                            // line containing TIM anywhere matches, not only lines
                                            // starting with it.
                                            model.WorkClock = strtemp.Substring(5, strtemp.Length - 5);
                                        }
                                        if (strtemp.IndexOf("TODAY") != -1)//当天累积量
                                        {
                                            // TODAY lines lose seven characters, so "ABCDEFG12"
                                            // would give "12"; a line shorter than seven throws
                                            // and the piece is skipped.
                                            model.TodayCumulant = strtemp.Substring(7, strtemp.Length - 7);
                                        }
                                    }
                                    // The row is added before the flags are updated, so the checks
                                    // below read it as the last element of FlowMeters.
                                    FlowMeters.Add(model);
                                    // A flag that is still false is recomputed from the new row:
                                    // true if the row filled that field. Once true, nothing here
                                    // sets it false again, so a column seen once stays shown. The
                                    // chained assignment sets the Enable flag first, then the Show
                                    // flag, each writing FlowCheckMac.ini.
                                    if (!ShowTime)
                                        ShowTime = EnableTime = FlowMeters[FlowMeters.Count - 1].Time != "";
                                    if (!ShowSystemState)
                                        ShowSystemState = EnableSystemState = FlowMeters[FlowMeters.Count - 1].SystemState != "";
                                    if (!ShowInstantaneousDelivery)
                                        ShowInstantaneousDelivery = EnableInstantaneousDelivery = FlowMeters[FlowMeters.Count - 1].InstantaneousDelivery != "";
                                    if (!ShowInstantaneousVelocity)
                                        ShowInstantaneousVelocity = EnableInstantaneousVelocity = FlowMeters[FlowMeters.Count - 1].InstantaneousVelocity != "";
                                    if (!ShowNetCumulant)
                                        ShowNetCumulant = EnableNetCumulant = FlowMeters[FlowMeters.Count - 1].NetCumulant != "";
                                    if (!ShowPositiveCumulant)
                                        ShowPositiveCumulant = EnablePositiveCumulant = FlowMeters[FlowMeters.Count - 1].PositiveCumulant != "";
                                    if (!ShowNegativeCumulant)
                                        ShowNegativeCumulant = EnableNegativeCumulant = FlowMeters[FlowMeters.Count - 1].NegativeCumulant != "";
                                    if (!ShowSignalQuality)
                                        ShowSignalQuality = EnableSignalQuality = FlowMeters[FlowMeters.Count - 1].SignalQuality != "";
                                    if (!ShowWorkClock)
                                        ShowWorkClock = EnableWorkClock = FlowMeters[FlowMeters.Count - 1].WorkClock != "";
                                    if (!ShowTodayCumulant)
                                        ShowTodayCumulant = EnableTodayCumulant = FlowMeters[FlowMeters.Count - 1].TodayCumulant != "";
                                    if (!ShowCurrentWindow)
                                        ShowCurrentWindow = EnableCurrentWindow = FlowMeters[FlowMeters.Count - 1].CurrentWindow != "";
                                    // Only this piece was used, so the piece after it is examined
                                    // on its own at the next pass.
                                    i++;
                                    continue;
                                }
                                // Paired path: the next piece's lines are queued after this
                                // piece's, so one row is built from both; where both set a field
                                // the second piece's value wins, while CurrentWindow is appended
                                // to instead.
                                string[] bRs = Global.FillTableContent[i + 1].Split(new string[] { splitStrSub }, StringSplitOptions.None);

                                foreach (var item in aRs)
                                {
                                    queue.Enqueue(item);
                                }
                                foreach (var item in bRs)
                                {
                                    queue.Enqueue(item);
                                }
                                // Same line tests as the single-piece path, except that after SYS
                                // only the M52/M50 follow-up is read; M26 and M27 lines get no
                                // extra handling here.
                                while (queue.Count > 0)
                                {
                                    var strtemp = queue.Dequeue();
                                    Console.WriteLine(strtemp);
                                    if (strtemp == "")
                                        continue;
                                    // Time comes from a line starting with '?' or a digit, as in
                                    // the single-piece path; the first line of this piece usually
                                    // matches, since that is how the paired path was chosen.
                                    if (strtemp.IndexOf('?') == 0 || int.TryParse(strtemp[0].ToString(), out int vi))//时间（时钟）显示
                                    {
                                        model.Time = strtemp.Trim('?');//时间（时钟）
                                    }
                                    if (strtemp.IndexOf("SYS") != -1)//系统状态
                                    {
                                        // The first six characters of the SYS line are dropped, as
                                        // in the single-piece path.
                                        model.SystemState = strtemp.Substring(6, strtemp.Length - 6);
                                        // If the SYS line was the last in the queue, Dequeue
                                        // throws InvalidOperationException and the catch skips
                                        // this piece by one.
                                        strtemp = queue.Dequeue();//仪表当前状态
                                        if (strtemp.IndexOf("M52") != -1 || strtemp.IndexOf("M50") != -1)
                                        {
                                            // Three lines, this one and the next two, are trimmed
                                            // and joined into CurrentWindow; strtemp ends on the
                                            // third and still faces the tests below.
                                            model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                            strtemp = queue.Dequeue();
                                            model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                            strtemp = queue.Dequeue();
                                            model.CurrentWindow += strtemp.Trim('\r', '\n', ' ');
                                        }
                                    }
                                    // Five characters are dropped from Flow lines, as in the
                                    // single-piece path.
                                    if (strtemp.IndexOf("Flow") != -1)//瞬时流量
                                    {
                                        model.InstantaneousDelivery = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("Vel") != -1)//瞬时流速
                                    {
                                        model.InstantaneousVelocity = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("NET") != -1)//净累积量
                                    {
                                        model.NetCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("POS") != -1)//正累积量
                                    {
                                        model.PositiveCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("NEG") != -1)//反累积量
                                    {
                                        model.NegativeCumulant = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("UP") != -1 || strtemp.IndexOf("DN") != -1)//信号质量
                                    {
                                        // Kept whole, as in the single-piece path.
                                        model.SignalQuality = strtemp;
                                    }
                                    if (strtemp.IndexOf("TIM") != -1)//工作时钟
                                    {
                                        model.WorkClock = strtemp.Substring(5, strtemp.Length - 5);
                                    }
                                    if (strtemp.IndexOf("TODAY") != -1)//当天累积量
                                    {
                                        // Seven characters are dropped from TODAY lines.
                                        model.TodayCumulant = strtemp.Substring(7, strtemp.Length - 7);
                                    }
                                }
                                // Added before the flag checks, which read it back as the last
                                // element of FlowMeters.
                                FlowMeters.Add(model);
                                // Same one-way flag update as the single-piece path: false flags
                                // may turn true, true flags are left alone.
                                if (!ShowTime)
                                    ShowTime = EnableTime = FlowMeters[FlowMeters.Count - 1].Time != "";
                                if (!ShowSystemState)
                                    ShowSystemState = EnableSystemState = FlowMeters[FlowMeters.Count - 1].SystemState != "";
                                if (!ShowInstantaneousDelivery)
                                    ShowInstantaneousDelivery = EnableInstantaneousDelivery = FlowMeters[FlowMeters.Count - 1].InstantaneousDelivery != "";
                                if (!ShowInstantaneousVelocity)
                                    ShowInstantaneousVelocity = EnableInstantaneousVelocity = FlowMeters[FlowMeters.Count - 1].InstantaneousVelocity != "";
                                if (!ShowNetCumulant)
                                    ShowNetCumulant = EnableNetCumulant = FlowMeters[FlowMeters.Count - 1].NetCumulant != "";
                                if (!ShowPositiveCumulant)
                                    ShowPositiveCumulant = EnablePositiveCumulant = FlowMeters[FlowMeters.Count - 1].PositiveCumulant != "";
                                if (!ShowNegativeCumulant)
                                    ShowNegativeCumulant = EnableNegativeCumulant = FlowMeters[FlowMeters.Count - 1].NegativeCumulant != "";
                                if (!ShowSignalQuality)
                                    ShowSignalQuality = EnableSignalQuality = FlowMeters[FlowMeters.Count - 1].SignalQuality != "";
                                if (!ShowWorkClock)
                                    ShowWorkClock = EnableWorkClock = FlowMeters[FlowMeters.Count - 1].WorkClock != "";
                                if (!ShowTodayCumulant)
                                    ShowTodayCumulant = EnableTodayCumulant = FlowMeters[FlowMeters.Count - 1].TodayCumulant != "";
                                if (!ShowCurrentWindow)
                                    ShowCurrentWindow = EnableCurrentWindow = FlowMeters[FlowMeters.Count - 1].CurrentWindow != "";
                                // Both pieces went into this row, so the loop moves past the pair.
                                i += 2;
                            }
                            catch (Exception)
                            {
                                // The failing piece is skipped alone, so its partner is tried
                                // again as the start of the next row. A failure while reading
                                // lines happens before FlowMeters.Add, so that piece adds no row.
                                i++;
                                continue;//跳过一些没有数据
                            }
                        }
                        // Cleared only after the whole loop, so later ticks parse nothing until
                        // Global.IsRefresh is set true again.
                        Global.IsRefresh = false;
                    }
                }
            };
            // The timer starts before Set.ini is read; its first tick comes one interval later.
            _timer.Start();

            // An empty result means no saved value, so the 9600 and 8 defaults stay; a saved value
            // that is not a number makes int.Parse throw.
            INIOperator.ReadIniValue(_inisPath + "Set.ini", "COM", "BaudRate", out string baudrate, "");
            if (baudrate != "")
                BaudRate = int.Parse(baudrate);
            INIOperator.ReadIniValue(_inisPath + "Set.ini", "COM", "DataBits", out string dataBits, "");
            if (dataBits != "")
                DataBits = int.Parse(dataBits);
        }
        #endregion

        #region 用户界面事件
        /// <summary>
        /// Fills Names with the serial port names found now, each as both key and value, then
        /// restores the port saved in Set.ini. The position found counts entries in the
        /// dictionary's enumeration order and is applied as the combo box index.
        /// </summary>
        private void ComboBox_Loaded_ComName(object sender, RoutedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            Names.Clear();
            // A name returned twice would make Names.Add throw, since dictionary keys must be
            // unique.
            foreach (string s in CommunityModel.GetSerialPortNames())
            {
                Names.Add(s, s);
            }
            INIOperator.ReadIniValue(_inisPath + "Set.ini", "COM", "Name", out string name, "");
            // With no ports found, nothing is selected and _comName keeps its value, empty at
            // start.
            if (Names.Count > 0)
            {
                if (name != "")
                {
                    int index = 0;
                    foreach (var item in Names)
                    {
                        if (item.Key == name)
                        {
                            _comName = Names[name];
                            break;
                        }
                        index++;
                    }
                    // index equals Names.Count only when the loop ended with no match. Example:
                    // ports COM1 and COM3 with COM3 saved give index 1; COM5 saved gives index 2,
                    // equal to the count, so the first entry is selected instead.
                    if (index < Names.Count)
                    {
                        // Changing SelectedIndex raises SelectionChanged, whose handler clears
                        // IsOpen and reads _comName from the box.
                        cb.SelectedIndex = index;
                    }
                    else
                    {
                        cb.SelectedIndex = 0;
                        _comName = cb.SelectedValue as string;
                    }
                }
                else
                {
                    // With no saved name the first port is taken.
                    cb.SelectedIndex = 0;
                    _comName = cb.SelectedValue as string;
                }
            }

        }

        /// <summary>
        /// Picking another port clears IsOpen so the next Start click opens with the new name;
        /// _community itself is not called here.
        /// </summary>
        private void ComboBox_SelectionChanged_ComName(object sender, SelectionChangedEventArgs e)
        {
            IsOpen = false;// 改变端口需要重新打开
            _comName = (e.Source as ComboBox).SelectedValue as string;
        }

        /// <summary>
        /// Lists the five Parity values by name and restores the one saved in Set.ini; the names
        /// match Parity.ToString, which Button_Start writes, so a saved value comes back to the
        /// same entry.
        /// </summary>
        private void ComboBox_Loaded_Parity(object sender, RoutedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            Parities.Clear();
            Parities.Add("None", Parity.None);
            Parities.Add("Odd", Parity.Odd);
            Parities.Add("Even", Parity.Even);
            Parities.Add("Mark", Parity.Mark);
            Parities.Add("Space", Parity.Space);
            INIOperator.ReadIniValue(_inisPath + "Set.ini", "COM", "Parity", out string parity, "");
            if (Parities.Count > 0)
            {
                if (parity != "")
                {
                    int index = 0;
                    foreach (var item in Parities)
                    {
                        if (item.Key == parity)
                        {
                            _pt = Parities[parity];
                            break;
                        }
                        index++;
                    }
                    // For a saved name not in the list nothing is selected and _pt keeps its
                    // value; unlike the port handler there is no fallback to the first entry.
                    if (index < Parities.Count)
                    {
                        cb.SelectedIndex = index;
                    }
                }
                else
                {
                    cb.SelectedIndex = 0;
                    // The unboxing cast needs SelectedValue to hold a Parity; a null value would
                    // throw.
                    _pt = (Parity)cb.SelectedValue;
                }
            }
        }

        private void ComboBox_SelectionChanged_Parity(object sender, SelectionChangedEventArgs e)
        {
            // Each new selection replaces _pt; the port only uses it at the next Start click.
            _pt = (Parity)(e.Source as ComboBox).SelectedValue;
        }

        /// <summary>
        /// Same scheme as the parity handler. As an expression inside this class, StopBits names
        /// the dictionary property, which is why the enum values are written with their full
        /// namespace; in the casts below StopBits is read as a type.
        /// </summary>
        private void ComboBox_Loaded_StopBits(object sender, RoutedEventArgs e)
        {
            ComboBox cb = e.Source as ComboBox;
            StopBits.Clear();
            // Insertion order puts One first, so with no saved value the selection at index 0 is
            // One, not the None that _sbs starts with.
            StopBits.Add("One", System.IO.Ports.StopBits.One);
            StopBits.Add("None", System.IO.Ports.StopBits.None);
            StopBits.Add("OnePointFive", System.IO.Ports.StopBits.OnePointFive);
            StopBits.Add("Two", System.IO.Ports.StopBits.Two);
            INIOperator.ReadIniValue(_inisPath + "Set.ini", "COM", "StopBits", out string stopbits, "");
            if (StopBits.Count > 0)
            {
                if (stopbits != "")
                {
                    int index = 0;
                    foreach (var item in StopBits)
                    {
                        if (item.Key == stopbits)
                        {
                            _sbs = StopBits[stopbits];
                            break;
                        }
                        index++;
                    }
                    // As with parity, a saved name not in the list selects nothing and leaves _sbs
                    // as it was.
                    if (index < StopBits.Count)
                    {
                        cb.SelectedIndex = index;
                    }
                }
                else
                {
                    cb.SelectedIndex = 0;
                    _sbs = (StopBits)cb.SelectedValue;
                }
            }
        }

        private void ComboBox_SelectionChanged_StopBits(object sender, SelectionChangedEventArgs e)
        {
            // Each new selection replaces _sbs; the port only uses it at the next Start click.
            _sbs = (StopBits)(e.Source as ComboBox).SelectedValue;
        }

        /// <summary>
        /// 启动按键
        /// </summary>
        private void Button_Start(object sender, RoutedEventArgs e)
        {
            // The button's caption doubles as its state: the Langs[5] title means closed and the
            // Langs[25] title means open; any other caption makes the click do nothing.
            if ((string)(e.Source as Button).Content == Global.LangsModel.Langs[5].Title)
            {
                // Global.stringBuffer is emptied before each open attempt, whether or not the open
                // then succeeds.
                Global.stringBuffer.Clear();
                IsOpen = _community.Start(_comName, BaudRate, _pt, DataBits, _sbs);
                // The caption changes and the settings are saved only after a successful open, so a
                // failed try keeps the closed caption and the last working values.
                if (IsOpen)
                {
                    (e.Source as Button).Content = Global.LangsModel.Langs[25].Title;
                    // Enum values are saved with ToString, the same names the combo box handlers
                    // look up on the next load.
                    INIOperator.WriteIniValue(_inisPath + "Set.ini", "COM", "Name", _comName);
                    INIOperator.WriteIniValue(_inisPath + "Set.ini", "COM", "BaudRate", BaudRate.ToString());
                    INIOperator.WriteIniValue(_inisPath + "Set.ini", "COM", "Parity", _pt.ToString());
                    INIOperator.WriteIniValue(_inisPath + "Set.ini", "COM", "DataBits", DataBits.ToString());
                    INIOperator.WriteIniValue(_inisPath + "Set.ini", "COM", "StopBits", _sbs.ToString());
                }
            }
            else if ((string)(e.Source as Button).Content == Global.LangsModel.Langs[25].Title)
            {
                (e.Source as Button).Content = Global.LangsModel.Langs[5].Title;
                // The caption is switched back first, then the port is closed and IsOpen cleared.
                _community.Close();
                IsOpen = false;
            }
        }

        /// <summary>
        /// 将内容输出到表格
        /// </summary>
        private void Button_ExcelOutput(object sender, RoutedEventArgs e)
        {
            // Writes FlowMeters to a new .xlsx named by the current time to the second; the
            // columns follow Global.GridColumnShow, not the Enable flags.
            if (!Directory.Exists(_excelsPath))
            {
                Directory.CreateDirectory(_excelsPath);
            }
            DateTime dt = DateTime.Now;
            // The timestamp has one-second resolution, so two exports within the same second
            // produce the same path.
            string path = _excelsPath + "DataSheet" + dt.ToString("yyyyMMddHHmmss") + ".xlsx";
            // An existing file of that name is truncated and overwritten; otherwise a new file is
            // created. Both branches build the same workbook.
            if (File.Exists(path))
            {
                using (FileStream fileStream = new FileStream(path, FileMode.Truncate, FileAccess.Write))
                {
                    IWorkbook workbook = new XSSFWorkbook();
                    ISheet sheet = workbook.CreateSheet("Sheet");
                    IRow row1 = sheet.CreateRow(0);
                    // The header row uses the same height as the data rows.
                    row1.HeightInPoints = cellheight;

                    // j advances only when a column is written, so hidden columns leave no gaps.
                    // With only ShowTime and ShowNetCumulant true, Time goes to column 0 and the
                    // net cumulant to column 1.
                    int j = 0;
                    if(Global.GridColumnShow.ShowTime)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[6].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowSystemState)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[7].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowCurrentWindow)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[8].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowInstantaneousDelivery)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[9].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowInstantaneousVelocity)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[10].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowNetCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[11].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowPositiveCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[12].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowNegativeCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[13].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowSignalQuality)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[14].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowWorkClock)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[15].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowTodayCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[16].Title); j++;
                    }

                    // Data rows start at row 1 under the header, in FlowMeters order; the same
                    // flag tests as the header keep every value under its title.
                    for (int i = 0; i < FlowMeters.Count; i++)
                    {
                        IRow rowi = sheet.CreateRow(i + 1);
                        rowi.HeightInPoints = cellheight;

                        j = 0;
                        if (Global.GridColumnShow.ShowTime)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].Time); j++;
                        }
                        if (Global.GridColumnShow.ShowSystemState)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].SystemState); j++;
                        }
                        if (Global.GridColumnShow.ShowCurrentWindow)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].CurrentWindow); j++;
                        }
                        if (Global.GridColumnShow.ShowInstantaneousDelivery)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].InstantaneousDelivery); j++;
                        }
                        if (Global.GridColumnShow.ShowInstantaneousVelocity)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].InstantaneousVelocity); j++;
                        }
                        if (Global.GridColumnShow.ShowNetCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].NetCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowPositiveCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].PositiveCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowNegativeCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].NegativeCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowSignalQuality)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].SignalQuality); j++;
                        }
                        if (Global.GridColumnShow.ShowWorkClock)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].WorkClock); j++;
                        }
                        if (Global.GridColumnShow.ShowTodayCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].TodayCumulant); j++;
                        }
                    }
                    // The workbook is written before the stream closes; here stream and workbook
                    // are closed explicitly, and the using block then disposes the stream again.
                    workbook.Write(fileStream);
                    fileStream.Close();
                    workbook.Close();
                }
            }
            else
            {
                // CreateNew throws if a file of this name appears between the check above and this
                // open.
                using (FileStream fileStream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                {
                    IWorkbook workbook = new XSSFWorkbook();
                    ISheet sheet = workbook.CreateSheet("Sheet");
                    IRow row1 = sheet.CreateRow(0);
                    row1.HeightInPoints = cellheight;

                    // Same column-placement rule as the other branch: j counts only written
                    // columns.
                    int j = 0;
                    if (Global.GridColumnShow.ShowTime)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[6].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowSystemState)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[7].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowCurrentWindow)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[8].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowInstantaneousDelivery)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[9].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowInstantaneousVelocity)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[10].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowNetCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[11].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowPositiveCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[12].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowNegativeCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[13].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowSignalQuality)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[14].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowWorkClock)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[15].Title); j++;
                    }
                    if (Global.GridColumnShow.ShowTodayCumulant)
                    {
                        ICell cell = row1.CreateCell(j); cell.SetCellValue(Global.LangsModel.Langs[16].Title); j++;
                    }

                    // Same row layout as the other branch: row i + 1 holds FlowMeters[i].
                    for (int i = 0; i < FlowMeters.Count; i++)
                    {
                        IRow rowi = sheet.CreateRow(i + 1);
                        rowi.HeightInPoints = cellheight;

                        j = 0;
                        if (Global.GridColumnShow.ShowTime)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].Time); j++;
                        }
                        if (Global.GridColumnShow.ShowSystemState)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].SystemState); j++;
                        }
                        if (Global.GridColumnShow.ShowCurrentWindow)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].CurrentWindow); j++;
                        }
                        if (Global.GridColumnShow.ShowInstantaneousDelivery)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].InstantaneousDelivery); j++;
                        }
                        if (Global.GridColumnShow.ShowInstantaneousVelocity)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].InstantaneousVelocity); j++;
                        }
                        if (Global.GridColumnShow.ShowNetCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].NetCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowPositiveCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].PositiveCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowNegativeCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].NegativeCumulant); j++;
                        }
                        if (Global.GridColumnShow.ShowSignalQuality)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].SignalQuality); j++;
                        }
                        if (Global.GridColumnShow.ShowWorkClock)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].WorkClock); j++;
                        }
                        if (Global.GridColumnShow.ShowTodayCumulant)
                        {
                            ICell cell = rowi.CreateCell(j); cell.SetCellValue(FlowMeters[i].TodayCumulant); j++;
                        }
                    }
                    // Only the stream is closed here, by the using block at its end.
                    workbook.Write(fileStream);
                }
            }
            // The message reuses the same dt, so the name shown matches the file that was written.
            MessageBox.Show(this, "导出Excel成功，请在" + _excelsPath + "下查看DataSheet" + dt.ToString("yyyyMMddHHmmss") + ".xlsx", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void Button_Exit(object sender, RoutedEventArgs e)
        {
            // Closes the window, the same as Button_Close_Click.
            Close();
        }

        private void Button_Minimum_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Minimizes through WindowState, the same property Button_Maximum_Click toggles.
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// From Normal the window is maximized; from Maximized, or any other state, it returns to
        /// Normal.
        /// </summary>
        private void Button_Maximum_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Normal)
                WindowState = WindowState.Maximized;
            else
                WindowState = WindowState.Normal;
        }

        private void Button_Close_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closes the window, the same as Button_Exit.
            Close();
        }

        /// <summary>
        /// Replaces OriginContent with 100 entries, each the current time and the index joined by
        /// "\r\n"; they go only into OriginContent, not into Global.OriginContentString, which the
        /// timer parses.
        /// </summary>
        private void InitialOriginContent()
        {
            Global.OriginContent.Clear();
            for (int i = 0; i < 100; i++)
            {
                string tmp = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}\r\n{i}";
                Global.OriginContent.Add(tmp);
            }
        }
        #endregion

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove works only while the left button is down, which this check ensures; the
            // window can then be dragged by the grid.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Button_Clear(object sender, RoutedEventArgs e)
        {
            // Empties the stored pieces and the parsed rows; the Show and Enable flags keep their
            // values, so columns already shown stay shown.
            Global.OriginContent.Clear();
            FlowMeters.Clear();
        }
    }
}
