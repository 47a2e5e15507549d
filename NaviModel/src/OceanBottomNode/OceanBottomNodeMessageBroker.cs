/*
 * Sends request/reply calls over RabbitMQ to a node server and mirrors the answers into a shared
 * data model. Connect opens the channel, creates a fresh dataModel and starts two consumers: one
 * for replies and one for node-change broadcasts. Each public method builds a RequestMessageDto
 * and awaits SendRequestAsync, which publishes to a read or modify queue and waits up to 30 s for
 * the reply with the matching correlation id. GetProjectAsync and GetVesselAsync store the ids
 * that most later calls read from dataModel, so they should run first. Broadcasts of changed node
 * ids trigger a refetch of those nodes and a refresh of all views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using RabbitMQ.Client;
using IxbeLia.Dto.Communication;
using Newtonsoft.Json;
using RabbitMQ.Client.Events;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Alvetro.Common.AlertCenter;
using NaviModel.MissionPlan.Mocking.DataModel;
using NaviModel.MissionPlan.Mocking;
using IxbeLia.Dto;

namespace NaviModel.OceanBottomNode
{
    public class OceanBottomNodeMessageBroker
    {
        /// <summary>
        /// Pending calls keyed by correlation id. SendRequestAsync adds an entry before publishing,
        /// and the reply consumer or the timeout path removes it, so each reply completes at most
        /// one waiter.
        /// </summary>
        private ConcurrentDictionary<string, TaskCompletionSource<string>> callbackMapper = new ConcurrentDictionary<string, TaskCompletionSource<string>>();
        /// <summary>
        /// Name of the server-named queue declared in HandleReply. Every request sets it as
        /// ReplyTo, so it must exist before the first SendRequestAsync.
        /// </summary>
        private string replyQueue;
        /// <summary>
        /// Server-named queue bound to the node-update exchange in HandleBroadCast.
        /// </summary>
        private string broadCastQueue;

        /// <summary>
        /// Wait limit for one request in SendRequestAsync: 30000 ms, or 30 seconds, before a
        /// TimeoutException is thrown.
        /// </summary>
        private int timeoutMilliseconds = 30000;
        private RabbitMQ.Client.IConnection connection;
        private IModel channel;
        /// <summary>
        /// Set to true only when Connect has finished every step, including both consumer setups;
        /// any exception in Connect leaves it false.
        /// </summary>
        public bool connectionEtablished = false;
        public string hostAddress = "";
        /// <summary>
        /// Holds the project and vessel ids and the node, vehicle, deployment and pickup
        /// collections. Connect replaces it, so data from an earlier connection is dropped on
        /// reconnect.
        /// </summary>
        public ISynefenDataModel dataModel;
        public int port;

        /// <summary>
        /// Called after broadcast-driven node refetches so the views redraw from the updated
        /// dataModel.
        /// </summary>
        private IViewsUpdate viewsUpdater;

        public OceanBottomNodeMessageBroker(IViewsUpdate viewsUpdater)
        {
            this.viewsUpdater = viewsUpdater;
        }
        /// <summary>
        /// Returns true on success; on failure returns false, puts the exception text in
        /// exceptionMessage and raises an alert instead of throwing. exceptionMessage is set first
        /// so it is assigned on both paths.
        /// </summary>
        public bool Connect(string HostName, int Port, string UserName, string Password, out string exceptionMessage)
        {
            try
            {
                exceptionMessage = "";
                var factory = new ConnectionFactory
                {
                    UserName = UserName,
                    Password = Password,
                    HostName = HostName,
                    Port = Port
                };
                connection = factory.CreateConnection();
                // All publishing and both consumers share this one channel.
                channel = connection.CreateModel();

                hostAddress = HostName;
                port = Port;
                // The model is created before the consumers start, so a broadcast arriving right
                // away can write into it.
                dataModel = new SynefenDataModel();
                // The reply consumer must be running before any request is sent. Otherwise replies
                // would arrive on a queue nobody reads, and every call would hit the timeout.
                HandleReply();
                HandleBroadCast();
                connectionEtablished = true;
            }
            catch (Exception ex)
            {
                // The catch also covers failures in the queue declarations, so a half-finished
                // setup reports false.
                connectionEtablished = false;
                exceptionMessage = ex.Message; 
                AlertAbout.Error("Connection error", ex.Message);
            }
            return connectionEtablished;
        }
        /// <summary>
        /// Closes the connection only when it is open; a null connection or one already closed does
        /// nothing.
        /// </summary>
        public void Disconnect()
        {
            if (connection?.IsOpen == true)
            {
                connection?.Close();
            }
        }
        public async Task RegisterVehicleVesselToProjectAsync(string vehicleName, string vesselName, string projectName)
        {
            // Each parameter value is JSON-serialized on its own, so strings travel quoted. For
            // example, vesselName Alpha is sent as "\"Alpha\"", and the server sees JSON text
            // rather than raw values.
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "registerVehicleVesselProject",
                Parameters = new Dictionary<string, string>
                    {
                        { "vesselName", JsonConvert.SerializeObject(vesselName) },
                        { "vehicleName", JsonConvert.SerializeObject(vehicleName) },
                        { "projectName", JsonConvert.SerializeObject(projectName) }
                    }
            };
            // Changes go to the modify queue and lookups to the read queue. A timeout from
            // SendRequestAsync propagates to the caller here, as it does in every method except
            // ResetDatabaseAsync.
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Reads ProjectId and VesselId from dataModel, so GetProjectAsync and GetVesselAsync must
        /// have filled them first.
        /// </summary>
        public async Task GetVehiclesAsync()
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectProjectVesselVehicles",
                Parameters = new Dictionary<string, string>
                    {
                        { "projectId",JsonConvert.SerializeObject(dataModel.ProjectId) },
                        { "vesselId",JsonConvert.SerializeObject(dataModel.VesselId) }
                    }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListVehicleResponseResultDto>>(response);
            if (result.Result.Success)
            {
                // Returned vehicles are appended to whatever dataModel.Vehicles already holds; the
                // list is not cleared first.
                foreach (var item in result.Result.Vehicles)
                {
                    dataModel.Vehicles.Add(item);
                }
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Looks up the vessel by name and keeps its id in dataModel for the later vessel-scoped
        /// calls.
        /// </summary>
        public async Task GetVesselAsync(string vesselName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectVessel",
                Parameters = new Dictionary<string, string>
                {
                    {"vesselName", JsonConvert.SerializeObject(vesselName)}
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListGuidResponseResultDto>>(response);
            if (result.Result.Success)
            {
                // Only the first returned id is kept; if the server returns several matches, the
                // rest are ignored.
                dataModel.VesselId = result.Result.Ids.FirstOrDefault();
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Stores the project id that nearly every later request sends as projectId.
        /// </summary>
        public async Task GetProjectAsync(string projectName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectProject",
                Parameters = new Dictionary<string, string>
                {
                    {"projectName", JsonConvert.SerializeObject(projectName)}
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListGuidResponseResultDto>>(response);
            if (result.Result.Success)
            {
                // Same first-id rule as GetVesselAsync: extra ids in the reply are dropped.
                dataModel.ProjectId = result.Result.Ids.FirstOrDefault();
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Sends an empty parameter set and returns the whole response, success flag included, so
        /// the caller must check Result.Success itself.
        /// </summary>
        public async Task<ResponseMessageDto<ListProjectResponseResultDto>> GetAllProjectsAsync()
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectAllProject",
                Parameters = new Dictionary<string, string>
                {
                    
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue); 
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListProjectResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
            return result;
        }
        /// <summary>
        /// Loads every node of the current project into dataModel.Nodes.
        /// </summary>
        public async Task GetAllOBNsAsync()
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectAllNodes",
                Parameters = new Dictionary<string, string>
                {
                    {"projectId", JsonConvert.SerializeObject(dataModel.ProjectId)}
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListNodeResponseResultDto>>(response);
            if (result.Result.Success)
            {
                foreach (var item in result.Result.Nodes)
                {
                    // The indexer overwrites a node whose id is already present rather than adding
                    // a second entry. Nodes missing from the reply stay in the dictionary.
                    dataModel.Nodes[item.Id] = item;
                }
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Returns the server's id list on success and a new empty list on failure. Callers cannot
        /// tell a failure from a vehicle with no reserved nodes, except by the alert.
        /// </summary>
        public async Task<List<Guid>> GetReservedNodesForVehicleAsync(Guid vehicleId)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "getReservedNodesForVehicle",
                Parameters = new Dictionary<string, string>
                    {
                        { "projectId", JsonConvert.SerializeObject(dataModel.ProjectId) },
                        { "vesselId", JsonConvert.SerializeObject(dataModel.VesselId) },
                        { "vehicleId", JsonConvert.SerializeObject(vehicleId) }
                    }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<ListGuidResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
                return result.Result.Ids;
            }
            AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            return new List<Guid>();
        }
        /// <summary>
        /// Asks the server to free the nodes held by one vehicle in the current project and vessel;
        /// stateName is passed through unchanged.
        /// </summary>
        public async Task FreeOBNsForVehicleAsync(Guid vehicleId, string stateName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "freeOceanBottomNodesForVehicle",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "vesselId",JsonConvert.SerializeObject(dataModel.VesselId)
                    },
                    {
                        "vehicleId",JsonConvert.SerializeObject(vehicleId)
                    },
                    {
                        "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                    },
                    {
                        "stateName",JsonConvert.SerializeObject(stateName)
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Frees a given set of node ids. The whole list is serialized as one JSON array in the
        /// nodeIds parameter.
        /// </summary>
        public async Task FreeNodesReservationAsync(List<Guid> nodeIds, string stateName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "freeOceanBottomNodesReservation",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "nodeIds",JsonConvert.SerializeObject(nodeIds)
                    },
                    {
                        "stateName",JsonConvert.SerializeObject(stateName)
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Sends the request on the modify queue, since it reserves nodes as well as reading them.
        /// The caller's validNodeState is sent under the key validStatus. The full response is
        /// returned whether or not it succeeded.
        /// </summary>
        public async Task<ResponseMessageDto<NodeReservedByVehicleResponseResultDto>> ReserveOBNsForVehicleAsync(Guid nodeId, int numberOfNodes, Guid vehicleId, string validNodeState)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "getNextOceanBottomNodesFromIdForVehicle",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "nodeId",JsonConvert.SerializeObject(nodeId)
                    },
                    {
                        "numberOfNodes",JsonConvert.SerializeObject(numberOfNodes)
                    },                            
                    {                            
                        "vesselId",JsonConvert.SerializeObject(dataModel.VesselId)
                    },
                    {
                        "vehicleId",JsonConvert.SerializeObject(vehicleId)
                    },
                    {
                        "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                    },
                    {
                        "validStatus",JsonConvert.SerializeObject(validNodeState)
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            var result = JsonConvert.DeserializeObject<ResponseMessageDto<NodeReservedByVehicleResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }

            return result;
        }
        /// <summary>
        /// The status string and the id list are each serialized once; every listed node gets the
        /// same status.
        /// </summary>
        public async Task UpdateOBNStatusForNodeByIdAsync(string status, List<Guid> nodeIds)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "updateOceanBottomNodeStatus",
                Parameters = new Dictionary<string, string>
                {
                    { "ids", JsonConvert.SerializeObject(nodeIds) },
                    { "status", JsonConvert.SerializeObject(status) }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Sends everything queued in dataModel.Deployments in one request.
        /// </summary>
        public async Task DeployOBNsAsync(Guid vehicleId, string stateName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "deployOceanBottomNodesForVehicle",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "vesselId",JsonConvert.SerializeObject(dataModel.VesselId)
                    },
                    {
                        "vehicleId",JsonConvert.SerializeObject(vehicleId)
                    },
                    {
                        "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                    },
                    {
                        "deployments",JsonConvert.SerializeObject(dataModel.Deployments)
                    },
                    {
                        "stateName",JsonConvert.SerializeObject(stateName)
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                // The queue is cleared only on success. After a failure the same deployments stay
                // queued and are sent again on the next call.
                dataModel.Deployments.Clear();
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Same pattern as DeployOBNsAsync, using dataModel.Pickups.
        /// </summary>
        public async Task PickupOBNsAsync(Guid vehicleId, string stateName)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "pickupOceanBottomNodesForVehicle",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "vesselId",JsonConvert.SerializeObject(dataModel.VesselId)
                    },
                    {
                        "vehicleId",JsonConvert.SerializeObject(vehicleId)
                    },
                    {
                        "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                    },
                    {
                        "pickups",JsonConvert.SerializeObject(dataModel.Pickups)
                    },
                    {
                        "stateName",JsonConvert.SerializeObject(stateName)
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                // Cleared only on success, so pickups are kept for a retry when the server reports
                // failure.
                dataModel.Pickups.Clear();
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Inserts node records under a project given by name, not by the stored ProjectId.
        /// </summary>
        public async Task AddOceanBottomNodesAsync(string projectName, List<Sps_RecordDto> records)
        {
            // zipperGroupNumber and nodeTypeName are fixed: 0 is sent as "0", and Receiver is sent
            // as "\"Receiver\"".
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "insertOceanBottomNodes",
                Parameters = new Dictionary<string, string>
                {
                    {
                        "records",JsonConvert.SerializeObject(records)
                    },
                    {
                        "projectName",JsonConvert.SerializeObject(projectName)
                    },
                    {
                        "zipperGroupNumber",JsonConvert.SerializeObject(0)
                    },
                    {
                        "nodeTypeName",JsonConvert.SerializeObject("Receiver")
                    }
                }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
            ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Returns the server's deployment parameters on success and a new empty list on failure.
        /// </summary>
        public async Task<List<DeploymentParametersDto>> GetDeployParametersForVehicleAsync(Guid vehicleId) 
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "getDeployParametersForVehicle",
                Parameters = new Dictionary<string, string>
                    {
                        {
                            "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                        },
                        {
                            "vehicleId",JsonConvert.SerializeObject(vehicleId)
                        }
                    }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            ResponseMessageDto<ListDeployParametersResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<ListDeployParametersResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
                return result.Result.Deployments;
            }
            AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            return new List<DeploymentParametersDto>();
        }
        /// <summary>
        /// Asks for the project's positions under function type getPositionsForProject. As with the
        /// other list readers, failure gives an empty list.
        /// </summary>
        public async Task<List<PositionsDto>> GetAllPositionsGrouppedByLineNumberAsync()
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "getPositionsForProject",
                Parameters = new Dictionary<string, string>
                    {
                        {
                            "projectId",JsonConvert.SerializeObject(dataModel.ProjectId)
                        },
                    }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            ResponseMessageDto<ListPositionsResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<ListPositionsResponseResultDto>>(response);
            if (result.Result.Success)
            {
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
                return result.Result.Positions;
            }
            AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            return new List<PositionsDto>();
        }
        public async Task ResetDatabaseAsync()
        {
            // Unlike the other public methods, this one catches TimeoutException and reports it,
            // so callers never see a timeout from it. Other exceptions still propagate.
            try
            {
                RequestMessageDto request = new RequestMessageDto()
                {
                    FunctionType = "resetDatabase",
                    Parameters = new Dictionary<string, string>
                    {
                        
                    }
                };
                string response = await SendRequestAsync(request, QueuesNames.NodeModifyRequestsQueue);
                ResponseMessageDto<BaseResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
                if (result.Result.Success)
                {
                    // The local node cache is cleared only after the server confirms the reset, so
                    // a failed reset leaves dataModel.Nodes intact.
                    dataModel.Nodes.Clear();
                    AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
                }
                else
                {
                    AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
                }
            }
            catch (TimeoutException ex)
            {
                AlertAbout.Error("Timeout", ex.Message);
            }
        }
        /// <summary>
        /// Called only from the broadcast handler: it refetches the changed nodes and writes them
        /// into dataModel.Nodes.
        /// </summary>
        private async Task GetOBNsByIdsAsync(List<Guid> ids)
        {
            RequestMessageDto request = new RequestMessageDto()
            {
                FunctionType = "selectNodeByIds",
                Parameters = new Dictionary<string, string>
                    {
                        {
                            "ids",JsonConvert.SerializeObject(ids)
                        }
                    }
            };
            string response = await SendRequestAsync(request, QueuesNames.NodeReadRequestsQueue);
            ResponseMessageDto<ListNodeResponseResultDto> result = JsonConvert.DeserializeObject<ResponseMessageDto<ListNodeResponseResultDto>>(response);
            if (result.Result.Success)
            {
                foreach (var item in result.Result.Nodes)
                {
                    // The indexer replaces the cached copy of each changed node. Ids the server
                    // does not return are left as they were.
                    dataModel.Nodes[item.Id] = item;
                }
                // Views are refreshed once per broadcast, after all returned nodes are stored, and
                // only when the refetch succeeded.
                viewsUpdater.UpdateAllViews();
                AlertAbout.Success(request.FunctionType, result.Result.Success.ToString());
            }
            else
            {
                AlertAbout.Error(request.FunctionType, result.Result.Success.ToString());
            }
        }
        /// <summary>
        /// Starts the single consumer that completes all pending SendRequestAsync calls by
        /// correlation id.
        /// </summary>
        private void HandleReply()
        {
            // QueueDeclare with no arguments asks the broker for a server-named queue; its
            // generated name is kept for ReplyTo.
            replyQueue = channel.QueueDeclare().QueueName;
            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (model, ea) =>
            {
                // Replies with no pending entry are dropped. This covers replies that arrive after
                // their request timed out and was removed from the map.
                if (!callbackMapper.TryRemove(ea.BasicProperties.CorrelationId, out var tcs))
                {
                    return;
                }
                var body = ea.Body.ToArray();
                var response = Encoding.UTF8.GetString(body);
                // TrySetResult does not throw if the task is already complete, so a late or
                // repeated reply cannot fault the consumer.
                tcs.TrySetResult(response);
            };
            // autoAck true acknowledges each reply on delivery, so dropped replies are not
            // redelivered.
            channel.BasicConsume(consumer: consumer,
                                 queue: replyQueue,
                                 autoAck: true);
        }
        /// <summary>
        /// Subscribes to node-change broadcasts through a private queue bound to the exchange named
        /// by NodeUpdatedBroadCastQueue.
        /// </summary>
        private void HandleBroadCast()
        {
            // Uses a server-named queue of its own, so this client gets its own copy of every
            // broadcast.
            broadCastQueue = channel.QueueDeclare().QueueName;
            // The empty routing key is used in the binding to the broadcast exchange.
            channel.QueueBind(queue: broadCastQueue,
                              exchange: QueuesNames.NodeUpdatedBroadCastQueue,
                              routingKey: string.Empty);
            var consumer = new EventingBasicConsumer(channel);
            // This is an async void event handler. Exceptions thrown in it do not reach the
            // consumer, so the whole body is guarded, and a TimeoutException from the refetch is
            // reported with the affected ids.
            consumer.Received += async (model, ea) =>
            {
                try
                {
                var body = ea.Body.ToArray();
                var response = Encoding.UTF8.GetString(body);
                // The message is first read with the base result type only to check Success and
                // FunctionType.
                var result = JsonConvert.DeserializeObject<ResponseMessageDto<BaseResponseResultDto>>(response);
                if (result.Result.Success)
                {
                    if (result.FunctionType == "nodeChanges")
                    {
                        // For nodeChanges, the same JSON is parsed again as an id-list result to
                        // get the changed node ids.
                        var resultNodes = JsonConvert.DeserializeObject<ResponseMessageDto<ListGuidResponseResultDto>>(response);
                        var ids = resultNodes.Result.Ids;
                        try
                        {
                            // The refetch is itself a request/reply call, so it waits on the reply
                            // consumer and can take up to the 30 s timeout.
                            await GetOBNsByIdsAsync(ids);
                        }
                        catch (TimeoutException)
                        {
                            // The alert lists the affected ids joined with ", ", so a user can see
                            // which nodes may be stale.
                            AlertAbout.Error(result.FunctionType, string.Join(", ", ids));
                        }
                    }
                }
                else
                {
                    // Server-side failures are reported with the stored host and port and the
                    // failing function type in the title, and the server's message as the text.
                    AlertAbout.Error("Pxgeo - Server error from " + hostAddress.ToString()+":"+port.ToString() + $" [{result.FunctionType}]", result.Result.Message);
                }
                }
                catch (Exception ex)
                {
                    AlertAbout.Error("Broadcast error", ex.Message);
                }

            };
            channel.BasicConsume(consumer: consumer,
                                 queue: broadCastQueue,
                                 autoAck: true);
        }
        /// <summary>
        /// Core round trip. It registers a completion source under a new correlation id, publishes
        /// the JSON request and waits for whichever comes first: the reply, the timeout or
        /// cancellation.
        /// </summary>
        private async Task<string> SendRequestAsync(RequestMessageDto request, string queueName, CancellationToken cancellationToken = default)
        {
            var props = channel.CreateBasicProperties();
            string jsonRequest = JsonConvert.SerializeObject(request);
            // A fresh Guid per request keeps concurrent calls from matching each other's replies.
            var correlationId = Guid.NewGuid().ToString();
            props.CorrelationId = correlationId;
            props.ReplyTo = replyQueue;
            var messageBytes = Encoding.UTF8.GetBytes(jsonRequest);
            var tcs = new TaskCompletionSource<string>();
            // The entry is added before publishing. A very fast reply would otherwise find no
            // entry and be dropped by the reply consumer.
            callbackMapper.TryAdd(correlationId, tcs);

            // Publishing to the default exchange with the queue name as routing key delivers
            // straight to that named queue.
            channel.BasicPublish(exchange: string.Empty,
                                 routingKey: queueName,
                                 basicProperties: props,
                                 body: messageBytes);

            // Cancelling the token removes the pending entry, so a reply that arrives later is
            // ignored.
            cancellationToken.Register(() => callbackMapper.TryRemove(correlationId, out _));
            // If the token is cancelled, the delay task ends early and is returned by WhenAny.
            // Cancellation therefore takes the same path as a timeout, and the caller gets a
            // TimeoutException.
            if (await Task.WhenAny(tcs.Task, Task.Delay(timeoutMilliseconds, cancellationToken)) == tcs.Task)
            {
                // The reply task has already completed at this point, so awaiting it returns the
                // reply string at once.
                return await tcs.Task;
            }
            // Removing the entry on timeout keeps the map from growing with abandoned calls and
            // makes a late reply be ignored.
            callbackMapper.TryRemove(correlationId, out _);
            AlertAbout.Error("Timeout", request.FunctionType);
            throw new TimeoutException($"Timed out for {request.FunctionType}");
        }


    }

}
