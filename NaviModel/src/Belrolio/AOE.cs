/*
 * Fetches leaderboard entries from aoe2.net for five hard-coded Steam ids, one blocking request
 * per id, and turns the first entry of each response into a row of seven strings. The rows are
 * shown in a list window owned by the main form. Any exception aborts the whole run: it is logged
 * and no window appears, not even with the rows already fetched.
 */
using Alvetro.Utils;
using System.Collections.Generic;
using System.Net.Http;
using System;
using System.Windows.Forms;

namespace NaviModel.Belrolio
{
    class AOE
    {
        /// <summary>
        /// Backing field for the shared client; it stays null until the first read of client.
        /// </summary>
        private static HttpClient hc;
        /// <summary>
        /// Creates the HttpClient on first access and reuses that one instance for every later
        /// request.
        /// </summary>
        public static HttpClient client
        { 
            get
            {
                if (hc == null)
                    hc = new HttpClient();
                return hc;
            }
        }

        public static void s_onAoeStats()
        {
            try
            {
                var jeks = new List<string>() { "76500000000000001", "76500000000000002", "76500000000000003", "76500000000000004",
                    "76500000000000005"};

                var vals = new List<List<string>>();
                foreach (var belrolio in jeks)
                {
                    string uri = "";
                    uri += $"https://aoe2.net/api/leaderboard?game=aoe2de";
                    uri += $"&leaderboard_id=4";
                    uri += $"&start=1";
                    uri += $"&count=10";
                    uri += $"&steam_id={belrolio}";

                    // Result blocks the calling thread until the response arrives, so the ids are
                    // fetched one after another. A failed request throws here and jumps straight
                    // to the catch.
                    string raw = client.GetStringAsync(uri).Result;
                    var data = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(raw);
                    var row = new List<string>();
                    // Only the first entry of the response is used. An empty leaderboard list
                    // throws here, which also discards the rows built for earlier ids.
                    row.Add(data.leaderboard[0].name);
                    row.Add(data.leaderboard[0].games.ToString());
                    row.Add(data.leaderboard[0].wins.ToString());
                    row.Add(data.leaderboard[0].losses.ToString());
                    // Integer arithmetic truncates, so 2 wins in 3 games gives 200/3 = 66 and
                    // shows "66%". Zero games throws DivideByZeroException, which the catch below
                    // logs.
                    row.Add((100*data.leaderboard[0].wins/data.leaderboard[0].games).ToString() + "%");
                    row.Add(data.leaderboard[0].rank.ToString());
                    row.Add(data.leaderboard[0].rating.ToString());

                    vals.Add(row);
                }
               // Header order must match the order in which the row values are added above.
               var cols = new List<string>() { "Name", "Games", "Wins", "Losses", "Winrate", "Rank", "Rating" };

                var lf = new Alvetro.Utils.ListSelectWindow(cols, vals, false, "AOE2DE", 0,ColumnHeaderAutoResizeStyle.HeaderSize);

                lf.Show(GlobalSingleton.MF);

            }
            catch (Exception ex)
            {
                GlobalSingleton.LogMessage("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Target type for the JSON entries; each property takes the response field of the same
        /// name.
        /// </summary>
        public class Leaderboard
        {
            public int profile_id { get; set; }
            public int rank { get; set; }
            public int rating { get; set; }
            public string steam_id { get; set; }
            public object icon { get; set; }
            public string name { get; set; }
            public object clan { get; set; }
            public string country { get; set; }
            public int previous_rating { get; set; }
            public int highest_rating { get; set; }
            public int streak { get; set; }
            public int lowest_streak { get; set; }
            public int highest_streak { get; set; }
            public int games { get; set; }
            public int wins { get; set; }
            public int losses { get; set; }
            public int drops { get; set; }
            public int last_match { get; set; }
            public int last_match_time { get; set; }
        }

        /// <summary>
        /// Top-level shape of the response; only leaderboard is read.
        /// </summary>
        public class Root
        {
            public int total { get; set; }
            public int leaderboard_id { get; set; }
            public int start { get; set; }
            public int count { get; set; }
            public List<Leaderboard> leaderboard { get; set; }
        }

    }
}
