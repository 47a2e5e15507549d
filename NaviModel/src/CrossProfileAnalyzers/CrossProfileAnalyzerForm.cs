/*
 * Runs a set of cross-profile analyzers on a chosen profile set from a non-modal form. TestForm
 * shows the main settings form, and a timer polls until OK stores the host in the static settings
 * field. StartProcessing then narrows the set to a corridor around an optional line, shows one
 * settings dialog per chosen analyzer in turn, and queues each accepted analyzer as a command.
 * When every queued command has completed, AnalyzersDone runs on the main form's thread. It writes
 * each analyzer's settings and statistics to the log, presents the results and clears the
 * restriction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using System.Windows.Forms;

namespace NaviModel.CrossProfileAnalyzers
{
    public class CrossProfileAnalyzerForm
    {
        /// <summary>
        /// The same analyzer objects are handed to every AnalyzerSettings, so each run reuses these
        /// instances.
        /// </summary>
        static List<ProfileAnalyzer> Analyzers = new List<ProfileAnalyzer>(){new PipeFind(), new FindSeabed(), new FindTrench()};

        /// <summary>
        /// MemoryStream whose Close does nothing. A StreamWriter wrapped around it can be disposed,
        /// which closes the underlying stream, and the buffer can still be rewound and read
        /// afterwards; Kill is the call that really releases it.
        /// </summary>
        public class NoCloseMemoryStream : System.IO.MemoryStream
        {
            public override void Close() { }
            override protected void Dispose(bool disposing) {
                base.Dispose(disposing);
            }

            public void Kill()
            {
                base.Close();
                base.Dispose();
            }
        }

        /// <summary>
        /// Result of GetSettings. result is false only when no profile set was available, and the
        /// list holds the analyzers to run with their settings hosts.
        /// </summary>
        private class TaskReturn
        {
            public bool result;
            public List<ProfileAnalyzerAndAutoForm> profileAnalyzersAndAutoForms = new List<ProfileAnalyzerAndAutoForm>();

            public TaskReturn(bool result, List<ProfileAnalyzerAndAutoForm> profileAnalyzersAndAutoForms)
            {
                this.result = result;
                this.profileAnalyzersAndAutoForms = profileAnalyzersAndAutoForms;
            }
        }

        /// <summary>
        /// Pairs an analyzer with the settings host from its dialog; the host is null when the
        /// analyzer offered no settings.
        /// </summary>
        private class ProfileAnalyzerAndAutoForm
        {
            public ProfileAnalyzer profAnalyzer;
            public AutoForm.Host autoFormHost;

            public ProfileAnalyzerAndAutoForm(ProfileAnalyzer profAnalyzer, AutoForm.Host autoFormHost)
            {
                this.profAnalyzer = profAnalyzer;
                this.autoFormHost = autoFormHost;
            }
        }
        /// <summary>
        /// Host for the main form: which profile set to process, an optional line and corridor
        /// width that restrict it, and which analyzer to run.
        /// </summary>
        class AnalyzerSettings : AutoForm.Host
        {
            List<CheckItem> _AlgoList;

            public ENMSelectable _Line;
            public double _Dist = 5;
            public DateTime creationTime = DateTime.Now;

            List<ProfileSet> _ProfileSets = new List<ProfileSet>();
            List<string> _AlgoListNames = new List<string>();

            private static readonly object locker = new object();

            /// <summary>
            /// Combo index into _ProfileSets, bound by reference in ExposeGui so it follows the
            /// user's pick.
            /// </summary>
            private int index = 0;
            /// <summary>
            /// Radio index into _AlgoListNames, chosen in the Create section.
            /// </summary>
            private int _AlgoIndex = 0;
            /// <summary>
            /// Checks only that index is below the number of sets.
            /// </summary>
            public bool hasProfileSet
            {
                get
                {
                    return _ProfileSets.Count > index;
                }
            }
            public ProfileSet SelectedSet
            {
                get
                {
                    lock(locker)
                    {
                        return _ProfileSets.Count > index && index >= 0 ? _ProfileSets[index] : null;
                    }
                }
            }
            /// <summary>
            /// Asks for 21 profiles starting 10 before the one nearest the camera target, with the
            /// start clamped at 0. A target index of 30 starts at 20; a target index of 4 starts at
            /// 0. ToList hands the caller a fixed list rather than a lazy sequence.
            /// </summary>
            public IEnumerable<Profile> ProfilePrewievSet
            {
                get
                {
                    int profileStart = Math.Max(0, SelectedSet.GetIndexForProfileAroundCameraTarget() - 10);
                    return SelectedSet.GetPreviewProfiles(profileStart, 21).ToList();
                }
            }
            public EProfile GetProfile()
            {
                return SelectedSet.GetProfile();
            }

            /// <summary>
            /// Returns the CheckItems whose Text equals the name picked by the radio, with each
            /// item's Data cast back to ProfileAnalyzer. The names come from CheckItem.ToString, so
            /// a match depends on ToString and Text giving the same string; with no match the list
            /// is empty.
            /// </summary>
            public List<ProfileAnalyzer> Analyzers
            {
                get
                {
                    return _AlgoList.Where(x => x.Text == _AlgoListNames[_AlgoIndex]).Select(y => y.Data as ProfileAnalyzer).ToList();
                }
            }

            public AnalyzerSettings(List<ProfileAnalyzer> analyzers, List<ProfileSet> profileSets)
            {
                // Each item's text is the analyzer name and description on two lines, and Data
                // keeps the analyzer so Analyzers can recover it.
                _AlgoList = analyzers.Select(x => new CheckItem(string.Format("{0}\n{1}", x.AnalyzerName(), x.AnalyzerDescription()), false, x)).ToList();
                lock (locker)
                {
                    this._ProfileSets = profileSets;
                }
                for (int i = 0; i < _AlgoList.Count; i++)
                {
                    _AlgoListNames.Add(_AlgoList[i].ToString());
                }
            }
            /// <summary>
            /// The ref fields are bound to the controls, so index, _Dist and _AlgoIndex hold the
            /// user's choices once OK is clicked. The Line button stores its pick in _Line through
            /// ObjectSelector, and the last two delegates turn that pick into a save key and back.
            /// </summary>
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Section("Select Profile", false);
                    v.Combo("Name", ref index, _ProfileSets.Select(x => x.GetLabel()).ToList());
                v.Section("Set Restriction", false);
                    v.StringButtonsReadOnly(
                        "Line",
                        new string[] { "..." },
                        () => { return ObjectSelector.getLabel(_Line); },
                        (i) => { ObjectSelector.selectLine(ref _Line); },
                        () => { return ObjectSelector.getSaveKey(_Line); },
                        (s) => { ObjectSelector.set(s, ref _Line); });

                    v.DoubleWithXYUnit("Corridor", ref _Dist, 1);
                v.Section("Create", false);
                    v.Radio("", ref _AlgoIndex, _AlgoListNames);
            }
        }

        private static AnalyzerSettings settings = null;

        /// <summary>
        /// Shows the main form and waits for OK without blocking the UI thread.
        /// </summary>
        public static void TestForm()
        {
            // Cleared so a host left from an earlier call is not picked up by this call's timer.
            settings = null;
            DateTime creationTime = DateTime.Now;

            System.Windows.Forms.Timer whenCreated = new System.Windows.Forms.Timer();
            whenCreated.Interval = 100;
            // Polls every 100 ms until OK sets the static settings. The timer stops as soon as any
            // host appears, but processing starts only if that host was created within 100 ms of
            // this call. A host from a form opened by an earlier call is therefore not processed
            // here.
            whenCreated.Tick += (sender, e) =>
            {
                if(settings != null ) 
                { 
                    var lastCreationTime = settings.creationTime;
                    TimeSpan creationDiff = creationTime - lastCreationTime;
                    whenCreated.Enabled = false;
                    if (Math.Abs(creationDiff.TotalMilliseconds) < 100)
                    {
                        StartProcessing(settings);
                    }
                }
            };
            // The host's creationTime is set here, just after creationTime above; the tick handler
            // compares the two.
            AnalyzerSettings h = new AnalyzerSettings(Analyzers, GlobalSingleton.DataModel.getSelectables<ProfileSet>());
            AutoForm f = new AutoForm(h, "Profile Analyser ");
            f.onOkClick += (AutoForm.Host host) => {
                settings = host as AnalyzerSettings;
            };
            f.Show(GlobalSingleton.MF);
            whenCreated.Start();
        }

        /// <summary>
        /// Started from the timer tick, so it runs on the UI thread between its awaits.
        /// </summary>
        private static async void StartProcessing(AnalyzerSettings settings)
        {
            ProfileRestriction(settings);

            TaskReturn tr = await GetSettings(settings);
            // GetSettings fails only when there is no profile set, in which case
            // ProfileRestriction set nothing, so returning here leaves no restriction behind.
            if(!tr.result)
                return;

            // With no accepted analyzers, RunAnalyzers queues no command and AnalyzersDone would
            // never run, so the restriction is cleared here instead.
            if(!tr.profileAnalyzersAndAutoForms.Any())
            {
                settings.SelectedSet.ResetRestriction();
            }
            RunAnalyzers(settings, tr.profileAnalyzersAndAutoForms);
        }

        /// <summary>
        /// Queues one command per analyzer with the command manager. Completions are counted with
        /// Interlocked so that exactly one callback sees the count reach vSettings.Count. That
        /// callback hands AnalyzersDone to the main form thread through MF_BeginInvoke.
        /// </summary>
        private static void RunAnalyzers(AnalyzerSettings settings, List<ProfileAnalyzerAndAutoForm> vSettings)
        {
            int done = 0;
            foreach (var analyzer in vSettings)
            {
                GlobalSingleton.CmdManager.Add(analyzer.profAnalyzer.AnalyzerName(), new Alvetro.Utils.simpleCommand((o, cb) =>
                {
                    // The analyzer gets the selected set, its settings host (possibly null) and
                    // the command callback cb.
                    analyzer.profAnalyzer.AnalyzeProfiles(settings.SelectedSet, analyzer.autoFormHost, cb);
                })).CommandCompleted += new CommandEventHandler((cmd, ob) =>
                    {
                        if(System.Threading.Interlocked.Increment(ref done) == vSettings.Count)
                        {
                            GlobalSingleton.MF_BeginInvoke(() => 
                            {
                                AnalyzersDone(settings, vSettings);
                            });
                        }
                    });
            }
        }

        /// <summary>
        /// Asks each selected analyzer for a settings host and shows its dialog. Each dialog is
        /// awaited before the next analyzer is handled, so they appear one at a time. An analyzer
        /// that returns no host, or whose AnalyzerSettings throws (logged), is run without
        /// settings; one whose dialog is closed without OK or throws is left out.
        /// </summary>
        private static async System.Threading.Tasks.Task<TaskReturn> GetSettings(AnalyzerSettings settings)
        {
            List<ProfileAnalyzerAndAutoForm> profAnalyzAndAutoForm = new List<ProfileAnalyzerAndAutoForm>();
            foreach (ProfileAnalyzer analyzer in settings.Analyzers)
            {
                // Checked inside the loop, so with no analyzer selected the result is true with an
                // empty list.
                if (!settings.hasProfileSet)
                {
                    EMessageBox.Show("No profile set available", "Error");
                    return new TaskReturn(false, profAnalyzAndAutoForm);
                }
                AutoForm.Host profileSettings = null;
                try
                {
                    // Preview profiles are passed as a delegate and are only computed if the
                    // analyzer calls it.
                    profileSettings = analyzer.AnalyzerSettings(() => { return settings.ProfilePrewievSet; }, settings.GetProfile());
                }
                catch (Exception x)
                {
                    ECrashLog.sLogMessage("Failed inside GetSettings line 171 with this message: " + x);
                }
                try
                {
                    if (profileSettings != null)
                    {
                        bool result = await ShowAnalyzerDialog(settings, profileSettings, analyzer);
                        if (result)
                        {
                            profAnalyzAndAutoForm.Add(new ProfileAnalyzerAndAutoForm(analyzer, profileSettings));
                        }
                    }
                    else
                    {
                        profAnalyzAndAutoForm.Add(new ProfileAnalyzerAndAutoForm(analyzer, null));
                    }
                }
                catch (Exception x)
                {
                    ECrashLog.sLogMessage("Failed inside GetSettings line 183 with this message: " + x);
                }
                profileSettings = null;
            }
            return new TaskReturn(true, profAnalyzAndAutoForm);
        }

        /// <summary>
        /// Shows the analyzer's settings non-modally and waits until OK is clicked or the form
        /// closes. The wait polls both flags every 100 ms on a thread-pool thread, so the UI stays
        /// responsive, and the code after the await resumes on the UI thread. Returns true only if
        /// OK was clicked, even if the form closes afterwards.
        /// </summary>
        private static async System.Threading.Tasks.Task<bool> ShowAnalyzerDialog(AnalyzerSettings settings, AutoForm.Host profileSettings, ProfileAnalyzer analyzer)
        {
            AutoForm f = new AutoForm(profileSettings, analyzer.AnalyzerName(), 300, true, null,
                string.Format("Analyzer:{0} DataSet:{1}", analyzer.AnalyzerName(), settings.SelectedSet.GetLabel()), 600);
            bool okClicked = false;
            bool cancelClicked = false;
            f.onOkClick += (AutoForm.Host h) => { okClicked = true; };
            f.FormClosed += (object s, FormClosedEventArgs e) => { cancelClicked = true; };
            f.Show(GlobalSingleton.MF);
            // With no AcceptButton, pressing Enter does not trigger a form button.
            f.AcceptButton = null;

            await System.Threading.Tasks.Task.Run(() => { while (!okClicked && !cancelClicked) { System.Threading.Thread.Sleep(100); } });
            // Called after either outcome, OK or close.
            analyzer.SettingsDialogClosed();

            return okClicked;
        }

        /// <summary>
        /// Restricts the selected set to a corridor around the chosen line. The points of all the
        /// line's polylines and the distance are both scaled by 100, and the corridor is halved to
        /// give the distance on each side: a corridor of 5 gives 5 × 100 × 0.5 = 250. Nothing
        /// happens without a line or when the corridor is zero or less.
        /// </summary>
        private static void ProfileRestriction(AnalyzerSettings settings)
        {
            if (settings._Line != null && settings._Dist > 0)
            {
                List<EVector3D> lines = settings._Line.getPolylines(null).getLines().SelectMany(x => x.getPoints().Select(y => y * 100)).ToList();
                if (settings.hasProfileSet)
                {
                    settings.SelectedSet?.SetRestriction(lines, settings._Dist * 100 * 0.5);
                }
            }
        }

        /// <summary>
        /// Logs every analyzer before presenting any results.
        /// </summary>
        private static void AnalyzersDone(AnalyzerSettings analyzerSettings, List<ProfileAnalyzerAndAutoForm> vSettings)
        {
            foreach (var settings in vSettings)
            {
                WriteLogData(settings);
            }
            foreach (var settings in vSettings)
            {
                settings.profAnalyzer.PresentResults();
            }
            // Clears the restriction that ProfileRestriction set on this run's profile set.
            analyzerSettings.SelectedSet.ResetRestriction();
        }

        /// <summary>
        /// Sends one log message per analyzer: a header with its name, then its saved settings if
        /// it has a host, then its statistic summary when that is not null.
        /// </summary>
        private static void WriteLogData(ProfileAnalyzerAndAutoForm pSetting)
        {
            NoCloseMemoryStream us = new NoCloseMemoryStream();
            using (var sw = new System.IO.StreamWriter(us))
            {
                sw.WriteLine("------------------------------");
                sw.WriteLine(pSetting.profAnalyzer.AnalyzerName());
                sw.WriteLine("------------------------------");
                // Flushed before AutoControl.save writes straight to the stream, so the header
                // lands ahead of the settings instead of staying in the writer's buffer.
                sw.Flush();
                if (pSetting.autoFormHost != null)
                {
                    sw.WriteLine("Settings:");
                    sw.WriteLine("----------");
                    // Same ordering need: the Settings heading must reach the stream before the
                    // host is saved after it.
                    sw.Flush();
                    AutoControl.save(pSetting.autoFormHost, us);
                }
                string statistic = pSetting.profAnalyzer.GetStatisticSummary();
                if (statistic != null)
                {
                    sw.WriteLine("Statistic:");
                    sw.WriteLine("----------");
                    sw.WriteLine(statistic);
                }
                sw.WriteLine("");
            }
            // Disposing the writer flushed the rest and called Close, which this stream ignores,
            // so the buffer can still be rewound and read.
            us.Position = 0;
            GlobalSingleton.LogMessage(new System.IO.StreamReader(us).ReadToEnd());
            // Releases the stream, because its Close does nothing.
            us.Kill();
        }
    }
}
