/*
 * Runs a window that logs in to a panel through a device driver, reads the names and states of its
 * areas, zones and PGM outputs, and lets the user arm, disarm, bypass, switch outputs and set the
 * panel clock. The Load handler connects and reads the item counts and user rights, fills _Areas,
 * _Zones and _PGMs on a worker thread, builds one table row per item, then starts a background
 * loop that polls the panel and marshals redraws to the UI thread. Each command passes through
 * SendCommand, which serialises device access with lockCommand and records failures in the shared
 * error and errorType fields instead of throwing; while error is set, every later command returns
 * null at once. The tErrorCheck timer reports a pending error about once a second and then either
 * clears it or closes the form. Redraws compare each item with the _Old snapshots and touch only
 * the cells whose values changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WelteRex.Communication;
using WelteRex.Device.EclipseEntities;
using System.Threading;
using System.Xml;
using System.IO;
using System.Reflection;
using WelteRex.Device;
using WelteRex.Language;

namespace WelteRex.Device.UI
{
    public partial class fEclipseArmDisarm : TTCustomForm
    {

        private string _Prefix = "EAD";

        /// <summary>
        /// Panel driver created by reflection in ConnectToPanel and null until then; used by
        /// SendCommand, by the close handler and for name conversion in _CreateAreas and
        /// _CreateZones.
        /// </summary>
        EclipseCore device;
        /// <summary>
        /// Held around each device.SendCommand so the polling thread and the worker threads started
        /// by _RunWaitOp cannot interleave requests on the same connection.
        /// </summary>
        object lockCommand = new object();
        /// <summary>
        /// Login values entered in the connection dialog; ConnectToPanel sends PCID as the 0x72
        /// command and passes ACCCODE to SetRights.
        /// </summary>
        string PCID;
        string ACCCODE;

        /// <summary>
        /// Item counts read from bytes 6, 7 and 8 of the 0x71 reply; they size the lists built by
        /// the create methods and decide how many pages the refresh methods read.
        /// </summary>
        int areaCount;
        int zoneCount;
        int pgmCount;

        /// <summary>
        /// One flag per bit of the 32-bit area mask from SetRights, index i for area i; ANDed into
        /// every area button flag in _RefreshAreas.
        /// </summary>
        List<bool> lAreaAllowed = new List<bool>();

        /// <summary>
        /// Pending failure set by Error, and cleared by _HandleError for recoverable types and by
        /// _CreateAreas and _CreateZones after each page; while it is true SendCommand sends
        /// nothing and the redraw methods return early.
        /// </summary>
        bool error;
        ErrorTypes errorType;

        /// <summary>
        /// Modeless wait window shown while _RunWaitOp keeps the form disabled.
        /// </summary>
        fEclipseWait fWait;

        /// <summary>
        /// Trouble bit field from bytes 4–5 of the area status page; oldTroubleData holds the value
        /// last drawn, so the trouble list is rebuilt only when the field changes.
        /// </summary>
        short troubleData;
        short oldTroubleData;

        /// <summary>
        /// User rights decoded from the SetRights reply; each is ANDed into the matching button
        /// flags during refresh.
        /// </summary>
        bool canFull;
        bool canStay;
        bool canSleep;
        bool canDisarm;
        bool canBypass;
        bool canPGM;

        /// <summary>
        /// Live state lists filled by the create methods and then changed in place by the refresh
        /// methods; index i matches area row i, and zone or PGM row i+1 below the title row.
        /// </summary>
        List<AreaInfo> _Areas;
        List<ZoneInfo> _Zones;
        List<PGMInfo> _PGMs;

        /// <summary>
        /// Copies of the state last drawn, compared against cell by cell on each redraw; the create
        /// methods reset them to empty so that a count mismatch treats every item as new.
        /// </summary>
        List<AreaInfo> _OldAreas;
        List<ZoneInfo> _OldZones;
        List<PGMInfo> _OldPGMs;

        /// <summary>
        /// Keeps the polling loop cycling; set before the thread starts, cleared by _RefreshAll
        /// when it consumes the exit signal and by _RefreshLoop when it ends.
        /// </summary>
        bool _RefreshThreadRunning;
        Thread _RefreshLoopThread;
        /// <summary>
        /// Exit signal set by _StopRefreshLoopThread; being auto-reset, the one wait that receives
        /// it also clears it.
        /// </summary>
        AutoResetEvent _RefreshExitARE = new AutoResetEvent(false);
        /// <summary>
        /// Panel clock from the last successful _RefreshPanelTime, shown by _UpdateInterfaceTime.
        /// </summary>
        DateTime _PanelTime;

        #region Constructors

        /// <summary>
        /// Builds the controls, translates captions and loads column widths; the panel connection
        /// is made later, in the Load handler.
        /// </summary>
        public fEclipseArmDisarm()
        {
            InitializeComponent();

            this.fWait = new fEclipseWait();

            // Left null so the communication dialog is only seeded with settings when they are
            // assigned before Load.
            this.CommSettings = null;

            TranslateMe();
            // A missing column file or node makes this throw during construction.
            SetColumns();

        }

        public fEclipseArmDisarm(string prefix)
            : this()
        {
            _Prefix = prefix;

        }

        #endregion

        #region Private methods

        /// <summary>
        /// Connect, EngMenu, NoResponse and unlisted types leave the timer off and close the form.
        /// The other types re-enable the timer, clear the flag and return before Close.
        /// </summary>
        private void _HandleError()
        {
            if (!error)
                return;

            // Stopped first because MessageBox.Show pumps messages, and a tick arriving while the
            // dialog is open would call this method again for the same error.
            tErrorCheck.Enabled = false;
            switch (errorType)
            {
                case ErrorTypes.Connect:
                    MessageBox.Show(this, Translations.Translate("EADC_CONNERROR"));
                    break;
                case ErrorTypes.EngMenu:
                    MessageBox.Show(this, Translations.Translate("EADC_OTHERSET"));
                    break;
                case ErrorTypes.NoResponse:
                    MessageBox.Show(this, Translations.Translate("EADC_NORESPONSE"));
                    break;
                case ErrorTypes.NoRights:
                    MessageBox.Show(this, Translations.Translate("EADC_NORIGHTS"));
                    tErrorCheck.Enabled = true;
                    error = false;
                    return;
                case ErrorTypes.Armed:
                    MessageBox.Show(this, Translations.Translate("EADC_DISARM_FIRST"));
                    tErrorCheck.Enabled = true;
                    error = false;
                    return;
                case ErrorTypes.BypassRefused:
                    MessageBox.Show(this, Translations.Translate("EADC_CHG_BYPASS"));
                    tErrorCheck.Enabled = true;
                    error = false;
                    return;

                case ErrorTypes.Forbidden:
                    MessageBox.Show(this, "FORBIDDEN OPERATION");
                    tErrorCheck.Enabled = true;
                    error = false;
                    return;
                default:
                    break;
            }
            // error is left set here, so SendCommand also skips the final command sent while the
            // form closes.
            Close();
        }

        /// <summary>
        /// Reads area names four per request: command 0x42 with a start index, each reply carrying
        /// 16-byte names from byte 3. With areaCount 6, requests go out at offsets 0 and 4, and the
        /// second adds two names before the break. A failed page yields empty names and its error
        /// is cleared, so the remaining pages are still requested.
        /// </summary>
        private void _CreateAreas()
        {
            List<AreaInfo> areas = new List<AreaInfo>();
            byte areaOffset = 0;
            while (areas.Count < areaCount)
            {
                byte[] response = SendCommand(new byte[] { 0x42, areaOffset }, 3);
                areaOffset += 4;
                if (error)
                    error = false;

                for (int i = 0; i < 4; i++)
                {
                    string name = "";
                    byte[] name_bytes = new byte[16];
                    if (response!=null)
                    {
                        // Name i of the page occupies bytes 3+16i to 18+16i of the reply; the
                        // driver turns those raw bytes into text.
                        Array.Copy(response, 3 + (16 * i), name_bytes, 0, 16);
                        name = device.ConvertDisplayToWelteRex("MATRIX_CYR2TEXT", name_bytes, 0, name_bytes.Length);
                    }
                    areas.Add(new AreaInfo() { 
                        Name = name
                    });
                    // Stops inside a page once the count is reached, so a last partial page adds
                    // no extra entries.
                    if (areas.Count == areaCount)
                        break;
                }
            }

            _OldAreas = new List<AreaInfo>();
            _Areas = areas;
        }
        /// <summary>
        /// Same paging as _CreateAreas using command 0x40: four 16-byte names per reply from byte
        /// 3, the start index advancing by four after each page, and a failed page giving empty
        /// names with its error cleared.
        /// </summary>
        private void _CreateZones()
        {
            byte startZone = 0;
            List<ZoneInfo> zones = new List<ZoneInfo>();
            while (zones.Count < zoneCount)
            {
                byte[] response = SendCommand(new byte[] { 0x40, startZone }, 3);
                if (error)
                    error = false;
                for (int i = 0; i < 4; i++)
                {
                    string name = "";
                    if (response != null)
                    {
                        byte[] name_bytes = new byte[16];
                        Array.Copy(response, 3 + (16 * i), name_bytes, 0, 16);
                        name = device.ConvertDisplayToWelteRex("MATRIX_CYR2TEXT", name_bytes, 0, name_bytes.Length);
                    }
                    zones.Add(new ZoneInfo() { 
                        Name = name
                    });
                    if (zones.Count == zoneCount)
                        break;
                }

                startZone += 4;

            }
            _OldZones = new List<ZoneInfo>();
            _Zones = zones;
        }
        /// <summary>
        /// PGMs get no names from the panel; default entries are created here, labelled by position
        /// in _CreateInterfacePGMs, and filled with states by the first _RefreshPGMs.
        /// </summary>
        private void _CreatePgms()
        {
            List<PGMInfo> pgms = new List<PGMInfo>();
            for (int i = 0; i < pgmCount; i++)
            {
                pgms.Add(new PGMInfo());
            }
            _OldPGMs = new List<PGMInfo>();
            _PGMs = pgms;
        }

        /// <summary>
        /// Requests status page 0x20 (zones use pages from 0, PGMs from 0x40) and decodes the
        /// trouble word plus one byte per area from offset 21 into state, status and the four
        /// button flags. On error it returns before touching any field, so the last good state
        /// stays on screen.
        /// </summary>
        private void _RefreshAreas()
        {
            byte[] response = SendCommand(new byte[] { 0x14, 0x20 }, 3);
            if (error)
                return;

            // Bytes 4 and 5 in the machine's byte order; on a little-endian host 0x11, 0x00 give
            // 0x0011.
            troubleData = BitConverter.ToInt16(response, 4);

            // The refresh methods run both on the polling thread and inside button actions; the
            // lock keeps those two writers from updating the lists at the same time.
            lock (this)
            {
                for (int i = 0; i < areaCount; i++)
                {
                    AreaInfo area = _Areas[i];

                    // Area byte: bits 0–2 hold the arming state, bits 3–5 the alarm kinds and bit
                    // 6 the memory flag.
                    byte data = response[21 + i];
                    // Values 1 and 2 both count as disarmed; 0 marks an unused area, whose row is
                    // drawn at zero height.
                    switch (data & 0x07)
                    {
                        case 0:
                            area.State = AreaStates.UNUSED;
                            break;
                        case 1:
                            area.State = AreaStates.DISARMED;
                            break;
                        case 2:
                            area.State = AreaStates.DISARMED;
                            break;
                        case 3:
                            area.State = AreaStates.FULL_ARMED;
                            break;
                        case 4:
                            area.State = AreaStates.STAY_ARMED;
                            break;
                        case 5:
                            area.State = AreaStates.SLEEP_ARMED;
                            break;
                        case 6:
                            area.State = AreaStates.ENTRY;
                            break;
                        case 7:
                            area.State = AreaStates.EXIT;
                            break;
                        default:
                            area.State = AreaStates.UNUSED;
                            break;
                    }

                    // Checked from highest priority down, with tamper first. 0x18 covers both the
                    // Panic and the Alarm bit, so Fire must be tested before them. Example: 0x5B
                    // has low bits 3 (FULL_ARMED), bit 0x20 clear and both 0x18 bits set, so the
                    // status is Fire and the 0x40 memory bit is ignored.
                    if ((data & 0x20) == 0x20)
                        area.Status = AreaStatuses.Tamper;
                    else if ((data & 0x18) == 0x18)
                        area.Status = AreaStatuses.Fire;
                    else if ((data & 0x10) == 0x10)
                        area.Status = AreaStatuses.Panic;
                    else if ((data & 0x08) == 0x08)
                        area.Status = AreaStatuses.Alarm;
                    else if ((data & 0x40) == 0x40)
                        area.Status = AreaStatuses.Memory;
                    else
                        area.Status = AreaStatuses.Null;


                    // Stay is offered only when the area is not already stay-armed or in an entry
                    // or exit delay, the user holds the right and the area is allowed; Full
                    // follows the same rule next.
                    area.Stay = ((area.State != AreaStates.STAY_ARMED) &&
                        (area.State != AreaStates.ENTRY) &&
                        (area.State != AreaStates.EXIT));
                    area.Stay = area.Stay & canStay & lAreaAllowed[i];

                    area.Full = ((area.State != AreaStates.FULL_ARMED) &&
                        (area.State != AreaStates.ENTRY) &&
                        (area.State != AreaStates.EXIT));
                    area.Full = area.Full & canFull & lAreaAllowed[i];


                    // Disarm is offered for any state other than disarmed, and also for a disarmed
                    // area still showing an alarm, tamper, fire, panic or memory status.
                    area.Disarm = canDisarm && lAreaAllowed[i] &&
                        ((area.State != AreaStates.DISARMED) ||
                        (area.Status == AreaStatuses.Memory) ||
                        (area.Status == AreaStatuses.Alarm) ||
                        (area.Status == AreaStatuses.Fire) ||
                        (area.Status == AreaStatuses.Panic) ||
                        (area.Status == AreaStatuses.Tamper));

                    area.Sleep = ((area.State != AreaStates.SLEEP_ARMED) &&
                        (area.State != AreaStates.ENTRY) &&
                        (area.State != AreaStates.EXIT));
                    area.Sleep = area.Sleep & canSleep & lAreaAllowed[i];
                    // Sleep, and Stay below, also require Full, so a full-armed area, whose Full
                    // flag is false, offers at most Disarm.
                    area.Sleep = area.Sleep && area.Full;

                    area.Stay = area.Stay && area.Full;
                }
            }

        }
        /// <summary>
        /// Reads as many status pages as the zone count needs, starting at page 0, taking up to 32
        /// bytes per page from offset 21, one per zone. With zoneCount 40, page 0 supplies 32 bytes
        /// and page 1 the remaining 8. All pages are collected before the lock, so a failure
        /// part-way leaves every zone unchanged.
        /// </summary>
        private void _RefreshZones()
        {
            List<byte> data = new List<byte>();

            byte page = 0;

            while (data.Count < zoneCount)
            {
                byte[] response = SendCommand(new byte[] { 0x14, page }, 3);
                if (error)
                    return;
                for (int i = 0; i < 32; i++)
                {
                    data.Add(response[21 + i]);
                    if (data.Count == zoneCount)
                        break;
                }

                page++;
            }

            lock (this)
            {
                for (int i = 0; i < zoneCount; i++)
                {
                    ZoneInfo zone = _Zones[i];
                    byte zdata = data[i];

                    // Low bits 0 paint all four indicators as bypassed while the Bypassed flag
                    // below stays false; low bits 4 paint them the same way but set Bypassed.
                    if ((zdata & 0x07) == 0x0)
                    {
                        zone.Alarm = ZoneStatuses.Bypassed;
                        zone.Memory = ZoneStatuses.Bypassed;
                        zone.Movement = ZoneStatuses.Bypassed;
                        zone.Tamper = ZoneStatuses.Bypassed;
                    }
                    else
                    {
                        // Example: 0xA3 has low bits 3 and both 0x18 bits clear, so Alarm is
                        // Inactive; 0x20 set makes Memory Active; low bits 3 make Movement and
                        // Tamper Active; 0x80 set allows bypassing if the user has the right.
                        if ((zdata & 0x07) == 0x4)
                            zone.Alarm = ZoneStatuses.Bypassed;
                        else
                            if ((zdata & 0x18) == 0x0)
                            zone.Alarm = ZoneStatuses.Inactive;
                        else
                            zone.Alarm = ZoneStatuses.Active;

                        if ((zdata & 0x07) == 0x4)
                            zone.Memory = ZoneStatuses.Bypassed;
                        else
                            if ((zdata & 0x20) == 0x0)
                            zone.Memory = ZoneStatuses.Inactive;
                        else
                            zone.Memory = ZoneStatuses.Active;

                        // Movement counts as inactive only for low bits 1; any other value that is
                        // not bypassed shows movement.
                        if ((zdata & 0x07) == 0x4)
                            zone.Movement = ZoneStatuses.Bypassed;
                        else
                            if ((zdata & 0x07) == 0x1)
                            zone.Movement = ZoneStatuses.Inactive;
                        else
                            zone.Movement = ZoneStatuses.Active;

                        if ((zdata & 0x07) == 0x4)
                            zone.Tamper = ZoneStatuses.Bypassed;
                        else
                            if ((zdata & 0x07) == 0x3)
                            zone.Tamper = ZoneStatuses.Active;
                        else
                            zone.Tamper = ZoneStatuses.Inactive;
                    }

                    // Drives the bypass button: an UnBypass caption on blue when true, Bypass on
                    // grey when false.
                    zone.Bypassed = (zdata & 0x07) == 0x4;
                    // Bit 0x80 marks a zone the panel allows to be bypassed; without it or the
                    // user's right, the button is shrunk to zero width.
                    zone.CanBypass = (zdata & 0x80) == 0x80;
                    zone.CanBypass = zone.CanBypass && canBypass;
                }
            }
        }
        /// <summary>
        /// Same paging as _RefreshZones on pages from 0x40, one byte per PGM from offset 21,
        /// decoded only after every page has arrived.
        /// </summary>
        private void _RefreshPGMs()
        {
            List<byte> data = new List<byte>();

            byte page = 0;

            while (data.Count < pgmCount)
            {
                byte[] response = SendCommand(new byte[] { 0x14, (byte)(0x40 + page) }, 3);
                if (error)
                    return;
                for (int i = 0; i < 32; i++)
                {
                    data.Add(response[21 + i]);
                    if (data.Count == pgmCount)
                        break;
                }

                page += 1;
            }

            lock (this)
            {
                for (int i = 0; i < pgmCount; i++)
                {
                    PGMInfo pgmInfo = _PGMs[i];
                    // Low bits 2 mean on; 0, 1 and 3 all mean off.
                    switch (data[i] & 0x03)
                    {
                        case 1:
                            pgmInfo.Enabled = false;
                            break;
                        case 2:
                            pgmInfo.Enabled = true;
                            break;
                        default:
                            pgmInfo.Enabled = false;
                            break;
                    }
                    // Bit 0x80 together with the PGM right decides whether the switch button is
                    // visible.
                    pgmInfo.CanBeControled = (data[i] & 0x80) == 0x80;
                    pgmInfo.CanBeControled = pgmInfo.CanBeControled && canPGM;
                }
            }
        }

        /// <summary>
        /// Command 0x12 returns the clock: year offset from 2000 in byte 2, month in 3, day in 4,
        /// hour in 6 and minute in 7; byte 5 is not used and seconds are set to 0.
        /// </summary>
        private void _RefreshPanelTime()
        {
            byte[] response = SendCommand(new byte[] { 0x12 }, 3);
            if (error)
                return;
            try
            {
                // An impossible date makes the DateTime constructor throw; the empty catch then
                // keeps the previous _PanelTime.
                lock (this)
                    _PanelTime = new DateTime(2000 + response[2], response[3], response[4], response[6], response[7], 0);
            }
            catch { }
        }

        /// <summary>
        /// Must complete before _CreateInterfaceAll, which builds the table rows from these lists.
        /// </summary>
        private void _CreateAll()
        {
            _CreateAreas();
            if (error)
                return;
            _CreateZones();
            if (error)
                return;
            _CreatePgms();
        }
        /// <summary>
        /// One poll cycle of clock, areas, zones and PGMs, stopping at the first error. Between
        /// steps it checks the exit signal with a 1 ms wait, so a close request is seen after one
        /// step instead of a whole cycle.
        /// </summary>
        private void _RefreshAll()
        {
            _RefreshPanelTime();
            if (error)
                return;
            
            // This wait consumes the auto-reset signal, so the loop's own two-second wait would no
            // longer see it; clearing the flag ends the loop instead.
            if (_RefreshExitARE.WaitOne(1))
            {
                _RefreshThreadRunning = false;
                return;
            }
            _RefreshAreas();
            if (error)
                return;

            if (_RefreshExitARE.WaitOne(1))
            {
                _RefreshThreadRunning = false;
                return;
            }
            _RefreshZones();
            if (error)
                return;

            if (_RefreshExitARE.WaitOne(1))
            {
                _RefreshThreadRunning = false;
                return;
            }
            _RefreshPGMs();
            if (error)
                return;

            if (_RefreshExitARE.WaitOne(1))
            {
                _RefreshThreadRunning = false;
                return;
            }

        }
        /// <summary>
        /// Body of the polling thread: one cycle, a pause of up to two seconds that doubles as the
        /// exit check, then a redraw on the UI thread. After the loop it sends command 0x70 with a
        /// single attempt. Exceptions, such as Invoke failing once the form is gone, end the thread
        /// without a message.
        /// </summary>
        private void _RefreshLoop()
        {
            try
            {
                // The loop ends only on a close request. While an error is pending a poll sends
                // nothing, until _HandleError clears the error or closes the form.
                while (_RefreshThreadRunning)
                {
                    _RefreshAll();

                    // A signal here means the form is closing, so the redraw of a form being torn
                    // down is skipped.
                    if (_RefreshExitARE.WaitOne(new TimeSpan(0, 0, 2)))
                        break;
                    // Invoke blocks this thread until the redraw has run on the UI thread, so this
                    // loop does not change the lists while it is painting them.
                    Invoke(new Action(_UpdateInterfaceAll));
                }
                // When an error is pending, SendCommand returns null without sending, so this
                // command is skipped.
                SendCommand(new byte[] { 0x70 }, 1);

            }
            catch
            { }

            _RefreshThreadRunning = false;
        }
        /// <summary>
        /// The flag is set before Start so the loop condition holds at the new thread's first
        /// check.
        /// </summary>
        private void _RunRefreshLoop()
        {

            _RefreshThreadRunning = true;
            _RefreshLoopThread = new Thread(_RefreshLoop);
            _RefreshLoopThread.Start();
        }

        /// <summary>
        /// Only signals; the loop notices at its next 1 ms check or within its two-second pause,
        /// and this method does not wait for the thread to end.
        /// </summary>
        private void _StopRefreshLoopThread()
        {

            _RefreshExitARE.Set();
        }

        /// <summary>
        /// Runs on the UI thread through Invoke; it returns while the form is being disposed or an
        /// error is pending, so values from a failed cycle are not drawn.
        /// </summary>
        private void _UpdateInterfaceAll()
        {
            if (this.Disposing    || this.IsDisposed)
                return;
            if (error)
                return;

            _UpdateInterfaceTime();
            _UpdateInterfaceTroubles();
            _UpdateInterfaceAreas();
            _UpdateInterfaceZones();
            _UpdateInterfacePGMs();
        }
        private void _UpdateInterfaceTime()
        {
            // Leaves the clock controls alone while the user edits any of them, so a poll cannot
            // overwrite a time being typed.
            if (dtpDate.Focused
                || nudHour.Focused
                || nudMinutes.Focused)
                return;
            dtpDate.Value = _PanelTime;
            nudHour.Value = _PanelTime.Hour;
            nudMinutes.Value = _PanelTime.Minute;
        
        }
        private void _UpdateInterfaceTroubles()
        {
            // An unchanged bit field means the list on screen is current; both fields start at 0,
            // so with no troubles nothing is built until the first non-zero value.
            if (troubleData == oldTroubleData)
                return;
            short data = troubleData;
            flpTroubles.SuspendLayout();
            flpTroubles.Controls.Clear();

            List<string> troubles = new List<string>();
            // The twelve low bits map to message keys and higher bits are ignored. Example: 0x0011
            // lists AC loss and tamper, and the title shows a count of 2.
            if ((data & 0x0001) > 0)
                troubles.Add("EADC_AC_LOSS");
            if ((data & 0x0002) > 0)
                troubles.Add("EADC_BAT_LOW_OR_LOST");
            if ((data & 0x0004) > 0)
                troubles.Add("EADC_FUSE_BLOWN");
            if ((data & 0x0008) > 0)
                troubles.Add("EADC_TEL_LINE");
            if ((data & 0x0010) > 0)
                troubles.Add("EADC_TAMPER");
            if ((data & 0x0020) > 0)
                troubles.Add("EADC_SYSBUS_ERR");
            if ((data & 0x0040) > 0)
                troubles.Add("EADC_FIRELINE_ERR");
            if ((data & 0x0080) > 0)
                troubles.Add("EADC_SIREN_FAULT");
            if ((data & 0x0100) > 0)
                troubles.Add("EADC_CLOCK_LOST");
            if ((data & 0x0200) > 0)
                troubles.Add("EADC_WL_DEV_ERR");
            if ((data & 0x0400) > 0)
                troubles.Add("EADC_RF_JAMMING");
            if ((data & 0x0800) > 0)
                troubles.Add("EADC_RF_EXP_TROUBLE");


            // Rows 0 and 1 of tlpAMain hold the trouble title and list; they collapse to zero
            // height when no bit is set.
            if (troubles.Count == 0)
            {
                tlpAMain.RowStyles[0].SizeType = SizeType.Absolute;
                tlpAMain.RowStyles[0].Height = 0;
                tlpAMain.RowStyles[1].SizeType = SizeType.Absolute;
                tlpAMain.RowStyles[1].Height = 0;
            }
            else
            {
                tlpAMain.RowStyles[0].SizeType = SizeType.Absolute;
                tlpAMain.RowStyles[0].Height = 25;
                tlpAMain.RowStyles[1].SizeType = SizeType.AutoSize;

                lTroubleTitle.Text = Translations.Translate("EADC_TROUBLESTITLE") + ":" + troubles.Count.ToString();
            }

            foreach (string trouble in troubles)
            {
                // Each trouble gets its own two-cell table: image 4 of ilImages and the translated
                // message.
                TableLayoutPanel tlp = new TableLayoutPanel();
                tlp.ColumnCount = 2;
                tlp.RowCount = 1;
                tlp.ColumnStyles.Add(new ColumnStyle());
                tlp.ColumnStyles.Add(new ColumnStyle());
                tlp.RowStyles.Add(new RowStyle());
                tlp.AutoSize = true;

                PictureBox pb = new PictureBox();
                pb.Image = ilImages.Images[4];
                pb.Dock = DockStyle.Top;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.SizeMode = PictureBoxSizeMode.AutoSize;
                tlp.Controls.Add(pb, 0, 0);

                Label l = new Label();
                l.AutoSize = true;
                l.Dock = DockStyle.Top;
                l.Text = Translations.Translate(trouble);
                tlp.Controls.Add(l, 1, 0);

                flpTroubles.Controls.Add(tlp);

            }
            flpTroubles.ResumeLayout();
            // Recorded only after the rebuild completes, so a rebuild that throws is repeated on
            // the next call.
            oldTroubleData = troubleData;
        }
        /// <summary>
        /// Paints only the cells whose value differs from _OldAreas. Columns: 0 name, 1–2 state
        /// image and text, 3 status image, 4 not-ready image, 5 status text, 6 not-ready text, 7–10
        /// Full, Stay, Sleep and Disarm buttons.
        /// </summary>
        private void _UpdateInterfaceAreas()
        {
            List<AreaInfo> areas = _Areas;
            if (error || areas == null || areas.Count == 0)
                return;
            tlpAreas.SuspendLayout();
            // RowCount was set to the area count in _CreateInterfaceAreas, so i indexes both the
            // rows and the list.
            for (int i = 0; i < tlpAreas.RowCount; i++)
            {
                AreaInfo oldArea = null;

                // A snapshot of another size cannot be compared; a null oldArea makes every test
                // below true and repaints the whole row.
                if (_OldAreas.Count == areas.Count)
                {
                    oldArea = _OldAreas[i];
                }
                AreaInfo newArea = areas[i];

                if ((oldArea == null) ||
                    newArea.Name != oldArea.Name)
                {
                    (tlpAreas.GetControlFromPosition(0, i) as Label).Text = newArea.Name;
                }

                if ((oldArea == null) ||
                    newArea.State != oldArea.State)
                {
                    (tlpAreas.GetControlFromPosition(1, i) as PictureBox).Image = GetAreaStateImage(newArea.State);
                    (tlpAreas.GetControlFromPosition(2, i) as Label).Text = GetAreaStateString(newArea.State);
                    // Unused areas keep their row but at zero height, so row indexes still match
                    // list indexes.
                    if (newArea.State == AreaStates.UNUSED)
                    {
                        tlpAreas.RowStyles[i].SizeType = SizeType.Absolute;
                        tlpAreas.RowStyles[i].Height = 0;
                    }
                    else
                    {
                        tlpAreas.RowStyles[i].SizeType = SizeType.AutoSize;
                    }
                }

                if ((oldArea == null) ||
                    newArea.Status != oldArea.Status)
                {
                    (tlpAreas.GetControlFromPosition(3, i) as PictureBox).Image = GetAreaStatusImage(newArea.Status);
                    PictureBox notReadyImage = (tlpAreas.GetControlFromPosition(4, i) as PictureBox);
                    if (newArea.Status == AreaStatuses.NotReady)
                        notReadyImage.Image = ilImages.Images[15];
                    else
                        notReadyImage.Image = null;
                    Label statusLabel = (tlpAreas.GetControlFromPosition(5, i) as Label);
                    statusLabel.Text = GetAreaStatusString(newArea.Status);
                    Label notReadyLabel = (tlpAreas.GetControlFromPosition(6, i) as Label);
                    if (newArea.Status == AreaStatuses.NotReady)
                        notReadyLabel.Text = Translations.Translate("EADC_NotReady");
                    else
                        notReadyLabel.Text = "";
                      }

                if ((oldArea == null) ||
                    newArea.Full != oldArea.Full)
                {
                    // Enabled buttons are blue with white text and disabled ones grey with black
                    // text; the three buttons below follow the same scheme.
                    Button b = (tlpAreas.GetControlFromPosition(7, i) as Button);
                    b.BackColor = (newArea.Full ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newArea.Full ? System.Drawing.Color.White : System.Drawing.Color.Black);
                    b.Enabled = newArea.Full;
                }
                if ((oldArea == null) ||
                    newArea.Stay != oldArea.Stay)
                {
                    Button b = (tlpAreas.GetControlFromPosition(8, i) as Button);
                    b.BackColor = (newArea.Stay ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newArea.Stay ? System.Drawing.Color.White : System.Drawing.Color.Black);
                    b.Enabled = newArea.Stay;
                }
                if ((oldArea == null) ||
                    newArea.Sleep != oldArea.Sleep)
                {
                    Button b = (tlpAreas.GetControlFromPosition(9, i) as Button);
                    b.BackColor = (newArea.Sleep ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newArea.Sleep ? System.Drawing.Color.White : System.Drawing.Color.Black);
                    b.Enabled = newArea.Sleep;
                }
                if ((oldArea == null) ||
                    newArea.Disarm != oldArea.Disarm)
                {
                    Button b = (tlpAreas.GetControlFromPosition(10, i) as Button);
                    b.BackColor = (newArea.Disarm ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newArea.Disarm ? System.Drawing.Color.White : System.Drawing.Color.Black);
                    b.Enabled = newArea.Disarm;
                }

            }
            tlpAreas.ResumeLayout();
            // New AreaInfo objects are stored because _RefreshAreas changes the live entries in
            // place; keeping the same references would make every later comparison equal and stop
            // all redraws.
            _OldAreas.Clear();
            foreach (AreaInfo ai in _Areas)
                _OldAreas.Add(new AreaInfo(ai));
        }
        /// <summary>
        /// Same change-only painting for zones; row 0 holds the designer's column titles, so zone i
        /// is row i+1, with indicators in columns 1–4 and the bypass button in column 5.
        /// </summary>
        private void _UpdateInterfaceZones()
        {
            List<ZoneInfo> zones = _Zones;
            if (error || zones == null || zones.Count == 0)
                return;
            tlpZones.SuspendLayout();
            for (int i = 0; i < zones.Count; i++)
            {
                ZoneInfo oldZone = null;
                if (_OldZones.Count == zones.Count)
                    oldZone = _OldZones[i];
                ZoneInfo newZone = zones[i];
                if ((oldZone == null) ||
                    newZone.Movement != oldZone.Movement)
                {
                   (tlpZones.GetControlFromPosition(1, i + 1) as PictureBox).Image = GetZoneMovementImage(newZone.Movement);
                }
                if ((oldZone == null) ||
                    newZone.Tamper != oldZone.Tamper)
                {
                    (tlpZones.GetControlFromPosition(2, i + 1) as PictureBox).Image = GetZoneTamperImage(newZone.Tamper);
                }
                if ((oldZone == null) ||
                    newZone.Alarm != oldZone.Alarm)
                {
                    (tlpZones.GetControlFromPosition(3, i + 1) as PictureBox).Image = GetZoneAlarmImage(newZone.Alarm);
                }
                if ((oldZone == null) ||
                    newZone.Memory != oldZone.Memory)
                {
                    (tlpZones.GetControlFromPosition(4, i + 1) as PictureBox).Image = GetZoneMemoryImage(newZone.Memory);
                }
                if ((oldZone == null) ||
                    newZone.Bypassed != oldZone.Bypassed)
                {
                    Button b = (tlpZones.GetControlFromPosition(5, i + 1) as Button);
                    b.Text = (newZone.Bypassed) ? Translations.Translate("EADC_UnBypass") : Translations.Translate("EADC_Bypass");
                    b.BackColor = (newZone.Bypassed ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newZone.Bypassed ? System.Drawing.Color.White : System.Drawing.Color.Black);
                }
                if ((oldZone == null) ||
                    newZone.CanBypass != oldZone.CanBypass)
                {
                    // A zone that cannot be bypassed keeps its button but at zero width, so the
                    // cell layout stays fixed.
                    Button b = (tlpZones.GetControlFromPosition(5, i + 1) as Button);
                    if (newZone.CanBypass)
                    {
                        b.AutoSize = true;
                    }
                    else
                    {
                        b.AutoSize = false;
                        b.Width = 0;
                    }
                    b.BackColor = (newZone.Bypassed ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                    b.ForeColor = (newZone.Bypassed ? System.Drawing.Color.White : System.Drawing.Color.Black);

                }
            }
            tlpZones.ResumeLayout();
            // New ZoneInfo objects for the same reason as the area snapshot: refresh changes the
            // live entries in place.
            _OldZones.Clear();
            foreach (ZoneInfo zi in _Zones)
                _OldZones.Add(new ZoneInfo(zi));
        }
        /// <summary>
        /// Change-only painting for PGMs: row i+1, the state image in column 2 (green for on, grey
        /// for off) and the switch button in column 3; column 1 is not filled.
        /// </summary>
        private void _UpdateInterfacePGMs()
        {
            List<PGMInfo> pgms = _PGMs;
            if (error || pgms == null || pgms.Count == 0)
                return;
            tlpPGMS.SuspendLayout();
            for (int i = 0; i < pgms.Count; i++)
            {
                PGMInfo oldPgm = null;
                if (_OldPGMs.Count == pgms.Count)
                    oldPgm = _OldPGMs[i];
                PGMInfo newPgm = pgms[i];
                if ((oldPgm == null) ||
                    newPgm.Enabled != oldPgm.Enabled)
                {
                    (tlpPGMS.GetControlFromPosition(2, i + 1) as PictureBox).Image =
                        (newPgm.Enabled ? ilImages.Images[3] : ilImages.Images[2]);
                }
                if ((oldPgm == null) ||
                    newPgm.Enabled != oldPgm.Enabled)
                {
                    Button b = (tlpPGMS.GetControlFromPosition(3, i + 1) as Button);
                    // The caption offers the opposite action: TURNOFF while the output is on,
                    // TURNON while it is off.
                    b.Text = (newPgm.Enabled) ? Translations.Translate("EADC_TURNOFF") : Translations.Translate("EADC_TURNON");
                    b.BackColor = (newPgm.Enabled ? System.Drawing.Color.Blue : System.Drawing.Color.Green);
                    b.ForeColor = System.Drawing.Color.White;
                }
                if ((oldPgm == null) ||
                   newPgm.CanBeControled != oldPgm.CanBeControled)
                {
                    Button b = (tlpPGMS.GetControlFromPosition(3, i + 1) as Button);
                    if (newPgm.CanBeControled)
                    {
                        b.AutoSize = true;
                    }
                    else
                    {
                        b.AutoSize = false;
                        b.Width = 0;
                    }

                }
            }
            tlpPGMS.ResumeLayout();
            _OldPGMs.Clear();
            foreach (PGMInfo pi in _PGMs)
                _OldPGMs.Add(new PGMInfo(pi));
        }

        /// <summary>
        /// Builds one row per area with the columns listed on _UpdateInterfaceAreas, then stores
        /// the snapshot so the first poll repaints only what changed.
        /// </summary>
        private void _CreateInterfaceAreas()
        {
            List<AreaInfo> areas = _Areas;
            if (error || areas == null || areas.Count == 0)
                return;
            tlpAreas.SuspendLayout();
            tlpAreas.RowCount = areas.Count;
            for (int i = 0; i < tlpAreas.RowCount; i++)
            {
                // A fixed 30 px style is appended for each row before its controls are added.
                tlpAreas.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                AreaInfo area = areas[i];

                Label l = new Label();
                l.AutoSize = true;
                l.Dock = DockStyle.Fill;
                l.Text = area.Name;
                tlpAreas.Controls.Add(l, 0, i);

                PictureBox pb = new PictureBox();
                pb.Image = GetAreaStateImage(area.State);
                pb.Dock = DockStyle.Fill;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.SizeMode = PictureBoxSizeMode.AutoSize;
                tlpAreas.Controls.Add(pb, 1, i);

                l = new Label();
                l.AutoSize = true;
                l.Dock = DockStyle.Fill;
                l.Text = GetAreaStateString(area.State);
                tlpAreas.Controls.Add(l, 2, i);

                pb = new PictureBox();
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.Image = GetAreaStatusImage(area.Status);
                pb.Dock = DockStyle.Fill;
                pb.SizeMode = PictureBoxSizeMode.AutoSize;
                tlpAreas.Controls.Add(pb, 3, i);

                pb = new PictureBox();
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.SizeMode = PictureBoxSizeMode.AutoSize;
                pb.Dock = DockStyle.Fill;
                if (area.Status == AreaStatuses.NotReady)
                    pb.Image = ilImages.Images[15];
                else
                    pb.Image = null;
                tlpAreas.Controls.Add(pb, 4, i);

                l = new Label();
                l.Dock = DockStyle.Fill;
                l.AutoSize = true;
                l.Text = GetAreaStatusString(area.Status);
                tlpAreas.Controls.Add(l, 5, i);
                l = new Label();
                l.Dock = DockStyle.Fill;
                l.AutoSize = true;
                if (area.Status == AreaStatuses.NotReady)
                    l.Text = Translations.Translate("EADC_NotReady");
                else
                    l.Text = "";
                tlpAreas.Controls.Add(l, 6, i);
                if (area.State == AreaStates.UNUSED)
                {
                    tlpAreas.RowStyles[i].SizeType = SizeType.Absolute;
                    tlpAreas.RowStyles[i].Height = 0;
                }
                else
                {
                    tlpAreas.RowStyles[i].SizeType = SizeType.AutoSize;
                }

                Button b = new Button();
                b.Dock = DockStyle.Top;
                b.AutoSize = true;
                // Tag carries the zero-based area index, which ArmArea and bAreaDisarm_Click turn
                // into a bit mask.
                b.Tag = i;
                b.Text = Translations.Translate("EADC_Full");
                b.BackColor = (area.Full ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                b.ForeColor = (area.Full ? System.Drawing.Color.White : System.Drawing.Color.Black);
                b.FlatStyle = FlatStyle.Flat;
                b.Click += new EventHandler(bAreaFull_Click);
                b.Enabled = area.Full;

                tlpAreas.Controls.Add(b, 7, i);

                b = new Button();
                b.Dock = DockStyle.Top;
                b.AutoSize = true;
                b.Tag = i;
                b.Text = Translations.Translate("EADC_Stay");
                b.BackColor = (area.Stay ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                b.ForeColor = (area.Stay ? System.Drawing.Color.White : System.Drawing.Color.Black);
                b.FlatStyle = FlatStyle.Flat;
                b.Click += new EventHandler(bAreaStay_Click);
                b.Enabled = area.Stay;

                tlpAreas.Controls.Add(b, 8, i);

                b = new Button();
                b.Dock = DockStyle.Top;
                b.AutoSize = true;
                b.Tag = i;
                b.Text = Translations.Translate("EADC_Sleep");
                b.BackColor = (area.Sleep ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                b.ForeColor = (area.Sleep ? System.Drawing.Color.White : System.Drawing.Color.Black);
                b.Click += new EventHandler(bAreaSleep_Click);
                b.FlatStyle = FlatStyle.Flat;
                b.Enabled = area.Sleep;

                tlpAreas.Controls.Add(b, 9, i);

                b = new Button();
                b.Dock = DockStyle.Top;
                b.AutoSize = true;
                b.Tag = i;
                b.Text = Translations.Translate("EADC_Disarm");
                b.BackColor = (area.Disarm ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                b.ForeColor = (area.Disarm ? System.Drawing.Color.White : System.Drawing.Color.Black);
                b.Click += new EventHandler(bAreaDisarm_Click);
                b.FlatStyle = FlatStyle.Flat;
                b.Enabled = area.Disarm;

                tlpAreas.Controls.Add(b, 10, i);
            }
            tlpAreas.ResumeLayout();
            _OldAreas.Clear();
            foreach (AreaInfo ai in _Areas)
                _OldAreas.Add(new AreaInfo(ai));
        }
        /// <summary>
        /// Builds zone rows below the designer's title row: a numbered name, four indicator images
        /// and a bypass button.
        /// </summary>
        private void _CreateInterfaceZones()
        {
            List<ZoneInfo> zones = _Zones;
            if (error || zones == null || zones.Count == 0)
                return;
            tlpZones.SuspendLayout();
            // One extra row for the titles held in row 0.
            tlpZones.RowCount = zones.Count + 1;
            for (int i = 0; i < zones.Count; i++)
            {
                ZoneInfo zone = zones[i];
                tlpZones.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));

                Label l = new Label();
                l.AutoSize = true;
                // The shown number is 1-based, while the button Tag below is the 0-based index
                // sent to the panel.
                l.Text = string.Format("{0}. {1}", i + 1, zone.Name);
                tlpZones.Controls.Add(l, 0, i + 1);

                PictureBox pb = new PictureBox();
                pb.Dock = DockStyle.Fill;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.AutoSize = true;
                pb.Image = GetZoneMovementImage(zone.Movement);
                tlpZones.Controls.Add(pb, 1, i + 1);

                pb = new PictureBox();
                pb.Dock = DockStyle.Fill;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.Image = GetZoneTamperImage(zone.Tamper);
                tlpZones.Controls.Add(pb, 2, i + 1);

                pb = new PictureBox();
                pb.Dock = DockStyle.Fill;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.Image = GetZoneAlarmImage(zone.Alarm);
                tlpZones.Controls.Add(pb, 3, i + 1);


                pb = new PictureBox();
                pb.Dock = DockStyle.Fill;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.Image = GetZoneMemoryImage(zone.Memory);
                tlpZones.Controls.Add(pb, 4, i + 1);


                Button b = new Button();
                b.Tag = i;
                b.Padding = new Padding(0, 0, 0, 0);
                b.Text = (zone.Bypassed) ? Translations.Translate("EADC_UnBypass") : Translations.Translate("EADC_Bypass");
                if (zone.CanBypass)
                {
                    b.AutoSize = true;
                }
                else
                {
                    // Zero width and height hide the button while keeping it in column 5, where
                    // the redraw code looks for it.
                    b.AutoSize = false;
                    b.Width = 0;
                    b.Height = 0;
                }
                b.BackColor = (zone.Bypassed ? System.Drawing.Color.Blue : System.Drawing.Color.Gray);
                b.ForeColor = (zone.Bypassed ? System.Drawing.Color.White : System.Drawing.Color.Black);
                b.FlatStyle = FlatStyle.Flat;
                b.Click += new EventHandler(bZoneBypass_Click);

                tlpZones.Controls.Add(b, 5, i + 1);
            }
            tlpZones.ResumeLayout();
            _OldZones.Clear();
            foreach (ZoneInfo zi in _Zones)
                _OldZones.Add(new ZoneInfo(zi));
        }
        /// <summary>
        /// Builds PGM rows: a PGM n label, a state image and a switch button whose Tag is the
        /// 0-based output index.
        /// </summary>
        private void _CreateInterfacePGMs()
        {
            List<PGMInfo> pgms = _PGMs;
            if (error || pgms == null || pgms.Count == 0)
                return;
            tlpPGMS.SuspendLayout();
            tlpPGMS.RowCount = pgms.Count + 1;
            for (int i = 0; i < pgms.Count; i++)
            {
                PGMInfo pgm = pgms[i];

                tlpPGMS.RowStyles.Add(new RowStyle(SizeType.Absolute, 38));

                Label l = new Label();
                l.AutoSize = true;
                l.Text = Translations.Translate("EADC_PGM") + " " + (i + 1).ToString();
                tlpPGMS.Controls.Add(l, 0, i + 1);


                PictureBox pb = new PictureBox();
                pb.Dock = DockStyle.Top;
                pb.Padding = new Padding(0, 0, 0, 0);
                pb.Margin = new Padding(0, 0, 0, 0);
                pb.Image = (pgm.Enabled ? ilImages.Images[3] : ilImages.Images[2]);
                tlpPGMS.Controls.Add(pb, 2, i + 1);

                Button b = new Button();
                b.Tag = i;
                b.Text = (pgm.Enabled) ? Translations.Translate("EADC_TURNOFF") : Translations.Translate("EADC_TURNON");
                b.BackColor = (pgm.Enabled ? System.Drawing.Color.Blue : System.Drawing.Color.Green);
                b.ForeColor = System.Drawing.Color.White;
                b.FlatStyle = FlatStyle.Flat;
                b.Click += new EventHandler(bPGMEnable_Click);

                tlpPGMS.Controls.Add(b, 3, i + 1);

                if (pgm.CanBeControled)
                {
                    b.AutoSize = true;
                }
                else
                {
                    b.AutoSize = false;
                    b.Width = 0;
                }
            }
            tlpPGMS.ResumeLayout();
            _OldPGMs.Clear();
            foreach (PGMInfo pi in _PGMs)
                _OldPGMs.Add(new PGMInfo(pi));
        }

        /// <summary>
        /// Builds the three tables from the lists filled by _CreateAll; runs on the UI thread after
        /// that worker has finished.
        /// </summary>
        private void _CreateInterfaceAll()
        {
            _CreateInterfaceAreas();
            _CreateInterfaceZones();
            _CreateInterfacePGMs();

        }

        /// <summary>
        /// Runs a panel operation on a new thread while keeping the UI alive: the form is disabled
        /// so no second action can start, and the loop pumps messages every millisecond until the
        /// thread ends. Pumping lets the worker's Invoke calls, such as SetClock's control read,
        /// complete, and lets timer ticks run, so _HandleError can report an error while the
        /// operation is still in progress.
        /// </summary>
        private void _RunWaitOp(Action a)
        {
            fWait.Show();
            this.Enabled = false;
            Thread t = new Thread(a.Invoke);

            t.Start();

            while (!t.Join(1))
            {
                Application.DoEvents();
            }
            this.Enabled = true;
            fWait.Hide();
        }

        /// <summary>
        /// Sends the access code and decodes the rights reply; returns false for a code shorter
        /// than 4 characters, a failed command, or a reply whose bytes 4 and 5 are both zero.
        /// </summary>
        private bool SetRights(string code)
        {
            if (code.Length < 4)
                return false;
            // Pads to six hex digits: "1234" becomes "123400" and is sent as 0x12, 0x34, 0x00;
            // characters past the sixth are ignored, and a non-hex character makes Convert.ToByte
            // throw.
            while (code.Length < 6)
                code += "0";

            byte[] request = new byte[4];
            request[0] = 0x44;
            request[1] = Convert.ToByte(code.Substring(0, 2), 16);
            request[2] = Convert.ToByte(code.Substring(2, 2), 16);
            request[3] = Convert.ToByte(code.Substring(4, 2), 16);
            byte[] response = SendCommand(request, 3);
            if (error)
                return false;
            if (response[4] == 0 && response[5] == 0)
                return false;
            // Byte 4 bits 0x01 to 0x20 grant Full, Stay, Sleep, Disarm, Bypass and PGM in turn;
            // 0x0B grants only Full, Stay and Disarm.
            canFull = (response[4] & 0x01) > 0;
            canStay = (response[4] & 0x02) > 0;
            canSleep = (response[4] & 0x04) > 0;
            canDisarm = (response[4] & 0x08) > 0;
            canBypass = (response[4] & 0x10) > 0;
            canPGM = (response[4] & 0x20) > 0;
            // Bytes 6–9 form the area mask, bit i allowing area i; bytes 05 00 00 00 on a
            // little-endian host allow areas 0 and 2. Entries are appended, so the list relies on
            // a single call.
            int areaMask = BitConverter.ToInt32(response, 6);
            for (int i = 0; i < 32; i++)
            {
                lAreaAllowed.Add((areaMask & (int)Math.Pow(2, i)) > 0);
            }

            return true;
        }
        /// <summary>
        /// Gives every column but the last of the three tables a fixed width read from a
        /// language-specific XML file; the last column keeps its designer style.
        /// </summary>
        private void SetColumns()
        {
            XmlDocument xml = new XmlDocument();

            string columnsPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath),
                                          @"configuration\EclipseCore\settings\EclipseArmDisarmColumns.xml");
            columnsPath = TTLanguages.LangFile(columnsPath);
            {
                xml.Load(columnsPath);
                // areas
                for (int i = 0; i < tlpAreas.ColumnStyles.Count - 1; i++)

                {
                    tlpAreas.ColumnStyles[i].SizeType = SizeType.Absolute;
                    // COLUMN[n] is a 1-based XPath position under the document's last child: the
                    // 11-column area table reads COLUMN[1] to COLUMN[10], zones 1 to 6 and PGMs 1
                    // to 4. float.Parse uses the current culture.
                    tlpAreas.ColumnStyles[i].Width = float.Parse(xml.LastChild.SelectSingleNode(@"AREAS/COLUMN[" + (i + 1).ToString() + @"]").Attributes["SIZE"].Value);
                }

                // zones
                for (int i = 0; i < tlpZones.ColumnStyles.Count - 1; i++)

                {
                    tlpZones.ColumnStyles[i].SizeType = SizeType.Absolute;
                    tlpZones.ColumnStyles[i].Width = float.Parse(xml.LastChild.SelectSingleNode(@"ZONES/COLUMN[" + (i + 1).ToString() + @"]").Attributes["SIZE"].Value);
                }

                // pgms
                for (int i = 0; i < tlpPGMS.ColumnStyles.Count - 1; i++)

                {
                    tlpPGMS.ColumnStyles[i].SizeType = SizeType.Absolute;
                    tlpPGMS.ColumnStyles[i].Width = float.Parse(xml.LastChild.SelectSingleNode(@"PGMS/COLUMN[" + (i + 1).ToString() + @"]").Attributes["SIZE"].Value);
                }
            }
        }

        /// <summary>
        /// Only records the failure; the tErrorCheck timer reports it through _HandleError.
        /// </summary>
        private void Error(ErrorTypes et)
        {
            error = true;
            errorType = et;
        }
        /// <summary>
        /// Sends one command, retrying up to retry times on timeout only, and maps failures to
        /// error types instead of throwing. Returns null without sending when an error is already
        /// pending.
        /// </summary>
        private byte[] SendCommand(byte[] cmd, int retry)
        {
            byte[] res = null;
            if (error)
                return null;
            int i = 0;
            for (; i < retry; i++)
            {
                try
                {
                    lock (lockCommand)
                    {
                        res = device.SendCommand(cmd);
                    }
                }
                catch (TimeoutException ex)
                {
                    // Only timeouts are retried; every other exception ends the attempt and sets
                    // its error type.
                    continue;
                }
                catch (WelteRex.Media.DisarmFirstException)
                {
                    Error(ErrorTypes.Armed);
                    return null;
                }
                catch (WelteRex.Media.PanelIsInLocalSessionException)
                {
                    Error(ErrorTypes.EngMenu);
                    return null;
                }
                catch (WelteRex.Media.WriteException)
                {
                    Error(ErrorTypes.Forbidden);
                    return null;
                }
                catch (Exception ex)
                {
                    Error(ErrorTypes.Connect);
                    return null;
                }
                break;
            }

            // The loop ran out without a break, which means every attempt timed out: with retry 3,
            // i reaches 3. A retry of 0 sends nothing and also lands here.
            if (i == retry)
            {
                Error(ErrorTypes.NoResponse);
                return null;
            }
            if (res == null)
            {
                Error(ErrorTypes.NoResponse);
                return null;
            }
            // Any non-zero byte 1 is treated as a lack of rights, which _HandleError reports
            // without closing the form.
            if (res[1] != 0)
            {
                Error(ErrorTypes.NoRights);
                return null;
            }

            return res;
        }
        /// <summary>
        /// Gets connection settings and two login values from the communication dialog, creates and
        /// connects the driver, reads the item counts, logs in with PCID and applies the ACCCODE
        /// rights. Returns false after closing the form or showing an error; on the 0x71 failure
        /// path the error is left for the timer to report.
        /// </summary>
        private bool ConnectToPanel()
        {
            fCommunicate fC = new fCommunicate();
            fC.Media = this.Media;
            if (CommSettings != null)
            {
                fC.SetConnectionProperties(CommSettings);
            }
            fC.InterfaceOnly = true;
            fC.DeviceName = this.DeviceName;

            // Asks the dialog for two extra inputs, whose VALUE attributes are read back from
            // AdditionalParamsValues after connecting.
            fC.AdditionalParams = @"<ADDITIONALPARAMS>" +
                                      @"<PARAM ID=""PASSWORD"" TEXT=""" + Translations.Translate("EADC_PCID") + @"""></PARAM>" +
                                      @"<PARAM ID=""ACCCODE"" TEXT=""" + Translations.Translate("EADC_ACCCODE") + @"""></PARAM>" +
                                  @"</ADDITIONALPARAMS>";

            if (fC.ShowDialog() != DialogResult.OK)
            {
                this.Close();
                return false;
            }

            // The class name from DynamicLoaderBits serves as both the assembly name and the type
            // name; the type is built with BasePath as its only constructor argument and must be
            // an EclipseCore for the cast.
            DynamicLoaderBits dlb = new DynamicLoaderBits(DeviceClass);

            Assembly a = Assembly.Load(dlb.ClassName);
            device = (EclipseCore)Activator.CreateInstance(a.GetType(dlb.ClassName), new object[] { this.BasePath });
            device.Timeout = 500;

            XmlDocument xmlConnectionProperties = fC.GetConnectionProperties();

            // Only MODEM selects modem and any other media type is treated as RS232; the close
            // handler waits longer for modem connections.
            switch (xmlConnectionProperties.SelectSingleNode("MEDIACONFIGURATION").Attributes["TYPE"].Value)
            {
                case "RS232":
                    device.CommunicationType = TTCommunicationType.RS232;
                    break;
                case "MODEM":
                    device.CommunicationType = TTCommunicationType.MODEM;
                    break;
                default:
                    device.CommunicationType = TTCommunicationType.RS232;
                    break;
            }

            try
            {
                device.Connect(xmlConnectionProperties);
            }
            catch (System.Exception ex)
            {
                string msg = Translations.Translate("COMM_ERROR_OCCURRED_WHILE_COMMUNICATING_WITH_DEVICE");
                msg = msg + "\r\n" + Translations.Translate("COMM_STAGE") + ": " + Translations.Translate("COMM_CONNECT");

                if (ex != null)
                {
                    // The outer message is added unless it repeats the inner one, and the inner
                    // message follows when present; with both messages equal, only the
                    // additional-information line appears.
                    if ((null == ex.InnerException) || (ex.InnerException.Message != ex.Message))
                    {
                        msg = msg + "\r\n" + Translations.Translate("COMM_MESSAGE") + ": " + Translations.Translate(ex.Message);
                    }
                }
                if (ex.InnerException != null)
                {
                    msg = msg + "\r\n" + Translations.Translate("COMM_ADDITIONAL_INFORMATION") + ": " + Translations.Translate(ex.InnerException.Message);
                }

                MessageBox.Show(msg, Translations.Translate("COMM_ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Hide();
                this.Close();
                return false;


            }
            device.RetryCount = 3;
            if (!device.IsConnected)
            {
                MessageBox.Show(Translations.Translate("EADC_CONNERROR"));

                this.Close();
                return false;
            }

            device.AdditionalValues = fC.AdditionalParamsValues;
            this.PCID = fC.AdditionalParamsValues.SelectSingleNode("ADDITIONALPARAMS/PARAM[@ID='PASSWORD']").Attributes["VALUE"].Value;
            this.ACCCODE = fC.AdditionalParamsValues.SelectSingleNode("ADDITIONALPARAMS/PARAM[@ID='ACCCODE']").Attributes["VALUE"].Value;

            // Command 0x71 supplies the area, zone and PGM counts in bytes 6, 7 and 8.
            byte[] response = SendCommand(new byte[] { 0x71 }, 3);
            if (error)
                return false;
            areaCount = response[6];
            zoneCount = response[7];
            pgmCount = response[8];

            // PCID characters are sent as digit values in reverse order after 0x72: "1234" becomes
            // 0x72, 4, 3, 2, 1. A non-digit character makes byte.Parse throw.
            List<byte> pcidCmd = new List<byte>();
            foreach (var ch in PCID.ToCharArray())
            {
                pcidCmd.Insert(0, byte.Parse(ch.ToString()));
            }
            pcidCmd.Insert(0, 0x72);
            response = SendCommand(pcidCmd.ToArray(), 3);
            if (error)
            {
                MessageBox.Show(Translations.Translate("EADC_CONNERROR"));
                this.Close();
                return false;
            }

            // Rights must be known before any refresh, since the button flags are computed from
            // them.
            if (!SetRights(ACCCODE))
            {
                MessageBox.Show(Translations.Translate("EADC_NORIGHTS"));
                this.Close();
                return false;
            }

            // Keeps the accepted settings; the dialog is seeded from CommSettings whenever it is
            // not null.
            this.CommSettings = fC.GetConnectionProperties().InnerXml;
            tcMain.SelectedIndex = 0;



            return true;
        }
        private bool SetLogPosition(byte pos)
        {
            byte[] response = SendCommand(new byte[] { 0x21, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, pos }, 3);
            return (response != null && response.Length == 2 && response[1] == 0);
        }
        /// <summary>
        /// Sets fixed captions from translation keys; called once, from the constructor.
        /// </summary>
        private void TranslateMe()
        {
            bClose.Text = Translations.Translate("CLOSE");
            bHelp.Text = Translations.Translate("HELP");
            this.Text = Translations.Translate("EADC_Title");
            tpPGMS.Text = Translations.Translate("EADC_PGMS");
            tpTroubles.Text = Translations.Translate("EADC_TROUBLES");
            tpZones.Text = Translations.Translate("EADC_ZONES");

            lTroubleTitle.Text = Translations.Translate("EADC_TROUBLESTITLE");
            lAreasTitle.Text = Translations.Translate("EADC_Areas");
            lClockTitle.Text = Translations.Translate("EADC_Clock");
            bSetClock.Text = Translations.Translate("EADC_Set");


            lZoneNameTitle.Text = Translations.Translate("EADC_ZoneName");
            lMovementTitle.Text = Translations.Translate("EADC_Movement");
            lTamperTitle.Text = Translations.Translate("EADC_Tamper");
            lAlarmTitle.Text = Translations.Translate("EADC_Alarm");
            lMemoryTitle.Text = Translations.Translate("EADC_Memory");

            lPGMNameTitle.Text = Translations.Translate("EADC_PGMName");
            lPgmStateTitle.Text = Translations.Translate("EADC_PGMState");


        }
        /// <summary>
        /// Image indexes refer to ilImages in the order the designer sets them; an unknown state
        /// gets no image.
        /// </summary>
        private Image GetAreaStateImage(AreaStates state)
        {

            switch (state)
            {
                case AreaStates.UNUSED:
                    return ilImages.Images[1];
                case AreaStates.DISARMED:
                    return ilImages.Images[5];
                case AreaStates.FULL_ARMED:
                    return ilImages.Images[8];
                case AreaStates.STAY_ARMED:
                    return ilImages.Images[20];
                case AreaStates.SLEEP_ARMED:
                    return ilImages.Images[19];
                case AreaStates.ENTRY:
                    return ilImages.Images[6];
                case AreaStates.EXIT:
                    return ilImages.Images[7];
                default:
                    return null;
            }

        }
        /// <summary>
        /// Fire, panic and alarm share image 0; Null and NotReady get no image here, NotReady
        /// having its own column.
        /// </summary>
        private Image GetAreaStatusImage(AreaStatuses status)
        {
            switch (status)
            {
                case AreaStatuses.Tamper:
                    return ilImages.Images[21];
                case AreaStatuses.Fire:
                    return ilImages.Images[0];
                case AreaStatuses.Panic:
                    return ilImages.Images[0];
                case AreaStatuses.Alarm:
                    return ilImages.Images[0];
                case AreaStatuses.Memory:
                    return ilImages.Images[12];
                default:
                    return null;
            }

        }
        /// <summary>
        /// Unknown states return null, which leaves the label empty.
        /// </summary>
        private string GetAreaStateString(AreaStates state)
        {

            switch (state)
            {
                case AreaStates.UNUSED:
                    return Translations.Translate("EADC_UNUSED");
                case AreaStates.DISARMED:
                    return Translations.Translate("EADC_DISARMED");
                case AreaStates.FULL_ARMED:
                    return Translations.Translate("EADC_FULL_ARMED");
                case AreaStates.STAY_ARMED:
                    return Translations.Translate("EADC_STAY_ARMED");
                case AreaStates.SLEEP_ARMED:
                    return Translations.Translate("EADC_SLEEP_ARMED");
                case AreaStates.ENTRY:
                    return Translations.Translate("EADC_ENTRY");
                case AreaStates.EXIT:
                    return Translations.Translate("EADC_EXIT");
                default:
                    return null;
            }

        }
        /// <summary>
        /// Null and unknown statuses give an empty label.
        /// </summary>
        private string GetAreaStatusString(AreaStatuses status)
        {
            switch (status)
            {
                case AreaStatuses.Tamper:
                    return Translations.Translate("EADC_Tamper");
                case AreaStatuses.Fire:
                    return Translations.Translate("EADC_Fire");
                case AreaStatuses.Panic:
                    return Translations.Translate("EADC_Panic");
                case AreaStatuses.Alarm:
                    return Translations.Translate("EADC_Alarm");
                case AreaStatuses.Memory:
                    return Translations.Translate("EADC_Memory");
                case AreaStatuses.NotReady:
                    return Translations.Translate("EADC_NotReady");
                default:
                    return "";
            }

        }

        /// <summary>
        /// Each of the four zone-indicator mappings gives one image per ZoneStatuses value and none
        /// for anything else.
        /// </summary>
        private Image GetZoneMovementImage(ZoneStatuses status)
        {
            switch (status)
            {
                case ZoneStatuses.Inactive:
                    return ilImages.Images[18];
                case ZoneStatuses.Active:
                    return ilImages.Images[15];
                case ZoneStatuses.Bypassed:
                    return ilImages.Images[16];
                default:
                    return null;
            }
        }
        private Image GetZoneTamperImage(ZoneStatuses status)
        {
            switch (status)
            {
                case ZoneStatuses.Inactive:
                    return ilImages.Images[14];
                case ZoneStatuses.Active:
                    return ilImages.Images[21];
                case ZoneStatuses.Bypassed:
                    return ilImages.Images[22];
                default:
                    return null;
            }
        }
        private Image GetZoneAlarmImage(ZoneStatuses status)
        {
            switch (status)
            {
                case ZoneStatuses.Inactive:
                    return ilImages.Images[13];
                case ZoneStatuses.Active:
                    return ilImages.Images[0];
                case ZoneStatuses.Bypassed:
                    return ilImages.Images[9];
                default:
                    return null;
            }
        }
        private Image GetZoneMemoryImage(ZoneStatuses status)
        {
            switch (status)
            {
                case ZoneStatuses.Inactive:
                    return ilImages.Images[11];
                case ZoneStatuses.Active:
                    return ilImages.Images[12];
                case ZoneStatuses.Bypassed:
                    return ilImages.Images[10];
                default:
                    return null;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Sends switch command 0x37 for the PGM in the button's Tag, then rereads PGM states on
        /// the same worker thread; the redraw after _RunWaitOp shows the result without waiting for
        /// the next poll.
        /// </summary>
        void bPGMEnable_Click(object sender, EventArgs e)
        {
            _RunWaitOp(() =>
            {
                List<byte> bCommand = new List<byte>();
                bCommand.Add(0x37);
                for (int i = 0; i < 8; i++)
                {
                    bCommand.Add(0x11);
                }
                // Command layout: 0x37, eight 0x11 bytes, the 0-based PGM index, then 0x00.
                byte pos = byte.Parse((sender as Button).Tag.ToString());
                bCommand.Add(pos);
                bCommand.Add(0x00);
                if (SendCommand(bCommand.ToArray(), 3) == null)
                    return;
                if (error)
                    return;
                _RefreshPGMs();
            });
            _UpdateInterfacePGMs();

        }

        /// <summary>
        /// Toggles a zone's bypass with command 0x35, laid out like the PGM command: eight 0x11
        /// bytes, the zone index and 0x00.
        /// </summary>
        void bZoneBypass_Click(object sender, EventArgs e)
        {
            Button button = (sender as Button);
            // The Tag is read on the UI thread before the worker starts.
            byte id = byte.Parse(button.Tag.ToString());

            _RunWaitOp(() =>
            {
                List<byte> bCommand = new List<byte>();
                bCommand.Add(0x35);
                for (int i = 0; i < 8; i++)
                {
                    bCommand.Add(0x11);
                }
                bCommand.Add(id);
                bCommand.Add(0x00);
                SendCommand(bCommand.ToArray(), 3);
                // A Connect error is turned into BypassRefused, which _HandleError reports and
                // then recovers from. Zones are not refreshed in that case.
                if (error && errorType == ErrorTypes.Connect)
                {
                    errorType = ErrorTypes.BypassRefused;
                    return;
                }
                _RefreshZones();
            });
            _UpdateInterfaceZones();

        }



        /// <summary>
        /// Disarms one area with command 0x33: eight 0x11 bytes, a 4-byte area mask and 0x00, then
        /// rereads area states.
        /// </summary>
        void bAreaDisarm_Click(object sender, EventArgs e)
        {
            _RunWaitOp(() =>
            {
                List<byte> bCommand = new List<byte>();
                bCommand.Add(0x33);
                for (int i = 0; i < 8; i++)
                {
                    bCommand.Add(0x11);
                }
                int id = int.Parse((sender as Button).Tag.ToString());
                // Index to mask: area 3 gives 8, sent as 08 00 00 00 on a little-endian host.
                id = Convert.ToInt32(Math.Pow(2, id));
                bCommand.AddRange(BitConverter.GetBytes(id));
                bCommand.Add(0x00);

                if (SendCommand(bCommand.ToArray(), 3) == null)
                    return;
                if (error)
                    return;
                _RefreshAreas();
            });
            _UpdateInterfaceAreas();
        }
        void bAreaSleep_Click(object sender, EventArgs e)
        {
            ArmArea(sender, 2);
        }
        void bAreaStay_Click(object sender, EventArgs e)
        {
            ArmArea(sender, 1);
        }
        void bAreaFull_Click(object sender, EventArgs e)
        {
            ArmArea(sender, 0);
        }

        /// <summary>
        /// mode selects the arming mode (0 Full, 1 Stay, 2 Sleep) and is placed before the area mask.
        /// </summary>
        private void ArmArea(object sender, byte mode)
        {
            // Arm command 0x31: eight 0x11 bytes, the mode byte, the 4-byte area mask and 0x00.
            // Stay on area 0 sends 31, eight 11s, 01, then 01 00 00 00, then 00.
            _RunWaitOp(() =>
            {
                List<byte> bCommand = new List<byte>();

                bCommand.Add(0x31);
                for (int i = 0; i < 8; i++)
                {
                    bCommand.Add(0x11);
                }
                bCommand.Add(mode);
                int id = int.Parse((sender as Button).Tag.ToString());
                id = Convert.ToInt32(Math.Pow(2, id));
                bCommand.AddRange(BitConverter.GetBytes(id));
                bCommand.Add(0x00);
                if (SendCommand(bCommand.ToArray(), 3) == null)
                    return;
                if (error)
                    return;
                _RefreshAreas();
            });
            _UpdateInterfaceAreas();
        }

        /// <summary>
        /// Writes the clock from the date picker and the two spinners, running on a worker thread
        /// through _RunWaitOp. The reply is not checked: a failure surfaces through the error flag,
        /// and the clock display follows at the next poll.
        /// </summary>
        void SetClock()
        {
            // Bytes 9–13 are filled from the controls below; byte 14 stays 0.
            byte[] set = new byte[] { 0x13, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x11, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            // The controls are read on the UI thread, which _RunWaitOp keeps pumping meanwhile.
            Action read = () =>
            {
                // The year is sent as an offset from 2000, matching how _RefreshPanelTime decodes
                // byte 2.
                set[9] = (byte)(dtpDate.Value.Year - 2000);
                set[10] = (byte)(dtpDate.Value.Month);
                set[11] = (byte)(dtpDate.Value.Day);
                set[12] = (byte)(nudHour.Value);
                set[13] = (byte)(nudMinutes.Value);
            };
            if (InvokeRequired)
                Invoke(read);
            else
                read();

            SendCommand(set, 3);
        }

        /// <summary>
        /// Connects, then on a worker reads the names and a first full state, builds the tables
        /// from them on the UI thread, and only then starts polling, so the loop's redraws find the
        /// controls in place.
        /// </summary>
        private void fEclipseArmDisarm_Load(object sender, EventArgs e)
        {
            if (!ConnectToPanel())
                return;

            _RefreshThreadRunning = true;
            _RunWaitOp(() =>
            {
                _CreateAll();
                _RefreshAll();
            });
            // Troubles and the clock are not drawn here; they appear after the loop's first cycle.
            _CreateInterfaceAll();
            _RunRefreshLoop();
        }


        private void bSetClock_Click(object sender, EventArgs e)
        {
            _RunWaitOp(SetClock);
        }


        private void fEclipseArmDisarm_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops the timer so no error dialog opens during close, signals the polling thread,
        /// waits, then sends the final 0x70 and disconnects. Any exception is swallowed so closing
        /// goes ahead.
        /// </summary>
        private void fEclipseArmDisarm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                tErrorCheck.Enabled = false;
                _StopRefreshLoopThread();
                // 3.5 s in total over a modem and 0.5 s otherwise, giving the signalled polling
                // thread time to leave its loop before the disconnect.
                if (device.CommunicationType == TTCommunicationType.MODEM)
                    Thread.Sleep(3000);
                Thread.Sleep(500);
                if (device != null)
                    if (device.IsConnected)
                    {
                        // If an error is pending, SendCommand returns null without sending and
                        // Disconnect still runs.
                        SendCommand(new byte[] { 0x70 }, 3);
                        device.Disconnect();
                    }
            }
            catch
            { }
            e.Cancel = false;
        }

        #endregion




        /// <summary>
        /// Opens the language-resolved help file in the Configuration folder next to the
        /// executable, at the ArmDisarm.html topic.
        /// </summary>
        private void bHelp_Click(object sender, EventArgs e)
        {
            string filepath = Path.GetDirectoryName(Application.ExecutablePath) + @"\Configuration\Eclipse\Help\help.chm";
            filepath = TTLanguages.LangFile(filepath);
            Help.ShowHelp(null, filepath, HelpNavigator.Topic, "ArmDisarm.html");
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fires every 1000 ms from construction, since the designer enables it; this is where
        /// errors recorded by Error reach the user.
        /// </summary>
        private void tErrorCheck_Tick(object sender, EventArgs e)
        {
            _HandleError();

        }





    }

}
