using Grpc.Core;
using NaviModelSLAMrpc;
using PhotogrammetryGrpc;
using PhotogrammetryUtils;
using PhotogrammetryUtils.NodeAliceVision;
using SLAMBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;


namespace PhotogrammetryClient
{
    public class Client
    {
        private Channel channel = null;
        public string fullServer { get; private set; }

        public Client(string serverFullIp)
        {
            fullServer = serverFullIp;

            // Accepts only a dotted IPv4 address with each octet from 0 to 255, or "localhost",
            // followed by a colon and a port. Host names other than "localhost" are rejected.
            // Because of \d*, an empty port is also accepted.
            Regex validIpAddressRegex = new Regex(@"^(?<ip>(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)|(?:localhost)):\d*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            if (validIpAddressRegex.Matches(serverFullIp).Count != 1)
            {
                throw new System.ArgumentException(serverFullIp + " is not correct path, use IP address with port");
            }

        }
        private Channel getChannel()
        {
            // The channel is rebuilt whenever it is not Ready, including one that is still
            // connecting. It then waits up to one second for the connection.
            if (channel == null || channel.State != ChannelState.Ready)
            {
                channel?.ShutdownAsync();
                channel = new Channel(fullServer, ChannelCredentials.Insecure);
                channel.ConnectAsync().Wait(1000);
            }
            // Callers get Unavailable instead of a call that would fail later on a channel that
            // never connected.
            if (channel.State != ChannelState.Ready)
            {
                throw new RpcException(new Status(StatusCode.Unavailable, " gRPC channel is not connected"));
            }
            return channel;
        }
        public Dictionary<string, string> getAssets(string processId, string cacheFolder, Action<double, String> progress)
        {
            Dictionary<string, string> outputFiles = new Dictionary<string, string>();
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());

            var replyStream = client.DownloadAssets(new ProcessID { ID = processId }).ResponseStream;
            FileStream fs = null;
            double totalPieces = 0.0, currentPiece = 0.0; string currentFileName = "";

            while (replyStream.MoveNext().Result)
            {
                if (replyStream.Current.HasCase == FileData.HasOneofCase.Details)
                {
                    FileDetails details = replyStream.Current.Details;
                    currentPiece = 0.0;
                    totalPieces = details.TotalPieces;
                    // If the server sends a description twice, the later file name replaces the
                    // earlier one in the result.
                    outputFiles[details.FileDescription] = details.FileNameWithExt;
                    currentFileName = details.FileNameWithExt;
                    // A Details message starts a new file, so the previous file's stream is closed
                    // before the next one is opened.
                    fs?.Dispose();
                    string downloadThisFile = Path.GetFullPath(Path.Combine(cacheFolder, details.FileNameWithExt));
                    // An empty cacheFolder is treated as the current directory, so the prefix test
                    // still has a root to compare against.
                    string cacheRoot = Path.GetFullPath(string.IsNullOrEmpty(cacheFolder) ? "." : cacheFolder);
                    if (!cacheRoot.EndsWith(Path.DirectorySeparatorChar.ToString()) && !cacheRoot.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                    {
                        cacheRoot += Path.DirectorySeparatorChar;
                    }
                    // Rejects any name from the server that resolves outside the cache folder,
                    // such as one with ".." segments or an absolute path. The trailing separator
                    // added above stops a sibling folder like "cache2" from passing as a prefix of
                    // "cache".
                    if (!downloadThisFile.StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException("Invalid file name in download stream: " + details.FileNameWithExt);
                    }
                    Directory.CreateDirectory(Directory.GetParent(downloadThisFile).FullName);
                    fs = new FileStream(downloadThisFile, FileMode.Create);
                }

                else if (replyStream.Current.HasCase == FileData.HasOneofCase.Data)
                {
                    // Data chunks are only valid after a Details message has opened a file. A
                    // stream that starts with Data is rejected.
                    if (fs == null)
                    {
                        throw new InvalidDataException("Invalid download stream formation");
                    }
                    // Progress is reported before the chunk is written, so the last chunk of a
                    // file reports (n-1)/n. For example, 4 pieces report 0, 0.25, 0.5 and 0.75,
                    // never 1.0. If TotalPieces is 0, the division gives NaN or infinity.
                    double percent = currentPiece / totalPieces;
                    progress(percent, "File " + Path.GetFileNameWithoutExtension(currentFileName) + " is being downloaded to the server");

                    replyStream.Current.Data.WriteTo(fs);
                    currentPiece += 1;
                }
                else
                {
                    throw new InvalidDataException("Impossible Type ");
                }
            }
            // Closes the last file, which no later Details message would close. If an exception is
            // thrown inside the loop, this line is not reached.
            fs?.Dispose();
            return outputFiles;
        }
        public void Stop(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            client.Stop(new ProcessID { ID = ID });
        }
        public void Cancel(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            client.Cancel(new ProcessID { ID = ID });
        }

        public bool isSlamInstalled()
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            return client.IsSlamInstalled(new Empty()).Value;
        }

        /// <summary>
        /// Sends one process message, then a Details message and its Data chunks for each input
        /// file, in that order, on a single stream. The server maps each chunk to the file named by
        /// the Details message before it. The keys of inputFiles are local paths, and the values
        /// are the names sent to the server.
        /// </summary>
        public bool StartSparseReconstruction(string processId, List<string> configFiles, Dictionary<string, string> inputFiles, Action<double, String> progress)
        {
            // Instantiate the client with the gRPC channel
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());

            // A client-side streaming call: an ordered stream of messages and one non-stream reply
            var call = client.RunProcess();
            // The call object holds the RequestStream for our messages and ResponseAsync for the reply of the service

            var requestStream = call.RequestStream;
            var sparseMsg = new ProcessProperties { ID = processId, Sparse = new SparseProperties() };
            sparseMsg.Sparse.Files.Add(configFiles);
            // The first message describes the process
            requestStream.WriteAsync(sparseMsg).Wait();


            // now we give another input, we stream data to the API
            // an input stream is alway defined by 2 messages
            // first we need to send details about the file, so that the server know how to handle the file
            // then we send the file in chunks
            foreach (var item in inputFiles.Keys)
            {
                int currentPiece = 0;
                // The file is checked before anything is written for it. A missing file still
                // leaves the process message and any earlier files on the open stream.
                if (!File.Exists(item)) { throw new System.ArgumentException("Could not find File: " + item); }
                PhotogrammetryStreamHandler photogrammetryStreamHandler = new PhotogrammetryStreamHandler(item);
                double totalPieces = photogrammetryStreamHandler.GetTheNumberOfPiecesTheFileHasToBeSent();

                ProcessProperties fileDetailsMsg = new ProcessProperties
                {
                    ID = sparseMsg.ID,
                    Files = new FileData { Details = new FileDetails() }
                };
                fileDetailsMsg.Files.Details.FileDescription = "InputSfM";
                fileDetailsMsg.Files.Details.FileNameWithExt = inputFiles[item];
                fileDetailsMsg.Files.Details.TotalPieces = photogrammetryStreamHandler.GetTheNumberOfPiecesTheFileHasToBeSent();

                requestStream.WriteAsync(fileDetailsMsg).Wait();

                foreach (var piece in photogrammetryStreamHandler.GetChunks())
                {
                    var percent = ((double)currentPiece) / totalPieces;
                    // we set the percent before we send the data, this is bettter so that we are not at 100% before we really are done
                    progress(percent, "File " + Path.GetFileNameWithoutExtension(photogrammetryStreamHandler.GetName()) + " is being sent to the server");
                    ProcessProperties inputDataMsg = new ProcessProperties
                    {
                        ID = sparseMsg.ID,
                        Files = new FileData()
                    };
                    inputDataMsg.Files.Data = Google.Protobuf.ByteString.CopyFrom(piece);
                    // we are ready to stream our input file
                    requestStream.WriteAsync(inputDataMsg).Wait();
                    currentPiece++;

                }

            }
            // We don't have anything else to send so we need to close our output stream to let our peer know
            // we are done with this method.
            requestStream.CompleteAsync().Wait();


            // Wait for the single reply of the service
            var reply = call.ResponseAsync.Result;

            return true;
        }

        /// <summary>
        /// Here the inputFiles roles are reversed from the sparse upload. The value is the local
        /// path that is read, and the key is the name sent to the server. Unlike the sparse upload,
        /// a missing file is not checked here.
        /// </summary>
        public bool StartDenseReconstruction(string processId, string sfm_file, Dictionary<string, string> inputFiles, DepthMapEstimationProp depthMapProperties, Action<double, String> progress)
        {
            // Instantiate the client with the gRPC channel
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());

            // A client-side streaming call: an ordered stream of messages and one non-stream reply
            var call = client.RunProcess();

            // The call object holds the RequestStream for our messages and ResponseAsync for the reply of the service
            var requestStream = call.RequestStream;

            var denseMsg = new ProcessProperties { ID = processId, Dense = new DenseProperties() };
            denseMsg.Dense.SfmFile = sfm_file;
            denseMsg.Dense.DepthMap = Convert(depthMapProperties);
            // The first message describes the process
            requestStream.WriteAsync(denseMsg).Wait();


            // now we give another input, we stream data to the API
            // an input stream is alway defined by 2 messages
            // first we need to send details about the file, so that the server know how to handle the file
            // then we send the file in chunks
            foreach (var item in inputFiles.Keys)
            {
                int currentPiece = 0;
                PhotogrammetryStreamHandler photogrammetryStreamHandler = new PhotogrammetryStreamHandler(inputFiles[item]);
                double totalPieces = photogrammetryStreamHandler.GetTheNumberOfPiecesTheFileHasToBeSent();


                ProcessProperties fileDetailsMsg = new ProcessProperties
                {
                    ID = denseMsg.ID,
                    Files = new FileData { Details = new FileDetails() }
                };
                fileDetailsMsg.Files.Details.FileDescription = "InputDense";
                fileDetailsMsg.Files.Details.FileNameWithExt = item;
                fileDetailsMsg.Files.Details.TotalPieces = photogrammetryStreamHandler.GetTheNumberOfPiecesTheFileHasToBeSent();
                requestStream.WriteAsync(fileDetailsMsg).Wait();

                foreach (var piece in photogrammetryStreamHandler.GetChunks())
                {
                    var percent = ((double)currentPiece) / totalPieces;
                    // we set the percent before we send the data, this is bettter so that we are not at 100% before we really are done
                    progress(percent, "File " + Path.GetFileNameWithoutExtension(photogrammetryStreamHandler.GetName()) + " is being sent to the server");
                    ProcessProperties inputDataMsg = new ProcessProperties
                    {
                        ID = denseMsg.ID,
                        Files = new FileData()
                    }; 
                    inputDataMsg.Files.Data = Google.Protobuf.ByteString.CopyFrom(piece);

                    requestStream.WriteAsync(inputDataMsg).Wait();
                    currentPiece++;

                }

            }
            // We don't have anything else to send so we need to close our output stream to let our peer know
            // we are done with this method.
            requestStream.CompleteAsync().Wait();

            // Wait for the single reply of the service
            var reply = call.ResponseAsync.Result;

            return true;
        }
        /// <summary>
        /// The stream is read lazily. The call is only made when enumeration starts, and each
        /// MoveNext blocks until the next image arrives.
        /// </summary>
        public IEnumerable<ImageData> getImageData(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            var reply = client.GetStatusImageStream(new ProcessID { ID = ID });
            while (reply.ResponseStream.MoveNext().Result)
            {
                yield return reply.ResponseStream.Current;
            }

        }

        public bool hasProcess(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            return client.HasProcess(new ProcessID { ID = ID }).Value;
        }
        public bool IsFinished(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            return client.IsFinished(new ProcessID { ID = ID }).Value;

        }
        public string GetStatus(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            return client.GetStatus(new ProcessID { ID = ID }).Value;
        }
        /// <summary>
        /// Blocks until the server ends the map stream. A null display simply skips that kind of
        /// element, while the stream is still read in full.
        /// </summary>
        public void loadMapUpdate(string ID, PointDisplay pointDisplay, FrameDisplay frameDisplay, LineDisplay lineDisplay)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());

            var replyStream = client.GetMapStream(new ProcessID { ID = ID }).ResponseStream;
            while (replyStream.MoveNext().Result)
            {
                MapReply mapReply = replyStream.Current;
                foreach (KeyframeType keyFrame in mapReply.Keyframes)
                    if (frameDisplay != null)
                        frameDisplay.set(keyFrame);
                foreach (LandmarkType landmark in mapReply.Landmarks)
                    if (pointDisplay != null)
                        pointDisplay.set(landmark);

                foreach (LineType line in mapReply.Lines)
                    if (lineDisplay != null)
                        lineDisplay.set(line);
            }

        }
        /// <summary>
        /// Reads the whole map stream into memory before returning.
        /// </summary>
        public List<MapReply> getMapReplay(string ID)
        {
            var client = new PhotogrammetryPublisher.PhotogrammetryPublisherClient(getChannel());
            return SLAMUtility.ToList(client.GetMapStream(new ProcessID { ID = ID }));
        }
        /// <summary>
        /// Copies only these four depth-map settings. Any other field of DepthMapProperties keeps
        /// its protobuf default.
        /// </summary>
        private static DepthMapProperties Convert(DepthMapEstimationProp depthMapProperties)
        {
            return new DepthMapProperties
            {
                Downscale = depthMapProperties.downscale,
                SgmMaxCams = depthMapProperties.sgmMaxCams,
                RefineMaxCams = depthMapProperties.refineMaxCams,
                MinViewAngle = depthMapProperties.minViewAngle,

            };
        }

    }

}
