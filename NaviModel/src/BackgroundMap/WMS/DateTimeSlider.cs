/*
 * A Windows Forms dialog lets the user pick an hour from 0 to 23 on a slider and a day from five
 * dates, shown in local time or in UTC, and passes the result to an FCOOserver. The dateTime field
 * holds the selected moment and forecastTrackBarValue holds the last slider position.
 * ForecastTrackBar_ValueChanged shifts dateTime by the difference between the two, then rewrites
 * the read-only text box. Handlers that set the slider either sync forecastTrackBarValue first, so
 * the event adds no shift, or let the event move dateTime, as the hour buttons do. Callers read
 * the text through GetSelectedDateTime, and OK flags the server and calls its refreshMethod.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace NaviModel.BackgroundMap.WMS
{
    public class DateTimeSlider : Form
    {
        /// <summary>
        /// Used only by OK_button_Click.
        /// </summary>
        FCOOserver server;
        /// <summary>
        /// The selected moment, read as local time while LocalTimeCheckBox is checked and as UTC
        /// otherwise; it starts as the local clock, matching the box's initial checked state. Its
        /// minutes and seconds are kept, but the text shows only the hour.
        /// </summary>
        DateTime dateTime = DateTime.Now;
        /// <summary>
        /// Only the date part of each entry is used, and the slider supplies the hour. These dates
        /// are taken from the clock at construction, apart from the button captions.
        /// </summary>
        List<DateTime> allPossibleDateTimes = new List<DateTime>() { DateTime.Now, DateTime.Now.AddHours(24), DateTime.Now.AddHours(48), DateTime.Now.AddHours(72), DateTime.Now.AddHours(96) };
        /// <summary>
        /// Seeded in InitializeComponent together with the slider value.
        /// </summary>
        int forecastTrackBarValue;

        /// <summary>
        /// Stays null here, so Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TextBox DateTimeInformationTextBox;
        private Button NowButton;
        private Button Plus1HourButton;
        private Button Minus1HourButton;
        private CheckBox LocalTimeCheckBox;
        private Button OK_button;
        private Button InitialDayButton;
        private Button Plus1DayButton;
        private Button Plus2DayButton;
        private Button Plus3DayButton;
        private Button Plus4DayButton;
        private TrackBar ForecastTrackBar;
        private Label hour0;
        private Label hour1;
        private Label hour2;
        private Label hour3;
        private Label hour4;
        private Label hour5;
        private Label hour6;
        private Label hour7;
        private Label hour8;
        private Label hour9;
        private Label hour10;
        private Label hour11;
        private Label hour12;
        private Label hour13;
        private Label hour14;
        private Label hour15;
        private Label hour16;
        private Label hour17;
        private Label hour18;
        private Label hour19;
        private Label hour20;
        private Label hour21;
        private Label hour22;
        private Label hour23;

        /// <summary>
        /// InitializeComponent runs before server is stored, and no setup code reads server.
        /// </summary>
        public DateTimeSlider(FCOOserver server)
        {
            InitializeComponent();
            this.server = server;
        }

        /// <summary>
        /// Returns display text rather than a DateTime, so which clock it refers to is known only
        /// from the " (UTC)" suffix.
        /// </summary>
        public string GetSelectedDateTime()
        {
            return this.DateTimeInformationTextBox.Text;
        }
        /// <summary>
        /// Builds a suffix such as " (UTC +05:30)". With a zero offset no sign is added, giving "
        /// (UTC 00:00)".
        /// </summary>
        string GetUTCdifference()
        {
            var difference = " (UTC ";
            if (DateTime.Now > DateTime.UtcNow)
                difference += "+";
            else if (DateTime.Now < DateTime.UtcNow)
                difference += "-";
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            // The offset is taken at the current instant, so daylight saving in force now is
            // included.
            TimeSpan offset = localZone.GetUtcOffset(DateTime.UtcNow);
            // Hours and Minutes of a negative offset are both negative, so Math.Abs is applied
            // after the sign was added; for UTC-03:30 they are -3 and -30, giving " (UTC -03:30)".
            difference = difference + Math.Abs(offset.Hours).ToString("D2") + ":" + Math.Abs(offset.Minutes).ToString("D2") + ")";
            return difference;
        }
        /// <summary>
        /// Returns the number of hours to add to local time to get UTC, which is -offset.Hours in
        /// both branches. Offset minutes are dropped.
        /// </summary>
        int GetCorrectUTChour()
        {
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            TimeSpan offset = localZone.GetUtcOffset(DateTime.UtcNow);
            if (DateTime.Now > DateTime.UtcNow)
                return -offset.Hours;
            else if (DateTime.Now < DateTime.UtcNow)
                return Math.Abs(offset.Hours);
            // Reached when the two clock readings are equal, as with a zero offset.
            return 0;
        }
        /// <summary>
        /// dateTime is moved here by the same number of hours, and the field is synced before the
        /// slider is set, so ValueChanged adds no shift of its own.
        /// With UTC+02 the result is -2, so 10 UTC becomes 12 local, and unchecking takes it back
        /// to 10.
        /// </summary>
        private void LocalTimeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (this.LocalTimeCheckBox.Checked)
            {
                var temp = ForecastTrackBar.Value;
                temp = temp - GetCorrectUTChour();
                // The result must be in 0..23, because TrackBar.Value throws outside
                // Minimum..Maximum.
                temp = Geometry.Mod(temp, 24);
                // dateTime moves by real hours, so its date can roll while the slider wraps: with
                // UTC+02 and 23 UTC, checking gives slider 1 and dateTime at 01 on the next day.
                dateTime = dateTime.AddHours(-GetCorrectUTChour());
                forecastTrackBarValue = temp;
                // This fires ValueChanged, which rewrites the text, only when temp differs from
                // the current value, so with a zero offset nothing here triggers a rewrite.
                ForecastTrackBar.Value = temp;
            }
            else
            {
                var temp = ForecastTrackBar.Value;
                temp = temp + GetCorrectUTChour();
                temp = Geometry.Mod(temp, 24);
                dateTime = dateTime.AddHours(GetCorrectUTChour());
                forecastTrackBarValue = temp;
                ForecastTrackBar.Value = temp;
            }

        }

        /// <summary>
        /// forecastTrackBarValue holds the previous slider position, so the difference is how many
        /// hours dateTime moves. Handlers that set ForecastTrackBar.Value land here before they
        /// resync the field.
        /// </summary>
        private void ForecastTrackBar_ValueChanged(object sender, EventArgs e)
        {
            // The two branches shift by the signed difference: previous 10 and new 13 move
            // dateTime by +3 hours. With equal values neither branch runs, but the text is still
            // rewritten.
            if (ForecastTrackBar.Value > forecastTrackBarValue)
            {
                dateTime = dateTime.AddHours(Math.Abs(forecastTrackBarValue - ForecastTrackBar.Value));
                forecastTrackBarValue = ForecastTrackBar.Value;
            }
            else if (ForecastTrackBar.Value < forecastTrackBarValue)
            {
                dateTime = dateTime.AddHours(-Math.Abs(forecastTrackBarValue - ForecastTrackBar.Value));
                forecastTrackBarValue = ForecastTrackBar.Value;
            }

            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }
        /// <summary>
        /// GetSelectedDateTime returns this text, so this format is what callers get. Minutes are
        /// always shown as 00. Until the first change, the text keeps the HH:mm form set in
        /// InitializeComponent.
        /// </summary>
        void WriteCorrectTimeAccorindToLocalTimeCheckBox()
        {
            if (LocalTimeCheckBox.Checked)
            {
                DateTimeInformationTextBox.Text = dateTime.ToString("dd-MM-yyyy HH:00");
            }
            else//utc time
            {
                DateTimeInformationTextBox.Text = dateTime.ToString("dd-MM-yyyy HH:00 (UTC)");
            }
        }
        /// <summary>
        /// canRefreshText is already true when refreshMethod is called.
        /// </summary>
        private void OK_button_Click(object sender, EventArgs e)
        {
            server.canRefreshText = true;
            // refreshMethod is called only after Close returns.
            this.Close();
            server.refreshMethod();
        }
        /// <summary>
        /// At 23 the value does not change, so no event fires and dateTime stays put. The hour
        /// never rolls into the next day.
        /// </summary>
        private void Plus1hour_button_Click(object sender, EventArgs e)
        {
            int value = ForecastTrackBar.Value;
            value++;
            if (value > 23)
                ForecastTrackBar.Value = 23;
            else
                ForecastTrackBar.Value = value;
            // By this point ValueChanged has already shifted dateTime and synced the field; this
            // line keeps them equal also when the value did not change.
            forecastTrackBarValue = ForecastTrackBar.Value;
        }

        private void Minus1hour_button_Click(object sender, EventArgs e)
        {
            int value = ForecastTrackBar.Value;
            value--;
            if (value < 0)
                ForecastTrackBar.Value = 0;
            else
                ForecastTrackBar.Value = value;
            // At 0 the value stays, so dateTime does not move back into the previous day.
            forecastTrackBarValue = ForecastTrackBar.Value;
        }

        private void Now_button_Click(object sender, EventArgs e)
        {
            // forecastTrackBarValue is set before the slider so that ValueChanged finds no
            // difference and leaves the new dateTime as it is.
            if (LocalTimeCheckBox.Checked)
            {
                // dateTime keeps the current minutes, but the text shows HH:00.
                this.dateTime = DateTime.Now;
                forecastTrackBarValue = DateTime.Now.Hour;
                ForecastTrackBar.Value = DateTime.Now.Hour;
            }
            else
            {
                // In UTC mode the slider shows the UTC hour, matching the "(UTC)" text.
                this.dateTime = DateTime.UtcNow;
                forecastTrackBarValue = DateTime.UtcNow.Hour;
                ForecastTrackBar.Value = DateTime.UtcNow.Hour;
            }
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        private void InitialDayButton_Click(object sender, EventArgs e)
        {
            // The day comes from the list entry and the hour from the slider: with the slider at
            // 14 the result is that date at 14:00, minutes dropped. This handler and the four day
            // handlers below differ only in the list index.
            var temp = allPossibleDateTimes[0];
            var selectedHour = new System.TimeSpan(ForecastTrackBar.Value, 0, 0);
            temp = temp.Date + selectedHour;
            this.dateTime = temp;
            // This equals the current slider value, so no ValueChanged fires and dateTime is not
            // shifted a second time.
            ForecastTrackBar.Value = dateTime.Hour;
            forecastTrackBarValue = ForecastTrackBar.Value;
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        /// <summary>
        /// Same steps with index 1, the date 24 hours after construction.
        /// </summary>
        private void Plus1Day_Click(object sender, EventArgs e)
        {
            var temp = allPossibleDateTimes[1];
            var selectedHour = new System.TimeSpan(ForecastTrackBar.Value, 0, 0);
            temp = temp.Date + selectedHour;
            this.dateTime = temp;
            ForecastTrackBar.Value = dateTime.Hour;
            forecastTrackBarValue = ForecastTrackBar.Value;
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        /// <summary>
        /// Same steps with index 2, the date 48 hours after construction.
        /// </summary>
        private void Plus2Days_Click(object sender, EventArgs e)
        {
            var temp = allPossibleDateTimes[2];
            var selectedHour = new System.TimeSpan(ForecastTrackBar.Value, 0, 0);
            temp = temp.Date + selectedHour;
            this.dateTime = temp;
            ForecastTrackBar.Value = dateTime.Hour;
            forecastTrackBarValue = ForecastTrackBar.Value;
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        /// <summary>
        /// Same steps with index 3, the date 72 hours after construction.
        /// </summary>
        private void Plus3Days_Click(object sender, EventArgs e)
        {
            var temp = allPossibleDateTimes[3];
            var selectedHour = new System.TimeSpan(ForecastTrackBar.Value, 0, 0);
            temp = temp.Date + selectedHour;
            this.dateTime = temp;
            ForecastTrackBar.Value = dateTime.Hour;
            forecastTrackBarValue = ForecastTrackBar.Value;
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        /// <summary>
        /// Same steps with index 4, the date 96 hours after construction.
        /// </summary>
        private void Plus4Days_Click(object sender, EventArgs e)
        {
            var temp = allPossibleDateTimes[4];
            var selectedHour = new System.TimeSpan(ForecastTrackBar.Value, 0, 0);
            temp = temp.Date + selectedHour;
            this.dateTime = temp;
            ForecastTrackBar.Value = dateTime.Hour;
            forecastTrackBarValue = ForecastTrackBar.Value;
            WriteCorrectTimeAccorindToLocalTimeCheckBox();
        }

        /// <summary>
        /// Disposes components when present, then lets the base Form release its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Field initializers run before this, so dateTime already holds the clock. The slider
        /// value and forecastTrackBarValue are set before ValueChanged is subscribed, and Checked
        /// is set before CheckStateChanged is subscribed, so neither handler runs during setup. The
        /// slider keeps its default Minimum of 0, which with Maximum 23 gives the 0..23 range the
        /// handlers clamp and wrap to. Labels hour0 to hour23 are placed by hand along the slider.
        /// </summary>
        private void InitializeComponent()
        {
            this.DateTimeInformationTextBox = new System.Windows.Forms.TextBox();
            this.NowButton = new System.Windows.Forms.Button();
            this.Plus1HourButton = new System.Windows.Forms.Button();
            this.Minus1HourButton = new System.Windows.Forms.Button();
            this.LocalTimeCheckBox = new System.Windows.Forms.CheckBox();
            this.OK_button = new System.Windows.Forms.Button();
            this.InitialDayButton = new System.Windows.Forms.Button();
            this.Plus1DayButton = new System.Windows.Forms.Button();
            this.Plus2DayButton = new System.Windows.Forms.Button();
            this.Plus3DayButton = new System.Windows.Forms.Button();
            this.Plus4DayButton = new System.Windows.Forms.Button();
            this.ForecastTrackBar = new System.Windows.Forms.TrackBar();
            this.hour0 = new System.Windows.Forms.Label();
            this.hour1 = new System.Windows.Forms.Label();
            this.hour2 = new System.Windows.Forms.Label();
            this.hour3 = new System.Windows.Forms.Label();
            this.hour4 = new System.Windows.Forms.Label();
            this.hour5 = new System.Windows.Forms.Label();
            this.hour6 = new System.Windows.Forms.Label();
            this.hour7 = new System.Windows.Forms.Label();
            this.hour8 = new System.Windows.Forms.Label();
            this.hour9 = new System.Windows.Forms.Label();
            this.hour10 = new System.Windows.Forms.Label();
            this.hour11 = new System.Windows.Forms.Label();
            this.hour12 = new System.Windows.Forms.Label();
            this.hour13 = new System.Windows.Forms.Label();
            this.hour14 = new System.Windows.Forms.Label();
            this.hour15 = new System.Windows.Forms.Label();
            this.hour16 = new System.Windows.Forms.Label();
            this.hour17 = new System.Windows.Forms.Label();
            this.hour18 = new System.Windows.Forms.Label();
            this.hour19 = new System.Windows.Forms.Label();
            this.hour20 = new System.Windows.Forms.Label();
            this.hour21 = new System.Windows.Forms.Label();
            this.hour22 = new System.Windows.Forms.Label();
            this.hour23 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.ForecastTrackBar)).BeginInit();
            this.SuspendLayout();
            // 
            // DateTimeInformationTextBox
            // 
            this.DateTimeInformationTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DateTimeInformationTextBox.Location = new System.Drawing.Point(261, 21);
            this.DateTimeInformationTextBox.Name = "DateTimeInformationTextBox";
            this.DateTimeInformationTextBox.ReadOnly = true;
            this.DateTimeInformationTextBox.Size = new System.Drawing.Size(504, 26);
            this.DateTimeInformationTextBox.TabIndex = 1;
            this.DateTimeInformationTextBox.Text = DateTime.Now.ToString("dd-MM-yyyy HH:mm");
            this.DateTimeInformationTextBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // NowButton
            // 
            this.NowButton.Location = new System.Drawing.Point(491, 53);
            this.NowButton.Name = "NowButton";
            this.NowButton.Size = new System.Drawing.Size(43, 23);
            this.NowButton.TabIndex = 2;
            this.NowButton.Text = "Now";
            this.NowButton.UseVisualStyleBackColor = true;
            this.NowButton.Click += new System.EventHandler(this.Now_button_Click);
            // 
            // Plus1HourButton
            // 
            this.Plus1HourButton.Location = new System.Drawing.Point(537, 53);
            this.Plus1HourButton.Name = "Plus1HourButton";
            this.Plus1HourButton.Size = new System.Drawing.Size(39, 23);
            this.Plus1HourButton.TabIndex = 3;
            this.Plus1HourButton.Text = "+1H";
            this.Plus1HourButton.UseVisualStyleBackColor = true;
            this.Plus1HourButton.Click += new System.EventHandler(this.Plus1hour_button_Click);
            // 
            // Minus1HourButton
            // 
            this.Minus1HourButton.Location = new System.Drawing.Point(446, 53);
            this.Minus1HourButton.Name = "Minus1HourButton";
            this.Minus1HourButton.Size = new System.Drawing.Size(39, 23);
            this.Minus1HourButton.TabIndex = 4;
            this.Minus1HourButton.Text = "-1H";
            this.Minus1HourButton.UseVisualStyleBackColor = true;
            this.Minus1HourButton.Click += new System.EventHandler(this.Minus1hour_button_Click);
            // 
            // LocalTimeCheckBox
            // 
            this.LocalTimeCheckBox.AutoSize = true;
            this.LocalTimeCheckBox.Checked = true;
            this.LocalTimeCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.LocalTimeCheckBox.Location = new System.Drawing.Point(435, 188);
            this.LocalTimeCheckBox.Name = "LocalTimeCheckBox";
            this.LocalTimeCheckBox.Size = new System.Drawing.Size(15, 14);
            this.LocalTimeCheckBox.TabIndex = 5;
            this.LocalTimeCheckBox.UseVisualStyleBackColor = true;
            this.LocalTimeCheckBox.Text = "Use local time" + GetUTCdifference();
            this.LocalTimeCheckBox.CheckStateChanged += new System.EventHandler(this.LocalTimeCheckBox_CheckedChanged);
            // 
            // OK_button
            // 
            this.OK_button.Location = new System.Drawing.Point(924, 181);
            this.OK_button.Name = "OK_button";
            this.OK_button.Size = new System.Drawing.Size(72, 27);
            this.OK_button.TabIndex = 6;
            this.OK_button.Text = "OK";
            this.OK_button.UseVisualStyleBackColor = true;
            this.OK_button.Click += new System.EventHandler(this.OK_button_Click);
            // 
            // InitialDayButton
            // 
            this.InitialDayButton.Location = new System.Drawing.Point(214, 159);
            this.InitialDayButton.Name = "InitialDayButton";
            this.InitialDayButton.Size = new System.Drawing.Size(102, 23);
            this.InitialDayButton.TabIndex = 7;
            this.InitialDayButton.Text = DateTime.Now.ToString("ddd, dd/MM");
            this.InitialDayButton.UseVisualStyleBackColor = true;
            this.InitialDayButton.Click += new System.EventHandler(this.InitialDayButton_Click);
            // 
            // Plus1DayButton
            // 
            this.Plus1DayButton.Location = new System.Drawing.Point(338, 159);
            this.Plus1DayButton.Name = "Plus1DayButton";
            this.Plus1DayButton.Size = new System.Drawing.Size(102, 23);
            this.Plus1DayButton.TabIndex = 8;
            this.Plus1DayButton.Text = DateTime.Now.AddHours(24).ToString("ddd, dd/MM");
            this.Plus1DayButton.UseVisualStyleBackColor = true;
            this.Plus1DayButton.Click += new System.EventHandler(this.Plus1Day_Click);
            // 
            // Plus2DayButton
            // 
            this.Plus2DayButton.Location = new System.Drawing.Point(458, 159);
            this.Plus2DayButton.Name = "Plus2DayButton";
            this.Plus2DayButton.Size = new System.Drawing.Size(100, 23);
            this.Plus2DayButton.TabIndex = 9;
            this.Plus2DayButton.Text = DateTime.Now.AddHours(48).ToString("ddd, dd/MM");
            this.Plus2DayButton.UseVisualStyleBackColor = true;
            this.Plus2DayButton.Click += new System.EventHandler(this.Plus2Days_Click);
            // 
            // Plus3DayButton
            // 
            this.Plus3DayButton.Location = new System.Drawing.Point(578, 159);
            this.Plus3DayButton.Name = "Plus3DayButton";
            this.Plus3DayButton.Size = new System.Drawing.Size(102, 23);
            this.Plus3DayButton.TabIndex = 10;
            this.Plus3DayButton.Text = DateTime.Now.AddHours(72).ToString("ddd, dd/MM");
            this.Plus3DayButton.UseVisualStyleBackColor = true;
            this.Plus3DayButton.Click += new System.EventHandler(this.Plus3Days_Click);
            // 
            // Plus4DayButton
            // 
            this.Plus4DayButton.Location = new System.Drawing.Point(701, 159);
            this.Plus4DayButton.Name = "Plus4DayButton";
            this.Plus4DayButton.Size = new System.Drawing.Size(102, 23);
            this.Plus4DayButton.TabIndex = 11;
            this.Plus4DayButton.Text = DateTime.Now.AddHours(96).ToString("ddd, dd/MM");
            this.Plus4DayButton.UseVisualStyleBackColor = true;
            this.Plus4DayButton.Click += new System.EventHandler(this.Plus4Days_Click);
            // 
            // ForecastTrackBar
            // 
            this.ForecastTrackBar.Location = new System.Drawing.Point(12, 90);
            this.ForecastTrackBar.Maximum = 23;
            this.ForecastTrackBar.Name = "ForecastTrackBar";
            this.ForecastTrackBar.Size = new System.Drawing.Size(984, 45);
            this.ForecastTrackBar.Value = DateTime.Now.Hour;
            this.forecastTrackBarValue = this.ForecastTrackBar.Value;
            this.ForecastTrackBar.TabIndex = 12;
            this.ForecastTrackBar.ValueChanged += new System.EventHandler(this.ForecastTrackBar_ValueChanged);
            // 
            // hour0
            // 
            this.hour0.AutoSize = true;
            this.hour0.Location = new System.Drawing.Point(12, 113);
            this.hour0.Name = "hour0";
            this.hour0.Size = new System.Drawing.Size(19, 13);
            this.hour0.TabIndex = 13;
            this.hour0.Text = "00";
            // 
            // hour1
            // 
            this.hour1.AutoSize = true;
            this.hour1.Location = new System.Drawing.Point(59, 113);
            this.hour1.Name = "hour1";
            this.hour1.Size = new System.Drawing.Size(19, 13);
            this.hour1.TabIndex = 14;
            this.hour1.Text = "01";
            // 
            // hour2
            // 
            this.hour2.AutoSize = true;
            this.hour2.Location = new System.Drawing.Point(100, 113);
            this.hour2.Name = "hour2";
            this.hour2.Size = new System.Drawing.Size(19, 13);
            this.hour2.TabIndex = 15;
            this.hour2.Text = "02";
            // 
            // hour3
            // 
            this.hour3.AutoSize = true;
            this.hour3.Location = new System.Drawing.Point(142, 113);
            this.hour3.Name = "hour3";
            this.hour3.Size = new System.Drawing.Size(19, 13);
            this.hour3.TabIndex = 16;
            this.hour3.Text = "03";
            // 
            // hour4
            // 
            this.hour4.AutoSize = true;
            this.hour4.Location = new System.Drawing.Point(182, 113);
            this.hour4.Name = "hour4";
            this.hour4.Size = new System.Drawing.Size(19, 13);
            this.hour4.TabIndex = 17;
            this.hour4.Text = "04";
            // 
            // hour5
            // 
            this.hour5.AutoSize = true;
            this.hour5.Location = new System.Drawing.Point(224, 113);
            this.hour5.Name = "hour5";
            this.hour5.Size = new System.Drawing.Size(19, 13);
            this.hour5.TabIndex = 18;
            this.hour5.Text = "05";
            // 
            // hour6
            // 
            this.hour6.AutoSize = true;
            this.hour6.Location = new System.Drawing.Point(267, 113);
            this.hour6.Name = "hour6";
            this.hour6.Size = new System.Drawing.Size(19, 13);
            this.hour6.TabIndex = 19;
            this.hour6.Text = "06";
            // 
            // hour7
            // 
            this.hour7.AutoSize = true;
            this.hour7.Location = new System.Drawing.Point(306, 113);
            this.hour7.Name = "hour7";
            this.hour7.Size = new System.Drawing.Size(19, 13);
            this.hour7.TabIndex = 20;
            this.hour7.Text = "07";
            // 
            // hour8
            // 
            this.hour8.AutoSize = true;
            this.hour8.Location = new System.Drawing.Point(350, 113);
            this.hour8.Name = "hour8";
            this.hour8.Size = new System.Drawing.Size(19, 13);
            this.hour8.TabIndex = 21;
            this.hour8.Text = "08";
            // 
            // hour9
            // 
            this.hour9.AutoSize = true;
            this.hour9.Location = new System.Drawing.Point(390, 113);
            this.hour9.Name = "hour9";
            this.hour9.Size = new System.Drawing.Size(19, 13);
            this.hour9.TabIndex = 22;
            this.hour9.Text = "09";
            // 
            // hour10
            // 
            this.hour10.AutoSize = true;
            this.hour10.Location = new System.Drawing.Point(432, 113);
            this.hour10.Name = "hour10";
            this.hour10.Size = new System.Drawing.Size(19, 13);
            this.hour10.TabIndex = 23;
            this.hour10.Text = "10";
            // 
            // hour11
            // 
            this.hour11.AutoSize = true;
            this.hour11.Location = new System.Drawing.Point(474, 113);
            this.hour11.Name = "hour11";
            this.hour11.Size = new System.Drawing.Size(19, 13);
            this.hour11.TabIndex = 24;
            this.hour11.Text = "11";
            // 
            // hour12
            // 
            this.hour12.AutoSize = true;
            this.hour12.Location = new System.Drawing.Point(515, 113);
            this.hour12.Name = "hour12";
            this.hour12.Size = new System.Drawing.Size(19, 13);
            this.hour12.TabIndex = 25;
            this.hour12.Text = "12";
            // 
            // hour13
            // 
            this.hour13.AutoSize = true;
            this.hour13.Location = new System.Drawing.Point(557, 113);
            this.hour13.Name = "hour13";
            this.hour13.Size = new System.Drawing.Size(19, 13);
            this.hour13.TabIndex = 26;
            this.hour13.Text = "13";
            // 
            // hour14
            // 
            this.hour14.AutoSize = true;
            this.hour14.Location = new System.Drawing.Point(599, 113);
            this.hour14.Name = "hour14";
            this.hour14.Size = new System.Drawing.Size(19, 13);
            this.hour14.TabIndex = 27;
            this.hour14.Text = "14";
            // 
            // hour15
            // 
            this.hour15.AutoSize = true;
            this.hour15.Location = new System.Drawing.Point(640, 113);
            this.hour15.Name = "hour15";
            this.hour15.Size = new System.Drawing.Size(19, 13);
            this.hour15.TabIndex = 28;
            this.hour15.Text = "15";
            // 
            // hour16
            // 
            this.hour16.AutoSize = true;
            this.hour16.Location = new System.Drawing.Point(681, 113);
            this.hour16.Name = "hour16";
            this.hour16.Size = new System.Drawing.Size(19, 13);
            this.hour16.TabIndex = 29;
            this.hour16.Text = "16";
            // 
            // hour17
            // 
            this.hour17.AutoSize = true;
            this.hour17.Location = new System.Drawing.Point(723, 113);
            this.hour17.Name = "hour17";
            this.hour17.Size = new System.Drawing.Size(19, 13);
            this.hour17.TabIndex = 30;
            this.hour17.Text = "17";
            // 
            // hour18
            // 
            this.hour18.AutoSize = true;
            this.hour18.Location = new System.Drawing.Point(763, 113);
            this.hour18.Name = "hour18";
            this.hour18.Size = new System.Drawing.Size(19, 13);
            this.hour18.TabIndex = 31;
            this.hour18.Text = "18";
            // 
            // hour19
            // 
            this.hour19.AutoSize = true;
            this.hour19.Location = new System.Drawing.Point(806, 113);
            this.hour19.Name = "hour19";
            this.hour19.Size = new System.Drawing.Size(19, 13);
            this.hour19.TabIndex = 32;
            this.hour19.Text = "19";
            // 
            // hour20
            // 
            this.hour20.AutoSize = true;
            this.hour20.Location = new System.Drawing.Point(848, 113);
            this.hour20.Name = "hour20";
            this.hour20.Size = new System.Drawing.Size(19, 13);
            this.hour20.TabIndex = 33;
            this.hour20.Text = "20";
            // 
            // hour21
            // 
            this.hour21.AutoSize = true;
            this.hour21.Location = new System.Drawing.Point(891, 113);
            this.hour21.Name = "hour21";
            this.hour21.Size = new System.Drawing.Size(19, 13);
            this.hour21.TabIndex = 34;
            this.hour21.Text = "21";
            // 
            // hour22
            // 
            this.hour22.AutoSize = true;
            this.hour22.Location = new System.Drawing.Point(933, 113);
            this.hour22.Name = "hour22";
            this.hour22.Size = new System.Drawing.Size(19, 13);
            this.hour22.TabIndex = 35;
            this.hour22.Text = "22";
            // 
            // hour23
            // 
            this.hour23.AutoSize = true;
            this.hour23.Location = new System.Drawing.Point(977, 113);
            this.hour23.Name = "hour23";
            this.hour23.Size = new System.Drawing.Size(19, 13);
            this.hour23.TabIndex = 36;
            this.hour23.Text = "23";
            // 
            // DateTimeSlider
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 221);
            this.Controls.Add(this.hour23);
            this.Controls.Add(this.hour22);
            this.Controls.Add(this.hour21);
            this.Controls.Add(this.hour20);
            this.Controls.Add(this.hour19);
            this.Controls.Add(this.hour18);
            this.Controls.Add(this.hour17);
            this.Controls.Add(this.hour16);
            this.Controls.Add(this.hour15);
            this.Controls.Add(this.hour14);
            this.Controls.Add(this.hour13);
            this.Controls.Add(this.hour12);
            this.Controls.Add(this.hour11);
            this.Controls.Add(this.hour10);
            this.Controls.Add(this.hour9);
            this.Controls.Add(this.hour8);
            this.Controls.Add(this.hour7);
            this.Controls.Add(this.hour6);
            this.Controls.Add(this.hour5);
            this.Controls.Add(this.hour4);
            this.Controls.Add(this.hour3);
            this.Controls.Add(this.hour2);
            this.Controls.Add(this.hour1);
            this.Controls.Add(this.hour0);
            this.Controls.Add(this.ForecastTrackBar);
            this.Controls.Add(this.Plus4DayButton);
            this.Controls.Add(this.Plus3DayButton);
            this.Controls.Add(this.Plus2DayButton);
            this.Controls.Add(this.Plus1DayButton);
            this.Controls.Add(this.InitialDayButton);
            this.Controls.Add(this.OK_button);
            this.Controls.Add(this.LocalTimeCheckBox);
            this.Controls.Add(this.Minus1HourButton);
            this.Controls.Add(this.Plus1HourButton);
            this.Controls.Add(this.NowButton);
            this.Controls.Add(this.DateTimeInformationTextBox);
            this.Name = "DateTimeSlider";
            this.Text = "DateTimeSlider";
            ((System.ComponentModel.ISupportInitialize)(this.ForecastTrackBar)).EndInit();
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
