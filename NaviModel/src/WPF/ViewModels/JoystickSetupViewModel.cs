/*
 * Shows joystick settings for editing: per-axis gains, plain and shifted button bindings, axis
 * bindings and connection status. The view model caches the global joystick handler and builds its
 * lists once in the constructor. It then keeps them current by listening to the handler's
 * connection, property and gain events, and CheckConnection moves those subscriptions over if the
 * global handler has been replaced. Row items write edits to the global handler and then read back
 * what it holds, so the UI shows the handler's value. Commands route view button presses into item
 * methods or handler rebinding calls.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using NaviModel.ROV_Protocols.Joystick_Information;
using PrisaVex.WpfControlLibrary.Utilities;
using NaviModel.ROV_Protocols;
using System.Windows.Media;
using PrisaVex.WpfControlLibrary.UserControls;
using Alvetro.Utils;
using NaviModel.WPF.UserControls;
using Action = System.Action;

namespace NaviModel.WPF.ViewModels
{
  public class JoystickSetupViewModel : NotifyProperyChangedBase
  {
    public ICommand ShiftKeyBindCommand { get; set; }
    public ICommand RefreshCommand { get; set; }
    public ICommand ResetCommand { get; set; }

    /// <summary>
    /// Indicator brushes are looked up by key in the constructor; the as-casts leave a brush null
    /// if its key is missing or is not a solid brush.
    /// </summary>
    private SolidColorBrush redBrush;
    private SolidColorBrush yellowBrush;
    private SolidColorBrush greenBrush;

    public ObservableCollection<GainItem> GainItems { get; set; }
    public ObservableCollection<ButtonCategory> ButtonCategories { get; set; }
    public ObservableCollection<AxisBindingListItem> AxisbindingList { get; set; }

    public NotifiableProperty<string> JoystickShiftButtonText { get; set; } =
      new NotifiableProperty<string>();

    public NotifiableProperty<bool> JoystickShiftButtonChecked { get; set; } =
      new NotifiableProperty<bool>() { Property = false };

    public NotifiableProperty<Visibility> RefreshVisibility { get; set; } =
      new NotifiableProperty<Visibility>() { Property = Visibility.Collapsed };

    public NotifiableProperty<string> JoystickName { get; set; } =
      new NotifiableProperty<string>() { Property = "Joystick Name" };

    public NotifiableProperty<SolidColorBrush> ConectionBrush { get; set; } =
      new NotifiableProperty<SolidColorBrush>() { Property = new SolidColorBrush(Colors.Red) };

    public NotifiableProperty<string> ConnectionStatusString { get; set; } =
      new NotifiableProperty<string>();

    /// <summary>
    /// The cached handler is compared with the global one in CheckConnection to detect a
    /// replacement; universalGain falls back to 0.5 when no global handler exists yet.
    /// </summary>
    private JoystickHandler _joystickHandler = NaviModel.ROV_Protocols.ROV.JoystickHandler;
    private double universalGain = NaviModel.ROV_Protocols.ROV.JoystickHandler?.JoystickGain.Universal ?? .5;

    public JoystickSetupViewModel()
    {
      // RefreshCommand keeps a reference to this instance so it can call CheckConnection.
      ShiftKeyBindCommand = new ButtonKeyBindCommand {OnButtonPress = OnShiftClick};
      RefreshCommand = new RefreshCommand { ViewModel = this };
      ResetCommand = new ResetCommand();

      ResourceDictionary rd = new ResourceDictionary();
      rd.Source = new Uri("/PrisaVex.WpfControlLibrary;component/ResourceDictionaries/StyleCollection.xaml",
        UriKind.RelativeOrAbsolute);
      greenBrush = rd["Brush.Indicator.Positive.Light"] as SolidColorBrush;
      yellowBrush = rd["Brush.Indicator.Warning.Light"] as SolidColorBrush;
      redBrush = rd["Brush.Indicator.Negative.Light"] as SolidColorBrush;

      // The lists must exist before ConnectSubscriptions, which subscribes each axis row, and
      // before UpdateButtons, which walks ButtonCategories.
      PopulateGainList();
      PopulateButtonMappingList();
      PopulateAxisMappingList();
      ConnectSubscriptions();
      CheckConnection();
      UpdateButtons();

      // OnLoad is reached through the type rather than the cached instance, so this subscription
      // survives a handler swap and re-checks the connection whenever it is raised.
      JoystickHandler.OnLoad += OnLoad;
    }

    ~JoystickSetupViewModel()
    {
      DisconnectSubscriptions();
      JoystickHandler.OnLoad -= OnLoad;
    }

    /// <summary>
    /// Must remove exactly what ConnectSubscriptions added, including each axis row's handler, or
    /// the old handler keeps updating these rows.
    /// </summary>
    private void DisconnectSubscriptions()
    {
      _joystickHandler.OnConnectionChange -= _joystickHandler_OnConnectionChange;
      _joystickHandler.PropertyChanged -= _joystickHandlerPropertyChanged;
      _joystickHandler.JoystickGain.PropertyChanged -= _joystickGainChanged;

      foreach (var item in this.AxisbindingList)
      {
        _joystickHandler.PropertyChanged -= item.JoystickHandlerPropertyChanged;
      }
    }

    private void ConnectSubscriptions()
    {
      _joystickHandler.OnConnectionChange += _joystickHandler_OnConnectionChange;
      _joystickHandler.PropertyChanged += _joystickHandlerPropertyChanged;
      _joystickHandler.JoystickGain.PropertyChanged += _joystickGainChanged;

      foreach (var item in this.AxisbindingList)
      {
        _joystickHandler.PropertyChanged += item.JoystickHandlerPropertyChanged;
      }
    }

    /// <summary>
    /// If the global handler changed, subscriptions move to the new one and the button texts are
    /// refreshed. A disconnected handler is then asked to connect and the status fields are
    /// updated. Nothing happens while the cached handler is null.
    /// </summary>
    public void CheckConnection()
    {
      if (_joystickHandler != null)
      {
        if (_joystickHandler != NaviModel.ROV_Protocols.ROV.JoystickHandler)
        {
          DisconnectSubscriptions();
          _joystickHandler = NaviModel.ROV_Protocols.ROV.JoystickHandler;
          ConnectSubscriptions();
          UpdateButtons();
        }

        if (!_joystickHandler.Connected)
        {
          _joystickHandler.Connect();
        }

        UpdateConnection();
      }
    }

    /// <summary>
    /// Going through the setters means each write-back is skipped because the values already match,
    /// so only the cached values and their notifications change.
    /// </summary>
    private void UpdateGains()
    {
      UniversalGain = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Universal;

      foreach (GainItem item in GainItems)
      {
        item.GainValue = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Gains[item.Axis];
      }
    }

    /// <summary>
    /// The shift label is left untouched while the shift button itself is being rebound (button
    /// mode on, shift flag not false, no action chosen), so its checked toggle stays as the user
    /// set it.
    /// </summary>
    private void UpdateButtons()
    {
      if (!(NaviModel.ROV_Protocols.ROV.JoystickHandler.UIButtonMode &&
          NaviModel.ROV_Protocols.ROV.JoystickHandler.RebindablShift != false &&
          NaviModel.ROV_Protocols.ROV.JoystickHandler.RebindableAction == null))
      {
        JoystickShiftButtonText.Property = _joystickHandler.JoystickButtonHandler.GetShiftButton();
        JoystickShiftButtonChecked.Property = false;
      }

      foreach (var category in this.ButtonCategories)
      {
        foreach (var item in category.ButtonBindingList)
        {
          item.ButtonText = _joystickHandler.JoystickButtonHandler.GetButtonString(item.Action, false);
          item.ShiftButtonText = _joystickHandler.JoystickButtonHandler.GetButtonString(item.Action, true);

          // Only the row being rebound keeps a toggle checked: the shifted one when RebindablShift
          // is true, otherwise the plain one. Every other row has both toggles cleared.
          if (item.Action != NaviModel.ROV_Protocols.ROV.JoystickHandler.RebindableAction)
          {
            item.BtnCheck = false;
            item.ShiftBtnCheck = false;
          }
          else if (NaviModel.ROV_Protocols.ROV.JoystickHandler.RebindablShift == true)
          {
            item.BtnCheck = false;
          }
          else
          {
            item.ShiftBtnCheck = false;
          }
        }
      }
    }

    /// <summary>
    /// Gives the lambda a concrete delegate type so it can be passed to Invoke.
    /// </summary>
    private delegate void OnConnectionChangeDelegate();

    /// <summary>
    /// The refresh button is shown only while disconnected, next to a warning brush.
    /// </summary>
    private void UpdateConnection()
    {
      if (_joystickHandler.Connected)
      {
        JoystickName.Property = _joystickHandler.JoystickName;
        ConectionBrush.Property = greenBrush;
        ConnectionStatusString.Property = "Connected";
        RefreshVisibility.Property = Visibility.Collapsed;
      }
      else
      {
        JoystickName.Property = "Joystic not found";
        ConectionBrush.Property = yellowBrush;
        ConnectionStatusString.Property = "Not connected";
        RefreshVisibility.Property = Visibility.Visible;
      }
    }

    /// <summary>
    /// Adds one gain row per JoystickAxis value except Light, in enum order, seeded from the
    /// handler's current gains.
    /// </summary>
    private void PopulateGainList()
    {
      GainItems = new ObservableCollection<GainItem>();

      foreach (var value in Enum.GetValues(typeof(JoystickAxis)))
      {
        var axis = (JoystickAxis) value;
        if (axis != JoystickAxis.Light)
        {
          GainItems.Add(new GainItem
          {
            Title = axis.FriendlyName(),
            Axis = axis,
            GainValue = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Gains[axis]
          });
        }
      }
    }

    /// <summary>
    /// Builds categories in Category enum order and leaves out any that have no actions, so no
    /// empty header is shown.
    /// </summary>
    private void PopulateButtonMappingList()
    {
      ButtonCategories = new ObservableCollection<ButtonCategory>();
      foreach (var value in Enum.GetValues(typeof(Category)))
      {
        var category = (Category) value;
        ButtonCategory vCategory = new ButtonCategory(category.FriendlyName());
        // Each action map entry's key is the action id used for binding, and its value carries the
        // category and the display name.
        foreach (var action in _joystickHandler.JoystickButtonHandler.GetActions.Where(x => x.Value.Category == category))
        {
          var buttonText = _joystickHandler.JoystickButtonHandler.GetButtonString(action.Key);
          var shiftbuttontext = _joystickHandler.JoystickButtonHandler.GetButtonString(action.Key, true);

          vCategory.ButtonBindingList.Add(new ButtonBindingListItem(action.Key)
          {
            ButtonTitle = action.Value.Action.FriendlyName(),
            ButtonText = buttonText,
            ShiftButtonText = shiftbuttontext
          });
        }

        if (vCategory.ButtonBindingList.Count() != 0)
        {
          ButtonCategories.Add(vCategory);
        }
      }
    }

    /// <summary>
    /// Unlike the gain list, every axis gets a row here, Light included, showing its current
    /// binding text and live value.
    /// </summary>
    private void PopulateAxisMappingList()
    {
      AxisbindingList = new ObservableCollection<AxisBindingListItem>();

      foreach (var value in Enum.GetValues(typeof(JoystickAxis)))
      {
        var axis = (JoystickAxis) value;
        var item = new AxisBindingListItem();

        item.AxisName = axis.FriendlyName();
        item.Axis = axis;
        item.ButtonText = _joystickHandler.JoystickAxisHandler.GetAxis(axis);
        item.AxisValue = _joystickHandler.JoystickValues[axis];
        AxisbindingList.Add(item);
      }
    }

    /// <summary>
    /// Runs after the shift toggle has flipped: unchecked cancels any pending binding, and checked
    /// starts a shift binding with a null action.
    /// </summary>
    public void OnShiftClick()
    {
      if (JoystickShiftButtonChecked.Property == false)
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.StopButtonBinding();
      }
      else
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.SetActionInputButton(null, true);
      }
    }

    private void OnLoad(object sender, EventArgs e)
    {
      CheckConnection();
    }

    /// <summary>
    /// Connection changes may arrive off the UI thread. The call is re-entered through
    /// GlobalSingleton.MF.Invoke, where InvokeRequired is false and the status can be updated.
    /// </summary>
    private void _joystickHandler_OnConnectionChange(object sender, EventArgs e)
    {
      if (GlobalSingleton.InvokeRequired)
      {
        GlobalSingleton.MF.Invoke((OnConnectionChangeDelegate)(() => { _joystickHandler_OnConnectionChange(sender, e); }));
      }
      else
      {
        UpdateConnection();
      }
    }

    private void _joystickHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only the ButtonChange notification rebuilds button texts and toggles; the axis rows listen
      // to the same event themselves.
      if (e.PropertyName == "ButtonChange") UpdateButtons();
    }

    private void _joystickGainChanged(object sender, PropertyChangedEventArgs e)
    {
      UpdateGains();
    }

    /// <summary>
    /// Reads and writes the handler's flag directly, with no local copy and no change notification
    /// from this view model.
    /// </summary>
    public bool IsUniversalGain
    {
      get => _joystickHandler.JoystickGain.IsUniversalGain;
      set => _joystickHandler.JoystickGain.IsUniversalGain = value;
    }

    /// <summary>
    /// Writes to the handler only when the value differs, then caches whatever the handler now
    /// holds. For example, setting 0.8 while the handler holds 0.5 writes 0.8; if the handler keeps
    /// it, the cache moves from 0.5 to 0.8 and a change is raised.
    /// </summary>
    public double UniversalGain
    {
      get => universalGain;
      set
      {
        if (value != NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Universal)
        {
          NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Universal = value;
        }

        if (NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Universal != universalGain)
        {
          SetProperty(ref universalGain, NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Universal);
        }
      }
    }
  }

  /// <summary>
  /// One gain row per axis. gainValue starts at 0.5 until the initializer or UpdateGains runs the
  /// setter.
  /// </summary>
  public class GainItem : NotifyProperyChangedBase
  {
    public string Title { get; set; }
    public JoystickAxis Axis { get; set; }
    private double gainValue = 0.5;

    /// <summary>
    /// The setter writes the gain only if it differs from the handler's, then copies the handler's
    /// value into the cache. During population the handler already holds 0.7, so nothing is written
    /// and the cache moves from 0.5 to 0.7.
    /// </summary>
    public double GainValue
    {
      get => gainValue;
      set
      {
        if (value != NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Gains[Axis])
        {
          NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.SetGain(Axis, value);
        }

        if (gainValue != NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Gains[Axis])
        {
          SetProperty(ref gainValue, NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickGain.Gains[Axis]);
        }
      }
    }
  }

  /// <summary>
  /// One action row with a plain and a shifted binding; Action is the key from the handler's action
  /// map.
  /// </summary>
  public class ButtonBindingListItem : NotifyProperyChangedBase
  {
    public string ButtonTitle { get; set; }
    public int Action { get; set; }

    private bool btnCheck;

    public bool BtnCheck
    {
      get => btnCheck;
      set { SetProperty(ref btnCheck, value); }
    }

    private bool shiftBtnCheck;

    public bool ShiftBtnCheck
    {
      get => shiftBtnCheck;
      set { SetProperty(ref shiftBtnCheck, value); }
    }

    private string buttonText;

    public string ButtonText
    {
      get => buttonText;
      set { SetProperty(ref buttonText, value); }
    }

    private string shiftButtonText;

    public string ShiftButtonText
    {
      get => shiftButtonText;
      set { SetProperty(ref shiftButtonText, value); }
    }

    /// <summary>
    /// Runs after the toggle has flipped: unchecked cancels any pending binding, and checked starts
    /// binding the plain button for this action.
    /// </summary>
    public void OnButtonClick()
    {
      if (BtnCheck == false)
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.StopButtonBinding();
      }
      else
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.SetActionInputButton(Action);
      }
    }

    /// <summary>
    /// Same as OnButtonClick, but uses the shift toggle and requests the shifted binding.
    /// </summary>
    public void OnShiftButtonClick()
    {
      if (ShiftBtnCheck == false)
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.StopButtonBinding();
      }
      else
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.SetActionInputButton(Action, true);
      }
    }

    public ICommand KeyBindCommand { get; set; }
    public ICommand ShiftKeyBindCommand { get; set; }

    public ButtonBindingListItem(int action)
    {
      this.Action = action;
      this.KeyBindCommand = new ButtonKeyBindCommand { OnButtonPress = OnButtonClick };
      this.ShiftKeyBindCommand = new ButtonKeyBindCommand { OnButtonPress = OnShiftButtonClick };
    }
  }

  /// <summary>
  /// Groups binding rows under a display title; the list starts empty and is filled by
  /// PopulateButtonMappingList.
  /// </summary>
  public class ButtonCategory
  {
    public string CategoryTitle { get; set; }

    public ObservableCollection<ButtonBindingListItem> ButtonBindingList { get; set; }

    public ButtonCategory(string categoryTitle)
    {
      CategoryTitle = categoryTitle;

      ButtonBindingList = new ObservableCollection<ButtonBindingListItem>();
    }
  }

  /// <summary>
  /// Calls whatever callback it was given, so OnButtonPress must be set before the command runs.
  /// </summary>
  internal class ButtonKeyBindCommand : CommandBase
  {
    public Action OnButtonPress { get; set; }

    public override void Execute(object parameter)
    {
      OnButtonPress();
    }
  }

  /// <summary>
  /// Lets the view retry the connection; its button is visible only while disconnected.
  /// </summary>
  internal class RefreshCommand : CommandBase
  {
    public JoystickSetupViewModel ViewModel { get; set; }

    public override void Execute(object parameter)
    {
      ViewModel.CheckConnection();
    }
  }

  /// <summary>
  /// Axis binding row. State moves the slider button between Initial, Info and SetValue while the
  /// handler is in axis binding mode.
  /// </summary>
  public class AxisBindingListItem : NotifyProperyChangedBase
  {
    public string AxisName { get; set; }

    private double axisValue;

    public double AxisValue
    {
      get => axisValue;
      set
      {
        SetProperty(ref axisValue, value);
      }
    }


    private double maxValue;

    public double MaxValue
    {
      get => maxValue;
      set { SetProperty(ref maxValue, value); }
    }

    public JoystickAxis Axis { get; set; }

    private string buttonText;

    public string ButtonText
    {
      get => buttonText;
      set { SetProperty(ref buttonText, value); }
    }

    private bool reversed;

    /// <summary>
    /// Writes the direction to the handler only if it differs, then caches the requested value
    /// instead of reading it back the way the gains do.
    /// </summary>
    public bool Reversed
    {
      get => reversed;
      set
      {
        if (value != NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickDirection.GetDirections[Axis])
        {
          NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickDirection.Set(Axis, value);
        }

        if (reversed != value)
        {
          SetProperty(ref reversed, value);
        }
      }
      }

    public ICommand AxisBindCommand { get; set; }

    public AxisBindingListItem()
    {
      AxisBindCommand = new AxisBindCommand { Item = this };
    }

    private SliderButton.States state;

    public SliderButton.States State
    {
      get => state;
      set
      {
        SetProperty(ref state, value);
      }
    }

    /// <summary>
    /// From Initial, it shows the prompt, switches to Info and puts the handler into axis binding
    /// for this axis. From any other state it stops axis binding, and the row is reset the next
    /// time the handler reports a property change.
    /// </summary>
    public void OnPress()
    {
      if (State == SliderButton.States.Initial)
      {
        State = SliderButton.States.Info;
        this.ButtonText = "Move Joystick to desired Orientation";
        NaviModel.ROV_Protocols.ROV.JoystickHandler.SetAxisbindingMode(Axis);
      }
      else
      {
        NaviModel.ROV_Protocols.ROV.JoystickHandler.StopAxisBinding();
      }
    }

    /// <summary>
    /// Runs on every handler property change. While this axis is being rebound it shows the highest
    /// value seen: 0 keeps Info, and for example 0.6 sets SetValue with MaxValue and AxisValue both
    /// at 0.6. Otherwise it returns to Initial and shows the current binding text and live value.
    /// </summary>
    public void JoystickHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (NaviModel.ROV_Protocols.ROV.JoystickHandler.UIAxisMode &&
          NaviModel.ROV_Protocols.ROV.JoystickHandler.RebindingJoystickAxis == this.Axis)
      {
        if (NaviModel.ROV_Protocols.ROV.JoystickHandler.HighestValue == 0) State = SliderButton.States.Info;
        else State = SliderButton.States.SetValue;
        this.MaxValue = NaviModel.ROV_Protocols.ROV.JoystickHandler.HighestValue;
        this.AxisValue = this.MaxValue;
        this.Reversed = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickDirection.GetDirections[Axis];
      }
      else
      {
        State = SliderButton.States.Initial;
        this.ButtonText = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickAxisHandler.GetAxis(Axis);
        this.AxisValue = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickValues[Axis];
        this.Reversed = NaviModel.ROV_Protocols.ROV.JoystickHandler.JoystickDirection.GetDirections[Axis];
      }
    }
  }

  /// <summary>
  /// Forwards to the row's OnPress; the row sets Item in its own constructor.
  /// </summary>
  internal class AxisBindCommand : CommandBase
  {
    public AxisBindingListItem Item;

    public override void Execute(object parameter)
    {
      Item.OnPress();
    }
  }

  /// <summary>
  /// The parameter's text picks the reset: "resetButton" resets button bindings, "resetAxis" resets
  /// axis bindings, and any other text does nothing.
  /// </summary>
  internal class ResetCommand : CommandBase
  {
    public override void Execute(object parameter)
    {
      if (parameter.ToString() == "resetButton") NaviModel.ROV_Protocols.ROV.JoystickHandler.ResetButtons();
      else if (parameter.ToString() == "resetAxis") NaviModel.ROV_Protocols.ROV.JoystickHandler.ResetAxis();
    }
  }
}
