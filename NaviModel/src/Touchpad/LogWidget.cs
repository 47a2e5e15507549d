/*
 * Shows a scrolling log read from a Host chosen in the grid, with toggle buttons for errors,
 * warnings, infos and events and two scroll buttons. A background thread started in the
 * constructor asks the host for entries every refreshRate seconds. It merges them into the shared
 * log list under logLock and keeps the list sorted by key, highest first. onPaint draws the
 * buttons, copies the list under the lock and draws as many entries as fit from startIndex,
 * colouring each one by age and state marker. onLeftMouseDown handles the button ids that the
 * paint code registers with their rectangles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using SelroNor;
using Alvetro.Common.ESerializer;
using Alvetro.Common.SystemExtensions;
using System.Drawing;
using System.Threading;

namespace NaviModel.Touchpad
{
    class LogWidget : FixedSizeWidget
    {
        protected Thread refreshThread;
        /// <summary>
        /// Set by each onPaint from the available height and used by the scroll buttons as the page
        /// size, so scrolling relies on the count from the last paint.
        /// </summary>
        private int numberOfEntriesInWindow;
        /// <summary>
        /// Index in the key-sorted list of the first entry drawn; 0 is the entry with the highest
        /// key.
        /// </summary>
        private int startIndex = 0;
        /// <summary>
        /// While true, each paint resets startIndex to 0, so the highest keys stay in view.
        /// </summary>
        private bool autoScroll = true;
        private bool scrollUpEnable = false;
        private bool scrollDownEnable = true;
        /// <summary>
        /// Highest key received so far, passed to the host on each fetch.
        /// </summary>
        private int lastID = 0;

        private DateTime lastDataUpdate = DateTime.MinValue;

        public int refreshRate = 5;
        /// <summary>
        /// Key and text pairs, written by the refresh thread and read by onPaint, both under
        /// logLock.
        /// </summary>
        public List<KeyValuePair<int, string>> log = new List<KeyValuePair<int, string>>();
        private readonly object logLock = new object();

        public int maxLogSize = 1000;
        public bool fetchErrors = true;
        public bool fetchWarnings = true;
        public bool fetchInfos = true;
        public bool fetchEvents = true;

        /// <summary>
        /// Entries whose parsed timestamp is more than this many seconds old are drawn greyed out.
        /// </summary>
        public int activeTime = 300; //in s

        NMReference<ENMSelectable> host = new NMReference<ENMSelectable>();

        public LogWidget()
        {
            // The polling thread starts with the widget and runs until OnRemoved aborts it.
            refreshThread = new Thread(() => Thread_refreshData()) { Name = "Refresh Thread" };
            refreshThread.Start();
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // hosts supplies the selectable objects that implement Host as the choices for this
            // reference.
            dgc.addReference("Host", host, "", hosts);
            dgc.addInt("Refresh Rate", "refreshRate", "s", 1, "");
            dgc.addBool("Fetch Errors", "fetchErrors", "");
            dgc.addBool("Fetch Warnings", "fetchWarnings", "");
            dgc.addBool("Fetch Infos", "fetchInfos", "");
            dgc.addBool("Fetch Events", "fetchEvents", "");
            dgc.addInt("Active Time", "activeTime", "s", 1, "Time until log entry is greyed out.");
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(host,"Host");
            ser.SerializeInt(ref refreshRate, "RefreshRate", 1);
            ser.SerializeBool(ref fetchErrors, "FetchErrors", false);
            ser.SerializeBool(ref fetchWarnings, "FetchWarnings", false);
            ser.SerializeBool(ref fetchInfos, "FetchInfos", false);
            ser.SerializeBool(ref fetchEvents, "FetchEvents", false);
            ser.SerializeInt(ref activeTime, "ActiveTime", 300);
        }

        //Since we cannot genericaly cast ENMSelectable to Host, in ReferenceEditor,
        //we have to supply a list manually.
        private List<ENMSelectable> hosts()
        {
            return GlobalSingleton.DataModel.getSelectables<ENMSelectable>().Where(k => k is Host).ToList();
        }
        /// <summary>
        /// Function that will refresh the log data every refreshRate seconds.
        /// </summary>
        private void Thread_refreshData()
        {
            // A background thread does not keep the process alive on exit.
            Thread.CurrentThread.IsBackground = true;
            while (true)
            {
                // Checked every 100 ms: a fetch runs once refreshRate seconds have passed since
                // the last one and a host is set, so with refreshRate 5 a fetch runs about every 5
                // to 5.1 seconds.
                if (lastDataUpdate.AddSeconds(refreshRate) < DateTime.Now && host.Target != null)
                {
                    refreshData();
                    lastDataUpdate = DateTime.Now;
                }
                Thread.Sleep(100);
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            refreshThread.Abort();
            base.OnRemoved(mode);
        }

        private void refreshData()
        {
            // The host is queried outside the lock, so only the merge below holds logLock.
            var newEntries = (host.Target as Host).GetNewLogEntries(fetchErrors, fetchWarnings, fetchInfos, fetchEvents, lastID);
            lock (logLock)
            {
                foreach (var log in newEntries)
                {
                    // Once the list exceeds maxLogSize, the entry with the lowest key is removed
                    // before each addition, so with maxLogSize 1000 the list holds at most 1001
                    // entries.
                    if (this.log.Count > maxLogSize)
                    {
                        this.log.Remove(this.log.MinBy(kvp => kvp.Key));
                    }

                    // A pair matches only when both key and text are equal, so an entry delivered
                    // twice is added once.
                    if (!this.log.Contains(log))
                    {
                        this.log.Add(log);
                    }

                    // lastID follows the highest key among all delivered entries, including ones
                    // that were already in the list.
                    if (log.Key > lastID)
                    {
                        lastID = log.Key;
                    }
                }

                // Sorted by key, descending, so index 0 holds the highest key, which the paint
                // code shows first.
                this.log.Sort((a, b) => b.Key.CompareTo(a.Key));
            }
        }

        public override void onLeftMouseDown(TouchMouseArgs e)
        {
            if(e.id == 1) //scroll down button
            {
                autoScroll = false;
                scrollUpEnable = true;
                // Pages forward by one window: with 25 entries and 10 per window, startIndex goes
                // from 0 to 10, then 20 is clamped to 15 and the down button is disabled.
                // autoScroll stays off, so paint does not jump back to the top.
                startIndex = startIndex + numberOfEntriesInWindow;
                if (startIndex > (log.Count - numberOfEntriesInWindow))
                {
                    startIndex = Math.Max(0, log.Count - numberOfEntriesInWindow);
                    scrollDownEnable = false;
                }
            }
            else if (e.id == 2) //scroll up button
            {
                scrollDownEnable = true;
                // Paging back from 15 gives 5, then -5 is clamped to 0, which disables the up
                // button and turns autoScroll back on.
                startIndex = startIndex - numberOfEntriesInWindow;
                if (startIndex <= 0)
                {
                    startIndex = 0;
                    scrollUpEnable = false;
                    autoScroll = true;
                }
            }
            else if(e.id == 3) //error toggle
            {
                // The toggles change which kinds the next fetch asks for; entries already in the
                // list stay.
                fetchErrors = !fetchErrors;
            }
            else if(e.id == 4) //warning toggle
            {
                fetchWarnings = !fetchWarnings;
            }
            else if(e.id == 5) //info toggle
            {
                fetchInfos = !fetchInfos;
            }
            else if(e.id == 6) //event toggle
            {
                fetchEvents = !fetchEvents;
            }
        }

        /// <summary>
        /// Draws an icon button. Only an enabled button registers its rectangle and id with pa; a
        /// disabled one is drawn at alpha 100 without that registration.
        /// </summary>
        public void drawButton(GraphicsWrapper gw, ERectangle r, PaintArgs pa, TouchWidget owner, Bitmap bm, bool enabled, int id)
        {
            Color c1 = pa.skin.buttonColor;
            Color c2 = pa.skin.buttonBorderColor;
            if (enabled)
            {
                pa.addRect(owner, r, id);
            }
            else
            {
                c1 = c1.WithAlpha(100);
                c2 = c2.WithAlpha(100);
            }
            pa.drawPanel(gw, r, c1, c2);

            if (bm != null)
            {
                // The icon is sized to twice the cap height, rounded (e.g. caph 7 gives 14), and
                // painted in the middle part of a three-way horizontal split of the button.
                double num = Math.Round(pa.caph * 2);

                var split = r.SplitHorizontal(-1, num, 1 * pa.caph);
                var rf = split[1];
                bmcell c = new bmcell(bm, num);
                c.paint(gw, pa, rf, enabled);
            }
        }

        /// <summary>
        /// Draws a toggle button whose rectangle is registered whether it is on or off; enabled
        /// chooses the on background and a green rather than an off indicator.
        /// </summary>
        public void drawButton(GraphicsWrapper gw, ERectangle r, PaintArgs pa, TouchWidget owner, string text ,bool enabled, int id)
        {
            Color c1 = pa.skin.boolOnBackColor;
            Color c2 = pa.skin.buttonBorderColor;
            if (!enabled)
                c1 = pa.skin.buttonColor; 
            pa.addRect(this, r, id);
            pa.drawPanel(gw, r, c1, c2);
            {

                var inlicatorSize = Math.Round(0.4 * pa.caph);
                var gap = 1 * pa.caph;

                var indicatorWidth = gap + inlicatorSize + 1 * pa.caph;
                var textWidth = 0d;
                textWidth += 1 * pa.caph;

                // The text is inset horizontally by the larger of the two widths, which here is
                // always the indicator width, e.g. caph 10 gives an indicator of 4 and an inset of
                // 10 + 4 + 10 = 24.
                var deflateWidth = Math.Max(indicatorWidth, textWidth);

                {
                    var split = r.SplitHorizontal(
                        1 * pa.caph, //"Off" side
                        inlicatorSize, //inidcator side
                        -1);
                    var rf = split[1];
                    var boolsym = new indicatorcell(inlicatorSize, 2d, enabled ? pa.skin.green : pa.skin.off);
                    boolsym.paint(gw, pa, rf, true);

                    var cell = new textcell(1);
                    cell.addline(text, pa.font1);
                    cell.paint(gw, pa, r.deflate(deflateWidth, 0), true);
                }
            }
        }

        public override void onPaint(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            base.onPaint(gw, r, pa);

            gw.FillRectangle(gw.CreateBrush(pa.skin.bg1), r.Left, r.Top, r.Width, r.Height);

            // A top strip six cap heights tall holds the buttons, and the log lines start below
            // it.
            var buttonHeight = pa.caph * 6;
            var buffer = pa.caph / 2.0;
            var area = new ERectangle(r.Left + buffer, r.Top + buffer, r.Width - buffer * 2, r.Height - buffer * 2);

            // Scroll buttons are squares four cap heights wide. The four type toggles are 120 wide
            // with 5 between them, starting from the left edge. Up sits at the right edge and down
            // just left of it, with a gap of a tenth of a button width.
            double scrollButtonWidth = (buttonHeight /1.5);
            double scrollButtonHeight = scrollButtonWidth;
            double typeButtonWidth = 120;
            double typeButtonHeight = scrollButtonHeight;

            double buttonTop = area.Top;
            double typeButton1Left = area.Left;
            double typeButton2Left = typeButton1Left + typeButtonWidth + 5;
            double typeButton3Left = typeButton2Left + typeButtonWidth + 5;
            double typeButton4Left = typeButton3Left + typeButtonWidth + 5;

            double scrollButtonUpLeft = area.Right - scrollButtonWidth;
            double scrollButtonDownLeft = scrollButtonUpLeft - (scrollButtonWidth*1.1);

            var scrollButtonUp = new ERectangle(scrollButtonUpLeft, buttonTop, scrollButtonWidth, scrollButtonHeight);
            var scrollButtonDown = new ERectangle(scrollButtonDownLeft, buttonTop, scrollButtonWidth, scrollButtonHeight);

            var typeToggleError = new ERectangle(typeButton1Left, buttonTop, typeButtonWidth, typeButtonHeight);
            var typeToggleWarning = new ERectangle(typeButton2Left, buttonTop, typeButtonWidth, typeButtonHeight);
            var typeToggleInfo = new ERectangle(typeButton3Left, buttonTop, typeButtonWidth, typeButtonHeight);
            var typeToggleEvent = new ERectangle(typeButton4Left, buttonTop, typeButtonWidth, typeButtonHeight);

            var b_Down = ThemeManager.current.GetThemeBitmap("TouchpadSlideinDown");
            // The ids passed here (1 to 6) are the ones onLeftMouseDown checks.
            drawButton(gw, scrollButtonDown, pa, this, b_Down, scrollDownEnable, 1);
            var b_Up = ThemeManager.current.GetThemeBitmap("TouchpadSlideinUp");
            drawButton(gw, scrollButtonUp, pa, this, b_Up, scrollUpEnable, 2);

            drawButton(gw, typeToggleError, pa, this, "Error", fetchErrors, 3);
            drawButton(gw, typeToggleWarning, pa, this, "Warning", fetchWarnings, 4);
            drawButton(gw, typeToggleInfo, pa, this, "Info", fetchInfos, 5);
            drawButton(gw, typeToggleEvent, pa, this, "Event", fetchEvents, 6);

            //Paint all the log entries, that can fit into the window
            GraphicsWrapper.GraphicsBrush textColor;
            double logSpacing = pa.font.Height + 2;
            // E.g. caph 4 and a font height of 14 give a 24-high button strip and a line spacing
            // of 16, so a widget 200 high fits floor(176 / 16) = 11 entries.
            numberOfEntriesInWindow = (int)Math.Floor((r.Height - buttonHeight) / logSpacing);
            List<KeyValuePair<int, string>> entries;
            lock (logLock)
            {
                // Copying under the lock means drawing does not hold it while the refresh thread
                // merges new entries.
                entries = log.ToList();
            }
            
            if (autoScroll)
            {
                startIndex = 0;
            }

            string text;
            double logTop = r.Top + buttonHeight;
            if (entries.Count > 0)
            {
                // Draws from startIndex until the window is full or the list ends.
                for (int i = startIndex; i < startIndex + numberOfEntriesInWindow; i++)
                {
                    if (i >= entries.Count)
                    {
                        break;
                    }

                    DateTime time;
                    try
                    {
                        // The first two space-separated words of an entry are parsed as its date
                        // and time; if that fails, the entry counts as just logged and is not
                        // greyed.
                        time = DateTime.Parse(entries[i].Value.Split(new char[] { ' ' })[0] + " "
                            + entries[i].Value.Split(new char[] { ' ' })[1]);
                    }
                    catch
                    {
                        time = DateTime.Now;
                    }

                    // Entries older than activeTime use bg3 with all three state markers removed.
                    // Newer ones take the colour of the first marker found, checked in the order
                    // bad, warning, good, and only that marker is removed.
                    if (time.AddSeconds(activeTime) < DateTime.Now)
                    {
                        textColor = gw.CreateBrush(pa.skin.bg3);
                        text = entries[i].Value.Replace("{state=bad}", string.Empty);
                        text = text.Replace("{state=warning}", string.Empty);
                        text = text.Replace("{state=good}", string.Empty);
                    }
                    else if (entries[i].Value.ToLower().Contains("{state=bad}"))
                    {
                        textColor = gw.CreateBrush(pa.skin.tabstatebad);
                        text = entries[i].Value.Replace("{state=bad}", string.Empty);
                    }
                    else if (entries[i].Value.ToLower().Contains("{state=warning}"))
                    {
                        textColor = gw.CreateBrush(pa.skin.tabstatewarning);
                        text = entries[i].Value.Replace("{state=warning}", string.Empty);
                    }
                    else if (entries[i].Value.ToLower().Contains("{state=good}"))
                    {
                        textColor = gw.CreateBrush(pa.skin.tabstategood);
                        text = entries[i].Value.Replace("{state=good}", string.Empty);
                    }
                    else
                    {
                        textColor = gw.CreateBrush(pa.skin.textColor);
                        text = entries[i].Value;
                    }
                    gw.DrawString(text, pa.font, textColor, area.Left, logTop);
                    logTop += logSpacing;
                }
            }
        }

        /// <summary>
        /// Implemented by objects that can be picked as the log host; returns entries keyed by an
        /// integer ID, given the four kind filters and the highest ID already held.
        /// </summary>
        public interface Host
        {
            Dictionary<int, string> GetNewLogEntries(bool fetchErrors, bool fetchWarnings, bool fetchInfos, bool fetchEvents, int lastID);
        }
    }
}
