using System.Collections.ObjectModel;

namespace NaviModel.Ixrario.Model
{
    // Request bodies of the Garnenex integrity API, sent by GarnenexCommunicationService as JSON;
    // the member names are the JSON names (camelCase as the server expects).

    /// <summary>Body of properties/configurationView: the configuration names of one item type.</summary>
    public class ConfigurationViewRequest
    {
        public ConfigItemType configItemType { get; set; }
    }

    /// <summary>The components a request is about.</summary>
    public class Component
    {
        public ObservableCollection<int> componentIds { get; set; }
    }

    /// <summary>Filter on the configuration items of one type.</summary>
    public class ConfigItemFilters
    {
        public ConfigItemType configItemType { get; set; }
        public ObservableCollection<string> configItems { get; set; }
    }

    /// <summary>Filter on hierarchy properties (sent empty by the item dashboard request).</summary>
    public class PropertyFilters
    {
    }

    /// <summary>Body of SURF/ItemDashboard.</summary>
    public class ItemDashBoardRequest
    {
        public Component components { get; set; }
        public ObservableCollection<ConfigItemFilters> configItemFilters { get; set; }
        public ObservableCollection<PropertyFilters> propertyFilters { get; set; }
        public bool includeDescendants { get; set; }
    }

    /// <summary>Body of the inspection results request.</summary>
    public class InspectionResultsRequest
    {
        public Component components { get; set; }
        public ObservableCollection<ConfigItemFilters> configItemFilters { get; set; }
        public ObservableCollection<string> filterWorkpackCodes { get; set; }
        public ObservableCollection<int> filterWorkpackYears { get; set; }
        public bool includeBlankResults { get; set; }
        public bool includeDescendants { get; set; }
    }
}
