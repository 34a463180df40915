/*
 * Reads position fixes from the device GPS, averages them, and offers the result as rows the user
 * can pick: a geotag row, two map links and, when the lookup succeeds, address rows. btGps_Click
 * opens the device. Its DeviceStateChanged and LocationChanged events are raised off the UI
 * thread; their handlers store the latest state or position and Invoke UpdateData, which advances
 * a small phase machine. After six usable fixes the last three are averaged, the rows are added,
 * and a background thread posts the coordinates to Google Maps and pulls address text out of the
 * returned HTML. The caller reads Cancel and Value after the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Text.RegularExpressions;
using Microsoft.WindowsMobile.Location;

#region Using Directives
using Microsoft.WindowsMobile.Forms;
#endregion

namespace dive
{
    public partial class FormGps : Form
    {
        /// <summary>
        /// Starts true so that closing without a selection reports a cancel; only miSelect_Click
        /// clears it.
        /// </summary>
        private bool _cancel = true;
        /// <summary>
        /// Link of the chosen row; empty until a row is selected.
        /// </summary>
        private string _value = "";

        /// <summary>
        /// Address lookup thread; aborted and joined when the form closes.
        /// </summary>
        private Thread _threadGetAddress = null;
        /// <summary>
        /// One cached delegate for UpdateData, so both GPS event handlers Invoke the same method.
        /// </summary>
        private EventHandler updateDataHandler;

        private delegate void FormInvokeControl();
        private Gps gps = new Gps();
        private GpsDeviceState device;
        private GpsPosition position;
        /// <summary>
        /// Phases: 0 not started, 1 device open, 2 positions arriving, 4 fix averaged and lookup
        /// started, 5 lookup finished. UpdateData stops processing at 5.
        /// </summary>
        private int _gpsPhase = 0;
        /// <summary>
        /// Count of usable fixes. It keeps rising past six, but only the sixth triggers averaging.
        /// </summary>
        private int _positions = 0;
        private double _latitude = 0.0, _longitude = 0.0;
        /// <summary>
        /// Buffers of three used as rings: fix n goes to slot n % 3, so after six fixes they hold
        /// fixes 3, 4 and 5 (counting from 0).
        /// </summary>
        private double[] _latitudes = new double[3];
        private double[] _longitudes = new double[3];
        /// <summary>
        /// Counts updates shown while in phase 2; at 100, UpdateData stops processing.
        /// </summary>
        private int _trygps = 0;


        public FormGps()
        {
            InitializeComponent();
            this.btGps.Text = Language.GetString("GPS", "GET_LOCATION");
            this.miSelect.Text = Language.GetString("GPS", "LMENU");
            this.miCancel.Text = Language.GetString("Word", "CANCEL");
            // theme
            this.plMain.BackColor = Conf.CurrentTheme.BackgroundColor;
            this.lbTitle.ForeColor = Conf.CurrentTheme.TextFontColor;
            this.lbMessage.ForeColor = Conf.CurrentTheme.TextFontColor;
            this.lsGps.BackColor = Conf.CurrentTheme.BackgroundColor;
            this.lsGps.SelectedBackColor = Conf.CurrentTheme.SelectedBackColor;
            this.lsGps.LineColor = Conf.CurrentTheme.LineColor;
            this.lsGps.ScrollBarColor = Conf.CurrentTheme.ScrollBarColor;
        }

        /// <summary>
        /// Event handlers are attached on load, before the button can open the device.
        /// </summary>
        private void FormGps_Load(object sender, EventArgs e)
        {
            this.lsGps.Border.Top = true;
            this.lsGps.Border.Bottom = true;

            this.updateDataHandler = new EventHandler(this.UpdateData);

            this.gps.DeviceStateChanged += new DeviceStateChangedEventHandler(this.gps_DeviceStateChanged);
            this.gps.LocationChanged += new LocationChangedEventHandler(this.gps_LocationChanged);
        }

		/// <summary>
		/// Returns the form to its starting state so it can be shown again. The rows in lsGps are
		/// cleared on the next button press, and the averaged coordinates stay until they are
		/// replaced.
		/// </summary>
		public void Reset()
		{
			_gpsPhase = 0;
			_cancel = true;
			_positions = 0;
			_trygps = 0;

			lbMessage.Text = "...";
			txHtml.Text = "";
			btGps.Enabled = true;
		}

        /// <summary>
        /// True unless a row was chosen through miSelect_Click; read by the caller after the form
        /// closes.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
            }
        }

        /// <summary>
        /// Link of the chosen row, meaningful only when Cancel is false.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }


        /// <summary>
        /// Raised off the UI thread: the position is stored in a field, and Invoke waits until
        /// UpdateData has run on the UI thread.
        /// </summary>
        protected void gps_LocationChanged(object sender, LocationChangedEventArgs args)
        {
            this.position = args.Position;
            this.Invoke(this.updateDataHandler);
        }

        /// <summary>
        /// Same pattern as LocationChanged: the device state is stored and UpdateData runs on the
        /// UI thread.
        /// </summary>
        private void gps_DeviceStateChanged(object sender, DeviceStateChangedEventArgs args)
        {
            this.device = args.DeviceState;
            this.Invoke(this.updateDataHandler);
        }

        /// <summary>
        /// Averaged latitude and longitude in decimal degrees; both stay 0.0 until six fixes have
        /// been taken.
        /// </summary>
        public double GeoLat { get { return _latitude; } }
        public double GeoLong { get { return _longitude; } }

        /// <summary>
        /// Called for every GPS event. It does nothing until the device is open, and stops once the
        /// phase reaches 5 or after 100 counted updates.
        /// </summary>
        private void UpdateData(object sender, EventArgs args)
        {
            const int CAPTURE_POSITIONS = 6;

            if (this.gps.Opened)
            {
                if (_trygps >= 100 || _gpsPhase == 5)
                {
                    lbMessage.Text = "GPS end.";
                    return;
                }

                if (_gpsPhase == 0)
                {
                    _gpsPhase = 1;
                    lbMessage.Text = "GPS open...";
                }
                // Events that arrive before the first position only move the phase to 1.
                if (this.position != null)
                {
                    if (_gpsPhase == 1)
                    {
                        _gpsPhase = 2;
                    }
                    if (_gpsPhase == 2)
                    {
                        lbMessage.Text = string.Format("Getting position...{0}", ++_trygps);
                    }
                    int satellite_count = 0;
                    int sats_solution_count = 0;
                    int sats_view_count = 0;
                    try
                    {
                        // The counts are read only when all three validity flags hold; otherwise
                        // satellite_count stays 0 and the fix is not used below.
                        if (position.SatellitesInSolutionValid
                            && position.SatellitesInViewValid
                            && position.SatelliteCountValid)
                        {
                            satellite_count = position.SatelliteCount;
                            try
                            {
                                // A failed satellite list gives -1, which cannot match
                                // satellite_count, so that fix is skipped.
                                sats_solution_count = position.GetSatellitesInSolution().Length;
                            }
                            catch
                            {
                                sats_solution_count = -1;
                            }
                            try
                            {
                                sats_view_count = position.GetSatellitesInView().Length;
                            }
                            catch
                            {
                                sats_view_count = -1;
                            }
                            txHtml.Text = string.Format("Satellite count:{0}/{1}({2})"
                                                        , sats_solution_count
                                                        , sats_view_count
                                                        , satellite_count
                                                        );
                        }
                        // A fix counts only with at least three satellites, every counted
                        // satellite in the solution, and valid coordinates. For example, 5 counted
                        // and 5 in solution passes; 5 and 4 does not.
                        if (satellite_count >= 3 && satellite_count == sats_solution_count
                            && position.LatitudeValid && position.LongitudeValid
                            )
                        {
                            // Fixes past the sixth are counted but not stored.
                            if (_positions < CAPTURE_POSITIONS)
                            {
                                _latitudes[(_positions % 3)]
                                = position.LatitudeInDegreesMinutesSeconds.ToDecimalDegrees();
                                _longitudes[(_positions % 3)]
                                = position.LongitudeInDegreesMinutesSeconds.ToDecimalDegrees();
                            }
                            ++_positions;
                            // Exactly one update reaches six, so the rows and the thread are
                            // created once per run.
                            if (_positions == CAPTURE_POSITIONS)
                            {
                                // Example: fixes 1 to 6 fill slots 0, 1, 2, 0, 1, 2, so the
                                // average uses only fixes 4, 5 and 6.
                                _latitude
                                    = (_latitudes[0] + _latitudes[1] + _latitudes[2]) / 3;
                                _longitude
                                    = (_longitudes[0] + _longitudes[1] + _longitudes[2]) / 3;
                                ListBoxExRowTextTwoRows row;
                                row = new ListBoxExRowTextTwoRows(
                                           Language.GetString("GPS", "ADD_GEO_TAG")
                                           , ""
                                           , "AddGeoTagging"
                                           , true
                                                                                            );
                                lsGps.Items.Add(row);

                                // Coordinates are formatted with the invariant culture so the
                                // decimal separator is always a dot; %2C is the URL-encoded comma
                                // between them. The first link uses the mobile m/ path, the second
                                // the plain site.
                                string maps_google_com_url = @"http://maps.google.com/";
                                string url;
                                url =
                                string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}m/?q={1}%2C{2}", maps_google_com_url, _latitude, _longitude);
                                row = new ListBoxExRowTextTwoRows(
                                           Language.GetString("GPS", "MOBILE_GOOGLE_MAP")
                                           , url
                                           , url
                                           , true
                                                                                            );
                                lsGps.Items.Add(row);
                                url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}?q={1}%2C{2}", maps_google_com_url, _latitude, _longitude);
                                row = new ListBoxExRowTextTwoRows(
                                           Language.GetString("GPS", "GOOGLE_MAP")
                                           , url
                                           , url
                                           , true
                                                                                            );
                                lsGps.Items.Add(row);
                                // Phase 4 stops the "Getting position" counter while the address
                                // thread works.
                                _gpsPhase = 4;
                                // The lookup runs on its own thread because the HTTP call blocks;
                                // every control change inside it goes through Invoke.
                                _threadGetAddress = new Thread(
                                        delegate()
                                        {
                                            this.Invoke(
                                                new FormInvokeControl(
                                                 delegate()
                                                 {
                                                     lbMessage.Text
                                                         = "Getting address.";
                                                 }
                                                )
                                                );

                                            // Posts q=latitude,longitude to the mobile maps page;
                                            // an empty reply is reported as a failed connection.
                                            string uri = string.Format("{0}m/", maps_google_com_url);
                                            Dictionary<string, string> param =
                                                new Dictionary<string, string>();
                                            param.Add("q", string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", _latitude, _longitude));
                                            string ret = Twitter.TwitterAPI(
                                                                "POST",
                                                                uri,
                                                                param,
                                                                false
                                                                );

                                            if (!string.IsNullOrEmpty(ret))
                                            {
                                                Match m;
                                                string classname;
                                                string address;
                                                // Line breaks are removed first so the pattern can
                                                // match markup split over lines. Group 2 is the span
                                                // text inside the first div whose class is l, g or
                                                // i.
                                                m = Regex
                                                    .Match(Regex.Replace(ret, "(\n|\r\n)", "")
                                                    , "\\<div class=\"(l|g|i)\"\\>\\<span\\>([^<]+)\\</span\\>");
                                                if (m.Success)
                                                {
                                                    address = m.Groups[2].ToString();
                                                    row = new ListBoxExRowTextTwoRows(
                                                               Language.GetString("GPS", "ADDRESS")
                                                            ,address
                                                            , string.Format
                                                                ( Language.GetString("GPS"
                                                                , "ADDRESS_FORMAT")
                                                                , address
                                                                )
                                                            , true
                                                               );

                                                    // Invoke waits for the UI thread, so this row is
                                                    // added before row is reassigned below.
                                                    this.Invoke(
                                                        new FormInvokeControl(
                                                            delegate()
                                                            {
                                                                lsGps.Items.Add(row);
                                                            }
                                                        )
                                                        );

                                                }
                                                else
                                                {
                                                    this.Invoke(
                                                    new FormInvokeControl(
                                                        delegate()
                                                        {
                                                            lbMessage.Text
                                                                = "Can not get address.";
                                                        }
                                                    )
                                                    );
                                                }
                                                // Checked whether or not the first match succeeded;
                                                // group 1 is the value attribute of the defaultloc
                                                // field.
                                                m = Regex
                                                    .Match(Regex.Replace(ret, "(\n|\r\n)", "")
                                                    , "name=\"defaultloc\" value=\"([^\"]+)\"");
                                                if (m.Success)
                                                {
                                                    classname = m.Groups[1].ToString();
                                                    row = new ListBoxExRowTextTwoRows(
                                                               Language.GetString("GPS", "ADDRESS_DE")
                                                            , classname
                                                            , string.Format
                                                                (Language.GetString("GPS", "ADDRESS_FORMAT")
                                                                , classname
                                                          )
                                                            , true);

                                                    this.Invoke(
                                                        new FormInvokeControl(
                                                            delegate()
                                                            {
                                                                lsGps.Items.Add(row);
                                                            }
                                                        )
                                                        );
                                                }
                                            }
                                            else
                                            {
                                                this.Invoke(
                                                new FormInvokeControl(
                                                    delegate()
                                                    {
                                                        lbMessage.Text
                                                            = "Can not connection Google maps.";
                                                    }
                                                )
                                                );
                                            }
                                            // Set from this thread whatever the outcome; the next
                                            // UpdateData then shows "GPS end." and returns.
                                            _gpsPhase = 5;
                                        }
                                    );
                                // A background thread does not keep the process alive after the
                                // form is gone.
                                _threadGetAddress.IsBackground = true;
                                _threadGetAddress.Start();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error while reading the position is shown in the text box, and the
                        // update goes on to DoEvents.
                        txHtml.Text = ex.Message;
                    }
                }
            }
            // Reached on every path except the early "GPS end." return.
            Application.DoEvents ();
        }

        /// <summary>
        /// Restarts the phase machine and clears earlier rows; _positions and _trygps are left as
        /// they are, and Reset clears them.
        /// </summary>
        private void btGps_Click(object sender, EventArgs e)
        {
            _gpsPhase = 0;
            btGps.Enabled = false;
            // The device is opened only when it is not already open; its events then drive
            // UpdateData.
            if (!gps.Opened)
                this.gps.Open();
            lsGps.Items.Clear();
        }

        private void FormGps_Closed(object sender, EventArgs e)
        {
            // Handlers are detached before the device is closed so no further UpdateData calls are
            // made on this form; DoEvents pumps pending messages before Close.
            if (gps.Opened)
            {
                this.gps.DeviceStateChanged -= new DeviceStateChangedEventHandler(this.gps_DeviceStateChanged);
                this.gps.LocationChanged -= new LocationChangedEventHandler(this.gps_LocationChanged);
                Application.DoEvents ();
                gps.Close();
            }
            // The lookup thread is aborted and joined so it has ended before the form finishes
            // closing.
            if (_threadGetAddress != null)
            {
                _threadGetAddress.Abort();
                _threadGetAddress.Join();
                _threadGetAddress = null;
            }
        }

        private void lsGps_Click(object sender, EventArgs e)
        {
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Does nothing without a selection; otherwise it returns the row's Link through Value,
        /// clears Cancel and closes.
        /// </summary>
        private void miSelect_Click(object sender, EventArgs e)
        {
            int idx = lsGps.SelectedIndex;
            if (idx == -1)
                return;
            ListBoxExRowTextTwoRows item = (ListBoxExRowTextTwoRows)lsGps.Items[idx];
            this._value = item.Link;
            this._cancel = false;
            this.Close();
        }
    }
}
