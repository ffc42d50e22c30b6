/*
 * Shows a short-lived message popup that fades in, holds, fades out and closes itself, and can
 * also speak the text aloud. The constructor starts a fade worker at once. Its progress reports
 * move Opacity from 0.6 up to 1.0 and back on the UI thread, and its completion closes the window.
 * A separate worker speaks through SAPI only when asked. Closing is refused while the fade worker
 * is busy, so losing focus early only hides the popup until the fade ends.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace NewWriter
{
    /// <summary>
    /// MesBoxShow.xaml 的交互逻辑
    /// </summary>
    public partial class MesBoxShow : Window
    {
        //上传进度条--Start
        private BackgroundWorker BgWorker_Upload = new BackgroundWorker();

        /// <summary>
        /// Total display time in milliseconds; DoWork_Handler_Upload splits it into fade-in steps,
        /// a hold and fade-out steps.
        /// </summary>
        private int _sleepSecond = 1000;
        //上传进度条--End

        //语音--Start
        private BackgroundWorker BgWorker_Speaker = new BackgroundWorker();
        private dynamic spVoice;
        //语音--End

        public MesBoxShow(string strMessage, int intShowSecond = 1000, bool boolSpeak = false)
        {
            InitializeComponent();
            // Starting value for the fade: four +0.1 steps bring it to 1.0 and four -0.1 steps
            // return it to 0.6.
            this.Opacity = 0.6;
            TbMsg.Text = strMessage;
            _sleepSecond = intShowSecond;

            //上传进度条--Start
            BgWorker_Upload.WorkerReportsProgress = true;
            BgWorker_Upload.WorkerSupportsCancellation = true;
            // The fade worker is started at the end of the constructor, before the caller shows
            // the window, so the display time counts from construction.
            BgWorker_Upload.DoWork += new DoWorkEventHandler(DoWork_Handler_Upload);
            BgWorker_Upload.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged_Handler_Upload);
            BgWorker_Upload.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted_Handler_Upload);
            //上传进度条--End

            //语音--Start
            BgWorker_Speaker.WorkerReportsProgress = true;
            BgWorker_Speaker.WorkerSupportsCancellation = true;
            BgWorker_Speaker.DoWork += new DoWorkEventHandler(DoWork_Handler_Speaker);

            // Speech runs on its own worker alongside the fade and does not keep the window open,
            // so a long message can still be speaking after the popup has closed.
            if (boolSpeak)
            {
                BgWorker_Speaker.RunWorkerAsync(strMessage);
            }
            //语音--End

            BgWorker_Upload.RunWorkerAsync();
        }


        private void DoWork_Handler_Speaker(object sender, DoWorkEventArgs args)
        {
            try
            {
                // Any failure, such as no SAPI voice on the machine, is swallowed and only
                // silences the tip. The spoken text is the popup's message.
                var speakerType = Type.GetTypeFromProgID("SAPI.SpVoice");
                // Created late-bound from its COM ProgID, so spVoice is called through dynamic
                // dispatch without an interop reference.
                spVoice = Activator.CreateInstance(speakerType);
                spVoice.Speak((string)args.Argument);
            }
            catch (Exception ex)
            {
            }
        }


        private void DoWork_Handler_Upload(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // A negative duration makes Thread.Sleep throw; the catch swallows it, and the
            // completion handler still closes the window at whatever opacity it reached.
            try
            {
                // With the default 1000: intSpeed 250, intSleep 500, step 62 ms, so about 4×62 +
                // 500 + 4×62 = 996 ms in all. Above 1000, for 3000, the steps stay 62 ms and the
                // hold grows to 2500. Below 1000, for 400, steps are 25 ms and the hold is 200.
                int intSpeed = _sleepSecond / 4;
                int intSleep = intSpeed * 2;
                if (_sleepSecond > 1000)
                {
                    intSpeed = 250;
                    intSleep = _sleepSecond - 500;
                }

                int intCircleSpeed = intSpeed / 4;

                // Four iterations; only the count matters, not the counter's value.
                for (int i = 6; i < 10; i++)
                {
                    // Code 1 means raise the opacity; ReportProgress hands it to
                    // ProgressChanged_Handler_Upload on the UI thread.
                    worker.ReportProgress(1);
                    Thread.Sleep(intCircleSpeed);
                }
                Thread.Sleep(intSleep);
                for (int i = 10; i > 6; i--)
                {
                    worker.ReportProgress(2);
                    Thread.Sleep(intCircleSpeed);
                }
                return;
            }
            catch (Exception ex)
            {
            }
        }

        private void ProgressChanged_Handler_Upload(object sender, ProgressChangedEventArgs args)
        {

            // Only 1 and 2 are ever reported; any other value leaves the opacity unchanged.
            int intVal = args.ProgressPercentage;

            if (intVal == 1)
            {
                this.Opacity = this.Opacity + 0.1;
            }
            else if (intVal == 2)
            {
                this.Opacity = this.Opacity - 0.1;
            }

            return;
        }

        /// <summary>
        /// The fade has run, so Window_Closing lets this close go through.
        /// </summary>
        private void RunWorkerCompleted_Handler_Upload(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        //无焦点时关闭
        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
            }
        }

        //淡入淡出未结束时关闭窗口(用Hide代替)
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Losing focus during the fade only hides the popup; the fade worker closes it once
            // the fade has run.
            if (BgWorker_Upload.IsBusy)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

    }
}
