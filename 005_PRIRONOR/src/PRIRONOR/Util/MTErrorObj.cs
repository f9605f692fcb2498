using System;
using System.Reflection;
using System.Net;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

using static System.Math;


namespace PRIRONOR.Util
{

    public class MTErrorObj
    {
        /// <summary>
        /// Each flag carries a Description tag that LogError passes as the trace category.
        /// </summary>
        [Flags]
        public enum ErrorTypes
        {
            [Description("")]
            None = 0,
            [Description("~INF~")]
            Info = 1,
            [Description("~WRN~")]
            Warning = 2,
            [Description("~ERR~")]
            Error = 4,
            // Other names the callers use for the members above.
            [Description("~ERR~")]
            API = Error,
            [Description("~ERR~")]
            APP = Error,
            [Description("~ERR~")]
            APPERR = Error,
            [Description("~ERR~")]
            APPLICATION = Error,
            [Description("~ERR~")]
            Alert = Error,
            [Description("~ERR~")]
            Alerts = Error,
            [Description("~ERR~")]
            All = Error,
            [Description("~ERR~")]
            Any = Error,
            [Description("~ERR~")]
            App = Error,
            [Description("~INF~")]
            AppInformation = Info,
            [Description("~ERR~")]
            Application = Error,
            [Description("~ERR~")]
            ApplicationError = Error,
            [Description("~ERR~")]
            Architecture = Error,
            [Description("~ERR~")]
            Bug = Error,
            [Description("~ERR~")]
            CODE_ERROR = Error,
            [Description("~ERR~")]
            Calc = Error,
            [Description("~ERR~")]
            CallBackFunc = Error,
            [Description("~ERR~")]
            CallStack = Error,
            [Description("~ERR~")]
            Channel = Error,
            [Description("~ERR~")]
            Chart = Error,
            [Description("~ERR~")]
            ChartRelated = Error,
            [Description("~ERR~")]
            ChartWindow = Error,
            [Description("~ERR~")]
            ChartWindowError = Error,
            [Description("~ERR~")]
            Charting = Error,
            [Description("~ERR~")]
            ChartingError = Error,
            [Description("~ERR~")]
            Class = Error,
            [Description("~ERR~")]
            Client = Error,
            [Description("~ERR~")]
            Closed = Error,
            [Description("~ERR~")]
            Code = Error,
            [Description("~ERR~")]
            CodeError = Error,
            [Description("~ERR~")]
            CodeException = Error,
            [Description("~ERR~")]
            Coding = Error,
            [Description("~ERR~")]
            Combination = Error,
            [Description("~ERR~")]
            CommError = Error,
            [Description("~ERR~")]
            Configuration = Error,
            [Description("~ERR~")]
            Crash = Error,
            [Description("~ERR~")]
            CustomIndicator = Error,
            [Description("~ERR~")]
            Customization = Error,
            [Description("~ERR~")]
            Data = Error,
            [Description("~ERR~")]
            DataError = Error,
            [Description("~ERR~")]
            DataNotSet = Error,
            [Description("~ERR~")]
            DeveloperAlert = Error,
            [Description("~ERR~")]
            Disk = Error,
            [Description("~ERR~")]
            Display = Error,
            [Description("~ERR~")]
            DrawChart = Error,
            [Description("~ERR~")]
            DrawControl = Error,
            [Description("~ERR~")]
            DrawItem = Error,
            [Description("~ERR~")]
            Drawing = Error,
            [Description("~ERR~")]
            DrawingIndicator = Error,
            [Description("~ERR~")]
            ERROR_BADCODE = Error,
            [Description("~ERR~")]
            ET_DATA = Error,
            [Description("~ERR~")]
            EXCEPTION = Error,
            [Description("~ERR~")]
            Exception = Error,
            [Description("~ERR~")]
            FILE = Error,
            [Description("~ERR~")]
            Fatal = Error,
            [Description("~ERR~")]
            Feature = Error,
            [Description("~ERR~")]
            File = Error,
            [Description("~ERR~")]
            FileIOError = Error,
            [Description("~ERR~")]
            FileParse = Error,
            [Description("~ERR~")]
            FileSystem = Error,
            [Description("~ERR~")]
            FormWindow = Error,
            [Description("~ERR~")]
            Forms = Error,
            [Description("~ERR~")]
            Framework = Error,
            [Description("~ERR~")]
            GENERAL = Error,
            [Description("~ERR~")]
            GRID = Error,
            [Description("~ERR~")]
            GUI = Error,
            [Description("~ERR~")]
            GUIAppException = Error,
            [Description("~ERR~")]
            General = Error,
            [Description("~ERR~")]
            GeneralError = Error,
            [Description("~ERR~")]
            GeneralSoftware = Error,
            [Description("~ERR~")]
            Generic = Error,
            [Description("~ERR~")]
            HardFault = Error,
            [Description("~ERR~")]
            HighlightAlert = Error,
            [Description("~WRN~")]
            Ignorable = Warning,
            [Description("~WRN~")]
            Ignored = Warning,
            [Description("~ERR~")]
            IndParam = Error,
            [Description("~ERR~")]
            Indicator = Error,
            [Description("~ERR~")]
            IndicatorCode = Error,
            [Description("~ERR~")]
            IndicatorRuntime = Error,
            [Description("~INF~")]
            Information = Info,
            [Description("~ERR~")]
            IntException = Error,
            [Description("~ERR~")]
            Interface = Error,
            [Description("~ERR~")]
            Internal = Error,
            [Description("~ERR~")]
            InternalError = Error,
            [Description("~ERR~")]
            IssueWithData = Error,
            [Description("~ERR~")]
            Library = Error,
            [Description("~ERR~")]
            Local = Error,
            [Description("~ERR~")]
            MISC = Error,
            [Description("~ERR~")]
            MT = Error,
            [Description("~ERR~")]
            MTCustomCode = Error,
            [Description("~ERR~")]
            MTData = Error,
            [Description("~ERR~")]
            MTError = Error,
            [Description("~ERR~")]
            MTFramework = Error,
            [Description("~ERR~")]
            MTNativeCodeError = Error,
            [Description("~ERR~")]
            MTerrErrorMain = Error,
            [Description("~ERR~")]
            MTime = Error,
            [Description("~ERR~")]
            Method = Error,
            [Description("~ERR~")]
            Misc = Error,
            [Description("~ERR~")]
            MissingObject = Error,
            [Description("")]
            NA = None,
            [Description("~ERR~")]
            NonCritical = Error,
            [Description("~ERR~")]
            NonFatal = Error,
            [Description("~ERR~")]
            NormalException = Error,
            [Description("")]
            NotAssigned = None,
            // Note and Verbose are kinds of their own: the program's message switches treat them apart from Info.
            [Description("~INF~")]
            Note = 8,
            [Description("~ERR~")]
            OS = Error,
            [Description("~ERR~")]
            OTHER = Error,
            [Description("~ERR~")]
            OrderEntry = Error,
            [Description("~ERR~")]
            Other = Error,
            [Description("~ERR~")]
            PROG = Error,
            [Description("~ERR~")]
            PROGRAM = Error,
            [Description("~ERR~")]
            P_SYSTEM_HANDLED = Error,
            [Description("~ERR~")]
            Parm = Error,
            [Description("~ERR~")]
            Parsing = Error,
            [Description("~ERR~")]
            Proc = Error,
            [Description("~ERR~")]
            Processing = Error,
            [Description("~ERR~")]
            ProgLogic = Error,
            [Description("~ERR~")]
            Program = Error,
            [Description("~ERR~")]
            ProgramError = Error,
            [Description("~ERR~")]
            ProgramException = Error,
            [Description("~ERR~")]
            ProgramFault = Error,
            [Description("~ERR~")]
            Programmer = Error,
            [Description("~ERR~")]
            ProgrammingError = Error,
            [Description("~ERR~")]
            Runtime = Error,
            [Description("~ERR~")]
            RuntimeCompile = Error,
            [Description("~ERR~")]
            RuntimeErr = Error,
            [Description("~ERR~")]
            SCRIPTING = Error,
            [Description("~ERR~")]
            SHOW_DIALOG = Error,
            [Description("~ERR~")]
            SYSTEM = Error,
            [Description("~ERR~")]
            Scanning = Error,
            [Description("~ERR~")]
            Script = Error,
            [Description("~ERR~")]
            Session = Error,
            [Description("~ERR~")]
            SharedMTError = Error,
            [Description("~ERR~")]
            ShouldntHappen = Error,
            [Description("~ERR~")]
            SilentToLog = Error,
            [Description("~ERR~")]
            Simple = Error,
            [Description("~ERR~")]
            Software = Error,
            [Description("~ERR~")]
            SoftwareConfig = Error,
            [Description("~ERR~")]
            SoftwareError = Error,
            [Description("~ERR~")]
            Source = Error,
            [Description("~ERR~")]
            Standard = Error,
            [Description("~WRN~")]
            StrategyWarning = Warning,
            [Description("~ERR~")]
            Streamer = Error,
            [Description("~INF~")]
            Success = Info,
            [Description("~ERR~")]
            Sys = Error,
            [Description("~ERR~")]
            SysError = Error,
            [Description("~ERR~")]
            System = Error,
            [Description("~ERR~")]
            SystemError = Error,
            [Description("~ERR~")]
            SystemRestrict = Error,
            [Description("~ERR~")]
            TRADE = Error,
            [Description("~ERR~")]
            Technical = Error,
            [Description("~ERR~")]
            TemporaryTool = Error,
            [Description("~ERR~")]
            ToolExecutionError = Error,
            [Description("~INF~")]
            Trace = Info,
            [Description("~ERR~")]
            Trade = Error,
            [Description("~ERR~")]
            Trading = Error,
            [Description("~ERR~")]
            TryCatch = Error,
            [Description("~ERR~")]
            UE = Error,
            [Description("~ERR~")]
            UI = Error,
            [Description("~ERR~")]
            UIAction = Error,
            [Description("~ERR~")]
            UIError = Error,
            [Description("~ERR~")]
            UIRefresh = Error,
            [Description("~ERR~")]
            UNEXPECTED = Error,
            [Description("~ERR~")]
            Underlying = Error,
            [Description("~ERR~")]
            Unexpected = Error,
            [Description("~ERR~")]
            UnexpectedCodeException = Error,
            [Description("~ERR~")]
            UnexpectedError = Error,
            [Description("~ERR~")]
            UnexpectedException = Error,
            [Description("~ERR~")]
            Unhandled = Error,
            [Description("~ERR~")]
            Unidentified = Error,
            [Description("~ERR~")]
            Unknown = Error,
            [Description("~ERR~")]
            UnknownError = Error,
            [Description("~ERR~")]
            User = Error,
            [Description("~ERR~")]
            UserInterface = Error,
            [Description("~ERR~")]
            Util = Error,
            [Description("~INF~")]
            Verbose = 16,
            [Description("~ERR~")]
            Voyager = Error,
            [Description("~WRN~")]
            WARNING = Warning,
            [Description("~ERR~")]
            WinControl = Error,
            [Description("~ERR~")]
            Window = Error,
            [Description("~ERR~")]
            XML = Error,
            [Description("~ERR~")]
            criticalerr = Error,
            [Description("~ERR~")]
            indicator = Error,
            [Description("~ERR~")]
            script = Error,
            [Description("~ERR~")]
            socketErr = Error,
        }

        [Flags]
        public enum Severities
        {
            None = 0,
            Low = 1,
            Medium = 2,
            High = 4,
            Critical = 8,
            // Other names the callers use for the members above.
            ALERT = High,
            Abort = Critical,
            Advisory = Medium,
            Alert = High,
            All = Medium,
            AppInformation = Low,
            Asterisk = High,
            Blocking = Critical,
            Bug = High,
            Bulk = Low,
            Caution = Medium,
            ContinueButInformTrader = Low,
            DEBUG = Low,
            Debug = Low,
            DebugError = Low,
            Display = Medium,
            DisplayToUser = Medium,
            E1 = High,
            ERROR = High,
            Error = High,
            Error2 = High,
            ErrorMessage = High,
            ErrorNoCorrect = High,
            ErrorNoMessage = High,
            ErrorRecoverable = High,
            ErrorWarning = Medium,
            Error_ = High,
            Exception = High,
            FATAL = Critical,
            Fail = High,
            Failure = High,
            Fairly = Medium,
            Fatal = Critical,
            FatalError = Critical,
            HIGH = High,
            HandledException = High,
            HighError = High,
            HighException = High,
            INFO = Low,
            Ignorable = Low,
            Important = High,
            IndicatorError = High,
            Info = Low,
            Information = Low,
            Informational = Low,
            LOW = Low,
            LogOnly = Low,
            MAJ = High,
            MIN = Low,
            MINOR = Low,
            MODERATE = Medium,
            MTSErrorNoMsg = High,
            Major = High,
            Med = Medium,
            Medium3x = Medium,
            MildFunctionalIssue = Medium,
            Minor = Low,
            Misc = High,
            Moderate = Medium,
            MustFix = Critical,
            NoApp = High,
            NoError = None,
            NonCritical = Critical,
            Normal = Medium,
            NotBad = Medium,
            Notify = Low,
            ReallyBad = Critical,
            Recorder = Low,
            RedBoxError = High,
            ReportOnly = Low,
            SEVERE = Critical,
            SEV_WARN = Medium,
            SecurityError = High,
            Serious = High,
            Severe = Critical,
            ShowStopper = Critical,
            Slop = Low,
            SoftError = Medium,
            Somewhatlow = Low,
            Stop = Critical,
            SystemError = High,
            Urgent = Critical,
            UserMessage = High,
            View = High,
            WARNING = Medium,
            Warn = Medium,
            WarnUser = Medium,
            Warning = Medium,
            Warning_ = Medium,
            Warnings = Medium,
            Zero = None,
            error = High,
            info = Low,
            warning = Medium,
        }

        [Flags]
        public enum Actions
        {
            None = 0,
            Log = 1,
            ShowIndicator = 2,
            ShowToUser = 4,
            ShowSync = 8,
            Shutdown = 16,
            UserError = 32, // Shows details we normally hide from users.
            NoStackTrace = 64,
            // Other names the callers use for the members above.
            ABORT = Log,
            AC_LOG = Log,
            AC_MESSAGEBOX = ShowToUser,
            AC_SHOW_STATUS = ShowIndicator,
            ALERT = ShowToUser,
            APP_STARTUP = Log,
            Abort = Log,
            AbortApp = Shutdown,
            AbortRetry = Log,
            AbortSession = Log,
            Action = Log,
            AdaptToKey = Log,
            Add = Log,
            AddInfo = Log,
            AddLog = Log,
            AddLogReport = Log,
            Adjust = Log,
            Alert = ShowToUser,
            AlertUser = ShowToUser,
            All = Log,
            AllowContinue = Log,
            AskForGlobalIgnore = Log,
            Assert = Log,
            AssumeDefault = Log,
            AsyncUpdateUI = Log,
            Backoff = Log,
            Backup = Log,
            BadCode = Log,
            Base = Log,
            Beep = Log,
            Break = Log,
            Bug = Log,
            Build = Log,
            CANCEL = Log,
            CATCH_CONTINUE = Log,
            CATCH_FORMAT_AGAIN = Log,
            CONTINUE = Log,
            CONTINUE_PROCESSING = Log,
            CalculationNotExecuted = Log,
            CallSupport = Log,
            CallingForm = Log,
            Cancel = Log,
            CatchContinue = Log,
            ChangeTradeDone = Log,
            CheckCode = Log,
            CheckParam = Log,
            CheckSoftware = Log,
            Cleanup = Log,
            Clear = Log,
            ClearState = Log,
            Clipboard = Log,
            Close = Log,
            CloseApp = Shutdown,
            CloseContractParent = Log,
            Closed = Log,
            Closing = Log,
            CodeRevision = Log,
            ColumnLoad = Log,
            Config = Log,
            Console = Log,
            ContactSupport = Log,
            ContactVendor = Log,
            Continue = Log,
            ContinueAlert = ShowToUser,
            ContinueMayHaveProblems = Log,
            Copy = Log,
            CopyTextShowMessageBox = ShowToUser,
            Correct = Log,
            Crash = Shutdown,
            Create = Log,
            DBCount = Log,
            DEBUG = Log,
            DESCRIPTION = Log,
            Database = Log,
            Debug = Log,
            DebugBreak = Log,
            Debugger = Log,
            Default = None,
            DefaultBehavior = Log,
            Delay = Log,
            DelayedDisplay = ShowToUser,
            Delete = Log,
            DetailMessage = ShowToUser,
            Developer_AlertToDialog = ShowToUser,
            Diagnose = Log,
            DiagnosticLogging = Log,
            DisableDetails = Log,
            Discard = None,
            DiscardError = None,
            Disconnect = Log,
            Display = ShowToUser,
            DisplayAdmins = ShowToUser,
            DisplayError = ShowToUser,
            DisplayErrorBox = ShowToUser,
            DisplayLog = ShowToUser,
            DisplayMessageBox = ShowToUser,
            DisplayMsgBox = ShowToUser,
            DisplayRetry = ShowToUser,
            DisplayToUser = ShowToUser,
            DoCleanup = Log,
            DoNotKeepGoing = Log,
            DoNotRestart = Log,
            DoNothing = None,
            Drop = Log,
            ERROR = Log,
            Eat = None,
            Edit = Log,
            Email = Log,
            EmailAdmin = Log,
            EmergencyStopTrading = Log,
            End = Log,
            ErrShowDetails = ShowToUser,
            ErrShowMe = ShowToUser,
            ErrWindow = Log,
            Error = Log,
            ErrorAppTermination = Shutdown,
            ErrorContinue = Log,
            ErrorMessage = ShowToUser,
            EventCollectionPopulate = Log,
            EventUserAction = ShowToUser,
            Exception = Log,
            ExceptionLog = Log,
            ExceptionOccured = Log,
            ExceptionProgram = Log,
            Exit = Shutdown,
            ExitApp = Shutdown,
            ExitMT = Shutdown,
            ExitProgram = Shutdown,
            ExitToSettings = Shutdown,
            FATAL_ExitApp = Shutdown,
            FLATTEN = Log,
            Failed = Log,
            Feedback = Log,
            FileAccess = Log,
            FileLoadFail = Log,
            FileNotFound = Log,
            Fix = Log,
            Flag = Log,
            FlagForUser = ShowToUser,
            FlattenActiveSymbol = Log,
            ForLogging = Log,
            ForceClose = Log,
            Format = Log,
            GUIUpdate = Log,
            General = Log,
            GeneralContinue = Log,
            GeneralFatalRestart = Shutdown,
            GeneralForPopupsThatDontNeedApp = ShowToUser,
            GeneralNonBlocking = Log,
            Handled = Log,
            Hide = Log,
            IGNORE = None,
            Ignore = None,
            IgnoreMessage = None,
            Ignored = None,
            Info = Log,
            Inform = ShowToUser,
            Init = Log,
            Initialization = Log,
            Initialize = Log,
            IntegrationAlert = ShowToUser,
            InternalCheck = Log,
            InvalidAction = Log,
            InvalidResult = Log,
            Investigate = Log,
            InvestigateActivity = Log,
            InvestigateCoding = Log,
            Invoke = Log,
            KeepGoing = Log,
            KeepRunning = Log,
            LOG = Log,
            LOG_ERROR = Log,
            LOG_ONLY = Log,
            Layout = Log,
            LoadLayout = Log,
            LoadQuote = Log,
            LogAlert = ShowToUser,
            LogAll = Log,
            LogAndAlert = ShowToUser,
            LogAndContinue = Log,
            LogAndDisplay = ShowToUser,
            LogAndSendToServer = Log,
            LogAndShow = ShowToUser,
            LogAndShowToUser = ShowToUser,
            LogAndToast = ShowToUser,
            LogAndUser = ShowToUser,
            LogDebug = Log,
            LogDisplay = ShowToUser,
            LogError = Log,
            LogErrorOnly = Log,
            LogErrorToFile = Log,
            LogEvent = Log,
            LogFile = Log,
            LogGeneralError = Log,
            LogInternal = Log,
            LogIt = Log,
            LogLocally = Log,
            LogOnServer = Log,
            LogOnly = Log,
            LogShowUser = ShowToUser,
            LogSoftwareError = Log,
            LogToAllUserLogFiles = ShowToUser,
            LogToFile = Log,
            LogToLogFile = Log,
            Logged = Log,
            Logic = Log,
            Logout = Log,
            MSGBOX = ShowToUser,
            MTLogIt = Log,
            MTOptionRiskingWindow = Log,
            MTSpecific = Log,
            Message = ShowToUser,
            MessageBox = ShowToUser,
            MessageBoxIsError = ShowToUser,
            MessageBox_Close = ShowToUser,
            MessageUser = ShowToUser,
            Modeless = Log,
            Modify = Log,
            MouseMove = Log,
            Move = Log,
            NETWORK_FAILED = Log,
            NONE = None,
            NOTHING = None,
            NameMe = Log,
            New = Log,
            NewWindow = Log,
            NiceBox = ShowToUser,
            NoAction = None,
            NoActionNeeded = None,
            NoImpact = Log,
            NoRecover = Log,
            Normal = Log,
            NotFound = Log,
            NotSet = None,
            Nothing = None,
            Notify = ShowToUser,
            NotifyAdmin = ShowToUser,
            NotifyAll = ShowToUser,
            NotifyMessageBox = ShowToUser,
            NotifyWithReport = ShowToUser,
            OkToErrorIfWindowClosed = Log,
            OpenWindow = Log,
            OutputDebug = Log,
            PartialClosureOfProgram = Log,
            Popup = ShowToUser,
            PopupDialog = ShowToUser,
            PopupErrBox = ShowToUser,
            Preferred = Log,
            PreventLoss = Log,
            PrintLog = Log,
            PrintToConsole = Log,
            Proc = Log,
            Process = Log,
            Profiling = Log,
            Prompt = ShowToUser,
            Propagate = Log,
            Quit = Shutdown,
            RETHROW = Log,
            REVERSE = Log,
            ReInit = Log,
            ReLoad = Log,
            Read = Log,
            Record = Log,
            Recover = Log,
            RedoButton = Log,
            Redraw = Log,
            Refresh = Log,
            Reinstall = Log,
            Reload = Log,
            ReloadSoftware = Log,
            Repaint = Log,
            Repair = Log,
            Report = Log,
            ReportBug = Log,
            ReportError = Log,
            ReportInLog = Log,
            ReportMessageOnly = ShowToUser,
            ReportToEriWing = Log,
            ReportToUs = Log,
            ReportToUser = ShowToUser,
            Resend = Log,
            Reset = Log,
            ResetApp = Log,
            ResetCaches = Log,
            ResetException = Log,
            ResetIncompleteCommand = Log,
            Resolve = Log,
            Restart = Log,
            RestartApp = Shutdown,
            RestartComponents = Log,
            RestartService = Log,
            RestartStream = Log,
            RestoreState = Log,
            Resume = Log,
            Rethrow = Log,
            Retry = Log,
            RetryCurrentAction = Log,
            Return = Log,
            ReverseActiveSymbol = Log,
            Roll = Log,
            SHOW_APP = ShowToUser,
            SHOW_DIALOG = ShowToUser,
            SYNC_Prompt = ShowSync,
            Save = Log,
            SaveLog = Log,
            SaveToServer = Log,
            Send = Log,
            SendErrorLog = Log,
            SendReport = Log,
            SendToDebug = Log,
            SendToDevelopers = Log,
            SendToErrorLog = Log,
            SendToSupport = Log,
            Server = Log,
            Show = ShowToUser,
            ShowAdvisory = ShowToUser,
            ShowDB = ShowToUser,
            ShowDebug = ShowToUser,
            ShowDetail = ShowToUser,
            ShowDialog = ShowToUser,
            ShowDialogBox = ShowToUser,
            ShowErrDialog = ShowToUser,
            ShowError = ShowToUser,
            ShowMessage = ShowToUser,
            ShowMessageBox = ShowToUser,
            ShowNoteOnFirstReloadOnly = ShowToUser,
            ShowToMessageViewer = ShowToUser,
            ShowUser = ShowToUser,
            ShowWarning = ShowToUser,
            Signal = Log,
            Sizing = Log,
            SlowErrorSameAsRecent = Log,
            SpinOff = Log,
            StackError = Log,
            Startup = Log,
            Status = ShowIndicator,
            StatusBar = ShowIndicator,
            StatusInvalidRemove = ShowIndicator,
            Stop = Log,
            StopApp = Shutdown,
            StopApplication = Shutdown,
            StopSoftware = Log,
            StopTrading = Log,
            StopUpdate = Log,
            Stream = Log,
            Submit = Log,
            SuppressMessageDialog = ShowToUser,
            TaskAndProc = Log,
            Tell = ShowToUser,
            TellUser = ShowToUser,
            Terminate = Shutdown,
            Throw = Log,
            ThrowException = Log,
            Trace = Log,
            TraceOutput = Log,
            Trader = Log,
            Try = Log,
            TryContinue = Log,
            Try_Again = Log,
            UIControlPopup = ShowToUser,
            UIPost = Log,
            UIReset = Log,
            UI_Operation = Log,
            UI_Thread = Log,
            UI_Update_Exception = Log,
            UnExpected = Log,
            Unsubscribe = Log,
            Update = Log,
            UpdateData = Log,
            UseDefault = Log,
            User = ShowToUser,
            UserCancelWork = ShowToUser,
            UserClosing = ShowToUser,
            UserContinueWork = ShowToUser,
            UserMessage = ShowToUser,
            UserNoContinue = ShowToUser,
            UserRetry = ShowToUser,
            UserWarning = ShowToUser,
            Validation = Log,
            ValueNotProcessed = Log,
            View = Log,
            WAIT_FOREVER = Log,
            Warn = Log,
            Warning = Log,
            Work = Log,
            Write = Log,
            Write2Log = Log,
            Write2Trace = Log,
            Wrn_MessageBox = ShowToUser,
            _DefaultNothing = None,
            crashandlog = Shutdown,
            displayError = ShowToUser,
            error_message = ShowToUser,
            logged = Log,
            nothing = None,
        }

        public static Version AppVersion { get; set; }

        public ErrorTypes ErrType { get; private set; }
        public Severities Severity { get; private set; }
        public Actions Action { get; private set; }
        private String _code;
        /// <summary>
        /// Returns an empty string instead of null so formatting never prints a missing code.
        /// </summary>
        public String Code { get { return _code ?? ""; } private set { _code = value; } }
        public String Message { get; private set; }
        public String Details { get; set; }
        private Exception _exception;
        public Exception Exception { get { return _exception; } set { _exception = value; } }
        public DateTime DT { get; private set; }

        public MTErrorObj(ErrorTypes etype = ErrorTypes.Info, Severities sev=Severities.Low, Actions act=Actions.Log, string mess = null,
            string details = null, Exception exception = null, string code = null)
        {
            ErrType = etype;
            Severity = sev;
            Action = act;
            Message = mess;
            Details = details;
            Code = code;
            Exception = exception;
            DT = DateTime.UtcNow;
            // Must run after all fields are set, since it reads Message, Details and Exception.
            _buildMissingFields();
        }

        /// <summary>
        /// For simple messages.
        /// </summary>
        /// <param name="mess"></param>
        public MTErrorObj(string mess) : this(ErrorTypes.Info, Severities.Low, Actions.Log, mess, null, null, null) { }

        /// <summary>
        /// Leaves Message and Details empty so they are filled from the exception.
        /// </summary>
        public MTErrorObj(Exception ex) : this(ErrorTypes.Error, Severities.Medium, Actions.Log, null, null, ex, null) { }


        private void _buildMissingFields()
        {

            string msg = Message;
            string det = Details;

            // Only looks at the exception when the message or details are missing; given text is
            // never replaced.
            if (string.IsNullOrWhiteSpace(msg) || string.IsNullOrWhiteSpace(det))
            {
                if (Exception != null)
                {
                    try
                    {
                        // Unwrap order matters: invocation wrapper, then aggregate, then
                        // propagation wrapper, then aggregate again, to reach the error that is
                        // actually of interest.
                        Exception exx = Exception;
                        // For deep threaded calls, unwrap some of the TargetInvocationExceptions to get less nest to get at the errors
                        // of interest, and append the stack trace of the original exception before unwrapping.
                        if (exx is TargetInvocationException && exx.InnerException != null) exx = exx.InnerException;

                        // Unwrap all lambda expression exceptions
                        AggregateException ae = exx as AggregateException;
                        if (ae != null) { exx = ae.Unwrap(); }

                        // Unwrap all of our propagation exceptions, which are Extension wrappers that add stack trace information.
                        PropagationException pe = exx as PropagationException;
                        if (pe != null)
                        {
                            // The saved stack trace comes from the wrapper, so it must be captured
                            // before moving to the inner exception.
                            det = det ?? MiscUtil.CleanStackTrace(pe.SavedStackTrace);
                            exx = exx.InnerException;
                        }

                        // Unwrap potential additional lambda expression exceptions
                        if (exx is AggregateException) exx = (exx as AggregateException).Unwrap();

                        msg = String.IsNullOrWhiteSpace(msg) ? exx.Message : msg;
                        det = String.IsNullOrWhiteSpace(det) ? GetExceptionDetails(exx) : det;

                    }
                    catch (Exception ee)
                    {
                        // Failures here are only traced, never rethrown, so building an error
                        // record cannot itself throw from this step.
                        Trace.WriteLine("*** ERROR INSIDE ERROR HANDLER !!!");
                        Trace.WriteLine("*** ERROR INSIDE ERROR HANDLER !!! STACK TRACE: " + MiscUtil.CleanStackTrace(ee.StackTrace));
                    }
                }
            }

            // Details always start with the app version and action flags, even when no other
            // detail exists.
            Message = msg; // Could be null or empty; we send message only for known errors.
            if (string.IsNullOrWhiteSpace(det))
                Details = $"AppVer: {AppVersion} Err.Flags: {Action}";
            else
                Details = $"AppVer: {AppVersion} Err.Flags: {Action}\r\n{det}";

        }

        public static string GetExceptionDetails(Exception ex, bool showStackTrace = true)
        {
            StringBuilder sb = new StringBuilder();

            AggregateException ae = ex as AggregateException;
            if (ae != null)
            {
                int i = 0;
                foreach (Exception subex in ae.InnerExceptions)
                {
                    // Inner exceptions get numbered headers from 0 and are listed without stack
                    // traces to keep output short.
                    sb.Append($"================ INNER EXCEPTION {i} ================\r\n");
                    sb.AppendLine(GetExceptionDetails(subex, false));
                    i++;
                }
            }
            // Null-conditional calls let a null exception give an empty line instead of throwing.
            sb.AppendLine(ex?.GetType()?.ToString());
            if (ex is WebException)
                sb.AppendLine($" statusCode={(ex as WebException).GetStatusCode()}, ResponseString={(ex as WebException).GetResponseString()}");

            if (showStackTrace)
            {
                sb.AppendLine(":\n" + MiscUtil.CleanStackTrace(ex?.StackTrace));

                if (ex is ObjectDisposedException)  // The trick works on this often-enough-used Exception.
                    sb.AppendLine("FULL STACK TRACE:\n" + MiscUtil.CleanStackTrace(MiscUtil.StackTrace));
            }
            return sb.ToString();
        }

        public virtual void LogError(bool includeStackTrace = true)
        {
            if (includeStackTrace)
            {
                // The second argument is the category, taken from the ErrType description such as
                // ~ERR~.
                Trace.WriteLine($"{Severity} {ErrType} {Code}: {MiscUtil.CleanStackTrace(Message)}\n{MiscUtil.CleanStackTrace(Details)}\r\n",
                    ErrType.GetEnumStringBase());
            }
            else
            {
                Trace.WriteLine($"{Severity} {ErrType} {Code}: {MiscUtil.CleanStackTrace(Message)}\r\n",
                    ErrType.GetEnumStringBase());
            }
        }

        public override string ToString()
        {
            return $"{GetType()}:  Type={ErrType} Severity={Severity} Action={Action} Code={Code} Message={MiscUtil.CleanStackTrace(Message)}\r\nDetails={MiscUtil.CleanStackTrace(Details)}";
        }
    }
}
