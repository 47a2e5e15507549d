/*
 * Applies single controller-parameter changes to a per-ROV text file on one background task. Write
 * enqueues an update and signals, and the static constructor starts WriteHandler. WriteHandler
 * sleeps on the AutoResetEvent while the queue is empty, takes one update per pass and re-signals
 * while more remain. Each update rereads the whole file into a dictionary keyed by the text before
 * '='. It then replaces one "name:value" field on the controller's line and, under a lock, writes
 * every line back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Alvetro.Utils;

namespace NaviModel.ROV_Protocols.Controllers.Controller_Parameters {
    internal static class ControllerParameterWriter {
        private static readonly ConcurrentQueue<ParameterUpdate> pendingUpdates;
        private static readonly AutoResetEvent writeUpdateSignal;

        private static readonly Task writerTask;

        private static readonly object writeLock;
        private static bool writeHandlerShouldRun;

        static ControllerParameterWriter() {
            pendingUpdates = new ConcurrentQueue<ParameterUpdate>();
            writeUpdateSignal = new AutoResetEvent(false);

            writeLock = new object();
            writeHandlerShouldRun = true;

            writerTask = Task.Run(new Action(WriteHandler));
        }

        public static void Write(string controllerName, string name, double value) {
            pendingUpdates.Enqueue(new ParameterUpdate(controllerName, name, value));
            writeUpdateSignal.Set();
        }

        private static void WriteHandler() {
            while (writeHandlerShouldRun) {
                // An AutoResetEvent holds at most one signal, so several Write calls can collapse
                // into a single wake-up; checking the queue first and re-signalling after each
                // dequeue makes every queued update get processed.
                if (!pendingUpdates.Any()) {
                    writeUpdateSignal.WaitOne();
                }

                if (pendingUpdates.TryDequeue(out ParameterUpdate update)) {
                    Write(update);
                }

                if (pendingUpdates.Any()) {
                    writeUpdateSignal.Set();
                }
            }
        }

        private static void Write(ParameterUpdate update) {
            lock (writeLock) {
                string file = GetParameterFile();

                var parameterLines = new Dictionary<string, string>();

                using (StreamReader sr = EFile.readTextFile(file)) {

                    string line;

                    while ((line = sr.ReadLine()) != null) {
                        if (string.IsNullOrWhiteSpace(line))
                            continue;

                        // A line's key is its text before the first '='; for repeated keys only
                        // the first line is kept, so later duplicates are absent from the
                        // rewritten file.
                        string name = line.Split('=')[0];
                        if (!parameterLines.ContainsKey(name)) {
                            parameterLines.Add(name, line);
                        }
                    }

                    sr.Close();
                }

                // The controller must already have a line in the file; otherwise the indexer
                // throws KeyNotFoundException.
                string updatedLine = GetUpdatedLine(parameterLines[update.ControllerName], update.Name, update.Value);

                parameterLines[update.ControllerName] = updatedLine;

                WriteToFile(file, parameterLines);
            }
        }

        private static string GetParameterFile() {
            // BlueROV variants share the "BlueROV2" folder, and a null type falls back to
            // "VideoRayDefender".
            string rovName = Utility.GetROVType();
            if (Utility.IsRovABlueRovVariant(rovName))
                rovName = "BlueROV2";

            if (rovName == null)
                rovName = "VideoRayDefender";

            return EUtil.GetProgramDataFolder() + "\\DefaultProjects\\" + rovName + "\\cntrl_prms.txt";
        }

        /// <summary>
        /// Replaces the text from the first occurrence of name up to, but not including, the next
        /// comma. Example: line "DEPTH=Prop:15,Inte:1" with name "Inte" and value 1.23456 becomes
        /// "DEPTH=Prop:15,Inte:1.2346", rounded to four places in invariant culture. name must
        /// occur in line: IndexOf would return -1 and the second IndexOf would throw.
        /// </summary>
        private static string GetUpdatedLine(string line, string name, double value) {
            int startOfParamInLine = line.IndexOf(name);
            int endOfParamInLine = line.IndexOf(',', startOfParamInLine);

            string beginning = line.Substring(0, startOfParamInLine);
            string end = "";

            if (endOfParamInLine != -1) {
                end = line.Substring(endOfParamInLine);
            }

            string updatedParameterSting = name + ":" + string.Format(CultureInfo.InvariantCulture, "{0}", System.Math.Round(value, 4));

            return beginning + updatedParameterSting + end;
        }

        private static void WriteToFile(string path, Dictionary<string, string> lines) {
            string fileContent = "";
            // Lines are written in dictionary enumeration order, each ended with a carriage return
            // and line feed.
            foreach (var line in lines.Values) {
                fileContent += line + "\r\n";
            }

            using (StreamWriter sw = EFile.writeFile(path, true)) {
                sw.Write(fileContent);
                sw.Flush();
                sw.Close();
            }
        }

        public static void Dispose() { 
            try {
                // The flag is cleared before signalling, so the woken loop finishes its current
                // pass and then exits at the while check; any exception during shutdown is
                // discarded.
                writeHandlerShouldRun = false;
                writeUpdateSignal.Set();

                writerTask?.Dispose();
            }
            catch (Exception) { }
        }
    }
}
