/*
 * Holds the options for a Fusion 2 XML import: the XML file path, a project name and default
 * standard deviations for easting, northing, vertical and travel time. The instance is its own
 * auto-form host. ExposeGui binds each backing field by reference, so edits in the generated form
 * land directly in these fields. The project name starts as a fixed caption and becomes the only
 * entry that the XML reader reports as its project list.
 */
namespace Alvetro.GeodeticNetworks.Readers;

using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

public class GeodeticNetworkFusion2ReaderXmlSettings : Host, IGeodeticNetworkReaderSettings
{
    const string AutoFormHostFormCaption = "Fusion 2 XML Import";

    private string _sSonardyneFusion2XmlFile = string.Empty;
    /// <summary>
    /// The reader's GetProjectList returns this value as it stands, so whatever is set here is the
    /// single project name callers see.
    /// </summary>
    private string _sProjectName = "New Fusion 2 XML Network";

    private double _defaultSdEasting = 0.01;
    private double _defaultSdNorthing = 0.01;
    private double _defaultSdVertical = 0.01;
    /// <summary>
    /// The coordinate defaults are 0.01 and the travel-time default is 0.001 s.
    /// </summary>
    private double _defaultSdTravelTime_s = 0.001;

    public GeodeticNetworkFusion2ReaderXmlSettings()
    {
        _sSonardyneFusion2XmlFile = string.Empty;
    }

    public string SonardyneFusionFusion2XmlFile
    {
        get
        {
            return _sSonardyneFusion2XmlFile;
        }
        set
        {
            _sSonardyneFusion2XmlFile = value;
        }
    }

    public string ProjectName
    {
        get
        {
            return _sProjectName;
        }
        set
        {
            _sProjectName = value;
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
        autoCtrlHandler.Section("Sonardyne Fusion 2 XML Import");
        // Binding by ref lets the form write each field without going through the property
        // setters.
        autoCtrlHandler.String("Fusion XML File", ref _sSonardyneFusion2XmlFile);
        autoCtrlHandler.Section("Project", false);
        autoCtrlHandler.String("Project Name", ref _sProjectName, null, true);
        autoCtrlHandler.Section("Default SD", false);
        autoCtrlHandler.DoubleWithXYUnit("SD Easting", ref _defaultSdEasting);
        autoCtrlHandler.DoubleWithXYUnit("SD Northing", ref _defaultSdNorthing);
        autoCtrlHandler.DoubleWithZUnit("SD Vertical", ref _defaultSdVertical);
        autoCtrlHandler.DoubleWithTravelTimeUnit("SD Travel Time", ref _defaultSdTravelTime_s, 1);
    }

    public Host GetAutoFormHostSettings()
    {
        return this;
    }

    public string GetAutoFormHostCaption() => AutoFormHostFormCaption;

    /// <summary>
    /// Aliases the XML file path, so setting either property changes both.
    /// </summary>
    public string ReaderSource { get => SonardyneFusionFusion2XmlFile; set => SonardyneFusionFusion2XmlFile = value; }
}
