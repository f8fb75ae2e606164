/*
 * Gives every wizard screen a shared set of bindable state: a single status message, a message
 * list, the Back, Next, Cancel and Close commands, and the text, action and elevation shield of
 * the Next button. Changing Wizard or NextAction runs the matching handler, and each handler calls
 * UpdateCommands. UpdateCommands builds fresh RelayCommand objects tied to the current Wizard and
 * NextAction. Setting NextActionRequiresElevation recomputes ShowNextActionShield from the
 * bundle's elevation state. ResetCustomNextButton puts the Next button's action, elevation flag
 * and text back to their defaults, so the following screen starts from plain NextView behaviour.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using MBA = Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Intel.Deployment.Bootstrapper.Models;
using Intel.Deployment.Bootstrapper.ViewModels;

namespace Intel.Deployment.Bootstrapper.ViewModels
{
    //=======================================================================
    /// <summary>
    /// Base view model for all views.
    /// </summary>
    //=======================================================================
    public class BaseViewModel : DependencyObjectBase
    {
        #region Fields

        /// <summary>
        /// Cache for ShieldIcon. It is static, so every instance shares it, and it stays null until
        /// the first successful load.
        /// </summary>
        private static BitmapSource _ShieldIcon;

        #endregion
        //-------------------------------------------------------------------

        #region Dependency properties

        public static readonly DependencyProperty WizardProperty =
            DO.DependencyPropertyRegister<BaseViewModel, Wizard>(
                "Wizard", default(Wizard), o => o.OnWizardChanged);

        /// <summary>
        /// The registered default is String.Empty, which the design-mode constructor checks before
        /// putting in its placeholder text. OnMessageChanged is the handler given for changes.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DO.DependencyPropertyRegister<BaseViewModel, String>(
                "Message", String.Empty, o => o.OnMessageChanged);

        /// <summary>
        /// Two handlers are given here: OnMessagesChanged for a new collection being assigned, and
        /// OnMessagesCollectionChanged, whose signature matches a CollectionChanged event. The
        /// constructors give each view model its own collection, so the shared default stays empty.
        /// </summary>
        public static readonly DependencyProperty MessagesProperty =
            DO.DependencyPropertyRegister<BaseViewModel, ObservableCollection<String>>(
                "Messages", new ObservableCollection<String>(), o => o.OnMessagesChanged,
                o => o.OnMessagesCollectionChanged);

        /// <summary>
        /// Defaults to null, which UpdateCommands treats as having no extra step: Next then only
        /// moves the wizard forward, or is cleared when there is no wizard.
        /// </summary>
        public static readonly DependencyProperty NextActionProperty =
            DO.DependencyPropertyRegister<BaseViewModel, Action>(
                "NextAction", default(Action), o => o.OnNextActionChanged);

        /// <summary>
        /// The default text is Resource.Button_Next, the same value that ResetCustomNextButton
        /// restores.
        /// </summary>
        public static readonly DependencyProperty NextActionTextProperty =
            DO.DependencyPropertyRegister<BaseViewModel, String>(
                "NextActionText", Resource.Button_Next, o => o.OnNextActionTextChanged);

        /// <summary>
        /// The handler for this flag is the only place in this class that writes
        /// ShowNextActionShield.
        /// </summary>
        public static readonly DependencyProperty NextActionRequiresElevationProperty =
            DO.DependencyPropertyRegister<BaseViewModel, Boolean>(
                "NextActionRequiresElevation", false, o => o.OnNextActionRequiresElevationChanged);

        /// <summary>
        /// Kept separate from NextActionRequiresElevation so the view can bind to the final
        /// decision, which also accounts for a process that is already elevated.
        /// </summary>
        public static readonly DependencyProperty ShowNextActionShieldProperty =
            DO.DependencyPropertyRegister<BaseViewModel, Boolean>(
                "ShowNextActionShield", false, o => o.OnShowNextActionShieldChanged);

        /// <summary>
        /// The four command properties are registered without metadata, so they have no change
        /// handler and hold null until UpdateCommands assigns them.
        /// </summary>
        public static readonly DependencyProperty BackCommandProperty =
            DependencyProperty.Register(
                "BackCommand", typeof(ICommand), typeof(BaseViewModel));

        public static readonly DependencyProperty NextCommandProperty =
            DependencyProperty.Register(
                "NextCommand", typeof(ICommand), typeof(BaseViewModel));

        public static readonly DependencyProperty CancelSetupCommandProperty =
            DependencyProperty.Register(
                "CancelSetupCommand", typeof(ICommand), typeof(BaseViewModel));

        public static readonly DependencyProperty CloseCommandProperty =
            DependencyProperty.Register(
                "CloseCommand", typeof(ICommand), typeof(BaseViewModel));

        /// <summary>
        /// The subtitle the main window's banner shows for this view.
        /// </summary>
        public static readonly DependencyProperty BannerSubtitleProperty =
            DO.DependencyPropertyRegister<BaseViewModel, String>("BannerSubtitle");

        #endregion
        //-------------------------------------------------------------------

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BaseViewModel()
        {
            this.Messages = new ObservableCollection<String>();
            // Only the parameterless path puts in placeholder text, and only in design mode when
            // no message is set; at run time Message keeps its String.Empty default.
            if (IsInDesignMode && String.IsNullOrEmpty(this.Message))
            {
                Message = "This is where the BaseViewModel.Message property value will appear.";
            }
        }

        /// <summary>
        /// Constructor that takes a message to render.
        /// </summary>
        /// <param name="message">Message to render.</param>
        public BaseViewModel(String message)
        {
            // This constructor does not chain to the parameterless one, so no design-mode
            // placeholder is applied and no wizard is set. The commands stay null until Wizard or
            // NextAction is assigned.
            this.Message = message;
            this.Messages = new ObservableCollection<String>();
        }

        /// <summary>
        /// Constructor that takes a wizard.
        /// </summary>
        /// <param name="wizard">The wizard to use.</param>
        public BaseViewModel(Wizard wizard) : this()
        {
            // Runs after the parameterless constructor. Assigning a non-null wizard goes through
            // OnWizardChanged, which builds all four commands.
            this.Wizard = wizard;
        }

        #endregion
        //-------------------------------------------------------------------

        #region Properties

        /// <summary>
        /// Gets access to the Burn bootstrapper Command.
        /// </summary>
        public MBA.Command Command
        {
            get
            {
                // Looked up on each read rather than stored, so Command, Engine and Bundle all
                // reflect whatever BA.Current returns at that moment.
                return BA.Current.Command;
            }
        }

        /// <summary>
        /// Gets access to the Burn bootstrapper Engine.
        /// </summary>
        public MBA.Engine Engine
        {
            get
            {
                return BA.Current.Engine;
            }
        }

        /// <summary>
        /// Gets access to the Burn bootstrapper bundle.
        /// </summary>
        public BundleInfo Bundle
        {
            get
            {
                return BA.Current.Bundle;
            }
        }

        /// <summary>
        /// Gets and sets the wizard.
        /// </summary>
        /// <remarks>
        /// Wizard is the view model for the main window. It keeps track of all of the
        /// steps in the chain. It can configure what actions the "Back" and "Next" buttons
        /// perform and what their text is.
        /// </remarks>
        public Wizard Wizard
        {
            get
            {
                return (Wizard)this.GetValueThreadSafe(WizardProperty);
            }

            set
            {
                // Setting a different wizard leads to OnWizardChanged and so to a full rebuild of
                // the commands.
                this.SetValueThreadSafe(WizardProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the message to render.
        /// </summary>
        /// <remarks>
        /// The message can be displayed anywhere in the inherited view. Some good choices
        /// will be in the detection page, at the progress bars, and so forth.
        /// </remarks>
        public String Message
        {
            get
            {
                return (String)this.GetValueThreadSafe(MessageProperty);
            }

            set
            {
                this.SetValueThreadSafe(MessageProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the messages to render.
        /// </summary>
        public ObservableCollection<String> Messages
        {
            get
            {
                return (ObservableCollection<String>)this.GetValueThreadSafe(MessagesProperty);
            }
            set
            {
                this.SetValueThreadSafe(MessagesProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the action to take on a click of the "Next" button.
        /// </summary>
        public Action NextAction
        {
            get
            {
                return (Action)this.GetValueThreadSafe(NextActionProperty);
            }

            set
            {
                // Assigning a new action rebuilds NextCommand through OnNextActionChanged; the
                // action itself is not run here.
                this.SetValueThreadSafe(NextActionProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the text displayed on the "Next" button.
        /// </summary>
        public String NextActionText
        {
            get
            {
                return (String)this.GetValueThreadSafe(NextActionTextProperty);
            }

            set
            {
                this.SetValueThreadSafe(NextActionTextProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the flag to indicate whether the "Next" action will perform an elevation.
        /// </summary>
        public Boolean NextActionRequiresElevation
        {
            get
            {
                return (Boolean)this.GetValueThreadSafe(NextActionRequiresElevationProperty);
            }

            set
            {
                // The handler for this flag derives ShowNextActionShield, so setting this flag
                // overwrites any value that was set on ShowNextActionShield directly.
                this.SetValueThreadSafe(NextActionRequiresElevationProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the flag to show the "Next" button shield.
        /// </summary>
        public Boolean ShowNextActionShield
        {
            get
            {
                return (Boolean)this.GetValueThreadSafe(ShowNextActionShieldProperty);
            }

            set
            {
                this.SetValueThreadSafe(ShowNextActionShieldProperty, value);
            }
        }

        /// <summary>
        /// Gets the shield icon.
        /// </summary>
        public static BitmapSource ShieldIcon
        {
            get
            {
                // Lazy load: the first read fetches the stock shield icon, and later reads return
                // the cached bitmap.
                if (null == _ShieldIcon)
                {
                    try
                    {
                        _ShieldIcon = StockIcon.Shield;
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and the getter returns null instead of throwing.
                        // Because the cache stays null, the next read tries to load the icon
                        // again.
                        Log.WriteException(ex);
                        _ShieldIcon = null;
                    }
                }

                return _ShieldIcon;
            }
        }

        /// <summary>
        /// Gets and sets the command of the "Back" button.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return (ICommand)this.GetValueThreadSafe(BackCommandProperty);
            }

            set
            {
                this.SetValueThreadSafe(BackCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the command of the "Next" button.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return (ICommand)this.GetValueThreadSafe(NextCommandProperty);
            }

            set
            {
                this.SetValueThreadSafe(NextCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the command that cancels the setup.
        /// </summary>
        public ICommand CancelSetupCommand
        {
            get
            {
                return (ICommand)this.GetValueThreadSafe(CancelSetupCommandProperty);
            }

            set
            {
                this.SetValueThreadSafe(CancelSetupCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the command that closes the wizard.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return (ICommand)this.GetValueThreadSafe(CloseCommandProperty);
            }

            set
            {
                this.SetValueThreadSafe(CloseCommandProperty, value);
            }
        }

        /// <summary>
        /// Gets and sets the subtitle of the main window's banner.
        /// </summary>
        public String BannerSubtitle
        {
            get
            {
                return (String)this.GetValueThreadSafe(BannerSubtitleProperty);
            }

            set
            {
                this.SetValueThreadSafe(BannerSubtitleProperty, value);
            }
        }

        #endregion
        //-------------------------------------------------------------------

        #region Methods

        /// <summary>
        /// Called when the Message property has changed.
        /// </summary>
        /// <param name="message">New message.</param>
        protected virtual void OnMessageChanged(String message)
        {
        }

        /// <summary>
        /// Called when the Messages property has changed.
        /// </summary>
        /// <param name="messages">New messages.</param>
        protected virtual void OnMessagesChanged(ObservableCollection<String> messages)
        {
        }

        /// <summary>
        /// Called when the Messages collection property has changed.
        /// </summary>
        /// <param name="sender">Sender of the changed event.</param>
        /// <param name="e">Collection event argument.</param>
        protected virtual void OnMessagesCollectionChanged(
            object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the wizard has changed.
        /// </summary>
        /// <param name="wizard">The new wizard.</param>
        /// <remarks>
        /// Wizard is the view model for the main window. It keeps track of all of the
        /// steps in the chain. It can configure what actions the "Back" and "Next" buttons
        /// perform and what their text is.
        /// </remarks>
        protected virtual void OnWizardChanged(Wizard wizard)
        {
            // A new wizard changes the targets of Back, Cancel, Close and Next, so every command
            // is rebuilt.
            this.UpdateCommands();
        }

        /// <summary>
        /// Called when the next action is changed.
        /// </summary>
        /// <param name="action">The new next action.</param>
        protected virtual void OnNextActionChanged(Action action)
        {
            // Only NextCommand depends on the action, but UpdateCommands rebuilds all the commands
            // together.
            this.UpdateCommands();
        }

        /// <summary>
        /// Called when the next action text is changed.
        /// </summary>
        /// <param name="nextActionText">New text for the "Next" button.</param>
        protected virtual void OnNextActionTextChanged(String nextActionText)
        {
        }

        /// <summary>
        /// Called when the next action non elevation flag is changed.
        /// </summary>
        /// <param name="nextActionRequiresElevation">New flag state.</param>
        protected virtual void OnNextActionRequiresElevationChanged(Boolean nextActionRequiresElevation)
        {
            // Worked cases: a true flag with a process that is not elevated gives a shield; a true
            // flag with a process that is already elevated gives none; a false flag always gives
            // none. Bundle.IsElevated is read only when this flag changes, not again later.
            if (nextActionRequiresElevation)
            {
                // Do not show the shield if the process is already elevated.
                this.ShowNextActionShield = !this.Bundle.IsElevated;
            }
            else
            {
                this.ShowNextActionShield = false;
            }
        }

        /// <summary>
        /// Called when the show next action shield flag is changed.
        /// </summary>
        /// <param name="showNextActionShield">New flag state.</param>
        protected virtual void OnShowNextActionShieldChanged(Boolean showNextActionShield)
        {
        }

        /// <summary>
        /// Generates the next command based on the state of the NextAction property.
        /// </summary>
        protected virtual void UpdateCommands()
        {
            // Every call replaces the commands with new RelayCommand objects rather than changing
            // the existing ones.
            if (null != this.Wizard)
            {
                // Back button always calls wizard goes back one step...
                this.BackCommand = new RelayCommand(this.Wizard.PreviousView);

                // Cancel always tries to cancel, the restart action for example will not cancel.
                this.CancelSetupCommand = new RelayCommand(this.Wizard.TryCancel);

                // Close always calls wizard close immediately
                this.CloseCommand = new RelayCommand(this.Wizard.Close);

                // Next button conditionally calls wizard next and next action if set...
                if (null == this.NextAction)
                {
                    // With no custom action, Next only advances the wizard.
                    this.NextCommand = new RelayCommand(this.Wizard.NextView);
                }
                else
                {
                    // The delegate reads this.NextAction when the button is clicked, not when the
                    // command is built, and runs it after NextView. If NextView throws, the custom
                    // action does not run.
                    this.NextCommand = new RelayCommand(delegate()
                            {
                                this.Wizard.NextView();

                                this.NextAction();
                            });
                }
            }
            else
            {
                // Without a wizard, Back, Cancel and Close have no target, so their commands are cleared.
                this.BackCommand = null;
                this.CancelSetupCommand = null;
                this.CloseCommand = null;

                if (null == this.NextAction)
                {
                    this.NextCommand = null;
                }
                else
                {
                    // Next button conditionally calls next action if set...
                    this.NextCommand = new RelayCommand(this.NextAction);
                }
            }
        }

        /// <summary>
        /// Resets the custom next button values so the next view doesn't misbehave.
        /// </summary>
        public virtual void ResetCustomNextButton()
        {
            // Clearing the action rebuilds NextCommand, so Next falls back to NextView alone, or
            // to null when there is no wizard.
            this.NextAction = null;
            // Resetting the flag also turns the shield off through its handler.
            this.NextActionRequiresElevation = false;
            // Restores the registered default text, so a custom label from this screen does not
            // carry over to the next one.
            this.NextActionText = Resource.Button_Next;
        }

        #endregion
        //-------------------------------------------------------------------
    }
}
