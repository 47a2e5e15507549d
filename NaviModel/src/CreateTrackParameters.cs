/*
 * Collects a start time, sample interval and speed from one three-field dialog and validates the
 * fields in order. A parse failure shows an error with Retry and Cancel. Retry reopens the whole
 * dialog, and Cancel, or closing the dialog, returns null.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Collections.Generic;

namespace NaviModel {
    public class CreateTrackParameters {
        public DateTime time;
        /// <summary>
        /// Defaults that stay in place until the user's input parses; the dialog itself proposes
        /// 1.0 for both values.
        /// </summary>
        public double sampleDistance_m = 0.1;
        public double rovSpeed_mps = 1;

        public static CreateTrackParameters FromUser() {
            CreateTrackParameters ctp = new CreateTrackParameters();
            // The same ctp is reused across retries, so a field parsed on an earlier pass keeps
            // its value until it is parsed again.
            while (true) {
                List<EUtil.InputVar> p0 = new List<EUtil.InputVar>();
                p0.Add(new EUtil.InputVar("Start time", DateTime.Now.ToStringEE()));
                p0.Add(new EUtil.InputVar("Sample interval", EUtil.FormatWithXYUnit(1.0, true)));
                p0.Add(new EUtil.InputVar("Speed", EUtil.Format(1.0, "mps", 1.0)));
                var userParameterResult = AutoForm.GetStringsFromUser("Parameters", "Create Track", p0, true);
                if (userParameterResult == null) return null;

                ctp.time = EUtil.parseTimeForgiving(userParameterResult[0]);
                // parseTimeForgiving signals an unreadable time with DateTime.MinValue; answer 1
                // is the second button, Cancel.
                if (ctp.time == DateTime.MinValue) {
                    int a = EMessageBox.Show("Can't parse time " + userParameterResult[0] + ",please format as yyyy-MM-dd HH:mm:ss", "Format error", "Retry|Cancel");
                    if (a == 1) return null;
                    continue;
                }

                if (!EUtil.Parse(userParameterResult[1], ref ctp.sampleDistance_m, 1, "m")) {
                    int a = EMessageBox.Show("Can't sample interval " + userParameterResult[1], "Format error", "Retry|Cancel");
                    if (a == 1) return null;
                    continue;
                }

                if (!EUtil.Parse(userParameterResult[2], ref ctp.rovSpeed_mps, 1, "mps")) {
                    int a = EMessageBox.Show("Can't speed " + userParameterResult[2], "Format error", "Retry|Cancel");
                    if (a == 1) return null;
                    continue;
                }
                break;
            }
            return ctp;
        }
    }
}
