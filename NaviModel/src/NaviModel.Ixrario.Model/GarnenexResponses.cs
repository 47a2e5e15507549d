namespace NaviModel.Ixrario.Model
{
    // Response bodies of the Garnenex integrity API, read by GarnenexCommunicationService with
    // System.Text.Json's default options (member names = JSON names).

    /// <summary>One configuration of properties/configurationView.</summary>
    public class Configuration
    {
        public string name { get; set; }
    }

    /// <summary>One hierarchy property of properties/HierarchyPropertiesView.</summary>
    public class Property
    {
    }

    /// <summary>Answer of SURF/ItemDashboard.</summary>
    public class ItemDashBoardResponse
    {
    }

    /// <summary>Answer of the inspection results request.</summary>
    public class InspectionResultsResponse
    {
    }

    /// <summary>One inspection result: the component it belongs to and its workpack.</summary>
    public class InspectionResult
    {
        public int componentId { get; set; }
        public string workpackCode { get; set; }
    }
}
