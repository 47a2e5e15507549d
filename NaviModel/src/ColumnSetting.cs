/*
 * Holds one grid column's header, bound property name, width, visibility and display order. It
 * stores these through the ESerializer under fixed keys and raises change events so a bound view
 * can refresh. Width reads as 0 while the column is hidden but keeps the stored width, so making
 * the column visible again brings that width back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel;

[DebuggerDisplay("_header = {_header} _displayIndex = {_displayIndex}")]
public class ColumnSetting : ESerializable, INotifyPropertyChanged, dynamicGridContent.IPropertyHost
{
    private bool _visible = true;
    private int _displayIndex = -1;
    private double _width = 100.0;
    private string _propertyName;
    private string _header;

    public string Header { get => _header; set => _header = value; }

    public string PropertyName { get => _propertyName; set => _propertyName = value; }

    public double Width
    {
        // A hidden column reports 0, while _width keeps its value; for example, a stored 150 is
        // returned again once Visible is set back to true.
        get => _visible ? _width : 0;
        set
        {
            // Writing 0, as a collapsed column might, is ignored so the last non-zero width
            // survives; the change event still fires.
            if (value != 0)
                _width = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// Raises the Width notification because visibility changes the value the Width getter returns.
    /// </summary>
    public bool Visible { get => _visible; set { _visible = value; OnPropertyChanged(nameof(Width)); } }
    public int DisplayIndex { get => _displayIndex; set { _displayIndex = value; OnPropertyChanged(); } }


    public ColumnSetting() { }

    public ColumnSetting(string header, string propertyName, int displayIndex)
    {
        this.Header = header;
        this.PropertyName = propertyName;
        this.DisplayIndex = displayIndex;
    }
    public ColumnSetting(string header, string propertyName, int displayIndex, bool visible)
    {
        this.Header = header;
        this.PropertyName = propertyName;
        this.DisplayIndex = displayIndex;
        this.Visible = visible;
    }
    #region ESerializable

    public void Serialize(ESerializer ser)
    {
        // Fields are passed by ref, so the serializer can read or write them in place. The raw
        // _width is stored, not the 0 reported while hidden.
        ser.SerializeString(ref _header, "Header");
        ser.SerializeString(ref _propertyName, "PropertyName");
        ser.SerializeDouble(ref _width, "width");
        ser.SerializeBool(ref _visible, "Visible");
        ser.SerializeInt(ref _displayIndex, "DisplayIndex");
    }

    public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
    {

    }

    public string GetTypeName()
    {
        return s_GetTypeName();
    }

    public static string s_GetTypeName()
    {
        return "ColumnSetting";
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public void GetDynamicGrid(dynamicGridContent dgc)
    {
        // Header must be non-null here because ToString is called on it.
        dgc.addCategory(Header.ToString());
        dgc.addDoubleReadOnly("Width", _width).setReadOnly(true);
        dgc.addBool("Visible", nameof(_visible), "").setReadOnly(true);
    }
}
