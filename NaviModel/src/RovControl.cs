using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;

namespace NaviModel
{
    /// <summary>
    /// Project node that drives one vehicle through its connection: it keeps the requests sent to
    /// the vehicle (MerlinWebSocketConnection and NMSensorSettings register theirs here), hands out
    /// the vehicle's path planner, sends the ghost point below it as a "goto ghost" command, and
    /// holds the rate at which the vehicle bridges look for services.
    /// </summary>
    public class RovControl : ENMSelectable
    {
        /// <summary>Seconds between two service discoveries of the vehicle bridge (RovBridge raises it to its minimum).</summary>
        public double connectionPollingRate_s = 10;

        /// <summary>Address of the vehicle's Merlin server; blank means no connection.</summary>
        public string url = "";

        IConnection connection;

        /// <summary>The requests sent to the vehicle, oldest first.</summary>
        public List<Request> requests = new List<Request>();

        public static string s_GetTypeName()
        {
            return "RovControl";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref connectionPollingRate_s, "ConnectionPollingRate_s", 10);
            ser.SerializeString(ref url, "Url", "");
        }

        /// <summary>The connection to the vehicle, opened on first use from url.</summary>
        IConnection getConnection()
        {
            if (connection == null)
                connection = string.IsNullOrWhiteSpace(url) ? (IConnection)new NoConnection() : new MerlinWebSocketConnection(this, url);
            return connection;
        }

        /// <summary>The vehicle's own path planner (its Merlin REST service), or null when the vehicle has none.</summary>
        public IMerlin getMerlin()
        {
            return (getConnection() as MerlinWebSocketConnection)?.rest;
        }

        /// <summary>Registers a request sent to the vehicle under name and id; the connection fills in its state.</summary>
        public RequestStatus addRequest(string name, int request_id)
        {
            Request r = new Request();
            r.name = name;
            r.request_id = request_id;
            r.state = estate.Yellow;
            r.status = "SENT";
            r.time_of_request = DateTime.UtcNow;
            lock (requests)
                requests.Add(r);
            return r;
        }

        /// <summary>Sends the vehicle to the pose of the ghost point below this node.</summary>
        public void onGhostApply()
        {
            GhostPoint gp = getSelectable<GhostPoint>();
            if (gp == null)
                return;
            GotoGhost gg = new GotoGhost();
            gg.e = gp.Easting;
            gg.n = gp.Northing;
            gg.z = gp.Position.z;
            gg.roll = gp.Roll;
            gg.pitch = gp.Pitch;
            gg.heading = gp.Gyro;
            getConnection().SendMessage(addRequest("GHOST", DataModel.random.Next(0, 10000)), gg);
        }
    }
}
