/*
 * Declares the contract of the communication service: Login obtains a token, then asynchronous
 * calls fetch user data, configuration lists, hierarchy properties, item dashboards and inspection
 * results from the remote API.
 */
using NaviModel.Ixrario.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NaviModel.Ixrario.Interfaces
{
    public interface IGarnenexCommunicationService
    {
        Task<string> GetUserData();
        Task Login();

        Task<IList<Configuration>> RequestConfigurationView(ConfigurationViewRequest request);
        Task<Dictionary<ConfigItemType, List<string>>> RequestAllConfigurations();

        Task<List<Property>> RequestAllProperties();

        Task<ItemDashBoardResponse> RequestItemDashBoard(ItemDashBoardRequest request);
        Task<InspectionResultsResponse> RequestInspectionResults(InspectionResultsRequest request);

    }
}
