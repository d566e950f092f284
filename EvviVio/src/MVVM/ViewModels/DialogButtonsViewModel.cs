/*
 * Builds dialog buttons from a ButtonOptions flag set and turns their clicks into a Result. The
 * buttons go into ButtonCollection, or straight into a StackPanel for the constructor that takes
 * one. Each button is tagged with its option and bound to ButtonDisableOptions and
 * ButtonInvisibleOptions through the nested converters. Its command is created on first use and
 * calls ButtonExecute. ButtonExecute stores the result, lets ButtonAction keep the owner open, and
 * then calls CloseAction; an owner such as BaseDialog supplies both delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvviVio.MVVM.ViewModels
{
    public class DialogButtonsViewModel:ViewModelBase
    {
        private CommandBase _okCommand;
        private CommandBase _yesCommand;
        private CommandBase _noCommand;
        private CommandBase _nextCommand;
        private CommandBase _previousCommand;
        private CommandBase _finishCommand;
        private CommandBase _cancelCommand;
        /// <summary>
        /// Flags of the buttons to disable; each button's IsEnabled binding reads this through
        /// ButtonEnableStatusConverter.
        /// </summary>
        private ButtonOptions _nDisableOptions;
        /// <summary>
        /// Flags of the buttons to collapse, read through ButtonVisibilityConverter.
        /// </summary>
        private ButtonOptions _nInvisibleOptions;
        /// <summary>
        /// Set only by the panel overload of Build_Button_List; Set_Button_Title falls back to its
        /// children when ButtonCollection is null.
        /// </summary>
        private StackPanel _buttonPanel;
        /// <summary>
        /// Caption resource keys by option, applied by Create_Button and Set_Button_Title so that a
        /// caption survives rebuilds.
        /// </summary>
        private Dictionary<ButtonOptions, string> _dicBtnTitleKey = new Dictionary<ButtonOptions, string>();
        public ObservableCollection<Button> ButtonCollection { get; set; }
        /// <summary>
        /// Holds the last clicked result. The owner may overwrite it, as BaseDialog does with
        /// Cancel on a close not caused by a button.
        /// </summary>
        public ButtonResult Result { get; set; }
        /// <summary>
        /// Called after a click that ButtonAction accepted; when null, a click only sets Result.
        /// </summary>
        public Action CloseAction { get; set; }
        /// <summary>
        /// Returns false to keep the owner open; when null, every click goes on to CloseAction.
        /// </summary>
        public Func<ButtonResult, bool> ButtonAction { get; set; }

        public ButtonOptions ButtonDisableOptions 
        {
            get 
            {
                return _nDisableOptions;
            }
            set
            {
                _nDisableOptions = value;
                // Raised so every button's IsEnabled binding reruns its converter.
                OnPropertyChanged("ButtonDisableOptions");
            }
        }

        public ButtonOptions ButtonInvisibleOptions
        {
            get
            {
                return _nInvisibleOptions;
            }
            set
            {
                _nInvisibleOptions = value;
                OnPropertyChanged("ButtonInvisibleOptions");
            }
        }

        /// <summary>
        /// Created once and reused, so every OK button this view model builds shares one command.
        /// It has no predicate, so only the IsEnabled binding disables the button.
        /// </summary>
        public CommandBase OKCommand
        {
            get
            {
                if (_okCommand == null)
                {
                    _okCommand = new CommandBase(
                                param => 
                                {
                                    ButtonExecute(ButtonResult.OK);
                                });
                }
                return _okCommand;
            }
        }

        /// <summary>
        /// Yes, No, Next, Previous, Finish and Cancel follow the same pattern, each passing its own
        /// ButtonResult to ButtonExecute.
        /// </summary>
        public CommandBase YesCommand
        {
            get
            {
                if (_yesCommand == null)
                {
                    _yesCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.Yes);
                                });
                }
                return _yesCommand;
            }
        }

        public CommandBase NoCommand
        {
            get
            {
                if (_noCommand == null)
                {
                    _noCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.No);
                                });
                }
                return _noCommand;
            }
        }

        public CommandBase NextCommand
        {
            get
            {
                if (_nextCommand == null)
                {
                    _nextCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.Next);
                                });
                }
                return _nextCommand;
            }
        }

        public CommandBase PreviousCommand
        {
            get
            {
                if (_previousCommand == null)
                {
                    _previousCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.Previous);
                                });
                }
                return _previousCommand;
            }
        }

        public CommandBase FinishCommand
        {
            get
            {
                if (_finishCommand == null)
                {
                    _finishCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.Finish);
                                });
                }
                return _finishCommand;
            }
        }

        public CommandBase CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new CommandBase(
                                param =>
                                {
                                    ButtonExecute(ButtonResult.Cancel);
                                });
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// ButtonCollection is not created here, so it stays null and the buttons exist only in the
        /// panel.
        /// </summary>
        public DialogButtonsViewModel(StackPanel buttonPanel, ButtonOptions options)
        {
            Build_Button_List(buttonPanel, options);
        }

        public DialogButtonsViewModel(ButtonOptions options)
        {
            // Created before the first build, because Build_Button_List clears and fills it.
            ButtonCollection = new ObservableCollection<Button>();
            Build_Button_List(options);
        }

        /// <summary>
        /// The key is stored first so later rebuilds use it too. Only the first button tagged with
        /// the option changes, since a build makes at most one per option. The buttons are those of
        /// ButtonCollection, or of the panel when the view model was made with one.
        /// </summary>
        public void Set_Button_Title(ButtonOptions option, string resourcekey)
        {
            _dicBtnTitleKey[option] = resourcekey;
            foreach (Button btn in (System.Collections.IEnumerable)ButtonCollection ?? _buttonPanel.Children)
            {
                if (option == (ButtonOptions)btn.Tag)
                {
                    btn.SetResourceReference(ContentControl.ContentProperty, _dicBtnTitleKey[option]);
                    break;
                }
            }
        }

        /// <summary>
        /// Buttons are added in a fixed order whatever the flags: OK, Yes, No, Previous, Next,
        /// Finish, Cancel. Example: flags Yes, No and Cancel yield three buttons in that order.
        /// Calling it again replaces the old buttons.
        /// </summary>
        public void Build_Button_List(ButtonOptions options)
        {
            ButtonCollection.Clear();
            if (options.HasFlag(ButtonOptions.OK))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.OK, "OK"));
            }
            if (options.HasFlag(ButtonOptions.Yes))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.Yes, "Yes"));
            }
            if (options.HasFlag(ButtonOptions.No))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.No, "No"));
            }
            if (options.HasFlag(ButtonOptions.Previous))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.Previous, "Previous"));
            }
            if (options.HasFlag(ButtonOptions.Next))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.Next, "Next"));
            }
            if (options.HasFlag(ButtonOptions.Finish))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.Finish, "Finish"));
            }
            if (options.HasFlag(ButtonOptions.Cancel))
            {
                ButtonCollection.Add(Create_Button(ButtonOptions.Cancel, "Cancel"));
            }
        }

        /// <summary>
        /// Same order as the other overload, but the buttons become the panel's children, and the
        /// panel is remembered for Set_Button_Title.
        /// </summary>
        public void Build_Button_List(StackPanel buttonPanel, ButtonOptions options)
        {
            _buttonPanel = buttonPanel;
            buttonPanel.Children.Clear();
            if (options.HasFlag(ButtonOptions.OK))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.OK, "OK"));
            }
            if (options.HasFlag(ButtonOptions.Yes))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.Yes, "Yes"));
            }
            if (options.HasFlag(ButtonOptions.No))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.No, "No"));
            }
            if (options.HasFlag(ButtonOptions.Previous))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.Previous, "Previous"));
            }
            if (options.HasFlag(ButtonOptions.Next))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.Next, "Next"));
            }
            if (options.HasFlag(ButtonOptions.Finish))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.Finish, "Finish"));
            }
            if (options.HasFlag(ButtonOptions.Cancel))
            {
                buttonPanel.Children.Add(Create_Button(ButtonOptions.Cancel, "Cancel"));
            }
        }

        private void ButtonExecute(ButtonResult result)
        {
            Result = result;
            // Example: under BaseDialog, a Cancel click sets Result to Cancel and calls
            // On_Button_Cancel_Click, and only a true return lets CloseAction close the window.
            // Result stays set even when the close is refused.
            if (ButtonAction == null || (ButtonAction != null && ButtonAction(result)))
            {
                if (CloseAction != null)
                {
                    CloseAction();
                }
            }
        }

        private Button Create_Button(ButtonOptions option, string strTitle)
        {
            Button btn = new Button();
            // The plain caption applies unless a resource key is registered for the option, which
            // then replaces it.
            btn.Content = strTitle;
            btn.Tag = option;
            btn.Margin = new Thickness(20, 0, 0, 0);
            // The bindings name no source, so they resolve against the button's DataContext. They
            // work when that is this view model, as under BaseDialog, which sets it on the window.
            var enableBinding = new Binding {Path = new PropertyPath("ButtonDisableOptions"),Converter = new ButtonEnableStatusConverter(),
                                             ConverterParameter = option};
            btn.SetBinding(UIElement.IsEnabledProperty, enableBinding);
            var visibilityBinding = new Binding { Path = new PropertyPath("ButtonInvisibleOptions"), Converter = new ButtonVisibilityConverter(), 
                                                  ConverterParameter = option};
            btn.SetBinding(UIElement.VisibilityProperty, visibilityBinding);
            if(_dicBtnTitleKey.ContainsKey(option))
            {
                // A resource reference follows later changes to that resource.
                btn.SetResourceReference(ContentControl.ContentProperty, _dicBtnTitleKey[option]);
            }

            // Enter presses IsDefault buttons and Esc presses IsCancel ones. OK, Yes, Next and
            // Finish are default, No and Cancel are cancel, and Previous is neither. Example: Yes
            // and No give Enter for Yes and Esc for No.
            switch (option)
            {
                case ButtonOptions.OK:
                    btn.Command = OKCommand;
                    btn.IsDefault = true;
                    break;
                case ButtonOptions.Yes:
                    btn.Command = YesCommand;
                    btn.IsDefault = true;
                    break;
                case ButtonOptions.No:
                    btn.Command = NoCommand;
                    btn.IsCancel = true;
                    break;
                case ButtonOptions.Next:
                    btn.Command = NextCommand;
                    btn.IsDefault = true;
                    break;
                case ButtonOptions.Previous:
                    btn.Command = PreviousCommand;
                    break;
                case ButtonOptions.Finish:
                    btn.Command = FinishCommand;
                    btn.IsDefault = true;
                    break;
                case ButtonOptions.Cancel:
                    btn.Command = CancelCommand;
                    btn.IsCancel = true;
                    break;
                default:
                    break;
            }

            return btn;
        }

        /// <summary>
        /// Turns ButtonDisableOptions into IsEnabled for the button whose option is the parameter.
        /// Example: disabled flags OK and Cancel give false for the OK button and true for Yes.
        /// </summary>
        public class ButtonEnableStatusConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                ButtonOptions options = (ButtonOptions)value;
                ButtonOptions buttonType = (ButtonOptions)parameter;
                if (options.HasFlag(buttonType))
                {
                    return false;
                }
                return true;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Same test for ButtonInvisibleOptions: a set flag collapses the button so it takes no
        /// space, and otherwise it is visible.
        /// </summary>
        public class ButtonVisibilityConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                ButtonOptions options = (ButtonOptions)value;
                ButtonOptions buttonType = (ButtonOptions)parameter;
                if (options.HasFlag(buttonType))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
