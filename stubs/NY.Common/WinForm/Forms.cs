// Stand-in for the maker's NY.Common framework (NY.Common.WinForm.Forms): modal progress forms that run work on a
// background thread and report its progress.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NY.Common.Delegates;
using NY.Common.Logging;
using NY.Common.Utils;

namespace NY.Common.WinForm.Forms
{
    public class ProgressTaskForm : Form
    {
        /// <summary>Reports progress: percent 0-100, or -1 for "busy" with no known amount.</summary>
        public delegate void ProgressReport(int percent, string message = "");
        public delegate void Handler(ProgressReport progressReport, XFunc<bool> checkCancel, Form form);
        public delegate void WithoutResultCompleteHandler(Form form);
        public delegate void ErrorHandler(Exception exception, Form form);
        public delegate void CancelHandler(Form form);

        /// <summary>Handed to the one-parameter handler: a main progress bar and a bar for the steps of the current task.</summary>
        public class TaskController
        {
            private readonly ProgressTaskForm _form;
            private int _total;
            private string _title = string.Empty;

            internal TaskController(ProgressTaskForm form) { _form = form; }

            public void InvokeReportProgress(int value, string text) => _form.Report(value, text);

            public void InvokeStarting(string title, int total)
            {
                _title = title ?? string.Empty;
                _total = total;
                _form.Report(-1, _title);
            }

            public void InvokeReportProgressTaskStep(int value)
            {
                var text = _total > 0 ? $"{_title} {value}/{_total}" : _title;
                _form.Report(_total > 0 ? NumberUtils.GetPercentage(value, _total) : -1, text);
            }

            public void InvokeReportProgressMainStep(int value) => _form.Report(value, null);
        }

        [ThreadStatic] private static ProgressTaskForm _current;

        private readonly Label _label;
        private readonly ProgressBar _bar;
        private readonly Button _cancelButton;
        private volatile bool _cancelRequested;
        private volatile bool _workDone;

        protected ProgressTaskForm(string title, bool canCancel)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ControlBox = false;
            ClientSize = new Size(420, canCancel ? 110 : 80);
            _label = new Label { Left = 12, Top = 12, Width = 396, Height = 20, Text = title, AutoEllipsis = true };
            _bar = new ProgressBar { Left = 12, Top = 40, Width = 396, Height = 22, Minimum = 0, Maximum = 100, Style = ProgressBarStyle.Marquee };
            Controls.Add(_label);
            Controls.Add(_bar);
            if (canCancel)
            {
                _cancelButton = new Button { Text = "取消", Left = 333, Top = 72, Width = 75 };
                _cancelButton.Click += (s, e) => { _cancelRequested = true; _cancelButton.Enabled = false; };
                Controls.Add(_cancelButton);
            }
        }

        /// <summary>Runs the handler on a worker thread and waits for it, showing this form when it takes longer than showDelay ms (and no outer task runs on the calling thread).</summary>
        public static void Start(string title, bool canCancel, Handler handle, WithoutResultCompleteHandler complete = null,
            ErrorHandler errorCaller = null, CancelHandler cancelCaller = null, ILog log = null, int showDelay = 500)
        {
            var form = new ProgressTaskForm(title, canCancel);
            form.Run(f => handle((percent, message) => f.Report(percent, message), () => f._cancelRequested, f),
                complete, errorCaller, cancelCaller, log, showDelay);
        }

        public static void Start(string title, bool canCancel, Action<TaskController> handle, WithoutResultCompleteHandler complete = null,
            ErrorHandler errorCaller = null, CancelHandler cancelCaller = null, ILog log = null, int showDelay = 500)
        {
            var form = new ProgressTaskForm(title, canCancel);
            form.Run(f => handle(new TaskController(f)), complete, errorCaller, cancelCaller, log, showDelay);
        }

        /// <summary>Closes the progress form of the task running on the calling worker thread.</summary>
        public new static void Close()
        {
            var form = _current;
            if (form != null) form.CloseWhenDone();
        }

        protected bool CancelRequested => _cancelRequested;

        protected void Run(Action<ProgressTaskForm> work, WithoutResultCompleteHandler complete, ErrorHandler errorCaller,
            CancelHandler cancelCaller, ILog log, int showDelay)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            var worker = new Thread(() =>
            {
                _current = this;
                try { work(this); }
                catch (Exception ex) { error = ex; }
                finally
                {
                    _current = null;
                    done.Set();
                    CloseWhenDone();
                }
            });
            worker.IsBackground = true;
            worker.SetApartmentState(ApartmentState.STA);
            worker.Start();

            // A task started on another task's worker shows no window of its own: the outer task's window stands already.
            if (!done.WaitOne(Math.Max(0, showDelay)) && _current == null)
            {
                ShowDialog();
            }
            done.WaitOne();
            done.Close();

            try
            {
                if (error != null)
                {
                    if (!(error is NY.Common.Exceptions.BizException)) log?.Error(Text, error);
                    if (errorCaller != null) errorCaller(error, this);
                    else ThreadUtils.ShowError(null, error);
                }
                else if (_cancelRequested && cancelCaller != null)
                {
                    cancelCaller(this);
                }
                else
                {
                    complete?.Invoke(this);
                }
            }
            finally
            {
                Dispose();
            }
        }

        private void CloseWhenDone()
        {
            void DoClose()
            {
                _workDone = true;
                if (Visible) base.Close();
            }
            if (IsHandleCreated && InvokeRequired)
            {
                try { BeginInvoke((MethodInvoker)DoClose); } catch (InvalidOperationException) { }
            }
            else if (!IsHandleCreated) _workDone = true;
            else DoClose();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_workDone) base.Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The user cannot close the form while the work runs; Cancel asks the work to stop.
            if (!_workDone && e.CloseReason == CloseReason.UserClosing) e.Cancel = true;
            base.OnFormClosing(e);
        }

        internal void Report(int percent, string message)
        {
            void Apply()
            {
                if (message != null) _label.Text = message.Length > 0 ? message : Text;
                if (percent < 0) _bar.Style = ProgressBarStyle.Marquee;
                else
                {
                    _bar.Style = ProgressBarStyle.Continuous;
                    _bar.Value = Math.Min(100, percent);
                }
            }
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired)
            {
                try { BeginInvoke((MethodInvoker)Apply); } catch (InvalidOperationException) { }
            }
            else if (!InvokeRequired) Apply();
        }

        internal void ReportSecond(int percent, string message)
        {
            if (_second == null) return;
            void Apply()
            {
                if (percent < 0) _second.Style = ProgressBarStyle.Marquee;
                else
                {
                    _second.Style = ProgressBarStyle.Continuous;
                    _second.Value = Math.Min(100, percent);
                }
            }
            if (IsDisposed) return;
            if (IsHandleCreated && InvokeRequired)
            {
                try { BeginInvoke((MethodInvoker)Apply); } catch (InvalidOperationException) { }
            }
            else if (!InvokeRequired) Apply();
        }

        private ProgressBar _second;

        /// <summary>Adds a second bar below the first (used by DoubleProgressTaskForm).</summary>
        protected void AddSecondBar()
        {
            _second = new ProgressBar { Left = 12, Top = 70, Width = 396, Height = 22, Minimum = 0, Maximum = 100, Style = ProgressBarStyle.Marquee };
            Controls.Add(_second);
            ClientSize = new Size(ClientSize.Width, ClientSize.Height + 30);
            if (_cancelButton != null) _cancelButton.Top += 30;
        }
    }

    /// <summary>A progress form with two bars: the main progress and the progress of the current part.</summary>
    public class DoubleProgressTaskForm : ProgressTaskForm
    {
        public new delegate void Handler(XAction<int, int, string> progressReport, XFunc<bool> checkCancel, Form form);

        private DoubleProgressTaskForm(string title, bool canCancel) : base(title, canCancel)
        {
            AddSecondBar();
        }

        public static void Start(string title, bool canCancel, Handler handle, WithoutResultCompleteHandler complete = null,
            ErrorHandler errorCaller = null, CancelHandler cancelCaller = null, ILog log = null, int showDelay = 500)
        {
            var form = new DoubleProgressTaskForm(title, canCancel);
            form.Run(f => handle((main, sub, text) =>
            {
                f.Report(main, text);
                f.ReportSecond(sub, null);
            }, () => form.CancelRequested, f), complete, errorCaller, cancelCaller, log, showDelay);
        }
    }
}
