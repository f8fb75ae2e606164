/*
 * The root UI model: holds the wizard's views in their order and the one now shown. NextView and
 * PreviousView move along the list (Back only onto an interactive view); NextView(view) puts a
 * view right after the current one and shows it; Interrupt shows a view outside the list, and
 * PreviousView then returns to the view it interrupted. Close and Cancel raise WizardClosed and
 * WizardCancelled; TryCancel asks the user first (CancelSetupView), except where there is nothing
 * to cancel or an engine prompt waits for its answer.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Intel.Deployment.Bootstrapper.ViewModels;
using Intel.Deployment.Bootstrapper.Views;

namespace Intel.Deployment.Bootstrapper.Models
{
    public class Wizard : DependencyObjectBase
    {
        #region Fields

        private readonly List<View> _Views = new List<View>();

        private int _Index = -1;

        private NoInstallView _NoInstallView;

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty CurrentViewProperty =
            DO.DependencyPropertyRegister<Wizard, View>("CurrentView");

        public static readonly DependencyProperty TitleProperty =
            DO.DependencyPropertyRegister<Wizard, String>("Title");

        #endregion

        #region Events

        public event EventHandler WizardClosed;

        public event EventHandler WizardCancelled;

        #endregion

        #region Properties

        /// <summary>
        /// The view shown in the main window: the current view of the list, or an interrupting view.
        /// </summary>
        public View CurrentView
        {
            get { return (View)this.GetValueThreadSafe(CurrentViewProperty); }
            private set { this.SetValueThreadSafe(CurrentViewProperty, value); }
        }

        public String Title
        {
            get { return (String)this.GetValueThreadSafe(TitleProperty); }
            set { this.SetValueThreadSafe(TitleProperty, value); }
        }

        public bool HasNextView
        {
            get { return _Index + 1 < _Views.Count; }
        }

        /// <summary>
        /// The /noinstall preview window, which steps through every view of the wizard.
        /// </summary>
        public NoInstallView NoInstallView
        {
            get { return _NoInstallView; }
            set
            {
                _NoInstallView = value;
                _NoInstallView.ViewModel.Wizard = this;
            }
        }

        #endregion

        #region Navigation

        public void AddView(View view)
        {
            Attach(view);
            _Views.Add(view);
        }

        public void NextView()
        {
            if (HasNextView)
            {
                _Index++;
                CurrentView = _Views[_Index];
                Log.WriteLine("Changing view: {0}", CurrentView.GetType().Name);
            }
        }

        public void NextView(View view)
        {
            Attach(view);
            _Views.Insert(_Index + 1, view);
            NextView();
        }

        public void PreviousView()
        {
            if (_Index >= 0 && CurrentView != _Views[_Index])
            {
                // Leave the interrupting view for the view it interrupted.
                CurrentView = _Views[_Index];
            }
            else if (_Index > 0 && _Views[_Index - 1] is InteractiveView)
            {
                _Index--;
                CurrentView = _Views[_Index];
            }
        }

        public void Interrupt(View view)
        {
            Attach(view);
            CurrentView = view;
            Log.WriteLine("Interrupting with view: {0}", view.GetType().Name);
        }

        #endregion

        #region Closing

        public void Close()
        {
            WizardClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel()
        {
            WizardCancelled?.Invoke(this, EventArgs.Empty);
        }

        public void TryCancel()
        {
            var current = CurrentView;

            // Nothing is left to cancel on a result view; an engine prompt is answered by its own
            // buttons, since the engine waits for that answer.
            if (current is CancelSetupView || current is ModalInputView || (current != null && current.ViewModel is ResultViewModel))
            {
                return;
            }

            Interrupt(new CancelSetupView());
        }

        #endregion

        private void Attach(View view)
        {
            // An engine prompt is answered only by its own buttons, so the wizard's commands stay off it.
            if (view.ViewModel != null && !(view is ModalInputView))
            {
                view.ViewModel.Wizard = this;
            }
        }
    }
}
