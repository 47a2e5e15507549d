/*
 * Holds two battery current limits, lets a dynamic property grid edit them, stores them through
 * ESerializer and reports accepted edits through OnValueUpdated. Both limits default to 99999,
 * which the grid help text treats as no limit. Each edit passes through a pre-change handler that
 * accepts the new value only if it differs from the current one and is positive.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.Perio;

namespace NaviModel.ROV_Protocols {
  internal class CurrentLimiter {

    public double CurrentRateLimit = 99999;
    public double MaxCurrentLimit = 99999;

    public event ValueUpdate OnValueUpdated;
    public delegate void ValueUpdate(PowerUpdateType updateType, double update);

    /// <summary>
    /// oldValue is cast to CurrentLimiter and its current field is compared with the proposed
    /// value; returning false rejects the edit. Example: with a current value of 50, a proposal of
    /// 50 or -5 is rejected without an event, while 40 raises CurrentRateLimit with 40 and is
    /// accepted.
    /// </summary>
    private bool OnCurrentRateLimitPreChanged(object oldValue, object newValue) {
      CurrentLimiter currentLimiter = (CurrentLimiter)oldValue;
      double newCurrentLimit = (double)newValue;

      if (currentLimiter.CurrentRateLimit == newCurrentLimit) { return false; }

      if (newCurrentLimit <= 0) { return false; }

      OnValueUpdated?.Invoke(PowerUpdateType.CurrentRateLimit, newCurrentLimit);

      return true;
    }

    private bool OnMaxCurrentLimitPreChanged(object oldValue, object newValue) {
      CurrentLimiter currentLimiter = (CurrentLimiter)oldValue;
      double newCurrentLimit = (double)newValue;

      if (currentLimiter.MaxCurrentLimit == newCurrentLimit) { return false; }

      if (newCurrentLimit <= 0) { return false; }

      OnValueUpdated?.Invoke(PowerUpdateType.MaxCurrentLimit, newCurrentLimit);

      return true;
    }

    /// <summary>
    /// Its name matches the string passed to addDouble for the rate-limit row, so renaming one
    /// means changing the other.
    /// </summary>
    private double GetCurrentRateLimit {
      get {
        return CurrentRateLimit;
      }
      set {
        CurrentRateLimit = value;
      }
    }

    private double GetMaxCurrentLimit {
      get {
        return MaxCurrentLimit;
      }
      set {
        MaxCurrentLimit = value;
      }
    }

    public void GetDynamicGrid(dynamicGridContent dgc) {
      // The client object is set before the rows are added and restored after the last one.
      DynamicClientObject.SetClientObject(dgc, this);

      dgc.addCategory("Power");
      dynamicEntry currentDrawRateLimitParameter;
      currentDrawRateLimitParameter = (dynamicEntry)dgc.addDouble("Current rate limit", "GetCurrentRateLimit", "",
        1.0, "Battery current draw rate limit in amps per second. Set to 99999 if you don't want to limit current rate.");
      currentDrawRateLimitParameter.setReadOnly(false);
      currentDrawRateLimitParameter.onPreChanged += OnCurrentRateLimitPreChanged;

      dynamicEntry maxCurrentDrawParameter;
      maxCurrentDrawParameter = (dynamicEntry)dgc.addDouble("Max current limit", "GetMaxCurrentLimit", "",
        1.0, "The max current load in amps. Set to 99999 to disregard max current load.");
      maxCurrentDrawParameter.setReadOnly(false);
      maxCurrentDrawParameter.onPreChanged += OnMaxCurrentLimitPreChanged;

      DynamicClientObject.RestoreClientObject(dgc);
    }

    public void Serialize(ESerializer ser) {
      // Fields are passed by ref under fixed key names, so the serializer can assign them
      // directly.
      ser.SerializeDouble(ref CurrentRateLimit, "CurrentRateLimit");
      ser.SerializeDouble(ref MaxCurrentLimit, "MaxCurrentLimit");
    }

    public enum PowerUpdateType {
      CurrentRateLimit,
      MaxCurrentLimit
    }

  }
}
