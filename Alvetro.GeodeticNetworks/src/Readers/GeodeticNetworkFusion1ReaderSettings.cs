/*
 * Holds the user-editable options for a Fusion 1 import: the database file path and default
 * standard deviations for easting, northing, vertical and travel time. The instance is its own
 * auto-form host. ExposeGui binds each backing field by reference, so the generated form edits
 * these fields in place. ReaderSource is an alias for the file path, and the reader sets it when
 * it opens a file.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

public class GeodeticNetworkFusion1ReaderSettings : Host, IGeodeticNetworkReaderSettings
{
    const string AutoHostFormCaption = "Fusion 1 Database Import";

    private string _sSonardyneMdbFile = string.Empty;

    /// <summary>
    /// The three coordinate defaults are 0.01 and the travel-time default is 0.001 s; they apply
    /// until the form or a setter changes them.
    /// </summary>
    private double _defaultSdEasting = 0.01;
    private double _defaultSdNorthing = 0.01;
    private double _defaultSdVertical = 0.01;
    private double _defaultSdTravelTime_s = 0.001;

    public GeodeticNetworkFusion1ReaderSettings()
    {
        _sSonardyneMdbFile = string.Empty;
    }

    public string SonardyneFusionMdbFile
    {
        get
        {
            return _sSonardyneMdbFile;
        }
        set
        {
            _sSonardyneMdbFile = value;
        }
    }

    public double DefaultSdEasting
    {
        get
        {
            return _defaultSdEasting;
        }
        set
        {
            _defaultSdEasting = value;
        }
    }

    public double DefaultSdNorthing
    {
        get
        {
            return _defaultSdNorthing;
        }
        set
        {
            _defaultSdNorthing = value;
        }
    }


    public double DefaultSdVertical
    {
        get
        {
            return _defaultSdVertical;
        }
        set
        {
            _defaultSdVertical = value;
        }
    }

    public double DefaultSdTravelTime
    {
        get
        {
            return _defaultSdTravelTime_s;
        }
        set
        {
            _defaultSdTravelTime_s = value;
        }
    }

    public void ExposeGui(Handler autoCtrlHandler)
    {
        autoCtrlHandler.Section("Sonardyne Fusion Import");
        // Passing the backing field by ref lets the form write straight into it without going
        // through the property setter.
        autoCtrlHandler.String("Fusion MDB File", ref _sSonardyneMdbFile);
        autoCtrlHandler.Section("Default SD");
        autoCtrlHandler.DoubleWithXYUnit("SD Easting", ref _defaultSdEasting);
        autoCtrlHandler.DoubleWithXYUnit("SD Northing", ref _defaultSdNorthing);
        autoCtrlHandler.DoubleWithZUnit("SD Vertical", ref _defaultSdVertical);
        autoCtrlHandler.DoubleWithTravelTimeUnit("SD Traveltime", ref _defaultSdTravelTime_s, 1);
    }

    public Host GetAutoFormHostSettings() => this;

    public string GetAutoFormHostCaption() => AutoHostFormCaption;

    /// <summary>
    /// Reads and writes through SonardyneFusionMdbFile, so both names always hold the same path.
    /// </summary>
    public string ReaderSource { get => SonardyneFusionMdbFile; set => SonardyneFusionMdbFile = value; }
}
