/*
 * Turns a Burn error event into a modal prompt. The constructor copies the message, makes one
 * command per possible answer, and shows only the buttons that the low four bits of the UI hint
 * call for. A worker thread then calls GetResult, which blocks by polling until a button command
 * stores an answer or CancelWaiting sets the cancel flag. Callers should check IsRequired first,
 * because the constructor throws for any hint outside 1 to 5.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;
using System.Windows.Input;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    public class ModalInputViewModel : BaseViewModel
    {
        /// <summary>
        /// Milliseconds that GetResult sleeps between checks, so an answer is noticed within about
        /// 100 ms of being set.
        /// </summary>
        private const int PollingInterval = 100;
        /// <summary>
        /// Leaves the commands unset and the visibilities at their default values; only the
        /// ErrorEventArgs constructor prepares a usable prompt.
        /// </summary>
        public ModalInputViewModel() { }

        public ModalInputViewModel(ErrorEventArgs e)
        {
            this.Message = e.ErrorMessage;
            this.InitializeButtonCommands();
            // Only the low four bits choose the button set. For example, a hint of 0x13 masks to 3
            // and shows Yes, No and Cancel. Any value outside 1 to 5 throws here.
            this.InitializeButtonVisibility(e.UIHint & 0xF);
        }

        ~ModalInputViewModel()
        {
            this.CancelWaiting();
        }

        #region command properties
        /// <summary>
        /// Each command is a dependency property with no change callback, so the dialog's buttons
        /// can bind to it. Reads and writes go through the base class's GetValueThreadSafe and
        /// SetValueThreadSafe.
        /// </summary>
        public static readonly DependencyProperty OKCommandProperty =
            DependencyProperty.Register("OKCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty YesCommandProperty =
            DependencyProperty.Register("YesCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty NoCommandProperty =
            DependencyProperty.Register("NoCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty RetryCommandProperty =
            DependencyProperty.Register("RetryCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty AbortCommandProperty =
            DependencyProperty.Register("AbortCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty IgnoreCommandProperty =
            DependencyProperty.Register("IgnoreCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty CancelCommandProperty =
            DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(ModalInputViewModel), new PropertyMetadata((PropertyChangedCallback)null));

        public ICommand OKCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(OKCommandProperty); }
            set { this.SetValueThreadSafe(OKCommandProperty, value); }
        }

        public ICommand YesCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(YesCommandProperty); }
            set { this.SetValueThreadSafe(YesCommandProperty, value); }
        }

        public ICommand NoCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(NoCommandProperty); }
            set { this.SetValueThreadSafe(NoCommandProperty, value); }
        }

        public ICommand RetryCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(RetryCommandProperty); }
            set { this.SetValueThreadSafe(RetryCommandProperty, value); }
        }

        public ICommand AbortCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(AbortCommandProperty); }
            set { this.SetValueThreadSafe(AbortCommandProperty, value); }
        }

        public ICommand IgnoreCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(IgnoreCommandProperty); }
            set { this.SetValueThreadSafe(IgnoreCommandProperty, value); }
        }

        public ICommand CancelCommand
        {
            get { return (ICommand)this.GetValueThreadSafe(CancelCommandProperty); }
            set { this.SetValueThreadSafe(CancelCommandProperty, value); }
        }
        #endregion

        #region Button visibility properties
        /// <summary>
        /// Plain auto-properties with no change notification of their own; they are assigned only
        /// by InitializeButtonVisibility during construction.
        /// </summary>
        public Visibility OkButtonVisibility { get; set; }
        public Visibility YesNoButtonVisibility { get; set; }
        public Visibility RetryButtonVisibility { get; set; }
        public Visibility AbortIgnoreButtonVisibility { get; set; }
        public Visibility CancelButtonVisibility { get; set; }
        #endregion

        /// <summary>
        /// Every command is created whatever the hint, so hidden buttons also have commands. Each
        /// one only records its Result, which GetResult then returns.
        /// </summary>
        private void InitializeButtonCommands()
        {
            this.OKCommand = new RelayCommand(() => SetResult(Result.Ok));
            this.YesCommand = new RelayCommand(() => SetResult(Result.Yes));
            this.NoCommand = new RelayCommand(() => SetResult(Result.No));
            this.RetryCommand = new RelayCommand(() => SetResult(Result.Retry));
            this.AbortCommand = new RelayCommand(() => SetResult(Result.Abort));
            this.IgnoreCommand = new RelayCommand(() => SetResult(Result.Ignore));
            this.CancelCommand = new RelayCommand(() => SetResult(Result.Cancel));
        }

        private void InitializeButtonVisibility(int buttonHint)
        {
            // Everything starts collapsed, so each case only has to switch on its own buttons.
            this.OkButtonVisibility = this.YesNoButtonVisibility =
                    this.RetryButtonVisibility = this.AbortIgnoreButtonVisibility = this.CancelButtonVisibility = Visibility.Collapsed;
            switch (buttonHint)
            {
                case 1:
                    this.OkButtonVisibility = this.CancelButtonVisibility = Visibility.Visible;
                    break;
                case 2:
                    RetryButtonVisibility = AbortIgnoreButtonVisibility = Visibility.Visible;
                    break;
                case 3:
                    YesNoButtonVisibility = CancelButtonVisibility = Visibility.Visible;
                    break;
                case 4:
                    YesNoButtonVisibility = Visibility.Visible;
                    break;
                case 5:
                    RetryButtonVisibility = CancelButtonVisibility = Visibility.Visible;
                    break;
                default:
                    // Reached for 0 and for 6 to 15. IsRequired rejects the same values, so
                    // checking it first avoids this exception.
                    throw new ArgumentOutOfRangeException("buttonHint");
            }
        }

        /// <summary>
        /// Both fields are volatile because a button command writes them while GetResult reads them
        /// in a loop on another thread. ReturnResult stays Result.None until an answer arrives.
        /// </summary>
        private volatile Result ReturnResult;
        private volatile bool CancelWait;

        internal static bool IsRequired(ErrorEventArgs e)
        {
            // Uses the same mask as the constructor. A hint of 0x21 gives 1 and needs a prompt,
            // while 0x20 gives 0 and does not.
            int buttonHint = e.UIHint & 0xF;
            return buttonHint > 0 && buttonHint < 6;
        }

        private void SetResult(Result result)
        {
            this.ReturnResult = result;
        }

        /// <summary>
        /// Blocks the calling thread. It must not run on the thread that executes the button
        /// commands, or the answer can never be stored. Returns the stored answer, or Result.None
        /// if CancelWaiting ran before any choice.
        /// </summary>
        internal Result GetResult()
        {
            while (!this.CancelWait && this.ReturnResult == Result.None)
            {
                System.Threading.Thread.Sleep(PollingInterval);
            }
            return this.ReturnResult;
        }

        /// <summary>
        /// Makes a waiting GetResult return on its next check. The flag is never reset, so any
        /// later GetResult call returns at once.
        /// </summary>
        internal void CancelWaiting()
        {
            this.CancelWait = true;
        }
    }
}
